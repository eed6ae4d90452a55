using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace DBL.Tools
{
    /// <summary>
    /// Marks an input that failed a check by tinting it, and takes the mark off again once it
    /// passes, giving the control back the colour it had.
    /// </summary>
    internal static class ControlMark
    {
        private static readonly Color Invalid = Color.MistyRose;
        private static readonly ConditionalWeakTable<Control, object> _before = new ConditionalWeakTable<Control, object>();

        /// <summary>Marks or unmarks c; returns the error count (1 or 0).</summary>
        public static int Set(Control c, bool valid)
        {
            if (valid)
            {
                if (_before.TryGetValue(c, out object color))
                {
                    c.BackColor = (Color)color;
                    _before.Remove(c);
                }
                return 0;
            }
            if (!_before.TryGetValue(c, out _))
                _before.Add(c, c.BackColor);
            c.BackColor = Invalid;
            return 1;
        }
    }
}
