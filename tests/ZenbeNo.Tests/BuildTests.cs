/*
 * Drives the build button against the local PriceServer and checks where the price list comes
 * from: a fresh download, an up-to-date cache, or the cache alone when nothing listens. Each test
 * gets its own temp folder for the server to serve, and the constructor points the add-in's
 * settings at port 18765 before any click. A test must call Online before clicking for a server to
 * exist; tests that skip it run offline. Dispose closes the listener first, which makes its accept
 * loop return, and only then deletes the folder.
 */
namespace ZenbeNo.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using Xunit;
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>"Создать спецификацию" against the price-server stand-in on port 18765.</summary>
    public class BuildTests : IDisposable
    {
        static readonly object[] Valve = Files.Valve, Pipe = Files.Pipe;
        /// <summary>
        /// A fresh directory per test instance, so archives written by one test are never served in
        /// another.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        readonly Addin addin = new Addin();
        HttpListener server;

        public BuildTests()
        {
            // The settings object is shared, so these values outlive a test; setting them in every
            // constructor keeps each test on port 18765. The server only serves paths under
            // /upload/priceExport/last/, and it uses just the last segment as the file name.
            Properties.Settings.Default["SiteUrl"] = "http://127.0.0.1:18765/ru/";
            Properties.Settings.Default["PriceListUrl"] = "http://127.0.0.1:18765/upload/priceExport/last/%D0%9F%D1%80%D0%B0%D0%B9%D1%81-%D0%BB%D0%B8%D1%81%D1%82%20%D0%BE%D1%82%20";
        }

        public void Dispose()
        {
            server?.Close();
            addin.Dispose();
            Directory.Delete(folder, true);
        }

        void Online() => server = PriceServer.Program.Start(18765, folder);

        [Fact]
        public void OnlineWithoutCacheDownloadsTheNewestListAndLooksArticlesUp()
        {
            // One archive dated two days back, holding the Valve and Pipe rows; the asserts below
            // find Pipe on row 5 of the hidden price sheet.
            Files.PriceArchive(folder, Files.Date(-2), Valve, Pipe);
            Online();
            addin.Click("BtnBuildSpeka");

            Assert.Equal(new[] { "Файл типовой спецификации успешно создан. Используется номенклатура от " + Files.Date(-2) }, addin.Messages);
            Assert.True(File.Exists(Files.Cache));
            Excel.Worksheet prices = addin.Sheet("VALVANIA");
            Assert.Equal(Excel.XlSheetVisibility.xlSheetVeryHidden, prices.Visible);
            Assert.Equal(new object[] { "TR-20", "Труба 20 мм", "м", 12.5, 15.0 }, new[] { "A5", "B5", "C5", "D5", "E5" }.Select(a => (object)prices.Range[a].Value));
            var spec = addin.Sheet("Спецификация");
            // Row numbers in column A run from 1 at row 7, so the 100th lands in A106.
            Assert.Equal(100.0, spec.Range["A106"].Value);
            // Lowercase "vv-100" still finds the VV-100 description, while an unknown article
            // leaves C8 as an empty string.
            spec.Range["B7"].Value = "vv-100";
            spec.Range["B8"].Value = "НЕТ-ТАКОГО";
            Assert.Equal("Кран шаровой DN15", spec.Range["C7"].Value);
            Assert.Equal("шт", spec.Range["E7"].Value);
            Assert.Equal("", spec.Range["C8"].Value);
        }

        [Fact]
        public void AnOlderCacheIsDownloadedAgainAndACurrentOneKept()
        {
            Files.PriceList(Files.Cache, Files.Date(-5), Pipe);
            Files.PriceArchive(folder, Files.Date(-5), Pipe);
            // The newest archive is one day old and holds only Valve, so VV-100 in A4 shows that
            // the five-day-old Pipe cache was replaced.
            Files.PriceArchive(folder, Files.Date(-1), Valve);
            Online();
            addin.Click("BtnBuildSpeka");
            Assert.Equal("VV-100", addin.Sheet("VALVANIA").Range["A4"].Value);
            var written = File.GetLastWriteTimeUtc(Files.Cache);

            // The cache now carries the newest date, so a second build must leave the file
            // unwritten and its write time unchanged.
            addin.Click("BtnBuildSpeka");
            Assert.Equal(written, File.GetLastWriteTimeUtc(Files.Cache));
            Assert.Equal("VV-100", addin.Sheet("VALVANIA").Range["A4"].Value);
            Assert.All(addin.Messages, m => Assert.EndsWith(Files.Date(-1), m));
        }

        [Fact]
        public void WithNoArchiveOnTheServerTheFailedDownloadIsShownAndExcelRestored()
        {
            // The server runs but its folder is empty, so every archive request gets 404 and the
            // download throws.
            Online();
            addin.Click("BtnBuildSpeka");
            Assert.StartsWith("System.Net.WebException", Assert.Single(addin.Messages));
            // Even after the failure, calculation is automatic again and screen updating is back
            // on.
            Assert.Equal(Excel.XlCalculation.xlCalculationAutomatic, addin.Excel.Calculation);
            Assert.True(addin.Excel.ScreenUpdating);
        }

        [Fact]
        public void OfflineTheCacheIsUsed()
        {
            // No server is started, so nothing listens on 18765 and the three-day-old cache is
            // used.
            Files.PriceList(Files.Cache, Files.Date(-3), Pipe);
            addin.Click("BtnBuildSpeka");
            Assert.Equal(new[] { "Отсутствует подключение к интернету, использована версия номенклатуры от " + Files.Date(-3) + "." }, addin.Messages);
            Assert.Equal("Труба 20 мм", addin.Sheet("VALVANIA").Range["B4"].Value);
        }

        [Fact]
        public void WithNeitherCacheNorConnectionTheNewWorkbookIsClosed()
        {
            // With neither cache nor listener the build closes the workbook it opened, leaving
            // only the default one.
            addin.Click("BtnBuildSpeka");
            Assert.StartsWith("Для работы с типовой сецификацией требуется загрузка файла номенклатуры.", Assert.Single(addin.Messages));
            Assert.Equal("Книга1", Assert.Single(addin.Excel.Workbooks).Name);
        }
    }
}
