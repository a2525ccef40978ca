/*
 * Switches the application-wide current cursor between wait and default, and shows an exception's
 * message in a modal error box.
 */
using System;
using System.Windows.Forms;
using GRBase.Interfaces;

namespace GRBase.Utils
{
    public class ViewServices : IViewServices
    {
        public void ShowWaitCursor() => Cursor.Current = Cursors.WaitCursor;

        public void ShowDefaultCursor() => Cursor.Current = Cursors.Default;

        public void ShowError(Exception exception) => MessageBox.Show(exception.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
}
