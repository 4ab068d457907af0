/*
 * Constructing one shows its text at once in a modal message box.
 */
namespace ZenbeNo
{
    using System.Windows.Forms;

    public class ZenbeNo_SystemMessage
    {
        public ZenbeNo_SystemMessage(string message)
        {
            MessageBox.Show(message, "Системное сообщение");
        }
    }
}
