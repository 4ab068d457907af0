namespace ZenbeNo
{
    using Microsoft.Office.Tools.Ribbon;
    using System.Globalization;
    using System.IO;
    using System;
    using System.Diagnostics;
    using System.IO.Compression;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Windows.Forms;

    public partial class Ribbon1 : RibbonBase
    {
        //Получает дату актуальной версии файла прайса VALVANIA
        public static string GetDateOfMagaFileVersion(string path)
        {
            // Returns the date of today's archive when it exists, otherwise the date of the newest
            // earlier day found within a year; when none is found it returns the date a year back,
            // whose download then fails.
            DateTime dt = DateTime.Today;
            // The invariant culture keeps the dots as separators whatever the user's regional
            // settings are.
            string by_date = dt.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            string archiveUrl = path + by_date + ".zip";
            if (!RemoteFileExists(archiveUrl))
            {
                int i = -1;
                // Steps back one day per pass, starting from yesterday, and stops at the first
                // date whose archive exists or after 365 days.
                do
                {
                    DateTime dt2 = DateTime.Today.AddDays(i);
                    by_date = dt2.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                    archiveUrl = path + by_date + ".zip";
                    i--;
                } while (RemoteFileExists(archiveUrl) == false && i >= -365);
            }
            return by_date;

        }

        private void Ribbon1_Load(object sender, RibbonUIEventArgs e)
        {
        }


        public void GetFileContent(string filename)
        {
            foreach (string file in Directory.EnumerateFiles(@"c:\", filename, SearchOption.AllDirectories))
            {
                try
                {
                    FileInfo FInfo = new FileInfo(file);
                    MessageBox.Show(FInfo.Name);
                }
                catch { }
            }
        }

        private static bool IsProcessOpen(string name)
        {
            foreach (Process clsProcess in Process.GetProcesses())
            {
                // Case-sensitive substring match, so any process whose name merely contains the
                // given text also counts.
                if (clsProcess.ProcessName.Contains(name))
                {
                    return true;
                }
            }
            return false;
        }

        private static long MagaBorder(string SheetName, int StartPos)
        {
            long Kolvo_pustih_strok = 0; 
            Microsoft.Office.Interop.Excel.Worksheet worksheet = Globals.ThisAddIn.Application.Worksheets[SheetName];

            // A row is empty only when columns 1 to 6 are all empty; one empty row between filled
            // rows resets the count.
            do
            {
                if (worksheet.Cells[StartPos, 1].Value == null && worksheet.Cells[StartPos, 2].Value == null && worksheet.Cells[StartPos, 3].Value == null && worksheet.Cells[StartPos, 4].Value == null && worksheet.Cells[StartPos, 5].Value == null && worksheet.Cells[StartPos, 6].Value == null)
                {
                    Kolvo_pustih_strok++;
                }
                else
                {
                    Kolvo_pustih_strok = 0;
                }
                if (Kolvo_pustih_strok <2) StartPos++;
            } while (Kolvo_pustih_strok < 2);
            // StartPos is left on the second consecutive empty row. For example, with row 5 filled
            // and rows 6 and 7 empty, it stops at 7 and returns 5, the last filled row.
            return StartPos - 2;
        }


    }
}
