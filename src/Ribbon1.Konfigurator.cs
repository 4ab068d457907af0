/*
 * Ribbon click handler that activates Excel's active workbook, then starts the configurator
 * executable from the user's local AppData folder unless IsProcessOpen reports it running; any
 * exception is shown in a message box.
 */
using System;

namespace ZenbeNo
{
    public partial class Ribbon1 : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        private void Konfigurator_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            string userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            try
            {
                Microsoft.Office.Interop.Excel.Application excel = Globals.ThisAddIn.Application;

                // With no workbook open this throws, so the executable is not started.
                excel.ActiveWorkbook.Activate();

                if (!IsProcessOpen("Konfigurator_NVO_VALVANIA")) System.Diagnostics.Process.Start(userProfilePath + $@"\AppData\Local\VALVANIA\ZenbeNo\Konfigurator_NVO_VALVANIA.exe");
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }
    }
}
