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
        /// thread shows the toast; otherwise an open window's. keepLonger keeps the toast up
        /// longer, for messages of several lines. Safe to call from a worker thread: the toast is
        /// shown on the thread of an open window.
        /// </summary>
        public static void Show(string message, string title, ToastType type, Form owner = null, bool keepLonger = false)
        {
            Form host = owner != null && owner.IsHandleCreated && !owner.IsDisposed ? owner : OpenForm();
            Action popup = () => new frmToast(message, title, type, keepLonger).Show();
            if (host != null)
            {
                if (host.InvokeRequired)
                    host.BeginInvoke(popup);
                else
                    popup();
            }
            else if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                popup();
            }
            else
            {
                // A worker thread and no window anywhere: the toast runs a message loop of its own.
                Thread t = new Thread(() => Application.Run(new frmToast(message, title, type, keepLonger)));
                t.SetApartmentState(ApartmentState.STA);
                t.IsBackground = true;
                t.Start();
            }
        }

        /// <summary>An open window whose thread can show the toast; a toast only when nothing else is open.</summary>
        private static Form OpenForm()
        {
            Form toast = null;
            FormCollection open = Application.OpenForms;
            for (int i = 0; i < open.Count; i++)
            {
                Form f = open[i];
                if (!f.IsHandleCreated || f.IsDisposed)
                    continue;
                if (!(f is frmToast))
                    return f;
                toast = toast ?? f;
            }
            return toast;
        }
    }
}
