using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ZalveRix.CustomControl
{
    /// <summary>
    /// A date input shown as yyyy/MM/dd in the Gregorian or the Hijri (Umm al-Qura) calendar. The
    /// date itself is always a DateTime, and getDateAsInt gives it as the Gregorian yyyyMMdd the
    /// database stores. Its only child is the text box (ThemeManager relies on that).
    /// </summary>
    public class DateControl : UserControl
    {
        private static readonly UmAlQuraCalendar hijri = new UmAlQuraCalendar();
        private readonly TextBox txtDate = new TextBox();
        private DateTime _date;
        private char _calenderType;

        public DateControl()
        {
            txtDate.Name = "txtDate";
            txtDate.Dock = DockStyle.Right;
            txtDate.Width = 111;
            txtDate.MaxLength = 10;
            txtDate.RightToLeft = RightToLeft.No;
            txtDate.TextAlign = HorizontalAlignment.Center;
            txtDate.KeyPress += (s, e) =>
            {
                if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && e.KeyChar != '/')
                    e.Handled = true;
            };
            txtDate.Leave += (s, e) => ReadText();
            Controls.Add(txtDate);
            Size = new Size(111, 28);
        }

        /// <summary>'H' shows the Hijri calendar; anything else ('G', or '\0' before Set_Calender) the Gregorian.</summary>
        public char CalenderType
        {
            get { return _calenderType; }
            set { _calenderType = value; ShowDate(); }
        }

        public DateTime Date
        {
            get { return _date; }
            set { _date = value; ShowDate(); }
        }

        /// <summary>True while the date shown was set or typed validly; false after an invalid entry.</summary>
        public bool ValidateStatus { get; set; }

        public void Set_Calender(char type)
        {
            CalenderType = type;
        }

        /// <summary>Shows today.</summary>
        public void CurrentDate()
        {
            Date = DateTime.Today;
            ValidateStatus = true;
        }

        /// <summary>The date as the Gregorian yyyyMMdd number, e.g. 20240131.</summary>
        public int getDateAsInt()
        {
            ReadText();
            return _date.Year * 10000 + _date.Month * 100 + _date.Day;
        }

        private bool IsHijri => _calenderType == 'H';

        private void ShowDate()
        {
            if (_date == DateTime.MinValue)
                txtDate.Text = "";
            else if (IsHijri)
                txtDate.Text = _date < hijri.MinSupportedDateTime || _date > hijri.MaxSupportedDateTime ? ""
                    : string.Format("{0:0000}/{1:00}/{2:00}", hijri.GetYear(_date), hijri.GetMonth(_date), hijri.GetDayOfMonth(_date));
            else
                txtDate.Text = string.Format("{0:0000}/{1:00}/{2:00}", _date.Year, _date.Month, _date.Day);
        }

        /// <summary>
        /// Takes a typed date (yyyy/M/d or yyyyMMdd, in the calendar shown). An invalid entry
        /// clears ValidateStatus and puts back the last valid date.
        /// </summary>
        private void ReadText()
        {
            string text = txtDate.Text.Trim();
            if (text == "")
                return;
            string[] parts = text.Length == 8 && text.IndexOf('/') < 0
                ? new[] { text.Substring(0, 4), text.Substring(4, 2), text.Substring(6, 2) }
                : text.Split('/');
            try
            {
                int y = int.Parse(parts[0], CultureInfo.InvariantCulture);
                int m = int.Parse(parts[1], CultureInfo.InvariantCulture);
                int d = int.Parse(parts[2], CultureInfo.InvariantCulture);
                if (parts.Length != 3)
                    throw new FormatException();
                _date = IsHijri ? hijri.ToDateTime(y, m, d, 0, 0, 0, 0) : new DateTime(y, m, d);
                ValidateStatus = true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException || ex is IndexOutOfRangeException)
            {
                ValidateStatus = false;
            }
            ShowDate();
        }
    }
}
