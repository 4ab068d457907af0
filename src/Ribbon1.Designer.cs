namespace ZenbeNo
{
    using Microsoft.Office.Tools.Ribbon;
    using System;
    using System.IO.Compression; // Для работы с zip-архивами
    using System.Linq;
    using System.Windows.Forms;
    using Microsoft.Win32; // Для доступа к реестру
    using Excel = Microsoft.Office.Interop.Excel;
    using Microsoft.Office.Interop.Excel;
    





    public partial class Ribbon1 : RibbonBase
    {
        internal RibbonButton BtnBuildSpeka;
        internal RibbonButton btnLoadSpec;
        internal RibbonButton btnClearSpec;
        internal RibbonButton Svodnaya;
        internal RibbonButton AssemblyName;
        internal RibbonButton PanelName;
        internal RibbonButton AddRows;
        internal RibbonButton ImportPrice;
        internal RibbonButton RefreshPrice;
        internal RibbonButton Konfigurator;

        public Ribbon1()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.tab1 = this.Factory.CreateRibbonTab();
            this.tab1.Name = "tab1";
            this.tab1.Label = "ZenbeNo";
            this.group1 = AddGroup("group1", "Спецификация");
            this.BtnBuildSpeka = AddButton(this.group1, "BtnBuildSpeka", "Создать спецификацию", this.BtnBuildSpeka_Click);
            this.btnLoadSpec = AddButton(this.group1, "btnLoadSpec", "Загрузить спецификацию", this.btnLoadSpec_Click);
            this.btnClearSpec = AddButton(this.group1, "btnClearSpec", "Очистить спецификацию", this.btnClearSpec_Click);
            this.Svodnaya = AddButton(this.group1, "Svodnaya", "Сводная спецификация", this.Svodnaya_speka);
            this.group2 = AddGroup("group2", "Разметка");
            this.AssemblyName = AddButton(this.group2, "AssemblyName", "Заголовок продукта", this.AssemblyName_Click);
            this.PanelName = AddButton(this.group2, "PanelName", "Заголовок конфигурации", this.PanelName_Click);
            this.AddRows = AddButton(this.group2, "AddRows", "Вставить строки", this.AddRows_Click);
            this.group3 = AddGroup("group3", "Прайс и количество");
            this.ImportPrice = AddButton(this.group3, "ImportPrice", "Загрузить прайс", this.ImportPrice_Click);
            this.RefreshPrice = AddButton(this.group3, "RefreshPrice", "Обновить количество", this.RefreshPrice_Click);
            this.group4 = AddGroup("group4", "Инструменты");
            this.Konfigurator = AddButton(this.group4, "Konfigurator", "Конфигуратор", this.Konfigurator_Click);
            this.Tabs.Add(this.tab1);
            this.Load += new RibbonUIEventHandler(this.Ribbon1_Load);
        }

        private RibbonGroup AddGroup(string name, string label)
        {
            RibbonGroup group = this.Factory.CreateRibbonGroup();
            group.Name = name;
            group.Label = label;
            this.tab1.Groups.Add(group);
            return group;
        }

        private RibbonButton AddButton(RibbonGroup group, string name, string label, RibbonControlEventHandler click)
        {
            RibbonButton button = this.Factory.CreateRibbonButton();
            button.Name = name;
            button.Label = label;
            button.Click += click;
            group.Items.Add(button);
            return button;
        }

        /// Проверяем документ на соответствие структуре спецификации
        public static bool IsSpecificationStructure() 
        {
            // Для начала получаем доступ к нужным объектам
            Excel.Worksheet specificationSheet = Globals.ThisAddIn.Application.ActiveWorkbook.ActiveSheet;
            // Объявляем количество строк в спецификации
            long lastRow = Border(specificationSheet.Name, 3);            
            // Цикл проходит по строкам, начиная с 3, заканчивая количеством строк спецификации
            for (int i = 3; i <= lastRow; i++) {
                // Проверяем, что не указано количество продуктов в строке
                if (specificationSheet.Range["C" + i].Interior.Color == 682978 && specificationSheet.Range["D" + i].Value == null)
                {
                    new ZenbeNo_SystemMessage("Не указано общее количество продуктов в строке " + i);
                    specificationSheet.Range["D" + i].Select();
                    return false;
                }
                // Проверяем, что не указано количество однотипных конфигураций в строке
                if (specificationSheet.Range["C" + i].Interior.Color == 12566463 && specificationSheet.Range["D" + i].Value == null)
                {
                    new ZenbeNo_SystemMessage("Не указано количество однотипных конфигураций в строке " + i);
                    specificationSheet.Range["D" + i].Select();
                    return false;
                }
            }
            // Проверяем последнюю строку спецификации
            // Если последняя строка является заголовком продукта без артикулов
            if (specificationSheet.Range["C" + lastRow].Interior.Color == 682978)
            {
                new ZenbeNo_SystemMessage("Удалите пустой проукт или проверьте, что количество пустых строк после заголовка продукта равно 1");
                specificationSheet.Range["C" + lastRow].Select();
                return false;
            }
            // Если последняя строка является заголовком конфигурации без артикулов
            if (specificationSheet.Range["C" + lastRow].Interior.Color == 12566463)
            {
                new ZenbeNo_SystemMessage("Удалите пустую конфигурацию или проверьте, что количество пустых строк после заголовка продукта равно 1");
                specificationSheet.Range["C" + lastRow].Select();
                return false;
            }
            // Теперь цикл начинается с седьмой строки и заканчивается последней строкой спецификации
            for (int i = 7; i <= lastRow; i++)
            {
                // Если в столбце B не указан артикул, а строка заполнена и не является заголовком
                if (((specificationSheet.Range["B" + i].Value as string) == "" || specificationSheet.Range["B" + i].Value == null) &&
                    (((specificationSheet.Range["C" + i].Value as string) != "" && specificationSheet.Range["C" + i].Value != null) || specificationSheet.Range["D" + i].Value != null) &&
                    specificationSheet.Range["C" + i].Interior.Color != 682978 &&
                    specificationSheet.Range["C" + i].Interior.Color != 12566463)
                {
                    new ZenbeNo_SystemMessage("В строке " + i + " не указан артикул.");
                    specificationSheet.Range["B" + i].Select();
                    return false;
                }
                // Если в столбце C отсутствует описание
                if (((specificationSheet.Range["C" + i].Value as string) == "" || specificationSheet.Range["C" + i].Value == null) && // Проверяем, что в ячейке ничего не записано и
                    (((specificationSheet.Range["B" + i].Value as string) != "" && specificationSheet.Range["B" + i].Value != null) || specificationSheet.Range["D" + i].Value != null)) // строка заполнена
                {
                    new ZenbeNo_SystemMessage("В строке " + i + " отсутствует описание. Проверьте указанный артикул.");
                    specificationSheet.Range["C" + i].Select();
                    return false;
                }
                // Если в столбце D не указано количество
                if (specificationSheet.Range["D" + i].Value == null && // Проверяем, что в ячейке ничего не записано и
                    (((specificationSheet.Range["B" + i].Value as string) != "" && specificationSheet.Range["B" + i].Value != null) || ((specificationSheet.Range["C" + i].Value as string) != "" && specificationSheet.Range["C" + i].Value != null))) // строка заполнена
                {
                    new ZenbeNo_SystemMessage("В строке " + i + " не указано количество.");
                    specificationSheet.Range["D" + i].Select();
                    return false;
                }
            }
            // Если все проверки успешно пройдены, функция возвращает "true"
            return true;
        }


    }
}
