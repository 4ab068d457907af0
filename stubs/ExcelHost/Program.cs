// Stand-in for Excel and the VSTO runtime: starts the stand-in Excel with one empty workbook,
// loads the add-in (ThisAddIn, Ribbon1, its Load) and shows one plain window: the ribbon's
// buttons over a grid of the active sheet.
namespace ExcelHost
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;
    using Microsoft.Office.Tools.Ribbon;
    using Excel = Microsoft.Office.Interop.Excel;

    static class Program
    {
        [STAThread]
        static void Main()
        {
            var excel = new Excel.Application();
            excel.Workbooks.Add();
            new ZenbeNo.ThisAddIn(new Microsoft.Office.Tools.Excel.ApplicationFactory(), excel);
            var ribbon = new ZenbeNo.Ribbon1();
            ribbon.RaiseLoad();
            Application.Run(new HostForm(excel, ribbon));
        }
    }

    class HostForm : Form
    {
        readonly Excel.Application excel;
        readonly ComboBox sheets = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, VirtualMode = true, AllowUserToAddRows = false, RowHeadersWidth = 60 };
        Excel.Worksheet sheet;
        bool drawing;

        public HostForm(Excel.Application excel, RibbonBase ribbon)
        {
            this.excel = excel;
            Text = "Excel";
            Size = new Size(1200, 700);
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 160 };
            foreach (var tab in ribbon.Tabs)
            {
                bar.Controls.Add(new Label { Text = tab.Label, AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
                foreach (var group in tab.Groups)
                {
                    var box = new GroupBox { Text = group.Label, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
                    var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, FlowDirection = FlowDirection.TopDown };
                    foreach (var item in group.Items)
                    {
                        var button = new Button { Text = item.Label, Name = item.Name, AutoSize = true };
                        button.Click += (s, e) => Press(item);
                        buttons.Controls.Add(button);
                    }
                    box.Controls.Add(buttons);
                    bar.Controls.Add(box);
                }
            }
            sheets.SelectedIndexChanged += (s, e) =>
            {
                if (!drawing && sheets.SelectedItem is SheetItem chosen) { chosen.Sheet.Activate(); Redraw(); }
            };
            grid.CellValueNeeded += (s, e) => e.Value = Excel.Calc.Show(sheet.Get(e.RowIndex + 1, e.ColumnIndex + 1));
            grid.CellValuePushed += (s, e) =>
            {
                var text = Convert.ToString(e.Value);
                sheet.Cells[e.RowIndex + 1, e.ColumnIndex + 1].Value = text == "" ? null
                    : double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var number) ? number : (object)text;
                grid.Invalidate();
            };
            grid.CellFormatting += (s, e) =>
            {
                if (sheet.Find(e.RowIndex + 1, e.ColumnIndex + 1)?.Color is double color)
                    e.CellStyle.BackColor = ColorTranslator.FromOle((int)color);
            };
            grid.CurrentCellChanged += (s, e) =>
            {
                if (!drawing && grid.CurrentCell != null) sheet.Cells[grid.CurrentCell.RowIndex + 1, grid.CurrentCell.ColumnIndex + 1].Select();
            };
            Controls.Add(grid);
            Controls.Add(sheets);
            Controls.Add(bar);
            Redraw();
        }

        void Press(RibbonButton button)
        {
            try { button.PerformClick(); }
            catch (Exception ex) { MessageBox.Show(ex.ToString(), "Ошибка надстройки"); }
            Redraw();
        }

        /// <summary>Shows the active workbook's active sheet, its current cell, and the open sheets.</summary>
        void Redraw()
        {
            drawing = true;
            sheets.Items.Clear();
            foreach (var book in excel.Workbooks)
                foreach (var ws in book.Worksheets.Where(w => w.Visible == Excel.XlSheetVisibility.xlSheetVisible))
                    sheets.Items.Add(new SheetItem { Sheet = ws });
            var active = excel.ActiveWorkbook?.Active;
            sheets.SelectedItem = sheets.Items.Cast<SheetItem>().FirstOrDefault(i => i.Sheet == active);
            sheet = active;
            grid.Rows.Clear();
            grid.Columns.Clear();
            if (sheet != null)
            {
                // At most 1000 rows are shown, not Excel's 1048576, so cells further down never
                // appear, and the current cell is marked only when it lies within the shown rows
                // and columns.
                int rows = Math.Min(1000, Math.Max(40, sheet.Data.Keys.Select(k => k.Row).DefaultIfEmpty().Max() + 5));
                int cols = Math.Max(10, sheet.Data.Keys.Select(k => k.Col).DefaultIfEmpty().Max() + 2);
                for (int c = 1; c <= cols; c++)
                    grid.Columns.Add("C" + c, ColumnName(c));
                grid.RowCount = rows;
                for (int r = 0; r < rows; r++) grid.Rows[r].HeaderCell.Value = (r + 1).ToString();
                var current = excel.ActiveCell;
                if (current.Row <= rows && current.Column <= cols) grid.CurrentCell = grid[current.Column - 1, current.Row - 1];
            }
            drawing = false;
        }

        static string ColumnName(int c) => c > 26 ? ColumnName((c - 1) / 26) + (char)('A' + (c - 1) % 26) : ((char)('A' + c - 1)).ToString();

        class SheetItem
        {
            public Excel.Worksheet Sheet;
            public override string ToString() => Sheet.Book.Name + " — " + Sheet.Name;
        }
    }
}
