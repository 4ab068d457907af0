/*
 * Rewrites the quantity formulas in column F of the "Спецификация" sheet when a ribbon button is
 * clicked. The handler checks the workbook with BookIsSigned and the sheet name, then validates
 * rows down to the boundary row from Border: that row must not be a product header (C fill 682978)
 * or a configuration header (C fill 12566463), and from row 7 each row must have article,
 * description and quantity together. It then clears highlighted cells in column G and all of F
 * from row 7, and walks the rows from row 3 tracking product and configuration headers. Each item
 * block below a configuration gets F = item quantity × configuration count × product count. Every
 * return path switches ScreenUpdating back on after it is turned off at the start.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenbeNo
{
    public partial class Ribbon1
    {
        /// <summary>
        /// Despite its name, this handler only rebuilds quantity formulas; prices are not touched
        /// here.
        /// </summary>
        private void RefreshPrice_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            // Screen updating stays off during the many per-cell reads and writes, so every early
            // return below must switch it back on.
            Globals.ThisAddIn.Application.ScreenUpdating = false;
            // The work runs only if BookIsSigned() returns true and the active sheet has exactly
            // this name; otherwise only the message in the else branch is produced.
            if (BookIsSigned() == true && Globals.ThisAddIn.Application.ActiveWorkbook.ActiveSheet.Name == "Спецификация")
            {
                // Поиск последней строки таблицы
                Excel.Worksheet worksheet = Globals.ThisAddIn.Application.ActiveWorkbook.ActiveSheet;
                // The boundary row comes from Border for column 3 (C) and limits every scan and
                // range below.
                long lastRow = Border(worksheet.Name, 3);
                // A product header as the last row means a product with no content after it, so
                // the run stops and selects that cell.
                if (worksheet.Range["C" + lastRow.ToString()].Interior.Color == 682978)
                {
                    ZenbeNo_SystemMessage NoWay2 = new ZenbeNo_SystemMessage("Удалите пустой продукт или проверьте, что количество пустых строк после заголовка продукта равно 1. Далее повторно воспользуйтесь функцией \"Обновить количество\"");
                    Globals.ThisAddIn.Application.ScreenUpdating = true ;
                    worksheet.Range["C" + lastRow.ToString()].Select();
                    return;
                }
                // The same stop applies when the last row is a configuration header with nothing
                // below it.
                if (worksheet.Range["C" + lastRow.ToString()].Interior.Color == 12566463)
                {
                    ZenbeNo_SystemMessage NoWay2 = new ZenbeNo_SystemMessage("Удалите пустую конфигурацию или проверьте, что количество пустых строк после заголовка продукта равно 1. Далее повторно воспользуйтесь функцией \"Обновить количество\"");
                    worksheet.Range["C" + lastRow.ToString()].Select();
                    Globals.ThisAddIn.Application.ScreenUpdating = true;
                    return;
                }
                // Циклом проверяются строки с незаполненным артикулом, описанием или количеством
                for (int i = 7; i <= lastRow; i++)
                {
                    // A row lacks an article when B is null or "" while C or D holds something;
                    // header rows are excluded by their C fill, since they carry text in C without
                    // an article.
                    var checkEmptyArticle = ((worksheet.Range["B" + i.ToString()].Value as string) == "" || worksheet.Range["B" + i.ToString()].Value == null) && (((worksheet.Range["C" + i.ToString()].Value as string) != "" && worksheet.Range["C" + i.ToString()].Value != null) || worksheet.Range["D" + i.ToString()].Value != null) && worksheet.Range["C" + i.ToString()].Interior.Color != 682978 && worksheet.Range["C" + i.ToString()].Interior.Color != 12566463;
                    if (checkEmptyArticle)
                    {
                        ZenbeNo_SystemMessage NoWay2 = new ZenbeNo_SystemMessage("В строке " + i.ToString() + " не указан артикул");
                        worksheet.Range["B" + i.ToString()].Select();
                        Globals.ThisAddIn.Application.ScreenUpdating = true;
                        return;
                    }
                    // Unlike the article check, this one has no header-colour exclusion: any row
                    // with B or D filled but C empty stops the run.
                    if (((worksheet.Range["C" + i.ToString()].Value as string) == "" || worksheet.Range["C" + i.ToString()].Value == null) && (((worksheet.Range["B" + i.ToString()].Value as string) != "" && worksheet.Range["B" + i.ToString()].Value != null) || worksheet.Range["D" + i.ToString()].Value != null))
                    {
                        ZenbeNo_SystemMessage NoWay2 = new ZenbeNo_SystemMessage("В строке " + i.ToString() + " отсутствует описание. Проверьте указанный артикул.");
                        worksheet.Range["C" + i.ToString()].Select();
                        Globals.ThisAddIn.Application.ScreenUpdating = true;
                        return;
                    }
                    // Only a null D counts as missing; checks run row by row, so the first failing
                    // row wins.
                    if (worksheet.Range["D" + i.ToString()].Value == null && (((worksheet.Range["B" + i.ToString()].Value as string) != "" && worksheet.Range["B" + i.ToString()].Value != null) || ((worksheet.Range["C" + i.ToString()].Value as string) != "" && worksheet.Range["C" + i.ToString()].Value != null)))
                    {
                        ZenbeNo_SystemMessage NoWay2 = new ZenbeNo_SystemMessage("В строке " + i.ToString() + " не указано количество.");
                        worksheet.Range["D" + i.ToString()].Select();
                        Globals.ThisAddIn.Application.ScreenUpdating = true;
                        return;
                    }

                }
                // G3 to the boundary is scanned cell by cell, and each cell's own fill, not the C
                // fill, decides clearing.
                var blancList = worksheet.Range["G3", "G" + lastRow.ToString()];
                foreach (Excel.Range item in blancList)
                {
                    if (item.Interior.Color == 255 || item.Interior.Color == 682978 || item.Interior.Color == 12566463)
                    {
                        item.ClearContents();
                    }
                }
                if (worksheet.Name == "Спецификация")
                {
                    // All of F from row 7 is emptied first, so rows outside any configuration
                    // block stay blank after the rebuild.
                    var clearTotalCell = worksheet.Range["F7", "F" + lastRow.ToString()];
                    foreach (Excel.Range item in clearTotalCell)
                    {
                        item.ClearContents();
                    }
                    // partRow holds the product header rows in top-to-bottom order, so partRow[k]
                    // is the header of the (k+1)-th product counted in the loop below.
                    List<long> partRow = new List<long>();
                    long i = 3;
                    while (i <= lastRow)
                    {
                        if (worksheet.Range["C" + i.ToString()].Interior.Color == 682978)
                        {
                            partRow.Add(i);
                        }
                        i++;
                    }
                    // configurationRows holds the configuration headers seen since the last write;
                    // down holds the block end row.
                    List<long> configurationRows = new List<long>();
                    List<long> down = new List<long>();
                    int productCount = 0;
                    int countIndexWritten = 0;
                    for (long j = 3; j <= lastRow; j++)
                    {
                         // A block is flushed at a product header or at the boundary row; the
                         // boundary row's D is therefore also required to be non-null.
                         if(worksheet.Range["C" + j.ToString()].Interior.Color == 682978 || j == lastRow)
                        {
                            if (worksheet.Range["D" + j.ToString()].Value == null)
                            {
                                ZenbeNo_SystemMessage NoWay2 = new ZenbeNo_SystemMessage("Не указано общее количество продуктов в строке " + j.ToString());
                                worksheet.Range["D" + j.ToString()].Select();
                                Globals.ThisAddIn.Application.ScreenUpdating = true;
                                return;
                            }
                            if (worksheet.Range["C" + j.ToString()].Interior.Color == 682978)
                                productCount++;
                            // Nothing is written at the first product header, since no block
                            // precedes it; the first write happens at the second product header or
                            // at the boundary.
                            if (productCount > 1||(productCount == 1 && j == lastRow))
                            {
                                // At the boundary the block ends on the boundary row itself; at a
                                // new header it ends two rows above it. Example: configuration at
                                // row 10 and next product at row 20 give F12:F18.
                                if (j == lastRow)
                                    down.Add(j);
                                else down.Add(j - 2);
                                // Blocks start two rows below their configuration header, and
                                // configurationRows must be non-empty here or the index fails.
                                var upDollar = worksheet.Range["F" + (configurationRows[configurationRows.Count - 1] + 2).ToString(), "F" + down[down.Count - 1].ToString()];
                                if(j == lastRow)
                                foreach (Excel.Range item in upDollar)
                                {
                                    // At the last row the block belongs to the product counted so
                                    // far, so index productCount - 1 picks the current product
                                    // header.
                                    item.Formula = "=D" + item.Row.ToString() + "*$D$" + configurationRows[configurationRows.Count - 1].ToString() + "*$D$" + partRow[productCount - 1].ToString();

                                }
                                else
                                {
                                    foreach (Excel.Range item in upDollar)
                                    {
                                        // Reached at a later product header: productCount has
                                        // already been incremented for the new header, so
                                        // productCount - 2 points back to the product that owns
                                        // this block.
                                        item.Formula = "=D" + item.Row.ToString() + "*$D$" + configurationRows[configurationRows.Count - 1].ToString() + "*$D$" + partRow[productCount - 2].ToString();
                                    }
                                }
                                                                // Both lists are emptied after writing, so
                                                                // configurationRows[configurationRows.Count - 1] always refers to the
                                                                // configuration header opened after the last write.
                                                                configurationRows.Clear();
                                down.Clear();
                            }
                            // Resetting the counter means the first configuration of the next
                            // product does not flush anything, because the previous block was
                            // already written here.
                            countIndexWritten = 0;
                        }
                       // A configuration header both closes the previous configuration's block in
                       // the same product and opens a new one.
                       if (worksheet.Range["C" + j.ToString()].Interior.Color == 12566463)
                        {
                            if (worksheet.Range["D" + j.ToString()].Value == null)
                            {
                                ZenbeNo_SystemMessage NoWay2 = new ZenbeNo_SystemMessage("Не указано количество однотипных конфигураций в строке " + j.ToString());
                                worksheet.Range["D" + j.ToString()].Select();
                                Globals.ThisAddIn.Application.ScreenUpdating = true;
                                return;
                            }
                            // Only a second or later configuration within the same product
                            // flushes. Example: configurations at rows 10 and 16 in the second
                            // product write F12:F14 as =D12*$D$10*$D$p with p = partRow[1].
                            if (countIndexWritten > 0)
                            {
                                down.Add(j - 2);
                                var upDollar = worksheet.Range["F" + (configurationRows[configurationRows.Count - 1] + 2).ToString(), "F" + down[down.Count - 1].ToString()];
                                foreach (Excel.Range item in upDollar)
                                {
                                    item.Formula = "=D" + item.Row.ToString() + "*$D$" + configurationRows[configurationRows.Count - 1].ToString() + "*$D$" + partRow[productCount - 1].ToString();
                                }
                            }
                            // The header is recorded after the flush, so the flush above still
                            // reads the previous configuration as the last element.
                            configurationRows.Add(j);
                            countIndexWritten++;
                        }

                    }
                }
                // The final message reports the boundary row, and B on that row is activated so
                // the selection lands there.
                ZenbeNo_SystemMessage NoOrder = new ZenbeNo_SystemMessage("Количество обновлено до границы спецификации (строка " + lastRow.ToString() + ").");
                worksheet.Range["B" + lastRow.ToString()].Activate();
            }
            else
            {
                // Reached when BookIsSigned() is false or another sheet is active; no cells are
                // changed in that case.
                ZenbeNo_SystemMessage NoOrder = new ZenbeNo_SystemMessage("Функция доступна в книге с разметкой, соответствующей типовой спецификации, на листе \"Спецификация\" ");
            }
            // Restores screen updating on both the success path and the else path; the early
            // returns restore it themselves.
            Globals.ThisAddIn.Application.ScreenUpdating = true;
        }
    }
}
