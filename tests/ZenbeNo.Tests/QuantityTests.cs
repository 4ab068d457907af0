/*
 * Checks quantity refresh, the summary sheet, loading a break list and importing a price list.
 * Header rows are marked only by the Product and Configuration fills, and each item row counts
 * under the nearest configuration above it, which counts under the nearest product above.
 * TwoProducts builds the layout the refresh and summary tests share. The file field names a temp
 * workbook that tests write and Dispose deletes.
 */
namespace ZenbeNo.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>Quantities, the summary, and the files a user loads into a specification.</summary>
    public class QuantityTests : IDisposable
    {
        /// <summary>
        /// Fills that mark product and configuration header rows in columns C and D.
        /// </summary>
        const int Product = 682978, Configuration = 12566463;
        readonly Addin addin = new Addin();
        /// <summary>
        /// Not readonly: the import test switches it to an .xls path, and Dispose then deletes that
        /// file.
        /// </summary>
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

        public void Dispose()
        {
            addin.Dispose();
            File.Delete(file);
        }

        /// <summary>
        /// A fill of 0 or a null text leaves the cell's colour or description as it was; item rows
        /// pass neither.
        /// </summary>
        static void Row(Excel.Worksheet spec, int row, object article, object count, int fill = 0, string text = null)
        {
            spec.Range["B" + row].Value = article;
            spec.Range["D" + row].Value = count;
            if (text != null) spec.Range["C" + row].Value = text;
            if (fill != 0) spec.Range["C" + row, "D" + row].Interior.Color = fill;
        }

        /// <summary>Two products (2 and 5), each with two configurations and items.</summary>
        Excel.Worksheet TwoProducts()
        {
            var spec = addin.Specification(Files.Valve, Files.Pipe);
            // Rows 3 to 12 form product 1 (count 2) with configurations of 3 and 1; rows 14 to 23
            // form product 2 (count 5) with configurations of 2 and 1.
            Row(spec, 3, null, 2, Product, "Изделие 1");
            Row(spec, 5, null, 3, Configuration, "Конфигурация 1");
            Row(spec, 7, "VV-100", 1);
            Row(spec, 8, "TR-20", 2);
            Row(spec, 10, null, 1, Configuration, "Конфигурация 2");
            Row(spec, 12, "VV-100", 4);
            Row(spec, 14, null, 5, Product, "Изделие 2");
            Row(spec, 16, null, 2, Configuration, "Конфигурация 3");
            Row(spec, 18, "TR-20", 3);
            Row(spec, 20, null, 1, Configuration, "Конфигурация 4");
            Row(spec, 22, "VV-100", 1);
            Row(spec, 23, "TR-20", 2);
            return spec;
        }

        /// <summary>
        /// Column F is where refresh writes each row's total.
        /// </summary>
        static object[] Totals(Excel.Worksheet spec, params int[] rows) => rows.Select(r => (object)spec.Range["F" + r].Value).ToArray();

        [Fact]
        public void RefreshMultipliesEachItemByItsConfigurationAndProduct()
        {
            var spec = TwoProducts();
            addin.Click("RefreshPrice");
            // Each total is item count × configuration count × product count: row 7 is 1×3×2 = 6,
            // row 12 is 4×1×2 = 8, row 18 is 3×2×5 = 30, row 23 is 2×1×5 = 10; the notice names
            // 23, the last filled row.
            Assert.Equal(new[] { "Количество обновлено до границы спецификации (строка 23)." }, addin.Messages);
            Assert.Equal(new object[] { 6.0, 12.0, 8.0, 30.0, 5.0, 10.0 }, Totals(spec, 7, 8, 12, 18, 22, 23));
        }

        [Fact]
        public void RefreshStopsAtAMissingArticleOrProductCountAndSelectsIt()
        {
            var spec = TwoProducts();
            // Row 9 gets a count but no article, so refresh stops there with B9 selected.
            Row(spec, 9, null, 1);
            addin.Click("RefreshPrice");
            Assert.Equal(new[] { 9, 2 }, new[] { addin.Excel.ActiveCell.Row, addin.Excel.ActiveCell.Column });
            // Blanking D9 empties that row; blanking the product count in D3 then stops refresh on
            // D3, and F7 and F23 end up empty.
            spec.Range["D9"].Value = null;
            spec.Range["D3"].Value = null;
            addin.Click("RefreshPrice");
            Assert.Equal(new[] { "В строке 9 не указан артикул", "Не указано общее количество продуктов в строке 3" }, addin.Messages);
            Assert.Equal(new[] { 3, 4 }, new[] { addin.Excel.ActiveCell.Row, addin.Excel.ActiveCell.Column });
            Assert.Equal(new object[] { null, null }, Totals(spec, 7, 23));
        }

        [Fact]
        public void TheSummaryListsEachArticleOnceWithItsTotalSorted()
        {
            TwoProducts();
            addin.Click("Svodnaya");
            var summary = addin.Sheet("Сводная спецификация");
            // TR-20 adds 12 + 30 + 10 = 52 and VV-100 adds 6 + 8 + 5 = 19, the totals refresh
            // computes; articles come sorted and numbered from 1, and the list ends at row 6.
            Assert.Equal(new object[] { 1.0, "TR-20", "Труба 20 мм", 52.0, "м", 2.0, "VV-100", "Кран шаровой DN15", 19.0, "шт", null, null },
                new[] { "A5", "B5", "C5", "D5", "E5", "A6", "B6", "C6", "D6", "E6", "B7", "D7" }.Select(a => (object)summary.Range[a].Value));
        }

        [Fact]
        public void NumericArticlesAndABlankRowAreCountedAndSummarized()
        {
            // The second price row has a numeric article, 4711.
            var spec = addin.Specification(Files.Valve, new object[] { 4711.0, "Муфта 20 мм", "шт", 3.0 });
            Row(spec, 7, "VV-100", 1);
            Row(spec, 8, 4711.0, 2);
            // 999 is in neither price row, so refresh reports row 9 as lacking a description.
            Row(spec, 9, 999.0, 1);
            Row(spec, 10, "VV-100", 3);
            addin.Click("RefreshPrice");
            Assert.Equal(new[] { "В строке 9 отсутствует описание. Проверьте указанный артикул." }, addin.Messages);

            // With row 9 blank the summary runs; numeric 4711 sorts ahead of VV-100, whose rows 7
            // and 10 add up to 1 + 3 = 4.
            spec.Range["B9", "F9"].ClearContents();
            addin.Click("Svodnaya");
            var summary = addin.Sheet("Сводная спецификация");
            Assert.Equal(new object[] { 4711.0, "Муфта 20 мм", 2.0, "VV-100", 4.0 },
                new[] { "B5", "C5", "D5", "B6", "D6" }.Select(a => (object)summary.Range[a].Value));
        }

        [Fact]
        public void AStructureErrorStopsTheSummary()
        {
            var spec = TwoProducts();
            // A configuration without a count stops the summary with a notice naming row 10, and
            // the workbook count stays at two.
            spec.Range["D10"].Value = null;
            addin.Click("Svodnaya");
            Assert.Equal(new[] { "Не указано количество однотипных конфигураций в строке 10" }, addin.Messages);
            Assert.Equal(2, addin.Excel.Workbooks.Count());
        }

        [Fact]
        public void ABreakListIsLoadedIntoAFilledSpecificationAfterClearing()
        {
            // Each entry gives the target row, article, text, count and an optional fill, in the
            // order Row takes them.
            Files.BreakList(file,
                new object[] { 3, null, "Изделие 1", 2, Product },
                new object[] { 5, null, "Конфигурация 1", 3, Configuration },
                new object[] { 7, "VV-100", "Кран", 1 },
                new object[] { 8, "TR-20", "Труба", 2 },
                new object[] { 10, null, "Конфигурация 2", 1, Configuration },
                new object[] { 12, "VV-100", "Кран", 4 });
            var spec = TwoProducts();
            // Yes answers the question about clearing the filled specification before loading.
            addin.Click("btnLoadSpec", DialogResult.Yes, file);

            // The loaded headers replace those of TwoProducts, with counts now numeric; B8 takes
            // its description from the price list, not the file's "Труба", and the old product row
            // 14 is emptied. Indices 2 and 5 read fills instead of values.
            Assert.Equal(new object[] { "Изделие 1", 2.0, (double)Product, "Конфигурация 2", 1.0, (double)Configuration, "TR-20", "Труба 20 мм", 2.0, null, "" },
                new[] { "C3", "D3", "C3", "C10", "D10", "D10", "B8", "C8", "D8", "B14", "C14" }.Select((a, i) => i == 2 || i == 5 ? spec.Range[a].Interior.Color : (object)spec.Range[a].Value));
            // C14 no longer carries the product fill; its colour reads back as 16777215.
            Assert.Equal(16777215.0, spec.Range["C14"].Interior.Color);
            // Loading also refreshes quantities by the same rule, 1×3×2, 2×3×2 and 4×1×2, up to
            // row 12.
            Assert.Equal(new object[] { 6.0, 12.0, 8.0 }, Totals(spec, 7, 8, 12));
            Assert.Equal("Количество обновлено до границы спецификации (строка 12).", addin.Messages.Last());
            // The break-list file does not stay open; only two workbooks remain.
            Assert.Equal(2, addin.Excel.Workbooks.Count());
        }

        [Fact]
        public void ABreakListEndingAtRow8IsLoaded()
        {
            Files.BreakList(file,
                new object[] { 3, null, "Изделие 1", 2, Product },
                new object[] { 5, null, "Конфигурация 1", 3, Configuration },
                new object[] { 7, "VV-100", "Кран", 1 },
                new object[] { 8, "TR-20", "Труба", 2 });
            var spec = addin.Specification(Files.Valve, Files.Pipe);
            // A fresh specification gets no clearing question, so only the file path is passed.
            addin.Click("btnLoadSpec", file);
            Assert.Equal(new object[] { 6.0, 12.0 }, Totals(spec, 7, 8));
            Assert.Equal(2, addin.Excel.Workbooks.Count());
            Assert.True(addin.Excel.ScreenUpdating);
        }

        [Fact]
        public void AnImportedPriceListReplacesTheOldOne()
        {
            var spec = addin.Specification(Files.Valve, Files.Pipe);
            // Reassigning file here makes Dispose delete the .xls written for this test.
            Files.PriceList(file = Path.ChangeExtension(file, ".xls"), Files.Date(-1), new object[] { "NEW-1", "Новый кран", "шт", 50 });
            addin.Click("ImportPrice", file);
            Assert.Equal(new[] { "Прайс лист обновлен вручную. Используется прайс от " + Files.Date(-1) }, addin.Messages);
            var prices = addin.Sheet("VALVANIA");
            // The old rows are gone: NEW-1 is the only entry, A5 is empty, and its price lands in
            // D4 as a number.
            Assert.Equal(new object[] { "NEW-1", 50.0, null }, new[] { "A4", "D4", "A5" }.Select(a => (object)prices.Range[a].Value));
            Assert.Equal(Excel.XlSheetVisibility.xlSheetVeryHidden, prices.Visible);
            spec.Range["B7"].Value = "NEW-1";
            Assert.Equal("Новый кран", addin.Value("C7"));
        }

        [Fact]
        public void CancellingEitherFileDialogChangesNothing()
        {
            var spec = addin.Specification(Files.Valve);
            var before = Enumerable.Range(1, 110).Select(r => (object)spec.Range["D" + r].Value).ToList();
            // null stands for a cancelled dialog; it is wrapped in an array because a bare null
            // would make the params array itself null.
            addin.Click("ImportPrice", new object[] { null });
            addin.Click("btnLoadSpec", new object[] { null });
            Assert.Empty(addin.Messages);
            // Column D and the price sheet are unchanged after both cancellations.
            Assert.Equal(before, Enumerable.Range(1, 110).Select(r => (object)spec.Range["D" + r].Value));
            Assert.Equal("VV-100", addin.Sheet("VALVANIA").Range["A4"].Value);
        }
    }
}
