/*
 * Builds a new two-sheet specification workbook: the first sheet is a formatted entry form with
 * 100 numbered rows, and the second is a price table copied from a cached price-list workbook in
 * the user's local application folder. Before copying, the handler makes sure that cache exists.
 * When a connection is available, it also checks that the cache matches the version the server
 * reports, and downloads and unpacks a zip when it does not. Lookup formulas on the form then read
 * names and units from the price table, which is very hidden, and the workbook and form are
 * protected. AsFileNamePart checks the server-reported version before it is built into URLs and
 * file paths.
 */
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualBasic;
using ZenbeNo;

namespace ZenbeNo
{
    public partial class Ribbon1 : RibbonBase
    {
        private void BtnBuildSpeka_Click(object sender, RibbonControlEventArgs e)
        {
            var wc = new WebClient();
            // These settings are process-wide through ServicePointManager. They must be in place
            // before the first request, so that the later DownloadFile call negotiates TLS 1.2.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var application = Globals.ThisAddIn.Application;
            application.Workbooks.Add(Type.Missing);
            application.Visible = true;
            var activeWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            activeWorkbook.Title = "Типовая спецификация ДКС";
            // The second sheet is fetched by index 2 below, so a new workbook with only one sheet
            // gets another one appended.
            if (activeWorkbook.Worksheets.Count < 2)
            {
                activeWorkbook.Worksheets.Add(After: activeWorkbook.Worksheets[activeWorkbook.Worksheets.Count]);
            }
            // Application.Worksheets resolves against the active workbook, which at this point is
            // the one just added.
            Worksheet worksheet = Globals.ThisAddIn.Application.Worksheets[1];
            Worksheet worksheet2 = Globals.ThisAddIn.Application.Worksheets[2];
            var path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Screen updating and manual calculation stay off during the many cell writes. The
            // handled-error exit, the no-cache exit and the normal end each turn them back on.
            Globals.ThisAddIn.Application.ScreenUpdating = false;
            Globals.ThisAddIn.Application.Calculation = XlCalculation.xlCalculationManual;
            worksheet.Activate();
            application.ActiveWindow.DisplayZeros = false;
            worksheet.Name = "Спецификация";
            Globals.ThisAddIn.Application.ActiveWindow.Zoom = 85;
            worksheet.Range["A1", Type.Missing].RowHeight = 100;
            try
            {
                var image = Properties.Resources.LogoVALVANIA;
                // The logo is written to disk because AddPicture loads from a file path. If the
                // save or insert fails, a message is shown and the build goes on without the logo.
                image.Save(path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\LogoVALVANIA.png", ImageFormat.Png);
                image.Dispose();
                worksheet.Shapes.AddPicture(path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\LogoVALVANIA.png", MsoTriState.msoFalse, MsoTriState.msoTrue, 0.0f, 0.0f, 1147.0f, 72.0f);
            }
            catch(System.Exception theException)
            {
                MessageBox.Show(Convert.ToString(theException));
            }
            worksheet.Range["A1", Type.Missing].ColumnWidth = 6;
            worksheet.Range["B1", Type.Missing].ColumnWidth = 21;
            worksheet.Range["C1", Type.Missing].ColumnWidth = 130;
            worksheet.Range["D1", Type.Missing].ColumnWidth = 7.5;
            worksheet.Range["E1", Type.Missing].ColumnWidth = 21;
            worksheet.Range["F1", Type.Missing].ColumnWidth = 27;
            worksheet.Range["A:F", Type.Missing].Font.Name = "Segoe UI Light";
            worksheet.Range["A:F", Type.Missing].Font.Size = 11;
            worksheet.Range["A1", "F1"].Font.Bold = true;
            worksheet.Range["A1", "F1"].WrapText = true;
            worksheet.Range["A1", "F1"].HorizontalAlignment = XlHAlign.xlHAlignCenter;
            worksheet.Range["B1", Type.Missing].Value = "Артикул";
            worksheet.Range["C1", Type.Missing].Value = "Наименование";
            worksheet.Range["D1", Type.Missing].Value = "Кол-во";
            worksheet.Range["D:D", Type.Missing].HorizontalAlignment = XlHAlign.xlHAlignCenter;
            worksheet.Range["E1", Type.Missing].Value = "Ед. изм.";
            worksheet.Range["F1", Type.Missing].Value = "Кол-во с учетом однотипных конфигураций и продуктов";
            // The borders cover the header row through row 106, which is the numbered range that
            // starts at row 7.
            worksheet.Range["A1", "F106"].Cells.Borders.LineStyle = XlLineStyle.xlContinuous;
            worksheet.Range["A1", Type.Missing].Borders[XlBordersIndex.xlEdgeRight].LineStyle = XlLineStyle.xlLineStyleNone;
            worksheet.Range["B1", Type.Missing].Borders[XlBordersIndex.xlEdgeRight].LineStyle = XlLineStyle.xlLineStyleNone;
            worksheet.Range["C3", "D3"].Interior.Color = 682978;
            worksheet.Range["C3", Type.Missing].RowHeight = 18.5;
            worksheet.Range["C3", "D3"].Font.Size = 14;
            worksheet.Range["C3", "D3"].Font.Bold = true;
            worksheet.Range["C3", "D3"].HorizontalAlignment = XlHAlign.xlHAlignCenter;
            worksheet.Range["C3", Type.Missing].Value = "Наименование продукта";
            worksheet.Range["D3", Type.Missing].Value = "1";
            worksheet.Range["C5", "D5"].Interior.Color = 12566463;
            worksheet.Range["C5", Type.Missing].RowHeight = 18.5;
            worksheet.Range["C5", "D5"].Font.Size = 14;
            worksheet.Range["C5", "D5"].Font.Bold = true;
            worksheet.Range["C5", "D5"].HorizontalAlignment = XlHAlign.xlHAlignCenter;
            worksheet.Range["C5", Type.Missing].Value = "Конфигурация № (спецификация на одну конфигурацию)";
            worksheet.Range["D5", Type.Missing].Value = "1";
            worksheet.Range["A7", Type.Missing].Value = 1;
            worksheet.Range["A:A", Type.Missing].HorizontalAlignment = XlHAlign.xlHAlignCenter;
            // Each row adds one to the row above. With A7 = 1, the fill gives A8 = 2 and so on
            // down to A106 = 100.
            worksheet.Range["A8", Type.Missing].FormulaR1C1 = "=R[-1]C + 1";
            worksheet.Range["A8", Type.Missing].AutoFill(worksheet.Range["A8", "A106"], XlAutoFillType.xlFillCopy);
            worksheet2.Activate();
            worksheet2.Name = "VALVANIA";
            worksheet2.Range["A1", Type.Missing].ColumnWidth = 21;
            worksheet2.Range["B1", Type.Missing].ColumnWidth = 130;
            worksheet2.Range["C1", Type.Missing].ColumnWidth = 12;
            worksheet2.Range["D1", Type.Missing].ColumnWidth = 25;
            worksheet2.Range["E1", Type.Missing].ColumnWidth = 25;
            worksheet2.Cells.Font.Name = "Segoe UI Light";
            worksheet2.Cells.Font.Size = 11;
            // The table's headers sit in row 2, and the data is pasted from row 4. Borders and
            // formulas reach row 45000 to hold the largest expected price list.
            worksheet2.Range["A2", "E45000"].Cells.Borders.LineStyle = XlLineStyle.xlContinuous;
            worksheet2.Range["A2", "E2"].Font.Bold = true;
            worksheet2.Range["A2", "E2"].HorizontalAlignment = XlHAlign.xlHAlignCenter;
            worksheet2.Range["A2", Type.Missing].Value = "Артикул";
            worksheet2.Range["B2", Type.Missing].Value = "Наименование продукции";
            worksheet2.Range["C2", Type.Missing].Value = "Единица измерения";
            worksheet2.Range["D2", Type.Missing].Value = "Цена, руб. без НДС (прайс)";
            worksheet2.Range["E2", Type.Missing].Value = "Цена, руб.с НДС(прайс)";
            // E is the price in D times 1.2. For example, D4 = 100 gives E4 = 120. The formula is
            // copied down to row 45000.
            worksheet2.Range["E4", Type.Missing].FormulaR1C1 = "=RC[-1]*1.2";
            worksheet2.Range["E4", Type.Missing].AutoFill(worksheet2.Range["E4", "E45000"], XlAutoFillType.xlFillCopy);
            var now = DateTime.Today;
            var text = now.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            // Together with whether the cached file exists, this result picks one of four
            // branches.
            var connection = IsInternetAvailable();
            try
            {
                if (File.Exists(path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\Номенклатура.xls") & connection)
                {
                    // Opening the file makes it the active workbook, so the "Прайс ДКС" lookup on
                    // the next lines finds the sheet in the cache and not in the new workbook.
                    application.Workbooks.Open(path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\Номенклатура.xls");
                    var cachedWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                    Worksheet cachedPriceSheet = Globals.ThisAddIn.Application.Worksheets["Прайс ДКС"];
                    string cachedValidity = cachedPriceSheet.Range["G9", Type.Missing].Value;
                    // If the version contains characters that are not allowed in file names,
                    // AsFileNamePart throws. The catch below then ends the build.
                    text = AsFileNamePart(GetDateOfMagaFileVersion(Properties.Settings.Default.PriceListUrl));
                    // G9 of the cache holds the validity text. If it differs from the prefix plus
                    // the server's version, the cache is replaced.
                    if ("Действителен на " + text != cachedValidity)
                    {
                        // The cached workbook is closed first so that its file can be deleted.
                        cachedWorkbook.Close();
                        var pathToDownloadedVersion = Properties.Settings.Default.PriceListUrl + text + ".zip";
                        var savePath = path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\" + text + ".zip";
                        wc.DownloadFile(pathToDownloadedVersion, savePath);
                        ZipFile.ExtractToDirectory(savePath, path + "\\AppData\\Local\\VALVANIA\\ZenbeNo\\");
                        // The pause sits between extraction and the delete and rename.
                        Thread.Sleep(2000);
                        File.Delete(path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\Номенклатура.xls");
                        File.Delete(path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\" + text + ".zip");
                        // The archive must contain "Прайс-лист от <version>.xls". It is renamed to
                        // the fixed cache name, and later runs compare against and open that name.
                        FileSystem.Rename(path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\Прайс-лист от " + text + ".xls", path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\Номенклатура.xls");
                        application.Workbooks.Open(path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\Номенклатура.xls");
                    }
                }
                else if (!File.Exists(path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\Номенклатура.xls") & connection)
                {
                    text = AsFileNamePart(GetDateOfMagaFileVersion(Properties.Settings.Default.PriceListUrl));
                    var pathToDownloadedVersion = Properties.Settings.Default.PriceListUrl + text + ".zip";
                    var savePath = path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\" + text + ".zip";
                    wc.DownloadFile(pathToDownloadedVersion, savePath);
                    ZipFile.ExtractToDirectory(savePath, path + "\\AppData\\Local\\VALVANIA\\ZenbeNo\\");
                    Thread.Sleep(2000);
                    File.Delete(path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\" + text + ".zip");
                    FileSystem.Rename(path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\Прайс-лист от " + text + ".xls", path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\Номенклатура.xls");
                    application.Workbooks.Open(path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\Номенклатура.xls");
                }
                else if (File.Exists(path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\Номенклатура.xls") && !connection)
                {
                    application.Workbooks.Open(path + "\\AppData\\Local\\VALVANIA\\ZenbeNo" + "\\Номенклатура.xls");
                    // Offline, text takes the full G9 validity text, not the bare version. The
                    // final message strips its prefix.
                    text = Globals.ThisAddIn.Application.ActiveWorkbook.Sheets["Прайс ДКС"].Range["G9"].Value;
                }
                else
                {
                    // With no cache and no connection there is nothing to copy. The new workbook
                    // was reactivated, so it is closed without a save prompt, and the settings are
                    // restored.
                    new ZenbeNo_SystemMessage("Для работы с типовой сецификацией требуется загрузка файла номенклатуры. Проверьте интернет соединение и повторно воспользуйтесь функцией \"Cоздать спецификацию\".");
                    worksheet.Activate();
                    Globals.ThisAddIn.Application.DisplayAlerts = false;
                    Globals.ThisAddIn.Application.ActiveWorkbook.Close();
                    Globals.ThisAddIn.Application.DisplayAlerts = true;
                    Globals.ThisAddIn.Application.Calculation = XlCalculation.xlCalculationAutomatic;
                    Globals.ThisAddIn.Application.ScreenUpdating = true;
                    return;
                }
            }
            catch (System.Exception theException)
            {
                // A failed download, extraction or rename ends the build with both settings
                // restored.
                Globals.ThisAddIn.Application.Calculation = XlCalculation.xlCalculationAutomatic;
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                MessageBox.Show(Convert.ToString(theException));
                return;
            }
            Worksheet priceSheet = Globals.ThisAddIn.Application.Worksheets["Прайс ДКС"];
            // lastPriceRow is the last row of the copied ranges. The data starts at row 16 of the
            // price sheet.
            var lastPriceRow = MagaBorder(priceSheet.Name, 12);
            // Columns F:H of the price sheet, from row 16 down to lastPriceRow, go as values to
            // A:C starting at A4. K goes to D in the same rows, so the price formula in E works on
            // them.
            priceSheet.Range["F16", "H" + lastPriceRow].Copy();
            worksheet2.Activate();
            worksheet2.Range["A4", Type.Missing].PasteSpecial(XlPasteType.xlPasteValues, XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
            priceSheet.Activate();
            priceSheet.Range["K16", "K" + lastPriceRow].Copy();
            worksheet2.Activate();
            worksheet2.Range["D4", Type.Missing].PasteSpecial(XlPasteType.xlPasteValues, XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
            priceSheet.Activate();
            // The price workbook is the active one after priceSheet.Activate. It is closed with
            // Excel's prompts suppressed.
            Globals.ThisAddIn.Application.DisplayAlerts = false;
            Globals.ThisAddIn.Application.ActiveWorkbook.Close();
            Globals.ThisAddIn.Application.DisplayAlerts = true;
            worksheet.Activate();
            // In C7 the lookup reads the article in B and searches VALVANIA columns A:H, returning
            // column 2 (the name). IFERROR leaves the cell empty for an unknown or blank article.
            worksheet.Range["C7", Type.Missing].FormulaR1C1 = "=IFERROR(VLOOKUP(RC[-1],'VALVANIA'!C[-2]:C[5],2,FALSE), \"\")";
            // E7 looks up the article in B within VALVANIA A:C and returns column 3, the unit. A
            // missing or blank article leaves the cell empty.
            worksheet.Range["E7", Type.Missing].FormulaR1C1 = "=IFERROR(VLOOKUP(RC[-3],'VALVANIA'!C[-4]:C[-2],3,FALSE), \"\")";
            // Copying C7:F7 down fills every numbered row through 106 with the same relative
            // formulas.
            worksheet.Range["C7", "F7"].AutoFill(worksheet.Range["C7", "F106"], XlAutoFillType.xlFillCopy);
            // A very hidden sheet cannot be unhidden from Excel's sheet menu. The workbook
            // protection that follows keeps its structure fixed.
            worksheet2.Visible = XlSheetVisibility.xlSheetVeryHidden;
            Globals.ThisAddIn.Application.ActiveWorkbook.Protect("LockMyExcelProject", Type.Missing, Type.Missing);
            // All cells are unlocked first. Then only the header rows and the label cells beside
            // C3:D3 and C5:D5 are locked, so the product and configuration fields and rows 7 to
            // 106 stay editable.
            worksheet.Cells.Locked = false;
            worksheet.Range["A1:F2;A3:B3;E3:F3;A4:F4;A5:B5;E5:F5;A6:F6", Type.Missing].Locked = true;
            worksheet.Range["A1:F2;A3:B3;E3:F3;A4:F4;A5:B5;E5:F5;A6:F6", Type.Missing].FormulaHidden = false;
            // The protection allows formatting cells, columns and rows, inserting and deleting
            // rows, and sorting and filtering. It blocks inserting or deleting columns, inserting
            // hyperlinks and pivot tables. UserInterfaceOnly lets code still change the sheet.
            worksheet.Protect("LockMyExcelSheet", true, true, true, true, true, true, true, false, true, false, false, true, true, true, false);
            Globals.ThisAddIn.Application.Calculation = XlCalculation.xlCalculationAutomatic;
            Globals.ThisAddIn.Application.ScreenUpdating = true;
            if (!connection)
            {
                // text is only offline here when it came from G9. The 16 characters of
                // "Действителен на " are cut off, so just the version remains.
                new ZenbeNo_SystemMessage("Отсутствует подключение к интернету, использована версия номенклатуры от " + text.Substring(16) + ".");
            }
            else
            {
                new ZenbeNo_SystemMessage("Файл типовой спецификации успешно создан. Используется номенклатура от " + text + "");
            }
        }

        /// <summary>
        /// A null value is returned unchanged. A value containing any character
        /// Path.GetInvalidFileNameChars reports, such as '/' or ':', throws InvalidDataException
        /// with the value in its message.
        /// </summary>
        private static string AsFileNamePart(string value)
        {
            if (value != null && value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new InvalidDataException("Недопустимая версия файла номенклатуры: " + value);
            }
            return value;
        }
    }
}
