/*
 * Resets the specification sheet for a new entry after a Yes/No confirmation. It clears the data
 * area from row 7 downward, then rebuilds the header cells, the row numbers and the catalogue
 * lookup formulas for rows 7 to 106. Screen updating and automatic calculation are turned off for
 * the whole operation and restored at the end on every normal path.
 */
namespace ZenbeNo
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Office.Tools.Ribbon;
    using Excel = Microsoft.Office.Interop.Excel;

    public partial class Ribbon1
    {
        private void btnClearSpec_Click(object sender, RibbonControlEventArgs e)
        {
            Excel.Workbook wb = Globals.ThisAddIn.Application.ActiveWorkbook;
            Globals.ThisAddIn.Application.ScreenUpdating = false;
            Globals.ThisAddIn.Application.Calculation = Excel.XlCalculation.xlCalculationManual;
            // Runs only when BookIsSigned returns true and the active sheet is named
            // "Спецификация"; otherwise the rejection message is built instead.
            if (BookIsSigned() == true && wb.ActiveSheet.Name == "Спецификация")
            {
                // Sheets are taken by position, so the formulas assume the catalogue sheet is
                // named VALVANIA and the specification is the active first sheet.
                Excel.Worksheet wsSpec = Globals.ThisAddIn.Application.Worksheets[1];

                System.Windows.Forms.DialogResult result = 
                    System.Windows.Forms.MessageBox.Show("В случае продолжения спецификация будет очищена без " +
                    "возможности отмены данного действия. Вы хотите продолжить?", "Подтвердите действие", 
                    MessageBoxButtons.YesNo);
                // Answering No changes nothing on the sheet, but the calculation and screen
                // settings are still restored below.
                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    // Clears borders, values, fill and row height over the whole A7:F50000 block,
                    // so old rows far below row 106 are removed too.
                    wb.ActiveSheet.Range["A7:F50000"].Borders.LineStyle = Excel.XlLineStyle.xlLineStyleNone;
                    wb.ActiveSheet.Range["A7:F50000"].ClearContents();
                    wb.ActiveSheet.Range["A7:F50000"].Interior.Pattern = Excel.XlPattern.xlPatternNone;
                    wb.ActiveSheet.Range["A7:F50000"].RowHeight = 16.5;
                    wb.ActiveSheet.Range["A7"].Activate(); Globals.ThisAddIn.Application.ActiveWindow.ScrollRow = 1;
                        if (wb.ActiveSheet.Name == "Спецификация")
                        {
                            // Redraws the grid from row 5 to row 106, which gives the 100 numbered
                            // rows that the formulas below fill.
                            wsSpec.Range["A5:F106"].Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                            wsSpec.Range["C3:D3"].Interior.Color = 682978;
                            wsSpec.Range["C3", Type.Missing].RowHeight = 18.5;
                            wsSpec.Range["C3:D3"].Font.Size = 14;
                            wsSpec.Range["C3:D3"].Font.Bold = true;
                            wsSpec.Range["C3", Type.Missing].HorizontalAlignment = Excel.Constants.xlCenter;
                            wsSpec.Range["C3", Type.Missing].Value = "Наименование продукта";
                            wsSpec.Range["D3", Type.Missing].Value = "1";
                            wsSpec.Range["C5:D5"].Interior.Color = 12566463;
                            wsSpec.Range["C5", Type.Missing].RowHeight = 18.5;
                            wsSpec.Range["C5:D5"].Font.Size = 14;
                            wsSpec.Range["C5:D5"].Font.Bold = true;
                            wsSpec.Range["C5", Type.Missing].HorizontalAlignment = Excel.Constants.xlCenter;
                            wsSpec.Range["C5", Type.Missing].Value = "Конфигурация № (спецификация на одну конфигурацию)";
                            wsSpec.Range["D5", Type.Missing].Value = "1";
                            wsSpec.Range["A7", Type.Missing].Value = 1;
                            wsSpec.Range["A:A", Type.Missing].HorizontalAlignment = Excel.Constants.xlCenter;
                            // Each number is the cell above plus one, so after the fill A7 to A106
                            // read 1 to 100, for example A9 = A8 + 1 = 3.
                            wsSpec.Range["A8", Type.Missing].FormulaR1C1 = "=R[-1]C + 1";
                            wsSpec.Range["A8", Type.Missing].AutoFill(wsSpec.Range["A8", "A106"], Excel.XlAutoFillType.xlFillCopy);
                            // From column C, RC[-1] is B and C[-2]:C[5] is VALVANIA!A:H, so the
                            // part code typed in B is looked up and catalogue column B is
                            // returned; IFERROR shows an empty cell when the code is missing.
                            wsSpec.Range["C7", Type.Missing].FormulaR1C1 =
                                "=IFERROR(VLOOKUP(RC[-1],'VALVANIA'!C[-2]:C[5],2,FALSE), \"\")";
                            // From column E, RC[-3] is B and C[-4]:C[-2] is VALVANIA!A:C, so E
                            // shows catalogue column C for the same code.
                            wsSpec.Range["E7", Type.Missing].FormulaR1C1 =
                                "=IFERROR(VLOOKUP(RC[-3],'VALVANIA'!C[-4]:C[-2],3,FALSE), \"\")";
                            // The R1C1 references are relative, so each filled row looks up its
                            // own column B value.
                            wsSpec.Range["C7", "F7"].AutoFill(wsSpec.Range["C7", "F106"], Excel.XlAutoFillType.xlFillCopy);
                        }        
                }
            }
            else
            {
                ZenbeNo_SystemMessage funcReject = new ZenbeNo_SystemMessage(
                    "Функция доступна в книге с разметкой, соответствующей типовой спецификации, на листе \"Спецификация\" ");
            }
            Globals.ThisAddIn.Application.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
            Globals.ThisAddIn.Application.ScreenUpdating = true;
        }
    }
}
