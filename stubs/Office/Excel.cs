// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): workbooks and sheets held in
// memory, .xls/.xlsx files read with NPOI, formulas computed on reading (Calc.cs).
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using NPOI.SS.UserModel;

    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }
    public enum XlPasteType { xlPasteAll = -4104, xlPasteValues = -4163 }
    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142 }
    public enum XlAutoFillType { xlFillDefault = 0, xlFillCopy = 1 }
    public enum XlLineStyle { xlContinuous = 1, xlLineStyleNone = -4142 }
    public enum XlBordersIndex { xlEdgeRight = 10 }
    public enum XlDirection { xlDown = -4121 }
    public enum XlHAlign { xlHAlignCenter = -4108 }
    public enum XlVAlign { xlVAlignCenter = -4108 }
    public enum Constants { xlCenter = -4108 }
    public enum XlPattern { xlPatternNone = -4142 }
    public enum XlSortOn { xlSortOnValues = 0 }
    public enum XlSortOrder { xlAscending = 1 }
    public enum XlSortDataOption { xlSortNormal = 0 }
    public enum XlYesNoGuess { xlNo = 2 }
    public enum XlSortOrientation { xlSortColumns = 1 }
    public enum XlSortMethod { xlPinYin = 1 }

    public class Application
    {
        // Open workbooks in the order they were last activated; the last one is active.
        internal readonly List<Workbook> Books = new List<Workbook>();
        internal Range Clipboard;
        internal int Created;

        public Application() { Workbooks = new Workbooks(this); }

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook => Books.LastOrDefault();
        public Sheets Worksheets => ActiveWorkbook.Worksheets;
        public Window ActiveWindow { get; } = new Window();
        public Range ActiveCell => ActiveWorkbook?.Active.Selected.Cells[1, 1];
        public dynamic Selection => ActiveWorkbook?.Active.Selected;
        public bool Visible { get; set; }
        /// <summary>
        /// These are only stored: formulas are always computed when read, so manual calculation
        /// changes nothing here, unlike Excel.
        /// </summary>
        public bool ScreenUpdating { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
    }

    public class Window
    {
        public object DisplayZeros { get; set; }
        public object Zoom { get; set; }
        public object ScrollRow { get; set; }
    }

    public class Workbooks : IEnumerable<Workbook>
    {
        readonly Application app;
        internal Workbooks(Application app) { this.app = app; }

        /// <summary>
        /// Template is ignored, while Excel would base the new workbook on it.
        /// </summary>
        public Workbook Add(object Template = null)
        {
            var book = new Workbook(app, "Книга" + ++app.Created);
            book.Worksheets.Add();
            return book;
        }

        public Workbook Open(string Filename)
        {
            IWorkbook file;
            using (var stream = File.OpenRead(Filename))
                file = WorkbookFactory.Create(stream);
            var book = new Workbook(app, Path.GetFileName(Filename));
            for (int i = 0; i < file.NumberOfSheets; i++)
            {
                var sheet = file.GetSheetAt(i);
                Worksheet ws = book.Worksheets.Add(After: book.List.LastOrDefault());
                ws.Name = sheet.SheetName;
                foreach (IRow row in sheet)
                    foreach (ICell cell in row)
                    {
                        // A formula cell keeps only its cached result, so an opened workbook holds
                        // values where Excel keeps the formulas.
                        var type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
                        object value = type == CellType.Numeric ? cell.NumericCellValue
                            : type == CellType.String ? cell.StringCellValue
                            : type == CellType.Boolean ? (object)cell.BooleanCellValue : null;
                        var rgb = cell.CellStyle.FillPattern == FillPattern.NoFill ? null : (cell.CellStyle.FillForegroundColorColor as IColor)?.RGB;
                        if (value != null || rgb != null)
                            ws.Data[(row.RowNum + 1, cell.ColumnIndex + 1)] = new Cell { Value = value, Color = rgb == null ? (double?)null : rgb[0] + rgb[1] * 256 + rgb[2] * 65536 };
                    }
            }
            book.List[0].Activate();
            return book;
        }

        public IEnumerator<Workbook> GetEnumerator() => app.Books.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Workbook
    {
        internal readonly Application App;
        internal readonly List<Worksheet> List = new List<Worksheet>();
        internal Worksheet Active;

        internal Workbook(Application app, string name) { App = app; Name = name; Activate(); }

        public string Name { get; set; }
        public string Title { get; set; }
        public Sheets Worksheets => new Sheets(this);
        public Sheets Sheets => Worksheets;
        public dynamic ActiveSheet => Active;

        public void Activate()
        {
            App.Books.Remove(this);
            App.Books.Add(this);
        }

        /// <summary>
        /// Nothing is saved, since SaveChanges and Filename are ignored, unlike Excel.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null) => App.Books.Remove(this);
        /// <summary>
        /// Protection does nothing here, while Excel locks the workbook.
        /// </summary>
        public void Protect(params object[] args) { }
        public void Unprotect(params object[] args) { }
    }

    public class Sheets : IEnumerable<Worksheet>
    {
        readonly Workbook book;
        internal Sheets(Workbook book) { this.book = book; }

        public int Count => book.List.Count;

        // A name or 1-based index that isn't there throws, as in Excel.
        public dynamic this[object Index] => Index is string name ? book.List.First(s => s.Name == name) : book.List[Convert.ToInt32(Index) - 1];

        public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            // With neither Before nor After the new sheet goes first, whereas Excel puts it before
            // the active sheet; Count and Type are ignored.
            int at = Before is Worksheet before ? book.List.IndexOf(before) : After is Worksheet after ? book.List.IndexOf(after) + 1 : 0;
            var sheet = new Worksheet(book, "Лист" + (book.List.Count + 1));
            book.List.Insert(at, sheet);
            sheet.Activate();
            return sheet;
        }

        public IEnumerator<Worksheet> GetEnumerator() => book.List.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal class Cell
    {
        public object Value;
        public string Formula;
        public double? Color;
        public Cell Clone() => (Cell)MemberwiseClone();
    }

    public class Worksheet
    {
        internal const int MaxRow = 1048576, MaxCol = 16384;
        internal readonly Workbook Book;
        internal Dictionary<(int Row, int Col), Cell> Data = new Dictionary<(int, int), Cell>();
        internal Range Selected;

        internal Worksheet(Workbook book, string name)
        {
            Book = book;
            Name = name;
            Selected = Cells[1, 1];
            Sort = new Sort(this);
        }

        public string Name { get; set; }
        XlSheetVisibility visible = XlSheetVisibility.xlSheetVisible;

        /// <summary>Hiding the active sheet activates the first visible one, as in Excel.</summary>
        public XlSheetVisibility Visible
        {
            get => visible;
            set
            {
                visible = value;
                if (value != XlSheetVisibility.xlSheetVisible && Book.Active == this)
                    Book.Active = Book.List.FirstOrDefault(s => s.visible == XlSheetVisibility.xlSheetVisible) ?? this;
            }
        }
        public Range Cells => new Range(this, new[] { 1, 1, MaxRow, MaxCol });
        public Range Range => Cells;
        public Range Rows => Cells;
        public Shapes Shapes { get; } = new Shapes();
        public Sort Sort { get; }

        public Range get_Range(object Cell1, object Cell2 = null) => Cells[Cell1, Cell2];

        public void Activate()
        {
            Book.Activate();
            Book.Active = this;
        }

        /// <summary>
        /// Does nothing, unlike Excel, which protects the sheet.
        /// </summary>
        public void Protect(params object[] args) { }

        /// <summary>The cell's value, a formula computed; errors stay Calc.Error objects.</summary>
        internal object Get(int row, int col)
        {
            var cell = Find(row, col);
            if (cell?.Formula == null) return cell?.Value;
            return Calc.Evaluate(this, row, col, cell.Formula) ?? 0.0;
        }

        internal Cell Find(int row, int col) => Data.TryGetValue((row, col), out var cell) ? cell : null;

        internal Cell At(int row, int col)
        {
            if (!Data.TryGetValue((row, col), out var cell)) Data[(row, col)] = cell = new Cell();
            return cell;
        }

        internal void Put(int row, int col, Cell cell)
        {
            if (cell == null) Data.Remove((row, col));
            else Data[(row, col)] = cell;
        }
    }

    public class Shapes
    {
        /// <summary>
        /// Adds no picture and returns null, where Excel returns the new Shape.
        /// </summary>
        public object AddPicture(string Filename, Core.MsoTriState LinkToFile, Core.MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height) => null;
    }

    public class Font
    {
        public object Name { get; set; }
        public object Size { get; set; }
        public object Bold { get; set; }
    }

    public class Border
    {
        public object LineStyle { get; set; }
    }

    public class Borders : Border
    {
        /// <summary>
        /// Each call gives a new Border, so a LineStyle set through it is lost.
        /// </summary>
        public Border this[XlBordersIndex Index] => new Border();
    }

    public class Interior
    {
        readonly Range range;
        internal Interior(Range range) { this.range = range; }

        /// <summary>16777215 (white) where the cell has no fill.</summary>
        public dynamic Color
        {
            get => range.Sheet.Find(range.Row, range.Column)?.Color ?? 16777215.0;
            set { foreach (Range one in range) one.Sheet.At(one.Row, one.Column).Color = Convert.ToDouble(value); }
        }

        public object Pattern
        {
            get => null;
            // Reads as null, and setting any pattern other than xlPatternNone does nothing, unlike
            // Excel.
            set { if (Equals(value, XlPattern.xlPatternNone)) foreach (var cell in range.Existing()) cell.Value.Color = null; }
        }
    }

    public class Range : IEnumerable
    {
        internal readonly Worksheet Sheet;
        // Each area is {first row, first column, last row, last column}.
        internal readonly int[][] Areas;

        internal Range(Worksheet sheet, params int[][] areas) { Sheet = sheet; Areas = areas; }

        int[] A => Areas[0];
        public int Row => A[0];
        public int Column => A[1];
        public Range Cells => this;
        public Interior Interior => new Interior(this);
        /// <summary>
        /// Font, Borders and the other formatting properties live only on this Range object and
        /// never reach the cells, unlike Excel.
        /// </summary>
        public Font Font { get; } = new Font();
        public Borders Borders { get; } = new Borders();
        public object RowHeight { get; set; }
        public object ColumnWidth { get; set; }
        public object HorizontalAlignment { get; set; }
        public object WrapText { get; set; }
        public object Locked { get; set; }
        public object FormulaHidden { get; set; }

        /// <summary>Numbers give the cell at that row and column of this range; text is an address
        /// on the sheet ("A1", "A:F", "8:9", "A1:F2;A3:B3"); two addresses span both.</summary>
        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                if (!(Cell1 is string address))
                {
                    // With one number the column stays the range's first, so Cells[3] is row 3 of
                    // column 1, while Excel counts a single index across the row first.
                    int r = A[0] + Convert.ToInt32(Cell1) - 1, c = A[1] + Convert.ToInt32(Cell2 ?? 1) - 1;
                    return new Range(Sheet, new[] { r, c, r, c });
                }
                var areas = address.Split(';', ',').Select(Parse).ToArray();
                if (Cell2 is string other)
                {
                    var b = Parse(other);
                    areas = new[] { new[] { Math.Min(areas[0][0], b[0]), Math.Min(areas[0][1], b[1]), Math.Max(areas[0][2], b[2]), Math.Max(areas[0][3], b[3]) } };
                }
                return new Range(Sheet, areas);
            }
        }

        static int[] Parse(string address)
        {
            var m = Regex.Match(address.Trim().ToUpperInvariant(), @"^\$?([A-Z]*)\$?(\d*)(?::\$?([A-Z]*)\$?(\d*))?$");
            if (!m.Success) throw new ArgumentException("Неверный адрес: " + address);
            string c1 = m.Groups[1].Value, r1 = m.Groups[2].Value;
            string c2 = m.Groups[3].Success ? m.Groups[3].Value : c1, r2 = m.Groups[4].Success ? m.Groups[4].Value : r1;
            return new[] { r1 == "" ? 1 : int.Parse(r1), c1 == "" ? 1 : Calc.ColumnNumber(c1), r2 == "" ? Worksheet.MaxRow : int.Parse(r2), c2 == "" ? Worksheet.MaxCol : Calc.ColumnNumber(c2) };
        }

        public dynamic Value
        {
            // Only the first cell is read, where Excel returns a two-dimensional array for a
            // larger range.
            get => Calc.Show(Sheet.Get(Row, Column));
            // Text starting with = is kept as text here, while Excel enters it as a formula.
            set { foreach (Range one in this) { var cell = one.Sheet.At(one.Row, one.Column); cell.Value = value is int || value is long || value is float || value is decimal ? Convert.ToDouble(value) : value; cell.Formula = null; } }
        }

        public object FormulaR1C1
        {
            get
            {
                var cell = Sheet.Find(Row, Column);
                return cell?.Formula ?? cell?.Value;
            }
            set { foreach (Range one in this) { var cell = one.Sheet.At(one.Row, one.Column); cell.Formula = (string)value; cell.Value = null; } }
        }

        /// <summary>An A1 formula, kept as R1C1 relative to this range's first cell.</summary>
        public object Formula
        {
            // Gives the stored R1C1 text, where Excel's Formula returns A1 notation.
            get => FormulaR1C1;
            set => FormulaR1C1 = Calc.ToR1C1((string)value, Row, Column);
        }

        internal IEnumerable<KeyValuePair<(int Row, int Col), Cell>> Existing() =>
            Sheet.Data.Where(d => Areas.Any(a => d.Key.Row >= a[0] && d.Key.Row <= a[2] && d.Key.Col >= a[1] && d.Key.Col <= a[3])).ToList();

        public void ClearContents()
        {
            foreach (var cell in Existing()) { cell.Value.Value = null; cell.Value.Formula = null; }
        }

        public void Select()
        {
            Sheet.Selected = this;
        }

        public void Activate() => Select();

        public void Copy() => Sheet.Book.App.Clipboard = this;

        /// <summary>Puts the computed values of the copied range here, from this range's first cell.</summary>
        public object PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone, object SkipBlanks = null, object Transpose = null)
        {
            // Paste, Operation, SkipBlanks and Transpose are ignored, so even xlPasteAll carries
            // no formulas or formats, unlike Excel.
            var source = Sheet.Book.App.Clipboard;
            var values = new List<(int, int, object)>();
            foreach (Range one in source)
                values.Add((Row + one.Row - source.Row, Column + one.Column - source.Column, one.Sheet.Get(one.Row, one.Column)));
            foreach (var (row, col, value) in values)
            {
                var cell = Sheet.At(row, col);
                cell.Value = Calc.Show(value);
                cell.Formula = null;
            }
            return null;
        }

        /// <summary>Repeats this range's cells (values, formulas, fill) over the destination, which
        /// must be larger than this range, as in Excel.</summary>
        public object AutoFill(Range Destination, XlAutoFillType Type = XlAutoFillType.xlFillDefault)
        {
            // Type is ignored and cells are only repeated, while Excel's xlFillDefault continues a
            // series such as 1, 2 with 3, 4.
            if (Destination.A.SequenceEqual(A)) throw new COMException("Ошибка метода AutoFill класса Range");
            int height = A[2] - A[0] + 1, width = A[3] - A[1] + 1;
            var copies = new List<(int, int, Cell)>();
            foreach (Range one in Destination)
            {
                int row = A[0] + ((one.Row - A[0]) % height + height) % height, col = A[1] + ((one.Column - A[1]) % width + width) % width;
                copies.Add((one.Row, one.Column, Sheet.Find(row, col)?.Clone()));
            }
            foreach (var (row, col, cell) in copies) Sheet.Put(row, col, cell);
            return true;
        }

        /// <summary>Moves the cells at and below this range down by its height, in its columns.</summary>
        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            // Shift and CopyOrigin are ignored, so cells always move down.
            int height = A[2] - A[0] + 1;
            Sheet.Data = Sheet.Data.ToDictionary(d => d.Key.Row >= A[0] && d.Key.Col >= A[1] && d.Key.Col <= A[3] ? (d.Key.Row + height, d.Key.Col) : d.Key, d => d.Value);
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var a in Areas)
                for (int row = a[0]; row <= a[2]; row++)
                    for (int col = a[1]; col <= a[3]; col++)
                        yield return new Range(Sheet, new[] { row, col, row, col });
        }
    }

    public class Sort
    {
        readonly Worksheet sheet;
        Range range;
        internal Sort(Worksheet sheet) { this.sheet = sheet; }

        public SortFields SortFields { get; } = new SortFields();
        public XlYesNoGuess Header { get; set; }
        public bool MatchCase { get; set; }
        public XlSortOrientation Orientation { get; set; }
        public XlSortMethod SortMethod { get; set; }

        public void SetRange(Range Rng) => range = Rng;

        /// <summary>Sorts the rows of the set range by the first key's column, ascending:
        /// numbers before text, text ignoring case, empty cells last.</summary>
        public void Apply()
        {
            int[] a = range.Areas[0];
            // Only the first key is used, always ascending; Order, Header and MatchCase are
            // ignored, unlike Excel.
            int key = SortFields.Keys[0].Column;
            var rows = Enumerable.Range(a[0], a[2] - a[0] + 1)
                .Select(row => (Key: sheet.Get(row, key), Cells: Enumerable.Range(a[1], a[3] - a[1] + 1).Select(col => (col, sheet.Find(row, col))).ToList()))
                .OrderBy(r => r.Key == null ? 2 : r.Key is string ? 1 : 0)
                .ThenBy(r => r.Key as double?)
                .ThenBy(r => r.Key as string, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            for (int i = 0; i < rows.Count; i++)
                foreach (var (col, cell) in rows[i].Cells) sheet.Put(a[0] + i, col, cell);
        }
    }

    public class SortFields
    {
        internal readonly List<Range> Keys = new List<Range>();
        public void Clear() => Keys.Clear();
        public object Add(Range Key, XlSortOn SortOn = XlSortOn.xlSortOnValues, object CustomOrder = null, object Order = null, object DataOption = null)
        {
            Keys.Add(Key);
            return null;
        }
    }
}
