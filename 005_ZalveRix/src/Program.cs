using System;
using System.Windows.Forms;
using ZalveRix.GUI;

namespace ZalveRix
{
    static class Program
    {
        /// <summary>
        /// The main program: loads the machine's settings, then opens the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
