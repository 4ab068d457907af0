/*
 * Receives the Excel application and the host's factory when the add-in loads, and publishes them
 * and the add-in itself through static Globals properties, which stay null until that constructor
 * has run.
 */
namespace ZenbeNo
{
    using Excel = Microsoft.Office.Interop.Excel;

    public partial class ThisAddIn
    {
        internal Excel.Application Application;

        /// <summary>Called by the host (Excel's VSTO runtime) when it loads the add-in.</summary>
        public ThisAddIn(Microsoft.Office.Tools.Excel.ApplicationFactory factory, Excel.Application application)
        {
            Globals.Factory = factory;
            Globals.ThisAddIn = this;
            Application = application;
        }
    }

    internal sealed partial class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }

        internal static Microsoft.Office.Tools.Excel.ApplicationFactory Factory { get; set; }
    }
}
