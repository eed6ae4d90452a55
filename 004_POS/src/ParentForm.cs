using System.Windows.Forms;

namespace POS
{
    /// <summary>
    /// Base of the POS windows: they open in the middle of the screen.
    /// </summary>
    public class ParentForm : Form
    {
        public ParentForm()
        {
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
