/*
 * Helpers that inspect the Excel host: finding where a sheet's data block ends, checking the
 * active workbook's title, checking whether a sheet name exists, and probing a URL. Each reads
 * live Excel or network state, so results depend on the workbook active at call time.
 */
namespace ZenbeNo {
    using System;
    using Excel = Microsoft.Office.Interop.Excel;
    using Microsoft.Office.Tools.Ribbon;
    using System.Windows.Forms;

    public partial class Ribbon1 {
        /// <summary>
        /// Scans down from StartPos and stops at two consecutive rows whose columns B, C and D are
        /// blank. It returns the last non-blank row: with rows 5–6 filled and 7–8 blank, StartPos
        /// ends at 8 and 8 − 2 = 6. If StartPos and the next row are blank, it returns StartPos −
        /// 1.
        /// </summary>
        private static Int64 Border(string SheetName, int StartPos) {
            Int64 CountEmptyRows = 0;
            Excel.Worksheet worksheet = Globals.ThisAddIn.Application.Worksheets[SheetName];
            while (CountEmptyRows < 2) {
                if ((worksheet.Cells[StartPos, 2].Value == null || (worksheet.Cells[StartPos, 2].Value as string) == "")
                    && (worksheet.Cells[StartPos, 3].Value == null || (worksheet.Cells[StartPos, 3].Value as string) == "")
                    && worksheet.Cells[StartPos, 4].Value == null) {
                    CountEmptyRows += 1;
                }
                else {
                    CountEmptyRows = 0;
                }
                // The second blank row does not advance StartPos, so the subtraction lands on the
                // last filled row.
                if (CountEmptyRows < 2) {
                    StartPos += 1;
                }
            }
            return StartPos - CountEmptyRows;
        }
        public static bool BookIsSigned() {
            Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            try {
                // Only an exact match of the workbook title counts. Errors are shown to the user
                // and give false.
                if (workbook.Title == "Типовая спецификация ДКС") { return true; }
            }
            catch (Exception exception) {
                MessageBox.Show(Convert.ToString(exception));
            }
            return false;
        }

        public static bool FindSheetByName(string sheetName) {
            int num = Globals.ThisAddIn.Application.ActiveWorkbook.Worksheets.Count;
            try {
                // Worksheets is 1-based. The name check is case-sensitive.
                for (int i = 1; i <= num; i++) {
                    if (Globals.ThisAddIn.Application.ActiveWorkbook.Worksheets[i].Name == sheetName) {
                        return true;
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(Convert.ToString(ex));
            }

            return false;
        }

        private static bool RemoteFileExists(string url) {
            try {
                var request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                request.Method = "HEAD";

                var response = request.GetResponse() as System.Net.HttpWebResponse;
                response.Close();
                // GetResponse throws on error statuses, so those reach the catch and give false.
                return response.StatusCode == System.Net.HttpStatusCode.OK;
            }
            catch {
                return false;
            }
        }
    }
}
