using System;
using System.Linq;
using Microsoft.VisualBasic;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using System.Windows.Forms;
using System.Security.Cryptography;
using Microsoft.Office.Tools.Excel;
using System.IO.Compression;
using System.Diagnostics.Eventing.Reader;



namespace ZenbeNo
{
    public partial class Ribbon1 : Microsoft.Office.Tools.Ribbon.RibbonBase
    {

        //Вставка новой строки с копированием формул с обеих листов
        private void AddRows_Click(object sender, RibbonControlEventArgs e)
        {
            Microsoft.Office.Interop.Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            Globals.ThisAddIn.Application.ScreenUpdating = false; //Выключаем отображение обновлений на экране, чтобы сделать процесс более плавным

            //Процедура включается только если книга подписана ЭЦП и находится на книге, на которой доступно изменение, на листе, на котором продумана нумерация
            if (BookIsSigned() && (Globals.ThisAddIn.Application.ActiveWorkbook.ActiveSheet.Name == "Спецификация"))
            {
                Microsoft.Office.Interop.Excel.Worksheet worksheet = Globals.ThisAddIn.Application.Worksheets[1];
                try
                {
                    //Укажите количество вставляемых строк
                    int amount = Convert.ToInt32(Interaction.InputBox("Укажите количество вставляемых строк",
                "Вставка строк", "2", -1, -1));
                    int start_row = Globals.ThisAddIn.Application.ActiveCell.Row;
                    // Rows 1 to 7 are never split by the insert; the earliest start is row 8, so
                    // R[-1] in column A points at row 7 or below.
                    if (start_row <= 7) start_row = 8;

                    //Выбираем строки начиная с активной
                    workbook.ActiveSheet.Rows[start_row.ToString() + ":" + (start_row + amount-1).ToString()].Select();
                    //Вставляем новые строки
                    Globals.ThisAddIn.Application.Selection.Insert(Shift: Microsoft.Office.Interop.Excel.XlDirection.xlDown);

                    //Заполняем номер строки числами
                    workbook.ActiveSheet.Range["A" + start_row.ToString()].FormulaR1C1 = "=R[-1]C + 1";
                    // The fill range runs one row past the inserted block, so the first old row
                    // below it is also renumbered as previous plus one.
                    workbook.ActiveSheet.Range["A" + start_row.ToString()].AutoFill(workbook.ActiveSheet.Range["A" + start_row.ToString(), "A" + (start_row + amount).ToString()], Microsoft.Office.Interop.Excel.XlAutoFillType.xlFillCopy);

                    //Если работаем в книге с разметкой типовой спецификации заполняем формулы VPR
                    if (workbook.ActiveSheet.Name == "Спецификация")
                    {
                        // Relative R1C1 references are taken from column C, so C[-2]:C[5] spans
                        // VALVANIA columns A:H and RC[-1] is the code typed in column B of the
                        // same row; a missing code leaves the cell blank.
                        worksheet.Range["C" + start_row.ToString(), Type.Missing].FormulaR1C1 = "=IFERROR(VLOOKUP(RC[-1],'VALVANIA'!C[-2]:C[5],2,FALSE), \"\")";
                        // From column E, RC[-3] is again column B and C[-4]:C[-2] spans VALVANIA
                        // A:C, so the third column of that block is returned.
                        worksheet.Range["E" + start_row.ToString(), Type.Missing].FormulaR1C1 = "=IFERROR(VLOOKUP(RC[-3],'VALVANIA'!C[-4]:C[-2],3,FALSE), \"\")";
                        // Copies the C and E formulas, and whatever sits in D and F of the start
                        // row, down the inserted block; the relative references shift per row. A
                        // single inserted row already holds them, and a fill onto itself fails.
                        if (amount > 1)
                            worksheet.Range["C" + start_row.ToString(), "F" + start_row.ToString()].AutoFill(worksheet.Range["C" + start_row.ToString(), "F" + (start_row+amount-1).ToString()], Microsoft.Office.Interop.Excel.XlAutoFillType.xlFillCopy);
                    }

                }
                catch
                {
                    // Any failure in the block, not only a non-integer entry, shows this message,
                    // and the rows already inserted are kept.
                    ZenbeNo_SystemMessage mes = new ZenbeNo_SystemMessage("Введите целое число");
                }
            }
            else
            {ZenbeNo_SystemMessage mes = new ZenbeNo_SystemMessage("Функция доступна в книге с разметкой, соответствующей типовой спецификации, на листе \"Спецификация\" ");            
            }
            // Restored on every path because both branches catch or skip instead of leaving the
            // method.
            Globals.ThisAddIn.Application.ScreenUpdating = true; 
        
        }
    }
}
