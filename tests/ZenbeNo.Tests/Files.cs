namespace ZenbeNo.Tests
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using NPOI.HSSF.UserModel;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.UserModel;

    /// <summary>Workbooks laid out as the vendor's price list and the break list, as the add-in reads them.</summary>
    static class Files
    {
        public static readonly object[] Valve = { "VV-100", "Кран шаровой DN15", "шт", 100.0 };
        public static readonly object[] Pipe = { "TR-20", "Труба 20 мм", "м", 12.5 };
        public static readonly string Cache = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/AppData/Local/VALVANIA/ZenbeNo/Номенклатура.xls";

        public static string Date(int days) => DateTime.Today.AddDays(days).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

        /// <summary>Sheet "Прайс ДКС": the date in G9, rows 12-15 filled, items from row 16
        /// (article F, name G, unit H, price K). Each item is {article, name, unit, price}.</summary>
        public static void PriceList(string path, string date, params object[][] items)
        {
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("Прайс ДКС");
            Set(sheet, 9, 'G', "Действителен на " + date);
            for (int row = 12; row <= 15; row++) Set(sheet, row, 'A', "Прайс-лист");
            for (int i = 0; i < items.Length; i++)
                for (int j = 0; j < 4; j++) Set(sheet, 16 + i, "FGHK"[j], items[i][j]);
            using (var file = File.Create(path)) book.Write(file);
        }

        /// <summary>"Прайс-лист от date.zip" in the folder, holding "Прайс-лист от date.xls".</summary>
        public static void PriceArchive(string folder, string date, params object[][] items)
        {
            string xls = Path.Combine(Path.GetTempPath(), "Прайс-лист от " + date + ".xls");
            PriceList(xls, date, items);
            using (var zip = ZipFile.Open(Path.Combine(folder, "Прайс-лист от " + date + ".zip"), ZipArchiveMode.Create))
                zip.CreateEntryFromFile(xls, Path.GetFileName(xls));
            File.Delete(xls);
        }

        /// <summary>An .xlsx with the sheet "ControlBreakWB"; each row is {row, article (A), text (B),
        /// count (C)} and, for a header, the fill of C.</summary>
        public static void BreakList(string path, params object[][] rows)
        {
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("ControlBreakWB");
            foreach (var row in rows)
            {
                if (row[1] != null) Set(sheet, (int)row[0], 'A', row[1]);
                Set(sheet, (int)row[0], 'B', row[2]);
                var count = Set(sheet, (int)row[0], 'C', row[3]);
                if (row.Length < 5) continue;
                var style = (XSSFCellStyle)book.CreateCellStyle();
                int rgb = (int)row[4];
                style.SetFillForegroundColor(new XSSFColor(new[] { (byte)rgb, (byte)(rgb >> 8), (byte)(rgb >> 16) }));
                style.FillPattern = FillPattern.SolidForeground;
                count.CellStyle = style;
            }
            using (var file = File.Create(path)) book.Write(file);
        }

        public static ICell Set(ISheet sheet, int row, char column, object value)
        {
            var cell = (sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1)).CreateCell(column - 'A');
            if (value is string text) cell.SetCellValue(text);
            else cell.SetCellValue(Convert.ToDouble(value));
            return cell;
        }
    }
}
