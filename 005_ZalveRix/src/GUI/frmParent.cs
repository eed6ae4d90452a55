using System;
using System.Windows.Forms;

namespace ZalveRix.GUI
{
    /// <summary>
    /// Base of the data-entry windows. Buttons whose Tag is New, Save, Edit, Search or Exit run
    /// FNew, FSave, FEdit, FSearch or FClose through Form_Operation; Form_KeyDown presses the
    /// button that shows the key (F1, F2, ...); Verify_Permission enables New, Save and Edit by the
    /// user's rights on this form.
    /// </summary>
    public class frmParent : BaseForm
    {
        public frmParent()
        {
            RightToLeftLayout = true;
        }

        public virtual void FSave() { }
        public virtual void FSearch() { }
        public virtual void FNew() { }
        public virtual void FEdit() { }

        public virtual void FClose()
        {
            Close();
        }

        /// <summary>Runs the operation named by the Tag of the button pressed.</summary>
        protected void Form_Operation(object sender, EventArgs e)
        {
            switch ((sender as Control)?.Tag?.ToString())
            {
                case "New": FNew(); break;
                case "Save": FSave(); break;
                case "Edit": FEdit(); break;
                case "Search": FSearch(); break;
                case "Exit": FClose(); break;
            }
        }

        /// <summary>
        /// A function key presses the enabled button that shows it as its text (F1 New, F2 Save,
        /// F3 Edit, F4 Cancel, F7 Search on the account card).
        /// </summary>
        protected void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers != Keys.None || e.KeyCode < Keys.F1 || e.KeyCode > Keys.F24)
                return;
            Button b = FindButton(this, x => x.Text.Trim() == e.KeyCode.ToString());
            if (b != null && b.Enabled && b.Visible)
            {
                b.PerformClick();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enables the New, Save and Edit buttons (found by Tag) by the logged-in user's rights on
        /// this form (its Name). A form the user has no rights row for gets none of them.
        /// </summary>
        protected void Verify_Permission()
        {
            Entity.UserRights r = cUserCookie.UserRights?.Find(x => x.FormName == Name);
            Enable(this, r);
        }

        private static void Enable(Control parent, Entity.UserRights r)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is Button)
                {
                    switch (c.Tag?.ToString())
                    {
                        case "New": c.Enabled = r != null && r.AllowNew; break;
                        case "Save": c.Enabled = r != null && r.AllowSave; break;
                        case "Edit": c.Enabled = r != null && r.AllowEdit; break;
                    }
                }
                Enable(c, r);
            }
        }

        private static Button FindButton(Control parent, Predicate<Button> match)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is Button b && match(b))
                    return b;
                Button inner = FindButton(c, match);
                if (inner != null)
                    return inner;
            }
            return null;
        }
    }
}
