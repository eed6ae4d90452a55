/*
 * Builds a notification window that closes itself. The constructor lays a coloured title bar over
 * the message, sizes the window to the wrapped text, and sets up a timer. OnLoad places the window
 * at the bottom-right of the primary screen's working area and starts the timer, and its first
 * tick or a click on either label closes the window. ShowWithoutActivation keeps the window from
 * taking the focus, and Dispose frees the timer together with the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DBL.ToastV2
{
    /// <summary>
    /// A small borderless window in the corner of the screen that closes itself after a few
    /// seconds, or when clicked. It does not take the focus from the window the user works in.
    /// </summary>
    internal class frmToast : Form
    {
        private readonly Timer tmrClose = new Timer();

        public frmToast(string message, string title, ToastType type, bool keepLonger)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            RightToLeft = RightToLeft.Yes;
            BackColor = Color.FromArgb(250, 250, 250);
            Font = new Font("Segoe UI", 10F);
            Padding = new Padding(1);

            Label lblTitle = new Label
            {
                Dock = DockStyle.Top,
                Height = 28,
                Text = title ?? DefaultTitle(type),
                Font = new Font("Segoe UI", 10F, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = TypeColor(type),
                TextAlign = ContentAlignment.MiddleRight,
                Padding = new Padding(8, 0, 8, 0)
            };
            Label lblMessage = new Label
            {
                Dock = DockStyle.Fill,
                Text = message ?? "",
                ForeColor = Color.FromArgb(33, 33, 33),
                TextAlign = ContentAlignment.MiddleRight,
                Padding = new Padding(8, 6, 8, 6)
            };
            Controls.Add(lblMessage);
            // Added last, so it is docked first and takes the top strip; the Fill label gets the
            // space that remains.
            Controls.Add(lblTitle);

            // The window grows with the text: 320 px wide, as high as the wrapped lines need.
            Size text = TextRenderer.MeasureText(lblMessage.Text, lblMessage.Font, new Size(300, 0), TextFormatFlags.WordBreak);
            // Text measured at 40 high gives a client height of 28 + 56 = 84. A text under 32 high
            // gets the minimum, 28 + 48 = 76.
            ClientSize = new Size(320, lblTitle.Height + Math.Max(48, text.Height + 16));

            lblTitle.Click += (s, e) => Close();
            lblMessage.Click += (s, e) => Close();
            // Waits 8 seconds with keepLonger and 3.5 seconds without.
            tmrClose.Interval = keepLonger ? 8000 : 3500;
            // The timer is stopped before Close, so it cannot tick again while the window closes.
            tmrClose.Tick += (s, e) => { tmrClose.Stop(); Close(); };
        }

        protected override bool ShowWithoutActivation => true;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // 12 pixels in from the right and bottom of the working area, which leaves out the
            // taskbar; the size is known because ClientSize was set in the constructor.
            Location = new Point(area.Right - Width - 12, area.Bottom - Height - 12);
            // The countdown starts at load, not at construction, so the full time runs while the
            // toast is on screen.
            tmrClose.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                tmrClose.Dispose();
            base.Dispose(disposing);
        }

        internal static string DefaultTitle(ToastType type)
        {
            switch (type)
            {
                case ToastType.Warning: return "تنبيه";
                case ToastType.Error: return "خطأ";
                case ToastType.Success: return "تمت العملية";
                default: return "معلومة";
            }
        }

        private static Color TypeColor(ToastType type)
        {
            switch (type)
            {
                case ToastType.Warning: return Color.FromArgb(245, 124, 0);
                case ToastType.Error: return Color.FromArgb(211, 47, 47);
                case ToastType.Success: return Color.FromArgb(56, 142, 60);
                default: return Color.FromArgb(25, 118, 210);
            }
        }
    }
}
