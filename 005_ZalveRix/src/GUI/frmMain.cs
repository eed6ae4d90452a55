using System.Windows.Forms;

namespace ZalveRix.GUI
{
    /// <summary>
    /// Main MDI window; its menu opens each screen as a child.
    /// </summary>
    public class frmMain : Form
    {
        protected MenuStrip mnuMain = new MenuStrip();

        public frmMain()
        {
            Text = "ZalveRix";
            IsMdiContainer = true;
            RightToLeft = RightToLeft.Yes;
            WindowState = FormWindowState.Maximized;
            MainMenuStrip = mnuMain;
            Controls.Add(mnuMain);
        }

        /// <summary>Opens a screen as a child of this window.</summary>
        public void ShowChild(Form frm)
        {
            frm.MdiParent = this;
            frm.Show();
        }
    }
}
