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
        /// Проверяем документ на соответствие структуре спецификации
        public static bool IsSpecificationStructure() 
        {
            // Для начала получаем доступ к нужным объектам
            Excel.Worksheet ValvaniaSheet;
            ValvaniaSheet = Globals.ThisAddIn.Application.ActiveWorkbook.ActiveSheet;
            // Объявляем количество строк в спецификации
            long ValvaniaLastRow;
            ValvaniaLastRow = Border(Convert.ToString(ValvaniaSheet.Name), 3);            
            // Цикл проходит по строкам, начиная с 3, заканчивая количеством строк спецификации
            for (int i = 3; i <= ValvaniaLastRow; i++) {
                // Проверяем, что не указано количество продуктов в строке
                if (ValvaniaSheet.Range["C" + i].Interior.Color == 682978 && ValvaniaSheet.Range["D" + i].Value == null)
                {
                    ZenbeNo_SystemMessage ValvaniaError = new ZenbeNo_SystemMessage("Не указано общее количество продуктов в строке " + i);
                    ValvaniaSheet.Range["D" + i].Select();
                    return false;
                }
                // Проверяем, что не указано количество однотипных конфигураций в строке
                if (ValvaniaSheet.Range["C" + i].Interior.Color == 12566463 && ValvaniaSheet.Range["D" + i].Value == null)
                {
                    ZenbeNo_SystemMessage ValvaniaError = new ZenbeNo_SystemMessage("Не указано количество однотипных конфигураций в строке " + i);
                    ValvaniaSheet.Range["D" + i].Select();
                    return false;
                }
            }
            // Проверяем последнюю строку спецификации
            // Если последняя строка является заголовком продукта без артикулов
            if (ValvaniaSheet.Range["C" + ValvaniaLastRow].Interior.Color == 682978)
            {
                ZenbeNo_SystemMessage ValvaniaError = new ZenbeNo_SystemMessage("Удалите пустой проукт или проверьте, что количество пустых строк после заголовка продукта равно 1");
                ValvaniaSheet.Range["C" + ValvaniaLastRow].Select();
                return false;
            }
            // Если последняя строка является заголовком конфигурации без артикулов
            if (ValvaniaSheet.Range["C" + ValvaniaLastRow].Interior.Color == 12566463)
            {
                ZenbeNo_SystemMessage ValvaniaError = new ZenbeNo_SystemMessage("Удалите пустую конфигурацию или проверьте, что количество пустых строк после заголовка продукта равно 1");
                ValvaniaSheet.Range["C" + ValvaniaLastRow].Select();
                return false;
            }
            // Теперь цикл начинается с седьмой строки и заканчивается последней строкой спецификации
            for (int i = 7; i <= ValvaniaLastRow; i++)
            {
                // Если в столбце B не указан артикул, а строка заполнена и не является заголовком
                if ((ValvaniaSheet.Range["B" + i].Value == "" || ValvaniaSheet.Range["B" + i].Value == null) &&
                    ((ValvaniaSheet.Range["C" + i].Value != "" && ValvaniaSheet.Range["C" + i].Value != null) || ValvaniaSheet.Range["D" + i].Value != null) &&
                    ValvaniaSheet.Range["C" + i].Interior.Color != 682978 &&
                    ValvaniaSheet.Range["C" + i].Interior.Color != 12566463)
                {
                    ZenbeNo_SystemMessage ValvaniaError = new ZenbeNo_SystemMessage("В строке " + i + " не указан артикул.");
                    ValvaniaSheet.Range["B" + i].Select();
                    return false;
                }
                // Если в столбце C отсутствует описание
                if ((ValvaniaSheet.Range["C" + i].Value == "" || ValvaniaSheet.Range["C" + i].Value == null) && // Проверяем, что в ячейке ничего не записано и
                    ((ValvaniaSheet.Range["B" + i].Value != "" && ValvaniaSheet.Range["B" + i].Value != null) || ValvaniaSheet.Range["D" + i].Value != null)) // строка заполнена
                {
                    ZenbeNo_SystemMessage ValvaniaError = new ZenbeNo_SystemMessage("В строке " + i + " отсутствует описание. Проверьте указанный артикул.");
                    ValvaniaSheet.Range["C" + i].Select();
                    return false;
                }
                // Если в столбце D не указано количество
                if (ValvaniaSheet.Range["D" + i].Value == null && // Проверяем, что в ячейке ничего не записано и
                    ((ValvaniaSheet.Range["B" + i].Value != "" && ValvaniaSheet.Range["B" + i].Value != null) || ValvaniaSheet.Range["C" + i].Value != "")) // строка заполнена
                {
                    ZenbeNo_SystemMessage ValvaniaError = new ZenbeNo_SystemMessage("В строке " + i + " не указано количество.");
                    ValvaniaSheet.Range["D" + i].Select();
                    return false;
                }
            }
            // Если все проверки успешно пройдены, функция возвращает "true"
            return true;
        }


    }
}
