/*
 * Main MDI window. The constructor builds four top menus and fills each through AddEntry with a
 * factory that makes a new screen on each click. It hides any top menu left without entries.
 * ShowChild parents each screen to this window and shows it.
 */
using System;
using System.Windows.Forms;

namespace ZalveRix.GUI
{
    /// <summary>
    /// Main MDI window; its menu opens each screen as a child.
    /// </summary>
    public class frmMain : Form
    {
        protected MenuStrip mnuMain = new MenuStrip();
        protected ToolStripMenuItem mnuAccounts = new ToolStripMenuItem("الحسابات");
        protected ToolStripMenuItem mnuReports = new ToolStripMenuItem("التقارير");
        protected ToolStripMenuItem mnuZatca = new ToolStripMenuItem("الفوترة الإلكترونية");
        protected ToolStripMenuItem mnuSettings = new ToolStripMenuItem("الإعدادات");

        public frmMain()
        {
            Text = "ZalveRix";
            IsMdiContainer = true;
            RightToLeft = RightToLeft.Yes;
            Size = new System.Drawing.Size(1024, 700);
            WindowState = FormWindowState.Maximized;
            MainMenuStrip = mnuMain;
            mnuMain.Items.AddRange(new ToolStripItem[] { mnuAccounts, mnuReports, mnuZatca, mnuSettings });
            Controls.Add(mnuMain);
            // Accounts
            AddEntry(mnuAccounts, "حسابات العملاء", () => new Accounts.frmSimpeAccount(2));
            // The same screen serves both account kinds. The argument matches the menu text: 2 for
            // customers above, 1 for suppliers here.
            AddEntry(mnuAccounts, "حسابات الموردين", () => new Accounts.frmSimpeAccount(1));
            // 'C' and 'D' choose the list frmCarDriverList shows, cars or drivers as the menu
            // texts read.
            AddEntry(mnuAccounts, "السيارات", () => new frmCarDriverList('C'));
            AddEntry(mnuAccounts, "السائقون", () => new frmCarDriverList('D'));

            // Reports
            AddEntry(mnuReports, "تقرير العمليات الضريبية", () => new Reports.VAT.rptVAT());

            // ZATCA
            AddEntry(mnuZatca, "تقرير الربط مع الزكاه", () => new Zatca.frmReport());

            // Settings
            AddEntry(mnuSettings, "التحقق من الفواتير الإلكترونية", () => new Settings.General.frmCheckEInvoice());

            // A top menu stays visible only if at least one entry was added to it above.
            foreach (ToolStripMenuItem m in mnuMain.Items) m.Visible = m.DropDownItems.Count > 0;
            // frmMain derives from Form, not BaseForm, so it applies the theme on its own Load.
            Load += (s, e) => Theme.ThemeManager.Apply(this);
        }

        /// <summary>Adds an entry to a menu that opens the screen the function makes.</summary>
        protected void AddEntry(ToolStripMenuItem menu, string text, Func<Form> screen)
        {
            // The factory is called on every click, so each click opens a new window instead of
            // bringing back an earlier one.
            menu.DropDownItems.Add(text, null, (s, e) => ShowChild(screen()));
        }

        /// <summary>Opens a screen as a child of this window.</summary>
        public void ShowChild(Form frm)
        {
            // MdiParent is set before Show so the screen opens inside this window's client area.
            frm.MdiParent = this;
            frm.Show();
        }
    }
}
