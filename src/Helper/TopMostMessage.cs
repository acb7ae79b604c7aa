using System.Drawing;
using System.Windows.Forms;

namespace InstallHelper.Helper
{
    /// <summary>
    /// Show message outhside a form
    /// </summary>
    public static class TopMostMessage
    {
        /// <summary>
        /// Shows the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        /// <param name="buttons">The buttons.</param>
        /// <param name="icon">The icon.</param>
        public static DialogResult Show(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // A 1x1 owner form, placed just beyond the bottom-right corner of the virtual screen
            // so it is off every monitor, lets the box come to the front without a visible
            // application window.
            var tmpForm = new Form();
            tmpForm.Size = new Size(1, 1);
            tmpForm.StartPosition = FormStartPosition.Manual;

            Rectangle rect = SystemInformation.VirtualScreen;
            tmpForm.Location = new Point(rect.Right + 10, rect.Bottom + 10);
            tmpForm.Show();
            tmpForm.Focus();
            tmpForm.BringToFront();
            tmpForm.TopMost = true;

            // Modal to the temporary owner; this blocks until the user closes the box, and only
            // then is the owner disposed.
            DialogResult result = MessageBox.Show(tmpForm, message, title, buttons, icon);

            tmpForm.Dispose();

            return result;
        }
    }
}
