namespace ZenbeNo
{
    using System;
    using System.Net;
    using System.Windows.Forms;

    using Microsoft.Office.Tools.Ribbon;
    using Excel = Microsoft.Office.Interop.Excel;

    public partial class Ribbon1 : RibbonBase
    {
        /// <summary>
        /// Reports true only if the page at the site address (settings) can be opened, so a blocked or down
        /// site reads as no internet. Only WebException is caught; other exceptions propagate to
        /// the caller.
        /// </summary>
        public static bool IsInternetAvailable()
        {
            try
            {
                // The stream is disposed at once; opening it is the whole test.
                using (WebClient client = new WebClient())
                using (client.OpenRead(Properties.Settings.Default.SiteUrl))
                    return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        public Excel.Application excelApp;

        public Excel.Range excelCells;
        public Excel.Sheets excelSheets;
        public Excel.Worksheet excelWorkSheet;
        public Excel.Workbooks excelAppWorkbooks;
        public Excel.Workbook excelAppWorkbook;

        internal RibbonTab tab1;
        internal RibbonGroup group1;
        internal RibbonGroup group2;
        internal RibbonGroup group3;
        internal RibbonGroup group4;
    }
}
