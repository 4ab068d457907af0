/*
 * Two ribbon handlers for a specification workbook. PanelName_Click asks for a configuration name
 * and count and writes them as a formatted header row on the "Спецификация" sheet. It either
 * reuses an existing header row or starts two rows past the row Border reports for column 3.
 * ImportPrice_Click opens a chosen price workbook and copies its values into the active workbook's
 * second sheet. It then closes the price workbook and hides and re-protects the target.
 */
namespace ZenbeNo
{
    using Microsoft.Office.Tools.Ribbon;

    public partial class Ribbon1
    {
        private void PanelName_Click(object sender, RibbonControlEventArgs e)
        {
            // Screen updating stays off for the whole handler, so every exit path, including the
            // early return on "No", turns it back on.
            Globals.ThisAddIn.Application.ScreenUpdating = false;
            if (BookIsSigned() && Globals.ThisAddIn.Application.ActiveWorkbook.ActiveSheet.Name == "Спецификация")
            {
                Microsoft.Office.Interop.Excel.Worksheet Worksheet_SetConfig = Globals.ThisAddIn.Application.ActiveWorkbook.ActiveSheet;
                long StartRow = 5;
                // Row 5 is the default start row; it changes only when Border for column 3 reports
                // another row.
                if (Border(Worksheet_SetConfig.Name, 3) != 5)
                {
                    // A column C cell with fill 12566463 is a header this method wrote earlier, so
                    // the user is asked before it is overwritten in place.
                    if (Border(Worksheet_SetConfig.Name, 3) != 5 && Worksheet_SetConfig.Range["C" + Border(Worksheet_SetConfig.Name, 3).ToString()].Interior.Color == 12566463)
                    {
                        System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Заголовок конфигурации уже существует, текущее действие внесет в него изменения. Вы хотите продолжить?", "Подтвердите действие", System.Windows.Forms.MessageBoxButtons.YesNo);
                        if (result == System.Windows.Forms.DialogResult.Yes)
                        { StartRow = Border(Worksheet_SetConfig.Name, 3); }
                        else
                        {
                            Globals.ThisAddIn.Application.ScreenUpdating = true;
                            return;
                        }
                    }
                    else if (Border(Worksheet_SetConfig.Name, 3) != 5 && Worksheet_SetConfig.Range["C" + Border(Worksheet_SetConfig.Name, 3).ToString()].Interior.Color == 682978)
                    { StartRow = Border(Worksheet_SetConfig.Name, 3) + 2; }
                    else
                    { StartRow = Border(Worksheet_SetConfig.Name, 3) + 2; }
                }
                // InputBox returns an empty string on Cancel, so cancelling here ends the handler
                // without writing anything.
                string SetName = Microsoft.VisualBasic.Interaction.InputBox("Введите наименование конфигурации", "Типовая спецификация, ввод данных");
                if (SetName != "")
                {
                    string SetCount = Microsoft.VisualBasic.Interaction.InputBox("Введите количество однотипных конфигураций", "Типовая спецификация, ввод данных");
                    // The count only has to parse as an int; the raw string, not the parsed
                    // number, is written to column D.
                    if (SetCount == "" || !int.TryParse(SetCount, out _))
                    {
                        ZenbeNo_SystemMessage Msg = new ZenbeNo_SystemMessage("Необходимо ввести целое число.");
                    }
                    else
                    {
                        // With a reported row of 20 whose C cell has another fill, StartRow is 22,
                        // so C22:D22 gets the header formatting.
                        Worksheet_SetConfig.Range["C" + StartRow.ToString(), "D" + StartRow.ToString()].Interior.Color = 12566463;
                        Worksheet_SetConfig.Range["C" + StartRow.ToString(), "D" + StartRow.ToString()].Font.Bold = true;
                        Worksheet_SetConfig.Range["C" + StartRow.ToString(), "D" + StartRow.ToString()].Font.Size = 14;
                        Worksheet_SetConfig.Range["C" + StartRow.ToString()].Value = SetName + " (спецификация на одну конфигурацию)";
                        Worksheet_SetConfig.Range["C" + StartRow.ToString()].HorizontalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
                        Worksheet_SetConfig.Range["C" + StartRow.ToString()].RowHeight = 18.75;
                        Worksheet_SetConfig.Range["D" + StartRow.ToString()].Value = SetCount;
                        Worksheet_SetConfig.Range["D" + StartRow.ToString()].HorizontalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
                    }
                }
            }
            else
            {
                ZenbeNo_SystemMessage Msg = new ZenbeNo_SystemMessage("Функция доступна в книге с разметкой, соответствующей типовой спецификации, на листе \"Спецификация\" ");
            }
            Globals.ThisAddIn.Application.ScreenUpdating = true;
        }

