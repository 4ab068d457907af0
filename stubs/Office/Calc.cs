// Part of the Excel stand-in: computes the R1C1 formulas its cells hold (numbers, "text",
// + - * /, TRUE/FALSE, references with 'Sheet'! or '[Book]Sheet'!, IFERROR, VLOOKUP).
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    internal class Calc
    {
        internal class Error
        {
            public readonly string Code;
            public Error(string code) { Code = code; }
        }

        class Ref
        {
            public Worksheet Sheet;
            public int Row1, Col1, Row2, Col2;
        }

        static readonly Regex Reference = new Regex(@"\G(R(?:\[(-?\d+)\]|(\d+))?)?(C(?:\[(-?\d+)\]|(\d+))?)?");

        readonly string text;
        readonly Worksheet sheet;
        readonly int row, col;
        int pos;

        Calc(string text, Worksheet sheet, int row, int col) { this.text = text; this.sheet = sheet; this.row = row; this.col = col; }

        internal static object Evaluate(Worksheet sheet, int row, int col, string formula)
        {
            var calc = new Calc(formula.TrimStart('='), sheet, row, col);
            try
            {
                var value = calc.Sum();
                // Text left unread after the sum gives #NAME? here, so operators such as ^, & and
                // comparisons fail, while Excel computes them.
                return calc.Peek() == '\0' ? Deref(value) : new Error("#NAME?");
            }
            catch (FormatException) { return new Error("#NAME?"); }
        }

        /// <summary>
        /// Errors come out as their code text, such as "#N/A", whereas Excel interop gives an error
        /// cell's value as an Int32 error number.
        /// </summary>
        internal static object Show(object value) => value is Error e ? e.Code : value;

        internal static int ColumnNumber(string letters) => letters.Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);

        /// <summary>An A1 formula written in the cell at row, col, as R1C1 ($ absolute).</summary>
        internal static string ToR1C1(string formula, int row, int col)
        {
            var parts = formula.Split('"');
            for (int i = 0; i < parts.Length; i += 2)
                parts[i] = Regex.Replace(parts[i], @"(?<![\w\]])(\$?)([A-Z]{1,3})(\$?)(\d+)(?![\w(!])", m =>
                {
                    int r = int.Parse(m.Groups[4].Value), c = ColumnNumber(m.Groups[2].Value);
                    return "R" + (m.Groups[3].Value == "$" ? r.ToString() : r == row ? "" : "[" + (r - row) + "]")
                        + "C" + (m.Groups[1].Value == "$" ? c.ToString() : c == col ? "" : "[" + (c - col) + "]");
                });
            return string.Join("\"", parts);
        }

        char Peek()
        {
            while (pos < text.Length && text[pos] == ' ') pos++;
            return pos < text.Length ? text[pos] : '\0';
        }

        void Expect(char ch)
        {
            if (Peek() != ch) throw new FormatException();
            pos++;
        }

        object Sum() => Chain(Product, '+', '-');

        object Product() => Chain(Unary, '*', '/');

        /// <summary>Operands of one precedence level, computed left to right.</summary>
        object Chain(Func<object> operand, char op1, char op2)
        {
            var value = operand();
            for (char op; (op = Peek()) == op1 || op == op2;)
            {
                pos++;
                value = Arithmetic(value, operand(), op);
            }
            return value;
        }

        object Unary()
        {
            if (Peek() != '-') return Atom();
            pos++;
            return Arithmetic(0.0, Unary(), '-');
        }

        object Atom()
        {
            char ch = Peek();
            if (ch == '(')
            {
                pos++;
                var value = Sum();
                Expect(')');
                return value;
            }
            if (ch == '"')
            {
                var m = Regex.Match(text.Substring(pos), "^\"((?:[^\"]|\"\")*)\"");
                if (!m.Success) throw new FormatException();
                pos += m.Length;
                return m.Groups[1].Value.Replace("\"\"", "\"");
            }
            if (char.IsDigit(ch) || ch == '.')
            {
                var m = Regex.Match(text.Substring(pos), @"^\d*\.?\d+(?:[eE][-+]?\d+)?");
                pos += m.Length;
                return double.Parse(m.Value, CultureInfo.InvariantCulture);
            }
            Worksheet target = sheet;
            if (ch == '\'')
            {
                int end = text.IndexOf("'!", pos + 1, StringComparison.Ordinal);
                if (end < 0) throw new FormatException();
                target = FindSheet(text.Substring(pos + 1, end - pos - 1));
                pos = end + 2;
            }
            else
            {
                int start = pos;
                var word = Regex.Match(text.Substring(pos), @"^[\w.\[\]]+").Value;
                pos += word.Length;
                if (Peek() == '(') return Function(word.ToUpperInvariant());
                if (Peek() == '!')
                {
                    pos++;
                    target = FindSheet(word);
                }
                else if (word.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || word.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
                    return word.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
                else pos = start;
            }
            var first = Cell(target);
            if (Peek() != ':') return first;
            pos++;
            var last = Cell(target);
            return new Ref { Sheet = target, Row1 = Math.Min(first.Row1, last.Row1), Col1 = Math.Min(first.Col1, last.Col1), Row2 = Math.Max(first.Row2, last.Row2), Col2 = Math.Max(first.Col2, last.Col2) };
        }

        Worksheet FindSheet(string name)
        {
            var book = sheet.Book;
            var m = Regex.Match(name, @"^\[(.+)\](.+)$");
            if (m.Success)
            {
                book = sheet.Book.App.Books.FirstOrDefault(b => b.Name == m.Groups[1].Value);
                name = m.Groups[2].Value;
            }
            return book?.List.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>One R1C1 reference: R[n]C[n], RnCn, RC, C[n] (a whole column), R[n] (a whole row).</summary>
        Ref Cell(Worksheet target)
        {
            Peek();
            var m = Reference.Match(text, pos);
            if (m.Length == 0 || pos + m.Length < text.Length && char.IsLetter(text[pos + m.Length])) throw new FormatException();
            pos += m.Length;
            int r = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : row + (m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0);
            int c = m.Groups[6].Success ? int.Parse(m.Groups[6].Value) : col + (m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : 0);
            bool hasRow = m.Groups[1].Success, hasCol = m.Groups[4].Success;
            return new Ref
            {
                Sheet = target,
                Row1 = hasRow ? r : 1, Row2 = hasRow ? r : Worksheet.MaxRow,
                Col1 = hasCol ? c : 1, Col2 = hasCol ? c : Worksheet.MaxCol,
            };
        }

        object Function(string name)
        {
            Expect('(');
            var args = new System.Collections.Generic.List<object>();
            if (Peek() != ')')
            {
                args.Add(Sum());
                while (Peek() == ',') { pos++; args.Add(Sum()); }
            }
            Expect(')');
            if (name == "IFERROR" && args.Count == 2)
                return Deref(args[0]) is Error ? Deref(args[1]) : Deref(args[0]);
            // A fourth argument is parsed but ignored, so the match is always exact, while Excel's
            // VLOOKUP without FALSE there looks for an approximate match.
            if (name == "VLOOKUP" && args.Count >= 3)
                return Lookup(Deref(args[0]), args[1] as Ref, Deref(args[2]));
            // Every other function, including ones Excel knows such as SUM, and IFERROR or VLOOKUP
            // with too few arguments, gives #NAME? here.
            return new Error("#NAME?");
        }

        /// <summary>VLOOKUP with an exact match; text is compared ignoring case.</summary>
        static object Lookup(object key, Ref table, object column)
        {
            if (key is Error) return key;
            // A column index below 1 gives #REF! here, where Excel's VLOOKUP gives #VALUE!.
            if (table?.Sheet == null || !(column is double index) || index < 1 || table.Col1 + (int)index - 1 > table.Col2) return new Error("#REF!");
            if (key == null) return new Error("#N/A");
            var rows = table.Sheet.Data.Keys
                .Where(k => k.Col == table.Col1 && k.Row >= table.Row1 && k.Row <= table.Row2)
                .Select(k => k.Row).OrderBy(r => r);
            foreach (int r in rows)
            {
                var value = table.Sheet.Get(r, table.Col1);
                if (value is string s && key is string k && string.Equals(s, k, StringComparison.CurrentCultureIgnoreCase) || value is double d && key is double n && d == n)
                    return table.Sheet.Get(r, table.Col1 + (int)index - 1);
            }
            return new Error("#N/A");
        }

        /// <summary>The value of a one-cell reference; a larger range as a value is #VALUE!.</summary>
        static object Deref(object value)
        {
            if (!(value is Ref r)) return value;
            if (r.Sheet == null) return new Error("#REF!");
            if (r.Row1 != r.Row2 || r.Col1 != r.Col2) return new Error("#VALUE!");
            return r.Sheet.Get(r.Row1, r.Col1);
        }

        /// <summary>Text that reads as a number counts as that number, as in Excel.</summary>
        static object Arithmetic(object left, object right, char op)
        {
            left = Deref(left);
            right = Deref(right);
            if (left is Error) return left;
            if (right is Error) return right;
            double? a = Number(left), b = Number(right);
            if (a == null || b == null) return new Error("#VALUE!");
            if (op == '/' && b == 0) return new Error("#DIV/0!");
            return op == '+' ? a + b : op == '-' ? a - b : op == '*' ? a * b : a / b;
        }

        static double? Number(object value)
        {
            switch (value)
            {
                case null: return 0;
                case double d: return d;
                case bool b: return b ? 1 : 0;
                case string s when double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out var n)
                    || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out n): return n;
                default: return null;
            }
        }
    }
}
