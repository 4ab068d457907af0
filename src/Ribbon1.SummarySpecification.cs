/*
 * Builds a summary specification from the first worksheet of the active workbook, but only when
 * the active sheet is the "Спецификация" sheet and BookIsSigned passes. Articles in column B from
 * row 7 onward are merged, and their column F quantities are summed. The results go into a new
 * workbook that gets a logo, headers and borders. Names and units come from VLOOKUP formulas
 * pointing at the source workbook's VALVANIA sheet; these are then frozen to values before the
 * rows are sorted by article. Prices are refreshed first through RefreshPrice_Click.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Interop.Excel;
using System.IO.Compression;
using System.Linq.Expressions;



namespace ZenbeNo
{
    public partial class Ribbon1
    {



        private void Svodnaya_speka(object sender, RibbonControlEventArgs e)
        {
            Microsoft.Office.Interop.Excel.Application application = Globals.ThisAddIn.Application;
            Workbook initialWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            dynamic activeSheet = initialWorkbook.ActiveSheet;
            string path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            if (BookIsSigned() && activeSheet.Name == "Спецификация")
            {
                // Data is read from the workbook's first worksheet, not from activeSheet, so the
                // two are the same sheet only when "Спецификация" is first in the workbook.
                Worksheet firstWorksheet = Globals.ThisAddIn.Application.Worksheets[1];
                // limit is used as the inclusive last row to read, and reading starts at row 7.
                long limit = Border(firstWorksheet.Name, 7);

                // These are parallel lists: the quantity at index i belongs to the article at
                // index i.
                List<object> СписокАртикулов = new List<object>();
                List<double> Список_Кол_во = new List<double>();

                if (IsSpecificationStructure())
                {
                    RefreshPrice_Click(RefreshPrice, e);
                }
                else
                {
                    // If the layout check fails, screen updating is switched back on and the
                    // method leaves without creating a workbook or showing a message.
                    Globals.ThisAddIn.Application.ScreenUpdating = true;
                    return;
                }

                // Repeated articles are merged. For example, B7=X with F7=2 and B9=X with F9=3
                // give a single entry X with quantity 5.
                for (int currentRow = 7; currentRow <= limit; currentRow++)
                {
                    if (currentRow == 7)
                    {
                        // Row 7 is added without the empty check that later rows get.
                        СписокАртикулов.Add(firstWorksheet.Range["B" + currentRow.ToString(), Type.Missing].Value);

                        Список_Кол_во.Add(Convert.ToDouble(firstWorksheet.Range["F" + currentRow.ToString(), Type.Missing].Value));
                    }
                    else
                    {
                        // Contains and IndexOf compare with Equals, so a number and a text with
                        // the same digits count as different articles.
                        if (СписокАртикулов.Contains(firstWorksheet.Range["B" + currentRow.ToString(), Type.Missing].Value))
                        {
                            Список_Кол_во[СписокАртикулов.IndexOf(firstWorksheet.Range["B" + currentRow.ToString(), Type.Missing].Value)] += Convert.ToDouble(firstWorksheet.Range["F" + currentRow.ToString(), Type.Missing].Value);
                        }
                        else
                        {
                            // A non-text value becomes null through "as string", so numeric
                            // articles pass the first test; only empty or null cells are skipped.
                            if ((firstWorksheet.Range["B" + currentRow.ToString(), Type.Missing].Value as string) != "" && (firstWorksheet.Range["B" + currentRow.ToString(), Type.Missing].Value != null))
                            {
                                СписокАртикулов.Add(firstWorksheet.Range["B" + currentRow.ToString(), Type.Missing].Value);

                                Список_Кол_во.Add(Convert.ToDouble(firstWorksheet.Range["F" + currentRow.ToString(), Type.Missing].Value));
                            }
                        }
                    }
                }


                Workbook wb = application.Workbooks.Add();
                Worksheet ws = wb.Worksheets[1];

                ws.Name = "Сводная спецификация";

                ws.Cells.Font.Name = "Segoe UI Light";
                ws.Cells.Font.Size = 11;

                ws.Range["A1", "E1"].Font.Bold = true;
                ws.Range["A1", "E1"].HorizontalAlignment = XlHAlign.xlHAlignCenter;
                ws.Range["A1"].ColumnWidth = 10;
                ws.Range["B1"].ColumnWidth = 20;
                ws.Range["C1"].ColumnWidth = 130;
                ws.Range["D1"].ColumnWidth = 8;
                ws.Range["E1"].ColumnWidth = 21;
                ws.Range["A1"].RowHeight = 85;

                System.Drawing.Image image = Properties.Resources.LogoVALVANIA;
                // The logo is written to disk because AddPicture takes a file path, so the folder
                // under the user profile must already exist.
                image.Save(Path.Combine(path, @"AppData\Local\VALVANIA\ZenbeNo\LogoVALVANIA.png"), System.Drawing.Imaging.ImageFormat.Png);
                image.Dispose();

                // LinkToFile false and SaveWithDocument true embed the picture in the workbook,
                // placed at the top-left at 1012 by 65 points.
                ws.Shapes.AddPicture(Path.Combine(path, @"AppData\Local\VALVANIA\ZenbeNo\LogoVALVANIA.png"), Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, 0, 0, 1012, 65);

                ws.Range["B1"].Value = "Артикул";
                ws.Range["C1"].Value = "Наименование";
                ws.Range["D1"].Value = "Кол-во";
                ws.Range["D:D"].HorizontalAlignment = XlHAlign.xlHAlignCenter;
                ws.Range["E1"].Value = "Ед. изм.";

                ws.Range["C3"].ColumnWidth = 130;
                ws.Range["C3"].Font.Bold = true;
                ws.Range["C3"].Interior.Color = ColorTranslator.ToOle(Color.FromArgb(191, 191, 191));
                ws.Range["C3"].HorizontalAlignment = XlHAlign.xlHAlignCenter;
                ws.Range["C3"].Value = "Спецификация";
                ws.Range["C3"].RowHeight = 18.5;
                ws.Range["C3"].Font.Size = 14;

                // Data rows run from 5 to count+4, so with 3 articles the grid covers A1:E7.
                ws.Range["A1", "E" + (СписокАртикулов.Count + 4).ToString()].Cells.Borders.LineStyle = XlLineStyle.xlContinuous;
                ws.Range["A1"].Borders[XlBordersIndex.xlEdgeRight].LineStyle = XlLineStyle.xlLineStyleNone;
                ws.Range["B1"].Borders[XlBordersIndex.xlEdgeRight].LineStyle = XlLineStyle.xlLineStyleNone;

                ws.Range["A5"].Value = 1;
                ws.Range["A:A"].HorizontalAlignment = XlHAlign.xlHAlignCenter;
                if (СписокАртикулов.Count > 1)
                {
                    // Each number is the cell above plus 1, so rows 5, 6 and 7 read 1, 2 and 3.
                    ws.Range["A6"].FormulaR1C1 = "=R[-1]C + 1";
                    // With two articles A6 is the last row, and a fill onto itself fails.
                    if (СписокАртикулов.Count > 2)
                        ws.Range["A6"].AutoFill(ws.Range["A6", "A" + (СписокАртикулов.Count + 4).ToString()], Microsoft.Office.Interop.Excel.XlAutoFillType.xlFillCopy);
                }

                // The lookup is written once in row 5 in relative R1C1 form, so that AutoFill
                // shifts it row by row. From C it takes column B as the key and returns the 2nd
                // column of A:H on the source workbook's VALVANIA sheet.
                ws.Range["C5"].FormulaR1C1 = @"=IFERROR(VLOOKUP(RC[-1],'[" + initialWorkbook.Name + @"]VALVANIA'!C[-2]:C[5],2,FALSE), """")";
                // From E the key is again column B (three columns left), and the formula returns
                // the 3rd column of A:C on VALVANIA. If there is no match, IFERROR leaves an empty
                // string instead of #N/A.
                ws.Range["E5"].FormulaR1C1 = @"=IFERROR(VLOOKUP(RC[-3],'[" + initialWorkbook.Name + @"]VALVANIA'!C[-4]:C[-2],3,FALSE), """")";


                if (СписокАртикулов.Count > 1)
                {
                    // The fill runs before quantities are written, because it also copies the
                    // empty D5 down column D and would overwrite them.
                    ws.Range["C5", "E5"].AutoFill(ws.Range["C5", "E" + (СписокАртикулов.Count + 4).ToString()], Microsoft.Office.Interop.Excel.XlAutoFillType.xlFillCopy);
                }

                // Article i goes to row i+5, in the order the articles were first met.
                for (int rw = 0; rw < СписокАртикулов.Count; rw++)
                {
                    ws.Range["B" + (rw + 5).ToString(), Type.Missing].Value = СписокАртикулов[rw];
                    ws.Range["D" + (rw + 5).ToString(), Type.Missing].Value = Список_Кол_во[rw];
                }
                ws.Activate();
                // Pasting B:E over itself as values replaces the lookups with their results, so
                // the summary no longer needs the source workbook open. Column A keeps its
                // formulas.
                ws.Range["B5", "E" + (СписокАртикулов.Count + 4).ToString()].Copy();
                ws.Range["B5"].Select();
                // Alerts are off only around the paste, so Excel asks no questions while values
                // replace the formulas.
                Globals.ThisAddIn.Application.DisplayAlerts = false;
                Globals.ThisAddIn.Application.Selection.PasteSpecial(Microsoft.Office.Interop.Excel.XlPasteType.xlPasteValues);
                Globals.ThisAddIn.Application.DisplayAlerts = true;

                try
                {

                    // The sort covers B:E only, so the numbering in column A stays 1..n in row
                    // order after the articles are reordered.
                    ws.Range["B5", "E" + (СписокАртикулов.Count + 4).ToString()].Select();
                    ws.Sort.SortFields.Clear();
                    ws.Sort.SortFields.Add(Key: ws.Range["B5", "B" + (СписокАртикулов.Count + 4).ToString()], SortOn: Microsoft.Office.Interop.Excel.XlSortOn.xlSortOnValues,
                        Order: Microsoft.Office.Interop.Excel.XlSortOrder.xlAscending, DataOption: Microsoft.Office.Interop.Excel.XlSortDataOption.xlSortNormal);
                    ws.Sort.SetRange(ws.Range["B5", "E" + (СписокАртикулов.Count + 4).ToString()]);
                    ws.Sort.Header = XlYesNoGuess.xlNo;
                    ws.Sort.MatchCase = false;
                    ws.Sort.Orientation = Microsoft.Office.Interop.Excel.XlSortOrientation.xlSortColumns;
                    ws.Sort.SortMethod = Microsoft.Office.Interop.Excel.XlSortMethod.xlPinYin;
                    ws.Sort.Apply();

                    ws.Range["A5"].Activate();
                }
                catch (Exception ex)
                {
                    // Any failure while sorting is shown as the full exception text; the new
                    // workbook stays open with its unsorted values.
                    MessageBox.Show(ex.ToString());
                }

            }
            else
            {
                // Shown when the book is unsigned or the active sheet is not "Спецификация"; the
                // text says the function needs the standard specification layout on that sheet.
                ZenbeNo_SystemMessage systemMessage = new ZenbeNo_SystemMessage("Функция доступна в книге с разметкой, соответствующей типовой спецификации, на листе \"Спецификация\" ");
            }
        }

    }
}
