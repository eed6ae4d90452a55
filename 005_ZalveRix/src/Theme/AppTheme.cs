using System.Drawing;

namespace ZalveRix.Theme
{
    /// <summary>
    /// The program's colours and font, which ThemeManager applies to every window.
    /// </summary>
    public static class AppTheme
    {
        /// <summary>Window, panel and group box background.</summary>
        public static Color Primary = Color.FromArgb(236, 239, 243);
        /// <summary>Grid and MDI background.</summary>
        public static Color Surface = Color.FromArgb(250, 250, 252);
        /// <summary>Background of the panels tagged "MAIN".</summary>
        public static Color Container = Color.FromArgb(224, 230, 238);
        /// <summary>Buttons, tab pages, chart legends.</summary>
        public static Color Card = Color.FromArgb(255, 255, 255);
        /// <summary>Text boxes, combo boxes, tool strips.</summary>
        public static Color MutedBack = Color.FromArgb(246, 247, 249);
        /// <summary>A button under the mouse; progress bars.</summary>
        public static Color Accent = Color.FromArgb(205, 225, 248);
        public static Color Text = Color.FromArgb(33, 37, 41);
        public static Color TextMuted = Color.FromArgb(108, 117, 125);
        /// <summary>Grid and chart lines.</summary>
        public static Color Divider = Color.FromArgb(206, 212, 218);
        public static Font AppFont = new Font("Segoe UI", 9F);
    }
}
