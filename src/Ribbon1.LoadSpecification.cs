/*
 * Loads a break-line workbook chosen by the user into the spec markup sheet of the signed workbook
 * and then refreshes prices. The handler first checks the signature and the active sheet name,
 * clears old spec data when needed, opens the chosen file and takes rows from its first sheet.
 * Column A goes to column B and column C goes to column D, with header cells C3 and C5 going to D3
 * and D5. Rows whose column C carries one of two fill colors are restyled as break lines. Finally
 * the opened workbook is closed without a save prompt.
 */
using Microsoft.Office.Tools.Ribbon;
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using System.Security.Cryptography;
using System.IO.Compression;

namespace ZenbeNo
{
    public partial class Ribbon1
    {
        private void btnLoadSpec_Click(object sender, RibbonControlEventArgs e)
        {
            // Screen updating stays off for the whole run and is switched back on at the end on
            // both branches.
            Globals.ThisAddIn.Application.ScreenUpdating = false;

            if (BookIsSigned() && Globals.ThisAddIn.Application.ActiveWorkbook.ActiveSheet.Name == "Спецификация")
            {
                // Taken before the file is opened, so this is the first sheet of the original
                // workbook, which is then the active one.
                Excel.Worksheet sheet_mark = Globals.ThisAddIn.Application.Worksheets[1];
                // When the result for the mark sheet is 7 or more, the clear handler runs first.
                if (Border(sheet_mark.Name, 3) >= 7)
                    btnClearSpec_Click(btnClearSpec, e);
                // The check is repeated, so loading goes on only if clearing brought the result
                // below 7.
                if (Border(sheet_mark.Name, 3) < 7)
                {
                    OpenFileDialog openFileDialog1 = new OpenFileDialog();
                    openFileDialog1.InitialDirectory = "C:\\Users\\" + Environment.UserName + "\\Downloads";
                    if (openFileDialog1.ShowDialog() == DialogResult.OK)
                        Globals.ThisAddIn.Application.Workbooks.Open(openFileDialog1.FileName);
                    // This check runs even when the dialog was cancelled, so nothing is loaded
                    // unless the active workbook has the named sheet.
                    if (FindSheetByName("ControlBreakWB"))
                    {
                        // Worksheets resolves against the active workbook, which after Open is the
                        // newly opened file.
                        Excel.Worksheet sheet_breaks = Globals.ThisAddIn.Application.Worksheets[1];
                        if (FindSheetByName("ControlBreakWB"))
                        {
                            List<long> normalHeightRowsNumbers = new List<long>();
                            List<long> increasedHeightRowsNumbers = new List<long>();
                            // The result is used as the last data row of the opened sheet, so
                            // every copy and scan below stops there.
                            long lastRow = Border(sheet_breaks.Name, 3);
                            // The scan starts at row 3, so header rows 3 and 5 can be picked up as
                            // break lines as well as data rows from 7 on.
                            for (long rowCount = 3; rowCount <= lastRow; rowCount++)
                            {
                                if (sheet_breaks.Range["C" + rowCount.ToString()].Interior.Color == 682978) // нормальные линии разрыва
                                    normalHeightRowsNumbers.Add(rowCount);
                                else if (sheet_breaks.Range["C" + rowCount.ToString()].Interior.Color == 12566463) // увеличенные в высоту линии разрыва
                                    increasedHeightRowsNumbers.Add(rowCount);
                            }
                            sheet_mark.Activate();
                            // Row 8 serves as the formula template, so rows 8..lastRow exist
                            // before values are pasted in. If lastRow is 8 or less, rows 7 and 8
                            // already hold the formulas and the fill is skipped.
                            if (lastRow > 8)
                                sheet_mark.Range["A8", "F8"].AutoFill(sheet_mark.Range["A8", "F" + lastRow], Microsoft.Office.Interop.Excel.XlAutoFillType.xlFillCopy); // копируем формулы в строках
                            sheet_breaks.Activate();
                            // The source and target sheets are activated in turn around each Copy
                            // and PasteSpecial pair. Pasting values only keeps the target's own
                            // formatting and the formulas filled in above.
                            sheet_breaks.Range["A7", "A" + lastRow].Copy();
                            sheet_mark.Activate();
                            sheet_mark.Range["B7", Type.Missing].PasteSpecial(Excel.XlPasteType.xlPasteValues); // вставляем столбцы обозначения листа
                            sheet_breaks.Activate();
                            // Only the single cells C3 and C5 are carried over to D3 and D5.
                            sheet_breaks.Range["C3", Type.Missing].Copy();
                            sheet_mark.Activate();
                            sheet_mark.Range["D3", Type.Missing].PasteSpecial(Excel.XlPasteType.xlPasteValues);
                            sheet_breaks.Activate();
                            sheet_breaks.Range["C5", Type.Missing].Copy();
                            sheet_mark.Activate();
                            sheet_mark.Range["D5", Type.Missing].PasteSpecial(Excel.XlPasteType.xlPasteValues);
                            sheet_breaks.Activate();
                            sheet_breaks.Range["C7", "C" + lastRow].Copy();
                            sheet_mark.Activate();
                            sheet_mark.Range["D7", Type.Missing].PasteSpecial(Excel.XlPasteType.xlPasteValues);

                            foreach (long rowNumber in normalHeightRowsNumbers) // обрабатываем линии обычной высоты
                            {
                                // The label from column B of the source row goes into column C of
                                // the same row number on the mark sheet, so the row numbers line
                                // up between the two sheets.
                                sheet_mark.Range["C" + rowNumber.ToString(), Type.Missing].Value = sheet_breaks.Range["B" + rowNumber.ToString(), Type.Missing].Value;
                                sheet_mark.Range["C" + rowNumber.ToString(), "D" + rowNumber.ToString()].Interior.Color = 682978;
                                sheet_mark.Range["C" + rowNumber.ToString(), Type.Missing].RowHeight = 18.50;
                                sheet_mark.Range["C" + rowNumber.ToString(), "D" + rowNumber.ToString()].Font.Size = 14;
                                sheet_mark.Range["C" + rowNumber.ToString(), "D" + rowNumber.ToString()].Font.Bold = true;
                                sheet_mark.Range["C" + rowNumber.ToString(), Type.Missing].HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                                sheet_mark.Range["D" + rowNumber.ToString(), Type.Missing].HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                            }
                            foreach (long rowNumber in increasedHeightRowsNumbers) // обрабатываем линии увеличенной высоты
                            {
                                sheet_mark.Range["C" + rowNumber.ToString(), Type.Missing].Value = sheet_breaks.Range["B" + rowNumber.ToString(), Type.Missing].Value;
                                // This loop differs from the one above only in the fill color.
                                // Both use row height 18.5 and a bold 14-point font centered in C
                                // and D.
                                sheet_mark.Range["C" + rowNumber.ToString(), "D" + rowNumber.ToString()].Interior.Color = 12566463;
                                sheet_mark.Range["C" + rowNumber.ToString(), Type.Missing].RowHeight = 18.50;
                                sheet_mark.Range["C" + rowNumber.ToString(), "D" + rowNumber.ToString()].Font.Size = 14;
                                sheet_mark.Range["C" + rowNumber.ToString(), "D" + rowNumber.ToString()].Font.Bold = true;
                                sheet_mark.Range["C" + rowNumber.ToString(), Type.Missing].HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                                sheet_mark.Range["D" + rowNumber.ToString(), Type.Missing].HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                            }
                        }
                        // The opened workbook is made active so that ActiveWorkbook.Close closes
                        // it and not the spec workbook. Alerts are turned off so no save prompt
                        // appears, then turned back on.
                        sheet_breaks.Activate();
                        Globals.ThisAddIn.Application.DisplayAlerts = false;
                        Globals.ThisAddIn.Application.ActiveWorkbook.Close();
                        Globals.ThisAddIn.Application.DisplayAlerts = true;
                        // The price refresh handler is called with null sender and args once the
                        // new rows are in place.
                        RefreshPrice_Click(null, null);
                    }
                }
            }
            else
            {
                // Shown when the workbook fails the signature check or the active sheet has
                // another name.
                new ZenbeNo_SystemMessage("Функция доступна в книге с разметкой, соответствующей типовой спецификации, на листе \"Спецификация\" ");
            }
            Globals.ThisAddIn.Application.ScreenUpdating = true;
        }
    }
}
