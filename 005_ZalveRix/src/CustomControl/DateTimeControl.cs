using System.Windows.Forms;

namespace ZalveRix.CustomControl
{
    /// <summary>
    /// A date-and-time input. No screen in this program uses one yet; ThemeManager names the type
    /// so that one placed on a screen gets themed.
    /// </summary>
    public class DateTimeControl : UserControl
    {
    }
}
