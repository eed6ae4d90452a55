using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZalveRix;
using ZalveRix.GUI;

namespace Tests.Screens
{
    /// <summary>Driving the program's windows as a user does: menus, buttons, modal dialogs.</summary>
    static class Ui
    {
        /// <summary>The logged-in user 1 of the fixture database and its settings, as the start loads them.</summary>
        public static void Login()
        {
            DBL.AppSetting.Load();
            cUserCookie.DatType = 'G';
            cUserCookie.UserObj = new DAL.Users().getUser(1);
            cUserCookie.UserRights = new DAL.Users().getRights(1);
        }

        public static frmMain Main()
        {
            var main = new frmMain();
            main.Show();
            Application.DoEvents();
            return main;
        }

        /// <summary>Clicks menu → entry of the main window; gives the window it opened.</summary>
        public static Form Open(frmMain main, string menu, string entry)
        {
            var m = main.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(i => i.Text == menu);
            m.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == entry).PerformClick();
            Application.DoEvents();
            return main.MdiChildren.Last();
        }

        public static T Get<T>(Control f, string name) where T : Control => (T)f.Controls.Find(name, true).Single();

        public static TextBox Txt(Control f, string name) => Get<TextBox>(f, name);

        public static void Click(Control f, string name)
        {
            Get<Button>(f, name).PerformClick();
            Application.DoEvents();
        }

        /// <summary>Runs open, which shows modal windows; each one that comes up is handed to handle, the
        /// newest first (handle must close it). Gives the windows seen.</summary>
        public static List<Form> Modal(Action open, Action<Form> handle)
        {
            var seen = new List<Form>();
            var timer = new Timer { Interval = 150 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !seen.Contains(f)).Reverse().ToList())
                {
                    seen.Add(f);
                    handle(f);
                }
            };
            timer.Start();
            try { open(); }
            finally { timer.Stop(); timer.Dispose(); }
            return seen;
        }

        /// <summary>Picks row `row` of the dialog's grid dgResult and presses its OK button.</summary>
        public static void Pick(Form dialog, int row)
        {
            var dg = Get<DataGridView>(dialog, "dgResult");
            dg.CurrentCell = dg.Rows[row].Cells[0];
            Click(dialog, "btnOK");
        }

        /// <summary>Mono's window context posts to the process's first window thread, which an earlier test's
        /// thread may have been; this one posts to the thread of the given window.</summary>
        public sealed class OnThread : System.Threading.SynchronizationContext
        {
            readonly Control c;
            public OnThread(Control c) { this.c = c; }
            public override void Post(System.Threading.SendOrPostCallback d, object state) => c.BeginInvoke(d, state);
        }

        /// <summary>Texts of the toasts up now, which are then closed.</summary>
        public static List<string> Toasts() => Dbl.InvoiceToolsWindowsTests.Toasts();
    }
}
