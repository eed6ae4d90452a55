/*
 * Lays a DataGridView out as a paged print job and writes a grid to CSV. The constructor wires
 * BeginPrint to take a snapshot of the visible columns in display order and the visible rows, and
 * to reset the cursors nextRow, nextSummary and page. Each PrintPage call then draws one page,
 * moves those cursors on, and sets HasMorePages until both the rows and the summary lines are used
 * up. The snapshot is taken at BeginPrint, so each preview or print pass starts again from the
 * first row. Export is static and shares only VisibleColumns, CellText and the Csv quoting with
 * the print path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace DBL.Printing
{
    /// <summary>
    /// Prints a grid as a report (title, period, the visible columns with their headers on every
    /// page, then the summary lines) and exports a grid to a CSV file.
    /// </summary>
    public class TablePrinting
    {
        /// <summary>One line printed under the table, in its own font.</summary>
        public class SummaryLine
        {
            public string Line { get; set; }
            public Font fnt { get; set; }
        }

        private readonly DataGridView grid;
        private readonly string title;
        private readonly string period;
        private readonly List<SummaryLine> summary;
        private readonly Font cellFont = new Font("Segoe UI", 9F);
        private readonly Font headFont = new Font("Segoe UI", 9F, FontStyle.Bold);
        private readonly Font titleFont = new Font("Segoe UI", 14F, FontStyle.Bold);
        private readonly Font periodFont = new Font("Segoe UI", 10F);
        /// <summary>
        /// Filled by BeginPrint and carried from page to page by PrintPage; nextRow is the index of
        /// the first row not yet printed, and nextSummary is the same for the summary lines.
        /// </summary>
        private List<DataGridViewColumn> columns;
        private List<DataGridViewRow> rows;
        private int nextRow;
        private int nextSummary;
        private int page;

        public PrintDocument Document { get; } = new PrintDocument();

        public TablePrinting(DataGridView grid, string title, string period, List<SummaryLine> summary, bool landscape)
        {
            this.grid = grid;
            this.title = title ?? "";
            this.period = period ?? "";
            this.summary = summary ?? new List<SummaryLine>();
            // A blank title names the job "Report"; " Sales " becomes "Sales".
            Document.DocumentName = this.title.Trim() == "" ? "Report" : this.title.Trim();
            Document.DefaultPageSettings.Landscape = landscape;
            Document.DefaultPageSettings.Margins = new Margins(40, 40, 40, 40);
            Document.BeginPrint += (s, e) =>
            {
                // Read here and not in the constructor, so columns or rows changed after
                // construction are printed; hidden rows and the grid's new-row placeholder are
                // left out.
                columns = VisibleColumns(grid);
                rows = grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow && r.Visible).ToList();
                nextRow = 0;
                nextSummary = 0;
                page = 0;
            };
            Document.PrintPage += PrintPage;
        }

        /// <summary>Shows the print preview, from which the user prints.</summary>
        public void Preview(IWin32Window owner)
        {
            using (PrintPreviewDialog dlg = new PrintPreviewDialog())
            {
                dlg.Document = Document;
                dlg.Width = 900;
                dlg.Height = 700;
                dlg.ShowDialog(owner);
            }
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            RectangleF m = e.MarginBounds;
            // Mono's printers draw text in points whatever the page unit, so a printed page is laid
            // out in points (the margins are in hundredths of an inch); the preview needs no change.
            if (!Document.PrintController.IsPreview)
            {
                g.PageUnit = GraphicsUnit.Point;
                // 100 hundredths of an inch is one inch, or 72 points, so each value is scaled by
                // 0.72; a left margin of 40 becomes 28.8 points.
                m = new RectangleF(m.X * 0.72f, m.Y * 0.72f, m.Width * 0.72f, m.Height * 0.72f);
            }
            bool rtl = grid.RightToLeft == RightToLeft.Yes;
            page++;
            float y = m.Top;
            // True once something is on this page. Page 1 counts as drawn because of its title, so
            // a summary line that does not fit there moves to page 2 rather than overflowing.
            bool drawn = page == 1;

            StringFormat center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };
            StringFormat cell = new StringFormat(StringFormatFlags.NoWrap) { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };
            if (rtl)
                cell.FormatFlags |= StringFormatFlags.DirectionRightToLeft;

            // Title and period appear only on the first page; later pages start straight with the
            // header row.
            if (page == 1)
            {
                g.DrawString(title, titleFont, Brushes.Black, new RectangleF(m.Left, y, m.Width, titleFont.GetHeight(g) + 4), center);
                y += titleFont.GetHeight(g) + 6;
                if (period.Trim() != "")
                {
                    g.DrawString(period, periodFont, Brushes.Black, new RectangleF(m.Left, y, m.Width, periodFont.GetHeight(g) + 4), center);
                    y += periodFont.GetHeight(g) + 6;
                }
                y += 6;
            }

            float footer = cellFont.GetHeight(g) + 6;
            // Rows and summary lines stop above this line, which leaves a band at the foot for the
            // page number.
            float bottom = m.Bottom - footer;
            float rowH = cellFont.GetHeight(g) + 8;

            // Columns share the page width in proportion to their widths on screen; with a
            // right-to-left grid the first column sits at the right edge.
            float total = columns.Sum(c => (float)c.Width);
            // With screen widths of 100 and 300 and a 800-wide printable area, the columns get 200
            // and 600. With no columns the total is 0, and the guard avoids dividing by it.
            float[] widths = columns.Select(c => total > 0 ? c.Width * m.Width / total : 0).ToArray();
            float[] lefts = new float[columns.Count];
            float x = rtl ? m.Right : m.Left;
            for (int i = 0; i < columns.Count; i++)
            {
                // Right to left, with m.Right = 840 and widths 200 and 600, the first column
                // starts at 640 and the second at 40.
                if (rtl) { x -= widths[i]; lefts[i] = x; }
                else { lefts[i] = x; x += widths[i]; }
            }

            // The header row is repeated on every page that still has rows. On page 1 it is drawn
            // even with no rows, so an empty grid still prints its headers.
            if (columns.Count > 0 && (nextRow < rows.Count || page == 1))
            {
                drawn = true;
                for (int i = 0; i < columns.Count; i++)
                {
                    RectangleF r = new RectangleF(lefts[i], y, widths[i], rowH);
                    g.FillRectangle(Brushes.Gainsboro, r);
                    g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
                    DrawCell(g, columns[i].HeaderText, headFont, Inset(r), cell);
                }
                y += rowH;
                // A row is drawn only when it fits whole above bottom; otherwise it waits for the
                // next page and is never split.
                while (nextRow < rows.Count && y + rowH <= bottom)
                {
                    DataGridViewRow row = rows[nextRow++];
                    for (int i = 0; i < columns.Count; i++)
                    {
                        RectangleF r = new RectangleF(lefts[i], y, widths[i], rowH);
                        g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
                        DrawCell(g, CellText(row, columns[i]), cellFont, Inset(r), cell);
                    }
                    y += rowH;
                }
            }

            // Summary lines begin only after the last row, possibly on the same page as that row.
            if (nextRow >= rows.Count)
            {
                y += 10;
                StringFormat line = new StringFormat { Trimming = StringTrimming.EllipsisCharacter };
                if (rtl)
                    line.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                while (nextSummary < summary.Count)
                {
                    SummaryLine s = summary[nextSummary];
                    Font f = s.fnt ?? periodFont;
                    float h = f.GetHeight(g) + 4;
                    // A line that does not fit goes to the next page, unless this page is still empty.
                    if (y + h > bottom && drawn)
                        break;
                    g.DrawString(s.Line ?? "", f, Brushes.Black, new RectangleF(m.Left, y, m.Width, h), line);
                    y += h;
                    nextSummary++;
                    drawn = true;
                }
            }

            // The page number is centred in the footer band that was reserved above.
            g.DrawString("صفحة " + page, cellFont, Brushes.Black, new RectangleF(m.Left, m.Bottom - footer + 4, m.Width, footer), center);
            // Another page is requested while either rows or summary lines remain.
            e.HasMorePages = nextRow < rows.Count || nextSummary < summary.Count;
        }

        private static RectangleF Inset(RectangleF r)
        {
            // Leaves 3 units of padding on each side; the width is clamped at 0 for very narrow
            // columns.
            return new RectangleF(r.X + 3, r.Y, Math.Max(0, r.Width - 6), r.Height);
        }

        /// <summary>Draws the text in the cell, in a smaller font where it is wider than the cell.</summary>
        private static void DrawCell(Graphics g, string text, Font font, RectangleF r, StringFormat format)
        {
            float w = g.MeasureString(text, font, PointF.Empty, format).Width;
            // A cell of zero width keeps the normal font, since scaling by it would give a font
            // size of 0.
            if (w <= r.Width || r.Width <= 0)
            {
                g.DrawString(text, font, Brushes.Black, r, format);
                return;
            }
            // The font shrinks by the ratio of cell width to text width: text 150 wide in a cell
            // 100 wide turns a 9-point font into 6 points.
            using (Font small = new Font(font.FontFamily, font.Size * r.Width / w, font.Style))
                g.DrawString(text, small, Brushes.Black, r, format);
        }

        private static string CellText(DataGridViewRow row, DataGridViewColumn col)
        {
            // FormattedValue gives the text as the grid formats it on screen, not the raw stored
            // value.
            object v = row.Cells[col.Index].FormattedValue;
            return v == null || v is DBNull ? "" : v.ToString();
        }

        private static List<DataGridViewColumn> VisibleColumns(DataGridView grid)
        {
            // Sorting by DisplayIndex follows any column order the user set on screen.
            return grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
        }

        /// <summary>
        /// Writes the visible columns of the grid (headers, then one line per row, as shown) to
        /// path as CSV, in UTF-8 with a byte-order mark so spreadsheets read Arabic text.
        /// </summary>
        public static void Export(DataGridView grid, string path)
        {
            List<DataGridViewColumn> cols = VisibleColumns(grid);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Join(",", cols.Select(c => Csv(c.HeaderText))));
            // Unlike printing, the export also writes rows that are hidden; only the new-row
            // placeholder is skipped.
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (row.IsNewRow)
                    continue;
                sb.AppendLine(string.Join(",", cols.Select(c => Csv(CellText(row, c)))));
            }
            // The true argument makes UTF8Encoding write the byte-order mark.
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
        }

        private static string Csv(string v)
        {
            v = v ?? "";
            // A value holding a comma, quote or line break is quoted and its quotes doubled: 1,5
            // becomes "1,5", and 5" pipe becomes "5"" pipe".
            if (v.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                return "\"" + v.Replace("\"", "\"\"") + "\"";
            return v;
        }
    }
}
