/*
 * Builds a new Excel workbook with an editable specification sheet and a hidden price sheet, and
 * fills the price sheet from a price-list workbook cached in the user's local folder.
 * CreateTypicalSpecification attaches to the running Excel and lays out both sheets. It then uses
 * two facts, whether the cached file exists and what IsInternetAvailable reports, to reuse the
 * file, download a zipped copy named by the date GetDateOfMagaFileVersion returns, or give up.
 * Price rows are pasted as values into the hidden sheet, the cached workbook is closed, and lookup
 * formulas on the specification sheet read from the hidden sheet. Many calls go through
 * excelApp.Worksheets and ActiveWorkbook, so each step depends on which workbook is active at that
 * moment.
 */
namespace ZenbeNo
{
    using System;
    using Office = Microsoft.Office.Core;
    
    
    public partial class Ribbon1 : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Runs as one synchronous sequence. The order of the steps matters: excelApp.Worksheets
        /// and excelApp.ActiveWorkbook refer first to the new workbook, then to the price-list
        /// workbook while it is open, then to the new workbook again after the price-list workbook
        /// is closed.
        /// </summary>
        public static void CreateTypicalSpecification()
        {

            // Used only for the two zip downloads further down.
            System.Net.WebClient webClient = new System.Net.WebClient();

            System.Net.ServicePointManager.Expect100Continue = true;

            // This sets a process-wide setting and must come before webClient.DownloadFile makes
            // its HTTPS request.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            // Attaches to an Excel instance that is already running rather than starting one.
            // Marshal.GetActiveObject throws if no instance is registered.
            Microsoft.Office.Interop.Excel.Application excelApp = (Microsoft.Office.Interop.Excel.Application)System.Runtime.InteropServices.Marshal.GetActiveObject("Excel.Application");

            excelApp.Workbooks.Add(Type.Missing);

            excelApp.Visible = true;

            // Workbooks.Add makes the new workbook active, so ActiveWorkbook returns it here.
            Microsoft.Office.Interop.Excel.Workbook workbook = excelApp.ActiveWorkbook;

            workbook.Title = "Типовая спецификация VELVELIO";

            //ПРОВЕРКА ЧТО В КНИГЕ НЕ СУЩЕСТВУЕТ ФАЙЛОВ КРОМЕ ЛИСТА 1 ПО УМОЛЧАНИЮ.

            if (workbook.Worksheets.Count < 2)
            {
                // Excel may create a new workbook with a single sheet, and the code below needs
                // sheets 1 and 2 to exist.
                workbook.Worksheets.Add(After: workbook.Worksheets[workbook.Worksheets.Count]);
            }

            // Sheet indexes 1 and 2 resolve against the active workbook, which is still the one
            // just added.
            Microsoft.Office.Interop.Excel.Worksheet VALVANIASpecification = excelApp.Worksheets[1];

            Microsoft.Office.Interop.Excel.Worksheet VALVANIA = excelApp.Worksheets[2];

            string pathUser = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            // Calculation stays manual while tens of thousands of formula cells are filled. It is
            // set back to automatic on every exit.
            excelApp.Calculation = Microsoft.Office.Interop.Excel.XlCalculation.xlCalculationManual;

            VALVANIASpecification.Activate();

            excelApp.ActiveWindow.DisplayZeros = false;

            VALVANIASpecification.Name = "Спецификация";

            excelApp.ActiveWindow.Zoom = 85;

            VALVANIASpecification.Range["A1"].RowHeight = 100;

            try
            {
                // AddPicture below takes a file path, so the embedded logo resource is first
                // written to the local folder as a PNG. The same folder holds the price-list
                // files.
                System.Drawing.Image image = ZenbeNo.Properties.Resources.LogoVALVANIA;

                image.Save(pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\LogoVALVANIA.png", System.Drawing.Imaging.ImageFormat.Png);
                image.Dispose();

                // With LinkToFile false and SaveWithDocument true, the picture is embedded at the
                // top-left corner, 1147 by 72 points. That fits inside the 100-point height of row
                // 1.
                VALVANIASpecification.Shapes.AddPicture(pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\LogoVALVANIA.png", Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, 0, 0, 1147, 72);
            }
            catch (Exception e)
            {
                // If the logo cannot be saved or inserted, the exception text is shown and the
                // layout continues without the logo.
                System.Windows.Forms.MessageBox.Show(Convert.ToString(e));
            }


            VALVANIASpecification.Range["A1"].ColumnWidth = 6; 
            VALVANIASpecification.Range["B1"].ColumnWidth = 21;
            VALVANIASpecification.Range["C1"].ColumnWidth = 130;
            VALVANIASpecification.Range["D1"].ColumnWidth = 7.50;
            VALVANIASpecification.Range["E1"].ColumnWidth = 21;
            VALVANIASpecification.Range["F1"].ColumnWidth = 27;

            VALVANIASpecification.Range["A:F"].Font.Name = "Segoe UI Light";
            VALVANIASpecification.Range["A:F"].Font.Size = 11;

            VALVANIASpecification.Range["A1", "F1"].Font.Bold = true;
            VALVANIASpecification.Range["A1", "F1"].WrapText = true;
            VALVANIASpecification.Range["A1", "F1"].HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;

            VALVANIASpecification.Range["B1"].Value = "Артикул";
            VALVANIASpecification.Range["C1"].Value = "Наименование";
            VALVANIASpecification.Range["D1"].Value = "Кол-во";
            VALVANIASpecification.Range["D:D"].HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            VALVANIASpecification.Range["E1"].Value = "Ед. изм.";
            VALVANIASpecification.Range["F1"].Value = "Кол-во с учетом однотипных конфигураций и продуктов";

            // Grid lines cover the header row and the 100 item rows, 7 to 106, that get numbers
            // and formulas below.
            VALVANIASpecification.Range["A1", "F106"].Cells.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;

            VALVANIASpecification.Range["A1"].Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeRight].LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlLineStyleNone;
            VALVANIASpecification.Range["B1"].Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeRight].LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlLineStyleNone;

            VALVANIASpecification.Range["C3", "D3"].Interior.Color = 682978; 

            VALVANIASpecification.Range["C3"].RowHeight = 18.5;
            VALVANIASpecification.Range["C3", "D3"].Font.Size = 14;
            VALVANIASpecification.Range["C3", "D3"].Font.Bold = true;
            VALVANIASpecification.Range["C3", "D3"].HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            VALVANIASpecification.Range["C3"].Value = "Наименование продукта";
            // C3:D3 is the product banner and C5:D5 the configuration banner. Both stay editable
            // after the sheet is protected.
            VALVANIASpecification.Range["D3"].Value = "1";

            VALVANIASpecification.Range["C5", "D5"].Interior.Color = 12566463;
            VALVANIASpecification.Range["C5"].RowHeight = 18.5;
            VALVANIASpecification.Range["C5", "D5"].Font.Size = 14;
            VALVANIASpecification.Range["C5", "D5"].Font.Bold = true;
            VALVANIASpecification.Range["C5", "D5"].HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            VALVANIASpecification.Range["C5"].Value = "Конфигурация № (спецификация на одну конфигурацию)";
            VALVANIASpecification.Range["D5"].Value = "1";

            VALVANIASpecification.Range["A7"].Value = 1;
            VALVANIASpecification.Range["A:A"].HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            // The relative R1C1 formula adds 1 to the cell above. After AutoFill, A8:A106 shows 2
            // through 100 under the literal 1 in A7.
            VALVANIASpecification.Range["A8"].FormulaR1C1 = "=R[-1]C + 1";
            VALVANIASpecification.Range["A8"].AutoFill(VALVANIASpecification.Range["A8", "A106"], Microsoft.Office.Interop.Excel.XlAutoFillType.xlFillCopy);

            VALVANIA.Activate();

            VALVANIA.Name = "VALVANIA";

            VALVANIA.Range["A1"].ColumnWidth = 21;
            VALVANIA.Range["B1"].ColumnWidth = 130;
            VALVANIA.Range["C1"].ColumnWidth = 12;
            VALVANIA.Range["D1"].ColumnWidth = 25;
            VALVANIA.Range["E1"].ColumnWidth = 25;

            VALVANIA.Cells.Font.Name = "Segoe UI Light";
            VALVANIA.Cells.Font.Size = 11;

            // Borders reach row 45000 because pasted price rows start at row 4 and can run that
            // far.
            VALVANIA.Range["A2", "E45000"].Cells.Borders.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
            VALVANIA.Range["A2", "E2"].Font.Bold = true;
            VALVANIA.Range["A2", "E2"].HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            VALVANIA.Range["A2"].Value = "Артикул";
            VALVANIA.Range["B2"].Value = "Наименование продукции";
            VALVANIA.Range["C2"].Value = "Единица измерения";
            VALVANIA.Range["D2"].Value = "Цена, руб. без НДС (прайс)";
            VALVANIA.Range["E2"].Value = "Цена, руб.с НДС(прайс)";
            // Gross price is the net price in column D times 1.2. For example, 1000 in D4 gives
            // 1200 in E4. The formula is copied down through row 45000 whether or not a row holds
            // data.
            VALVANIA.Range["E4"].FormulaR1C1 = "=RC[-1]*1.2";
            VALVANIA.Range["E4"].AutoFill(VALVANIA.Range["E4", "E45000"], Microsoft.Office.Interop.Excel.XlAutoFillType.xlFillCopy);

            System.DateTime dateTime = System.DateTime.Today;
            string dateString;
            // This default is today's date in dd.MM.yyyy form, so day 5 of month 3 starts with
            // "05.03.". Both online branches overwrite it with the date from
            // GetDateOfMagaFileVersion.
            dateString = dateTime.ToString(@"dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // Together with the existence of the cached Номенклатура.xls, this value selects one
            // of the four branches below.
            bool internetAvailable = IsInternetAvailable();

            try
            {
                if ((System.IO.File.Exists(pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\Номенклатура.xls")) && internetAvailable == true)
                {
                    excelApp.Workbooks.Open(pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\Номенклатура.xls");

                    Microsoft.Office.Interop.Excel.Workbook workbook1 = excelApp.ActiveWorkbook;

                    // The sheet is looked up by name in the active workbook, which at this point
                    // is the price list just opened.
                    Microsoft.Office.Interop.Excel.Worksheet priceSheet = excelApp.Worksheets["Прайс VELVELIO"];

                    // G9 holds the validity text, compared below with "Действителен на " followed
                    // by the latest date. If they match, the cached file is kept and stays open as
                    // the active workbook.
                    string actualPricelistDate = priceSheet.Range["G9"].Value;

                    dateString = GetDateOfMagaFileVersion("https://www.pricelist.example/upload/priceExport/last/%D0%9F%D1%80%D0%B0%D0%B9%D1%81-%D0%BB%D0%B8%D1%81%D1%82%20%D0%BE%D1%82%20");

                    if ($"Действителен на {dateString}" != actualPricelistDate)
                    {
                        // The cached workbook is closed before the download so its file can be
                        // deleted and replaced.
                        workbook1.Close();

                        string downloadpath = @"https://www.pricelist.example/upload/priceExport/last/%D0%9F%D1%80%D0%B0%D0%B9%D1%81-%D0%BB%D0%B8%D1%81%D1%82%20%D0%BE%D1%82%20" + dateString + ".zip";

                        string pathZip = pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\" + dateString + ".zip";

                        // The zip's URL and local name both end in the date string. The archive is
                        // expected to contain "Прайс-лист от {date}.xls", which is renamed below.
                        webClient.DownloadFile(downloadpath, pathZip);

                        System.IO.Compression.ZipFile.ExtractToDirectory(pathZip, pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\");

                        System.Threading.Thread.Sleep(2000);

                        // Deleting the old file first leaves its name free for the rename two
                        // lines down.
                        System.IO.File.Delete(pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\Номенклатура.xls");

                        System.IO.File.Delete(pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\" + dateString + ".zip");

                        Microsoft.VisualBasic.FileSystem.Rename(pathUser + $@"\AppData\Local\VALVANIA\ZenbeNo\Прайс-лист от {dateString}.xls", pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\Номенклатура.xls");

                        // Reopening makes the fresh price list the active workbook, which the code
                        // after the try block relies on.
                        excelApp.Workbooks.Open(pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\Номенклатура.xls");
                    }
                }
                else if ((!System.IO.File.Exists(pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\Номенклатура.xls")) && internetAvailable == true)
                {

                    // Same download, extract and rename sequence as above, except there is no old
                    // file to delete.
                    dateString = GetDateOfMagaFileVersion("https://www.pricelist.example/upload/priceExport/last/%D0%9F%D1%80%D0%B0%D0%B9%D1%81-%D0%BB%D0%B8%D1%81%D1%82%20%D0%BE%D1%82%20");

                    string downloadpath = @"https://www.pricelist.example/upload/priceExport/last/%D0%9F%D1%80%D0%B0%D0%B9%D1%81-%D0%BB%D0%B8%D1%81%D1%82%20%D0%BE%D1%82%20" + dateString + ".zip";

                    string pathZip = pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\" + dateString + ".zip";

                    webClient.DownloadFile(downloadpath, pathZip);

                    System.IO.Compression.ZipFile.ExtractToDirectory(pathZip, pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\");

                    System.Threading.Thread.Sleep(2000);

                    System.IO.File.Delete(pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\" + dateString + ".zip");

                    Microsoft.VisualBasic.FileSystem.Rename(pathUser + $@"\AppData\Local\VALVANIA\ZenbeNo\Прайс-лист от {dateString}.xls", pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\Номенклатура.xls");

                    excelApp.Workbooks.Open(pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\Номенклатура.xls");
                }
                else if ((System.IO.File.Exists(pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\Номенклатура.xls")) && internetAvailable == false)
                {
                    excelApp.Workbooks.Open(pathUser + @"\AppData\Local\VALVANIA\ZenbeNo\Номенклатура.xls");

                    // Offline, the cached file is used as is. dateString takes the full G9 text.
                    dateString = excelApp.ActiveWorkbook.Sheets["Прайс VELVELIO"].Range["G9"].Value;
                }
                else
                {
                    // No cached file and no connection: the object is created with a message
                    // asking the user to check the connection and try again.
                    ZenbeNo_SystemMessage newErrCreateSpecification = new ZenbeNo_SystemMessage("Для работы с типовой сецификацией требуется загрузка файла номенклатуры. " +
                        "Проверьте интернет соединение и повторно воспользуйтесь функцией \"создать сспецификацию\".");
                    // Activating the specification sheet makes its workbook the active one, so the
                    // Close call below, with alerts off, discards that new, unfinished workbook.
                    VALVANIASpecification.Activate();
                    excelApp.DisplayAlerts = false;
                    excelApp.ActiveWorkbook.Close();
                    excelApp.DisplayAlerts = true;
                    excelApp.Calculation = Microsoft.Office.Interop.Excel.XlCalculation.xlCalculationAutomatic;
                    excelApp.ScreenUpdating = true;
                    return;
                }
            }
            catch (Exception e)
            {
                // A failed download, extraction or rename ends here, with calculation restored.
                excelApp.Calculation = Microsoft.Office.Interop.Excel.XlCalculation.xlCalculationAutomatic;
                // The full exception text is shown and the method stops, leaving the partly built
                // workbook open.
                System.Windows.Forms.MessageBox.Show(Convert.ToString(e));
                return;
            }

            Microsoft.Office.Interop.Excel.Worksheet priceSheet_1 = excelApp.Worksheets["Прайс VELVELIO"];

            // Columns F:H of the price sheet from row 16 on map to VALVANIA A:C from row 4,
            // matching the article, name and unit headers set above.
            priceSheet_1.Range["F16", "H50000"].Copy();

            VALVANIA.Activate();

            VALVANIA.Range["A4"].PasteSpecial(Microsoft.Office.Interop.Excel.XlPasteType.xlPasteValues, Microsoft.Office.Interop.Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);

            // G9 reads "Действителен на " followed by the date. That prefix is 16 characters long,
            // so Substring(16) leaves only the date for A1.
            VALVANIA.Range["A1"].Value = priceSheet_1.Range["G9"].Value.Substring(16);

            priceSheet_1.Activate();

            priceSheet_1.Range["K16", "K50000"].Copy();

            VALVANIA.Activate();

            // Column K is pasted into D as the net price, which feeds the ×1.2 formulas in column
            // E.
            VALVANIA.Range["D4"].PasteSpecial(Microsoft.Office.Interop.Excel.XlPasteType.xlPasteValues, Microsoft.Office.Interop.Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);

            // Reactivating the price sheet makes the price-list workbook active again, so the
            // Close below targets it and not the specification. With alerts off, Excel does not
            // prompt to save it.
            priceSheet_1.Activate();

            excelApp.DisplayAlerts = false;

            excelApp.ActiveWorkbook.Close();

            excelApp.DisplayAlerts = true;

            VALVANIASpecification.Activate();

            // From C7, C[-2]:C[5] spans VALVANIA columns A:H. The lookup key is B7 and column 2
            // returns the name. IFERROR leaves blank rows empty.
            VALVANIASpecification.Range["C7"].FormulaR1C1 = "=IFERROR(VLOOKUP(RC[-1],'VALVANIA'!C[-2]:C[5],2,FALSE), \"\")";
            // From E7, RC[-3] is the article in B7 and C[-4]:C[-2] spans VALVANIA A:C, so column 3
            // returns the unit of measure.
            VALVANIASpecification.Range["E7"].FormulaR1C1 = "=IFERROR(VLOOKUP(RC[-3],'VALVANIA'!C[-4]:C[-2],3,FALSE), \"\")";

            // The row-7 formulas in C and E are copied down through row 106, one per numbered item
            // row.
            VALVANIASpecification.Range["C7","F7"].AutoFill(VALVANIASpecification.Range["C7", "F106"], Microsoft.Office.Interop.Excel.XlAutoFillType.xlFillCopy);

            // Very hidden sheets cannot be unhidden from Excel's sheet menu. The lookups still
            // read from this sheet.
            VALVANIA.Visible = Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVeryHidden;

            // Block the workbook excluding ranges

            excelApp.ActiveWorkbook.Protect("LockMyExcelProject");

            // Every cell is unlocked first. The next line relocks only the header and banner
            // frame, which leaves C3:D3, C5:D5 and rows 7 onward editable once the sheet is
            // protected.
            VALVANIASpecification.Cells.Locked = false;

            VALVANIASpecification.Range["A1:F2;A3:B3;E3:F3;A4:F4;A5:B5;E5:F5;A6:F6"].Locked = true;

            VALVANIASpecification.Range["A1:F2;A3:B3;E3:F3;A4:F4;A5:B5;E5:F5;A6:F6"].FormulaHidden = false;

            //Protect the sheet

            VALVANIASpecification.Protect("LockMyExcelSheet", true, true, true, true, true, true, true, false, true, false,
                false, true, true, true, false);

            // Switching back to automatic makes Excel recalculate the lookup and price formulas
            // that were filled while calculation was manual.
            excelApp.Calculation = Microsoft.Office.Interop.Excel.XlCalculation.xlCalculationAutomatic;
        }

    }
}
