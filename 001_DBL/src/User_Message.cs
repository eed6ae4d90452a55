using System;
using System.Threading;
using System.Windows.Forms;
using DBL.ToastV2;

namespace DBL
{
    /// <summary>
    /// Shows a message to the user as a toast that closes itself.
    /// </summary>
    public static class User_Message
    {
        /// <summary>
        /// A null title gives the caption of the type. owner, when given, is the window whose
        /// thread shows the toast; otherwise the first open window's. keepLonger keeps the toast
        /// up longer, for messages of several lines. Safe to call from a worker thread: the toast
        /// is always shown on a UI thread.
        /// </summary>
        public static void Show(string message, string title, ToastType type, Form owner = null, bool keepLonger = false)
        {
            Form host = owner;
            if (host == null)
            {
                FormCollection open = Application.OpenForms;
                for (int i = 0; i < open.Count && host == null; i++)
                    if (!(open[i] is frmToast) && open[i].IsHandleCreated && !open[i].IsDisposed)
                        host = open[i];
            }

            Action popup = () => new frmToast(message, title, type, keepLonger).Show();
            if (host != null && host.IsHandleCreated && !host.IsDisposed)
            {
                if (host.InvokeRequired)
                    host.BeginInvoke(popup);
                else
                    popup();
                return;
            }

            // No window to borrow a message loop from: the toast runs its own, on its own thread.
            Thread t = new Thread(() => Application.Run(new frmToast(message, title, type, keepLonger)));
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }
    }
}
