/*
 * Themes a form and its whole control tree with colors from AppTheme. Apply suspends the form's
 * layout and hands each control to ApplyInternal, which styles it through StyleControl, recurses
 * into its children and hooks ControlAdded on containers, so controls added later are themed too.
 * Buttons also get hover colors and a FontAwesome icon picked from their Tag or Name, with
 * rendered icons cached by icon, color and size. Two weak tables remember which containers and
 * buttons already have handlers, so applying the theme again adds no duplicate events.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using FontAwesome.Sharp;
using DBL.Icons;
using ZalveRix.CustomControl;

namespace ZalveRix.Theme
{
    // Provides central theming capabilities for the entire application.
    public static class ThemeManager
    {
        // Applies the current theme to a control and all of its children recursively.
        public static void Apply(Control control)
        {
            // Nothing is styled inside the designer, so theme colors are never written into
            // designer-generated code.
            if (control == null || IsDesignMode(control))
                return;

            Form asForm = control as Form;
            if (asForm != null)
            {
                // Only forms are suspended, so the many property changes cause one layout pass
                // instead of one per control.
                asForm.SuspendLayout();
            }

            try
            {
                // Initiate internal theme application to child controls
                ApplyInternal(control);
            }
            finally
            {
                // Runs in finally so the form's layout is resumed even if styling throws;
                // ResumeLayout(false) skips an immediate layout and Refresh then repaints the new
                // colors.
                asForm?.ResumeLayout(false);
                if (asForm != null)
                    asForm.Refresh();
            }
        }

        // Tracks controls and containers whose events are already hooked.
        private static readonly ConditionalWeakTable<Control, object> _hookedControls = new ConditionalWeakTable<Control, object>();
        /// <summary>
        /// Weak keys let disposed controls be collected while still marking containers whose
        /// ControlAdded is already hooked.
        /// </summary>
        private static readonly ConditionalWeakTable<Control, object> _hookedContainers = new ConditionalWeakTable<Control, object>();
        /// <summary>
        /// Computed once when the class is first used, from the current process name.
        /// </summary>
        private static readonly bool _designerProcess = DetectDesignerProcess();

        // Core recursive method maintaining the routing between container types and style methods.
        private static void ApplyInternal(Control c)
        {
            if (c == null)
                return;

            // Hooking before styling means a container is watched even when it has no children
            // yet.
            HookControlAdded(c);

            StyleControl(c);

            // Form + MDI special handling
            if (c is Form form && form.IsMdiContainer)
            {
                // The MDI client is styled directly and not recursed into, since its children are
                // the child forms.
                form.BackColor = AppTheme.Primary;

                foreach (Control child in form.Controls)
                {
                    if (child is MdiClient mdiClient)
                    {
                        mdiClient.BackColor = AppTheme.Surface;
                        StyleControl(mdiClient);
                    }
                    else
                    {
                        ApplyInternal(child);
                    }
                }
            }
            else if (c.HasChildren)
            {
                // A grid's own child controls, such as its scroll bars and editing control, are
                // left unstyled; StyleGrid has already themed the grid itself.
                if (c is DataGridView)
                    return;
                foreach (Control child in c.Controls)
                {
                    ApplyInternal(child);
                }
            }
        }

        // Themes controls that are added to a container later on.
        private static void HookControlAdded(Control control)
        {
            if (control == null)
                return;
            if (control is DataGridView)
                return;
            if (IsDesignMode(control))
                return;

            // Only container kinds are hooked; the MdiClient is excluded even though it is a
            // container.
            if (!(control is ContainerControl ||
                  control is ScrollableControl ||
                  control is TabControl ||
                  control is TabPage ||
                  control is GroupBox ||
                  control is SplitContainer) ||
                  control is MdiClient)
                return;

            if (_hookedContainers.TryGetValue(control, out _))
                return;

            // Each control dropped into the container later goes through the full theming path,
            // including its own children and hooks.
            control.ControlAdded += (s, e) =>
            {
                ApplyInternal(e.Control);
            };

            // Recorded after hooking so the next Apply on the same container returns early above.
            _hookedContainers.Add(control, null);
        }

        // Applies theme colors and relevant configurations to individual controls based on their type.
        private static void StyleControl(Control c)
        {
            // Every control gets the text color first, and the type cases below then add
            // background and extra settings.
            c.ForeColor = AppTheme.Text;

            switch (c)
            {
                case Form _:
                    c.BackColor = AppTheme.Primary;
                    break;

                case MdiClient _:
                    c.BackColor = AppTheme.Surface;
                    break;

                // FlowLayoutPanel, TableLayoutPanel and TabPage derive from Panel, and StatusStrip
                // and MenuStrip derive from ToolStrip, so their cases must stay above the base-type
                // case; the compiler rejects a case that an earlier one already covers.
                case TabPage tab:
                    tab.BackColor = AppTheme.Card;
                    break;

                case FlowLayoutPanel _:
                    c.BackColor = AppTheme.Primary;
                    break;

                case TableLayoutPanel _:
                    c.BackColor = AppTheme.Primary;
                    break;

                case Panel p:
                    // Panels tagged "MAIN" get the container color.
                    p.BackColor = (p.Tag?.ToString() == "MAIN")
                                  ? AppTheme.Container
                                  : AppTheme.Primary;
                    break;

                case GroupBox g:
                    g.ForeColor = AppTheme.Text;
                    g.BackColor = AppTheme.Primary;
                    break;

                // Buttons are routed to StyleButton, which also sets up hover colors and an icon.
                case Button b:
                    StyleButton(b);
                    break;

                case TextBox t:
                    t.BackColor = AppTheme.MutedBack;
                    t.BorderStyle = BorderStyle.FixedSingle;
                    break;

                case ComboBox cb:
                    cb.BackColor = AppTheme.MutedBack;
                    cb.FlatStyle = FlatStyle.Flat;
                    break;

                case DataGridView dg:
                    StyleGrid(dg);
                    break;

                case StatusStrip ss:
                    StyleStatusStrip(ss);
                    break;

                case MenuStrip ms:
                    StyleMenuStrip(ms);
                    break;

                case ToolStrip ts:
                    StyleToolStrip(ts);
                    break;

                // Tab pages are colored here as well as when recursion reaches each page, so pages
                // not yet visited also match.
                case TabControl tc:
                    tc.BackColor = AppTheme.Surface;
                    foreach (TabPage tab in tc.TabPages)
                    {
                        tab.BackColor = AppTheme.Card;
                        tab.ForeColor = AppTheme.Text;
                    }
                    break;

                // Every child of a DateControl is treated as a TextBox and colored as a card.
                case DateControl dc:
                    dc.BackColor = AppTheme.Surface;
                    foreach (TextBox tx in dc.Controls)
                    {
                        tx.BackColor = AppTheme.Card;
                        tx.ForeColor = AppTheme.Text;
                    }
                    break;

                // Every child of a DateTimeControl gets card colors, whatever its type.
                case DateTimeControl dtc:
                    dtc.BackColor = AppTheme.Surface;
                    foreach (Control item in dtc.Controls)
                    {
                        item.BackColor = AppTheme.Card;
                        item.ForeColor = AppTheme.Text;
                    }
                    break;

                // Chart areas and legends are not controls, so they are themed here instead of
                // through recursion.
                case System.Windows.Forms.DataVisualization.Charting.Chart ch:
                    ch.BackColor = AppTheme.Primary;

                    foreach (System.Windows.Forms.DataVisualization.Charting.ChartArea area in ch.ChartAreas)
                    {
                        area.BackColor = AppTheme.Primary;
                        area.AxisX.MajorGrid.LineColor = AppTheme.Divider;
                        area.AxisY.MajorGrid.LineColor = AppTheme.Divider;
                        area.AxisX.LabelStyle.ForeColor = AppTheme.TextMuted;
                        area.AxisY.LabelStyle.ForeColor = AppTheme.TextMuted;
                    }

                    foreach (System.Windows.Forms.DataVisualization.Charting.Legend lg in ch.Legends)
                    {
                        lg.BackColor = AppTheme.Card;
                        lg.ForeColor = AppTheme.Text;
                    }
                    break;

                default:
                    break;
            }
        }

        // Specifically styles a Button, assigning proper colors and FontAwesome icons based on its Name or Tag.
        private static void StyleButton(Button btn)
        {
            // A flat style is needed for BackColor and FlatAppearance to show as set.
            btn.FlatStyle = FlatStyle.Flat;
            btn.FlatAppearance.BorderSize = 1;

            // Initial color
            btn.BackColor = AppTheme.Card;

            // Hook the hover handlers only once per button
            if (!_hookedControls.TryGetValue(btn, out _))
            {
                // Hover switches to the accent color and leaving restores the card color, matching
                // the initial color set above.
                btn.MouseEnter += (s, e) => btn.BackColor = AppTheme.Accent;

                btn.MouseLeave += (s, e) =>
                {
                    btn.BackColor = AppTheme.Card;
                };
                _hookedControls.Add(btn, null);
            }

            // Apply Icon to button based on its Name or Tag!
            ApplyButtonIcon(btn);
        }
        /// <summary>
        /// Picks an icon and color from keywords in the Tag, or in the lowercased Name with "btn"
        /// removed, and places it beside or in place of the text. For example, a button named
        /// "btnSaveOrder" with no Tag gives "saveorder", which matches "save" and gets a green
        /// floppy disk. A Tag, when present, replaces the Name entirely.
        /// </summary>
        private static void ApplyButtonIcon(Button btn)
        {
            // If btn has neither a name nor a tag
            if (string.IsNullOrEmpty(btn.Name) && btn.Tag == null) return;

            // Match on the Tag, or on the name without "btn"
            string btnNameLower = btn.Tag?.ToString().ToLower() ?? btn.Name.ToLower().Replace("btn", "");
            // Checks run in order and the first match wins, so a name containing both "save" and
            // "close" gets the save icon; with no match the button's image is left as it was.
            IconChar icon = IconChar.None;
            Color iconColor = AppTheme.TextMuted;

            // 1. SAVE (Green)
            if (btnNameLower.Contains("save"))
            {
                icon = IconChar.FloppyDisk;
                iconColor = Color.FromArgb(76, 175, 80);
            }
            // 2. EDIT / NEW (Blue/Yellow)
            else if (btnNameLower.Contains("new"))
            {
                icon = IconChar.CirclePlus;
                iconColor = Color.FromArgb(66, 165, 245);
            }
            else if (btnNameLower.Contains("edit"))
            {
                icon = IconChar.PenToSquare;
                iconColor = Color.FromArgb(255, 167, 38);
            }
            // 3. DELETE (Red)
            else if (btnNameLower.Contains("delete") || btnNameLower.Contains("remove"))
            {
                icon = IconChar.Trash;
                iconColor = Color.FromArgb(239, 83, 80);
            }
            // 4. PRINT (Purple)
            else if (btnNameLower.Contains("print") && !btnNameLower.Contains("printvalididity"))
            {
                icon = IconChar.Print;
                iconColor = Color.FromArgb(149, 117, 205);
            }
            // 5. EXIT / CLOSE (Red)
            else if (btnNameLower.Contains("exit") || btnNameLower.Contains("close"))
            {
                icon = IconChar.DoorOpen;
                iconColor = Color.FromArgb(239, 83, 80);
            }
            // 6. SEARCH / FIND (Teal)
            else if (btnNameLower.Contains("search") || btnNameLower.Contains("find"))
            {
                icon = IconChar.MagnifyingGlass;
                iconColor = Color.FromArgb(38, 198, 218);
            }
            // 7. CANCEL (Orange)
            else if (btnNameLower.Contains("cancel"))
            {
                icon = IconChar.Ban;
                iconColor = Color.FromArgb(255, 112, 67);
            }
            // 8. EXPORT (Cyan)
            else if (btnNameLower.Contains("export"))
            {
                icon = IconChar.FileExport;
                iconColor = Color.FromArgb(0, 172, 193);
            }
            // 9. GENERATE / EXECUTE / POST (Success Green)
            else if (btnNameLower.Contains("generate") || btnNameLower.Contains("execute") || btnNameLower.Contains("ok") || btnNameLower.Contains("post"))
            {
                // "ok" is matched as a plain substring, so any name containing those two letters
                // lands here unless an earlier keyword matched.
                icon = IconChar.Play;
                iconColor = Color.FromArgb(102, 187, 106);
            }
            // 10. FILTER / LIST (Info Cyan)
            else if (btnNameLower.Contains("filter") || btnNameLower.Contains("list") || btnNameLower.Contains("lst") || btnNameLower.Contains("lastpurchase"))
            {
                icon = IconChar.Filter;
                iconColor = Color.FromArgb(38, 198, 218);
            }
            // 11. PDF (Red/Orange)
            else if (btnNameLower.Contains("pdf"))
            {
                icon = IconChar.FilePdf;
                iconColor = Color.FromArgb(229, 57, 53);
            }
            // 12. REFRESH (Blue)
            else if (btnNameLower.Contains("refresh"))
            {
                icon = IconChar.ArrowsRotate;
                iconColor = Color.FromArgb(66, 165, 245);
            }
            // 13. NOTE / NOTES (Amber)
            else if (btnNameLower.Contains("note") || btnNameLower.Contains("extnote"))
            {
                icon = IconChar.NoteSticky;
                iconColor = Color.FromArgb(255, 202, 40);
            }
            // 14. REPORT (Deep Purple)
            else if (btnNameLower.Contains("report"))
            {
                icon = IconChar.ClockRotateLeft;
                iconColor = Color.FromArgb(126, 87, 194);
            }
            // 15. PRINT VALIDITY (Barcode)
            else if (btnNameLower.Contains("printvalididity"))
            {
                icon = IconChar.Barcode;
                iconColor = Color.FromArgb(255, 167, 38);
            }
            // 16. LOGIN (Green)
            else if (btnNameLower.Contains("login"))
            {
                icon = IconChar.User;
                iconColor = Color.FromArgb(102, 187, 106);
            }
            // 17. BARCODE (Amber)
            else if (btnNameLower.Contains("barcode"))
            {
                icon = IconChar.Barcode;
                iconColor = Color.FromArgb(255, 167, 38);
            }

            // Apply Icon if found
            if (icon != IconChar.None)
            {
                // The icon is 12 pixels shorter than the button, capped at 20: a 36-pixel button
                // gets 20 and a 28-pixel button gets 16.
                int iconSize = Math.Min(btn.Height - 12, 20);

                // Use a cached icon so each icon, color and size is rendered once
                btn.Image = GetCachedIcon(icon, iconColor, iconSize);

                // A button without text shows the icon centered; otherwise the icon sits before
                // the text.
                if (btn.Text.Trim() == "")
                {
                    btn.ImageAlign = ContentAlignment.MiddleCenter;
                }
                else
                {
                    btn.ImageAlign = ContentAlignment.MiddleRight;
                    btn.TextImageRelation = TextImageRelation.ImageBeforeText;
                    btn.TextAlign = ContentAlignment.MiddleLeft;
                }
            }
        }

        // Rendered icons keyed by icon, color and size.
        private static readonly Dictionary<string, Image> _iconCache = new Dictionary<string, Image>();

        private static Image GetCachedIcon(FontAwesome.Sharp.IconChar icon, Color color, int size)
        {
            // For a green save icon at size 20 the key is "FloppyDisk_-11751600_20", since ToArgb
            // of (255, 76, 175, 80) is a negative int.
            string key = $"{icon}_{color.ToArgb()}_{size}";
            if (_iconCache.TryGetValue(key, out Image cached)) return cached;

            try
            {
                // The same Image instance is handed to every button that asks for the same key.
                DBL.Icons.FontAwesomeTools fontAwesome = new DBL.Icons.FontAwesomeTools();
                Image img = fontAwesome.GetFaIconImageDarkSafe(icon, color, size, null);
                _iconCache[key] = img;
                return img;
            }
            catch
            {
                // A rendering failure is not cached, so the next call with that key tries again;
                // the button's image is set to null.
                return null;
            }
        }

        // Configures appearance specifics for a DataGridView, including header and cell theming.
        private static void StyleGrid(DataGridView g)
        {
            // Without this, the system header style overrides the header colors set below.
            g.EnableHeadersVisualStyles = false;

            g.BackgroundColor = AppTheme.Surface;
            g.GridColor = AppTheme.Divider;
            g.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            g.ColumnHeadersDefaultCellStyle.BackColor = AppTheme.Surface;
            g.ColumnHeadersDefaultCellStyle.ForeColor = AppTheme.Text;

            g.DefaultCellStyle.BackColor = AppTheme.Surface;
            g.DefaultCellStyle.ForeColor = AppTheme.Text;
            // The selection is the surface color darkened by 20 percent, so it stays close to the
            // row color.
            g.DefaultCellStyle.SelectionBackColor = DarkenColor(AppTheme.Surface, 0.20f);
            // Headers use the app font one point smaller, in bold.
            g.ColumnHeadersDefaultCellStyle.Font = new Font(AppTheme.AppFont.FontFamily, AppTheme.AppFont.Size - 1, FontStyle.Bold);
        }

        // Darkens a given color by a certain percentage.
        public static Color DarkenColor(Color color, float percent)
        {
            // Each RGB channel is scaled by 1 - percent and truncated, alpha untouched: 20 percent
            // on (200, 100, 50) gives (160, 80, 40). Values of percent outside 0 to 1 give
            // channels outside 0 to 255, and FromArgb throws.
            float factor = 1 - percent;

            return Color.FromArgb(
                color.A,
                (int)(color.R * factor),
                (int)(color.G * factor),
                (int)(color.B * factor)
            );
        }

        public static bool IsDesignMode(Control c)
        {
            // Checks the license usage mode, then whether any parent's Site is in design mode, and
            // finally falls back to the cached process name test.
            if (c == null) return false;

            // primary
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return true;

            // secondary
            for (Control x = c; x != null; x = x.Parent)
            {
                // Errors from reading a Site are swallowed so the walk can go on to the next
                // parent.
                try
                {
                    if (x.Site != null && x.Site.DesignMode)
                        return true;
                }
                catch { }
            }

            // The process check also covers out-of-process designers, where the checks above can
            // report run time.
            return _designerProcess;
        }

        private static bool DetectDesignerProcess()
        {
            try
            {
                // Compares against known designer host process names; any failure to read the
                // process counts as not a designer.
                string name = System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToLowerInvariant();

                return name == "devenv"
                       || name.Contains("designtoolsserver")
                       || name.Contains("xdesproc")
                       || name == "blend";
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only top-level items in Items are visited, so items in drop-down menus keep their own
        /// colors.
        /// </summary>
        private static void StyleStatusStrip(StatusStrip s)
        {
            if (s == null)
                return;

            // Base StatusStrip
            s.BackColor = AppTheme.MutedBack;
            s.ForeColor = AppTheme.Text;

            foreach (ToolStripItem item in s.Items)
            {
                item.ForeColor = AppTheme.Text;
                // Progress bars use the accent color for the bar on the muted background.
                if (item is ToolStripProgressBar pb)
                {
                    pb.BackColor = AppTheme.MutedBack;
                    pb.ForeColor = AppTheme.Accent;
                }
            }
        }

        private static void StyleToolStrip(ToolStrip s)
        {
            if (s == null)
                return;

            // Base ToolStrip
            s.BackColor = AppTheme.MutedBack;
            s.ForeColor = AppTheme.Text;

            foreach (ToolStripItem item in s.Items)
            {
                item.ForeColor = AppTheme.Text;
                if (item is ToolStripProgressBar pb)
                {
                    pb.BackColor = AppTheme.MutedBack;
                    pb.ForeColor = AppTheme.Accent;
                }
            }
        }

        private static void StyleMenuStrip(MenuStrip s)
        {
            if (s == null)
                return;

            // Base MenuStrip
            s.BackColor = AppTheme.MutedBack;
            s.ForeColor = AppTheme.Text;

            foreach (ToolStripItem item in s.Items)
            {
                item.ForeColor = AppTheme.Text;
                if (item is ToolStripProgressBar pb)
                {
                    pb.BackColor = AppTheme.MutedBack;
                    pb.ForeColor = AppTheme.Accent;
                }
            }
        }
    }
}
