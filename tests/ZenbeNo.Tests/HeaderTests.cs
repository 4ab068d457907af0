/*
 * Checks the commands that write product and configuration headers, insert rows and clear a
 * specification. A header is two cells, C with the name and D with the count, told apart by fill:
 * 682978 for a product and 12566463 for a configuration. Dialog answers and typed values are
 * passed as extra arguments to addin.Click, and every prompt or notice shown is collected in
 * addin.Messages.
 */
namespace ZenbeNo.Tests
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>Product and configuration headers, inserted rows and clearing, on a specification.</summary>
    public class HeaderTests : IDisposable
    {
        /// <summary>
        /// Shown before a product header overwrites an empty configuration header; it is recorded
        /// whether the answer is No or Yes, hence two copies below.
        /// </summary>
        const string KeepGoing = "Заголовок продукта будет вставлен вместо заголовка пустой конфигурации. Вы хотите продолжить?";
        readonly Addin addin = new Addin();

        public void Dispose() => addin.Dispose();

        /// <summary>
        /// Name, count and the fills of C and D for one row, so a test compares a whole header at
        /// once.
        /// </summary>
        static object[] Header(Excel.Worksheet spec, int row) =>
            new object[] { spec.Range["C" + row].Value, spec.Range["D" + row].Value, spec.Range["C" + row].Interior.Color, spec.Range["D" + row].Interior.Color };

        /// <summary>A specification with items in rows 7 and 8, so the next header goes in row 10.</summary>
        Excel.Worksheet WithItems()
        {
            var spec = addin.Specification(Files.Valve, Files.Pipe);
            spec.Range["B7"].Value = "VV-100";
            spec.Range["D7"].Value = 2;
            spec.Range["B8"].Value = "TR-20";
            spec.Range["D8"].Value = 3;
            return spec;
        }

        [Fact]
        public void ProductHeaderOutsideASpecificationOnlyTellsWhereItWorks()
        {
            // No specification is open, so the command only reports where it works and leaves C3
            // and D3 empty.
            addin.Click("AssemblyName");
            Assert.Equal(new[] { "Функция доступна в книге с разметкой, соответствующей типовой спецификации, на листе \"Спецификация\" " }, addin.Messages);
            Assert.Null(addin.Value("C3"));
            Assert.Null(addin.Value("D3"));
        }

        [Fact]
        public void HeadersOnANewSpecificationReplaceTheSampleOnes()
        {
            var spec = addin.Specification(Files.Valve);
            // On a new specification the sample headers in rows 3 and 5 are overwritten; the count
            // typed as "2" is kept as the text "2", and the configuration name gains the
            // one-configuration suffix.
            addin.Click("AssemblyName", "Насосная станция", "2");
            addin.Click("PanelName", "Шкаф", "3");
            Assert.Empty(addin.Messages);
            Assert.Equal(new object[] { "Насосная станция", "2", 682978.0, 682978.0 }, Header(spec, 3));
            Assert.Equal(new object[] { "Шкаф (спецификация на одну конфигурацию)", "3", 12566463.0, 12566463.0 }, Header(spec, 5));
        }

        [Fact]
        public void AProductHeaderTakesAnEmptyConfigurationOnlyOnYes()
        {
            var spec = WithItems();
            // With items in rows 7 and 8 this configuration header lands in row 10.
            addin.Click("PanelName", "Вторая", "1");
            var configuration = Header(spec, 10);
            Assert.Equal(12566463.0, configuration[2]);

            // No leaves row 10 exactly as it was; Yes turns it into a product header with the
            // product fill.
            addin.Click("AssemblyName", DialogResult.No);
            Assert.Equal(configuration, Header(spec, 10));
            addin.Click("AssemblyName", DialogResult.Yes, "Изделие 2", "4");
            Assert.Equal(new object[] { "Изделие 2", "4", 682978.0, 682978.0 }, Header(spec, 10));
            Assert.Equal(new[] { KeepGoing, KeepGoing }, addin.Messages);
        }

        [Fact]
        public void YesRewritesTheProductHeaderAboveItsEmptyConfiguration()
        {
            var spec = WithItems();
            // The product goes to row 10 and its configuration two rows lower, to row 12; Yes then
            // rewrites row 10 only, and row 12 keeps the configuration fill.
            addin.Click("AssemblyName", "Изделие 2", "1");
            addin.Click("PanelName", "Конфигурация 2", "1");
            addin.Click("AssemblyName", DialogResult.Yes, "Изделие 2б", "5");
            Assert.Equal(new object[] { "Изделие 2б", "5", 682978.0, 682978.0 }, Header(spec, 10));
            Assert.Equal(12566463.0, spec.Range["C12"].Interior.Color);
        }

        [Fact]
        public void ACountThatIsNotAnIntegerWritesNothing()
        {
            var spec = addin.Specification(Files.Valve);
            // "два" is not an integer, so the notice is recorded twice and the sample name in C3
            // stays.
            addin.Click("AssemblyName", "Изделие", "два");
            Assert.Equal(new[] { "Необходимо ввести целое число", "Необходимо ввести целое число" }, addin.Messages);
            Assert.Equal("Наименование продукта", spec.Range["C3"].Value);
        }

        [Fact]
        public void InsertedRowsKeepTheNumberingAndGetLookups()
        {
            var spec = WithItems();
            spec.Range["B9"].Value = "VV-100";
            // Rows are inserted at the selection, pushing this VV-100 row from 9 to 11.
            spec.Range["B9"].Select();
            addin.Click("AddRows", "2");
            // Column A numbered 100 rows from row 7; two new rows make it 1 to 102 over rows 7 to
            // 108.
            Assert.Equal(Enumerable.Range(1, 102).Select(n => (object)(double)n), Enumerable.Range(7, 102).Select(r => (object)spec.Range["A" + r].Value));
            Assert.Equal("VV-100", spec.Range["B11"].Value);
            // The inserted row 10 gets the lookup, so TR-20 fills its description and unit.
            spec.Range["B10"].Value = "TR-20";
            Assert.Equal(new object[] { "Труба 20 мм", "м" }, new object[] { spec.Range["C10"].Value, spec.Range["E10"].Value });

            // One more row again lands above the VV-100 row, which moves to B12, and the numbering
            // grows to 103 at A109.
            addin.Click("AddRows", "1");
            Assert.Empty(addin.Messages);
            Assert.Equal(new object[] { "VV-100", 103.0 }, new object[] { spec.Range["B12"].Value, spec.Range["A109"].Value });
        }

        [Fact]
        public void ClearingPutsTheNewSpecificationBackOnlyOnYes()
        {
            // Values and fills of columns A to F, rows 1 to 120; the first specification, never
            // touched, is the reference.
            Func<Excel.Worksheet, object[]> state = sheet => Enumerable.Range(1, 120).SelectMany(r => "ABCDEF".SelectMany(c => new object[] { sheet.Range[c + "" + r].Value, sheet.Range[c + "" + r].Interior.Color })).ToArray();
            var fresh = state(addin.Specification(Files.Valve, Files.Pipe));
            var spec = WithItems();
            addin.Click("AssemblyName", "Изделие 2", "1");
            var filled = state(spec);
            Assert.NotEqual(fresh, filled);

            // No leaves everything filled; Yes restores the fresh state, values and fills alike.
            addin.Click("btnClearSpec", DialogResult.No);
            Assert.Equal(filled, state(spec));
            addin.Click("btnClearSpec", DialogResult.Yes);
            Assert.Equal(fresh, state(spec));
        }
    }
}
