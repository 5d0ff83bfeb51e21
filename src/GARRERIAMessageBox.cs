/*
 * Static helpers that show a modal WinForms box with an OK button, captioned Error or Information
 * with the matching icon; the tests identify boxes by these captions.
 */
using System.Windows.Forms;

namespace GARRERIA.Base.Utilities
{
    public class GARRERIAMessageBox
    {
        public static void ShowErrorMessage(string text)
        {
            MessageBox.Show(text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowInfoMessage(string text)
        {
            MessageBox.Show(text, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
