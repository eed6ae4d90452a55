using System;
using System.Drawing;
using System.Windows.Forms;
using ZalveRix.Theme;

namespace ZalveRix.GUI
{
    /// <summary>
    /// Base of the program's windows: right-to-left (controls are placed for it, not mirrored),
    /// themed by ThemeManager when loaded.
    /// </summary>
    public class BaseForm : Form
    {
        public BaseForm()
        {
            RightToLeft = RightToLeft.Yes;
            Font = new Font("Segoe UI", 10F);
        }

        /// <summary>
        /// Themes the window before the Load handlers run, so what they set up stays as they set it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            ThemeManager.Apply(this);
            base.OnLoad(e);
        }
    }
}
