namespace ZenbeNo.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using Xunit;
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>The add-in loaded as the host loads it, and a user who clicks its buttons and
    /// answers its dialogs. A price list the user had cached is put back on Dispose.</summary>
    public class Addin : IDisposable
    {
        public readonly Excel.Application Excel = new Excel.Application();
        public readonly Ribbon1 Ribbon;
        /// <summary>The text of every message box shown, confirmations included.</summary>
        public readonly List<string> Messages = new List<string>();
        readonly Queue<object> answers = new Queue<object>();
        readonly HashSet<Form> answered = new HashSet<Form>();

        public Addin()
        {
            if (File.Exists(Files.Cache)) File.Move(Files.Cache, Files.Cache + ".bak");
            Excel.Workbooks.Add();
            new ThisAddIn(new Microsoft.Office.Tools.Excel.ApplicationFactory(), Excel);
            Ribbon = new Ribbon1();
            Ribbon.RaiseLoad();
        }

        public void Dispose()
        {
            File.Delete(Files.Cache);
            if (File.Exists(Files.Cache + ".bak")) File.Move(Files.Cache + ".bak", Files.Cache);
        }

        /// <summary>A typical specification made offline from a cached price list of the items.</summary>
        public Excel.Worksheet Specification(params object[][] items)
        {
            Files.PriceList(Files.Cache, Files.Date(0), items);
            Click("BtnBuildSpeka");
            Messages.Clear();
            return Sheet("Спецификация");
        }

        public Excel.Worksheet Sheet(string name) => Excel.ActiveWorkbook.Worksheets[name];

        public dynamic Value(string address) => ((Excel.Worksheet)Excel.ActiveWorkbook.ActiveSheet).Range[address].Value;

        /// <summary>Clicks the button. Each dialog takes the next answer: text for an input box or a
        /// file dialog (null cancels), DialogResult for a confirmation; other messages get OK.</summary>
        public void Click(string button, params object[] answers)
        {
            foreach (var answer in answers) this.answers.Enqueue(answer);
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) => Answer();
                timer.Start();
                Ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).Single(b => b.Name == button).PerformClick();
            }
            Assert.Empty(this.answers);
        }

        void Answer()
        {
            var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && !answered.Contains(f));
            if (form == null) return;
            answered.Add(form);
            var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (text != null) Messages.Add((string)text.GetValue(form));
            if (text != null && form.Text != "Подтвердите действие")
            {
                form.DialogResult = DialogResult.OK;
                return;
            }
            object answer = answers.Count > 0 ? answers.Dequeue() : null;
            if (text != null)
            {
                form.DialogResult = (DialogResult)(answer ?? DialogResult.No);
                return;
            }
            var controls = All(form).ToList();
            var buttons = controls.OfType<Button>().ToList();
            if (answer == null)
            {
                buttons.First(b => b.Text.Replace("&", "") == "Cancel").PerformClick();
                return;
            }
            var input = (Control)controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown) ?? controls.OfType<TextBox>().First();
            input.Text = (string)answer;
            buttons.First(b => b.Text.Replace("&", "") == "OK" || b.Text.Replace("&", "") == "Open").PerformClick();
        }

        static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }
}