        private void ImportPrice_Click(object sender, RibbonControlEventArgs e)
        {
            if (BookIsSigned())
            {
                Microsoft.Office.Interop.Excel.Workbook Base_Workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                // Application.Worksheets is read while the base workbook is still active, so this
                // is that workbook's second sheet.
                Microsoft.Office.Interop.Excel.Worksheet valvaniaSheet = Globals.ThisAddIn.Application.Worksheets[2];
                System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
                fileDialog.InitialDirectory = "C:\\Users\\" + System.Environment.UserName + "\\Downloads";
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Opening the file makes its workbook active, which the sheet lookup and the
                    // later Close depend on.
                    Globals.ThisAddIn.Application.Workbooks.Open(fileDialog.FileName);
                }
                if (FindSheetByName("Прайс ДКС"))
                {
                    Microsoft.Office.Interop.Excel.Worksheet WSPrice = Globals.ThisAddIn.Application.Worksheets["Прайс ДКС"];
                    // Takes only the last 10 characters of G9's text for the date shown in A1 and
                    // in the final message.
                    string PriceDate = Microsoft.VisualBasic.Strings.Right(WSPrice.Range["G9"].Value.ToString(), 10);
                    Base_Workbook.Activate();
                    // The base workbook is unprotected before its hidden sheet is shown and
                    // written, and it is protected again at the end.
                    Base_Workbook.Unprotect("LockMyExcelProject");
                    valvaniaSheet.Visible = Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible;
                    // Clears the old block first so rows from a longer earlier price list do not
                    // stay below the new data.
                    valvaniaSheet.Range["A4", "D45000"].ClearContents();
                    WSPrice.Activate();
                    long LastRowPrice = MagaBorder(WSPrice.Name, 12);
                    // Price data starts at row 16; the last row comes from column 12 (L), so the
                    // F–H and K ranges end on the same row and stay aligned in valvaniaSheet.
                    WSPrice.Range["F16", "H" + LastRowPrice].Copy();
                    valvaniaSheet.Activate();
                    // Pasting values only keeps no formulas or formats from the price file, and
                    // columns F–H land in A–C.
                    valvaniaSheet.Range["A4"].PasteSpecial(Microsoft.Office.Interop.Excel.XlPasteType.xlPasteValues);
                    WSPrice.Activate();
                    WSPrice.Range["K16", "K" + LastRowPrice].Copy();
                    valvaniaSheet.Activate();
                    valvaniaSheet.Range["D4"].PasteSpecial(Microsoft.Office.Interop.Excel.XlPasteType.xlPasteValues);
                    valvaniaSheet.Range["A1"].Value = "Загружен прайс-лист от " + PriceDate;
                    WSPrice.Activate();
                    Globals.ThisAddIn.Application.DisplayAlerts = false;
                    // Activating the price sheet first makes its workbook the active one, and
                    // alerts are off so closing it raises no save prompt.
                    Globals.ThisAddIn.Application.ActiveWorkbook.Close();
                    Globals.ThisAddIn.Application.DisplayAlerts = true;
                    // Very hidden is set once the sheet has been written, so the data sheet cannot
                    // be unhidden from Excel's own sheet menu.
                    valvaniaSheet.Visible = Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVeryHidden;
                    Base_Workbook.Activate();
                    ZenbeNo_SystemMessage Msg = new ZenbeNo_SystemMessage("Прайс лист обновлен вручную. Используется прайс от " + PriceDate);
                    Base_Workbook.Protect("LockMyExcelProject");
                }
            }
        }
    }
}
