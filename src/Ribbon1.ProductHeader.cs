/*
 * Writes a product header row on the "Спецификация" sheet when a ribbon button is clicked. The
 * target row comes from the row Border returns for column 3 and the fill colour of column C around
 * it. A result of 5 gives row 3. An existing header (fill 682978) at that row, or two rows above a
 * row filled 12566463, is overwritten after a Yes/No prompt. Otherwise a row filled 12566463 is
 * replaced after a prompt, and in the remaining case the header goes two rows below. The user then
 * enters a name and a whole-number count, which are written to columns C and D with header
 * formatting.
 */
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Tools.Excel;
using System;
using System.IO.Compression;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.Remoting.Contexts;
using Microsoft.VisualBasic;
using System.Runtime.Remoting.Messaging;

namespace ZenbeNo
{
	public partial class Ribbon1
	{
		private void AssemblyName_Click(object sender, RibbonControlEventArgs e)
		{
			// Screen updating stays off for the whole run, so every early return below switches it
			// back on first.
			Globals.ThisAddIn.Application.ScreenUpdating = false;
			// Both the book check and the sheet name must pass; otherwise only the message in the
			// else branch is produced.
			if (BookIsSigned() && Globals.ThisAddIn.Application.ActiveWorkbook.ActiveSheet.Name == "Спецификация")
			{
				Excel.Worksheet xlFileSheet = Globals.ThisAddIn.Application.ActiveWorkbook.ActiveSheet;
				if (xlFileSheet.Name == "Спецификация")
				{
					// Row 3 is the row used when Border returns 5. If Border returns 12 and C12
					// has neither checked fill, the final branch moves the header to row 14.
					long Num_line = 3;
                    if(Border(xlFileSheet.Name, 3)==5)
                    {
						Num_line = 3;
                    }
					else if (Border(xlFileSheet.Name, 3) != 5 && xlFileSheet.get_Range("C" + Border(xlFileSheet.Name, 3)).Interior.Color == 682978)
					{
						if (MessageBox.Show("Заголовок продукта уже существует, текущее действие внесет в него изменения. Вы хотите продолжить?",
						"Подтвердите действие", MessageBoxButtons.YesNo) == DialogResult.Yes)
						{ Num_line = Border(xlFileSheet.Name, 3); }
						else
						{ Globals.ThisAddIn.Application.ScreenUpdating = true; return; }
					}
					else if (Border(xlFileSheet.Name, 3) != 5 && xlFileSheet.get_Range("C" + Border(xlFileSheet.Name, 3)).Interior.Color == 12566463 && xlFileSheet.get_Range("C" + (Border(xlFileSheet.Name, 3) - 2)).Interior.Color != 682978)
					{ 
						if (MessageBox.Show("Заголовок продукта будет вставлен вместо заголовка пустой конфигурации. Вы хотите продолжить?",
						"Подтвердите действие", MessageBoxButtons.YesNo) == DialogResult.Yes)
						{ Num_line = Border(xlFileSheet.Name, 3); }
						else
						{ Globals.ThisAddIn.Application.ScreenUpdating = true; return; }
					}
					else if  (Border(xlFileSheet.Name, 3) != 5 && xlFileSheet.get_Range("C" + Border(xlFileSheet.Name, 3)).Interior.Color == 12566463 && xlFileSheet.get_Range("C" + (Border(xlFileSheet.Name, 3) - 2)).Interior.Color == 682978)
						{ 
						// Here the header is looked for two rows above the border row.
						if (MessageBox.Show("Заголовок продукта уже существует, текущее действие внесет в него изменения. Вы хотите продолжить?",
						"Подтвердите действие", MessageBoxButtons.YesNo) == DialogResult.Yes)
						{ Num_line = Border(xlFileSheet.Name, 3)-2; }
						else
						{ Globals.ThisAddIn.Application.ScreenUpdating = true; return; }
					}
					else
					{ Num_line = Border(xlFileSheet.Name, 3)+2; }
				
				// An empty name, which is also what cancelling the input box gives, ends the
				// method without writing anything.
				String Product_name = Microsoft.VisualBasic.Interaction.InputBox("Введите наименование продукта", "Типовая спецификация, ввод данных", "", -1, -1);
                if (Product_name != "")
                {
					String Product_count = Microsoft.VisualBasic.Interaction.InputBox("Введите количество однотипных продуктов", "Типовая спецификация, ввод данных", "", -1, -1);
					// The count must parse as an int, but column D receives the text as typed.
					if (Product_count == "" || !int.TryParse(Product_count, out _))
					{
						ZenbeNo_SystemMessage VALVANIAMessage = new ZenbeNo_SystemMessage("Необходимо ввести целое число");
						MessageBox.Show("Необходимо ввести целое число",
						 "Системное сообщение");
					}
					else
					{
						// Cells are written only after both inputs are valid, so a cancelled or
						// rejected entry leaves the sheet unchanged.
						xlFileSheet.get_Range("C" + Num_line, "D" + Num_line).Interior.Color = 682978;
						xlFileSheet.get_Range("C" + Num_line, "D" + Num_line).Font.Bold = true;
						xlFileSheet.get_Range("C" + Num_line, "D" + Num_line).Font.Size = 14;
						xlFileSheet.get_Range("C" + Num_line).Value = Product_name;
						xlFileSheet.get_Range("C" + Num_line).HorizontalAlignment = Excel.Constants.xlCenter;
						// Setting RowHeight through a single cell changes the height of the whole
						// row.
						xlFileSheet.get_Range("C" + Num_line).RowHeight = 18.75;
						xlFileSheet.get_Range("D" + Num_line).Value = Product_count;
						xlFileSheet.get_Range("D" + Num_line).HorizontalAlignment = Excel.Constants.xlCenter;
					}

				}
				
				}
			}
			else
			{
				ZenbeNo_SystemMessage VALVANIAMessage = new ZenbeNo_SystemMessage("Функция доступна в книге с разметкой, соответствующей типовой спецификации, на листе \"Спецификация\" ");
				

			}
			// Restores screen updating on every path that did not already return.
			Globals.ThisAddIn.Application.ScreenUpdating = true;

		}
	}
}
