/*
 * Checks the VAT report screen from the menu to its exit. Doc inserts posted headers dated today
 * with their lines. Login and Main start the main window, and the test opens the report through
 * the Reports menu. It then asserts the grid's columns and one row, the five net totals, the
 * highlighted review row and its modal list, the printed PDF's text, the private ReportPeriod and
 * SummLines fields, the CSV export, and the exit. Dialogs are answered by Ui.Modal's timer while
 * the button that opened them is still running. PrintedText waits for the PDF printer's file and
 * reads it with pdftotext.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;
using ZalveRix.GUI;
using static Tests.Screens.Ui;

namespace Tests.Screens
{
    /// <summary>The VAT report (rptVAT) opened from the main window's Reports menu, on today's posted documents.</summary>
    [Collection(TestDb.Collection)]
    public class VatReportTests : IClassFixture<TestDb>
    {
        readonly TestDb db;
        /// <summary>
        /// Today in the yyyyMMdd form the header's date column holds; dividing by 10000 leaves the
        /// four-digit year stored in issyear.
        /// </summary>
        static readonly int Today = int.Parse(DateTime.Today.ToString("yyyyMMdd"));

        public VatReportTests(TestDb db) { this.db = db; db.Use(); }

        /// <summary>A posted document of today (VAT-registered party) with one line per (price, VAT %, VAT profile).</summary>
        void Doc(int op, int no, decimal amount, decimal vat, params (decimal price, decimal vat, int profile)[] lines)
        {
            // VATAMT is stored as amount − vat, so a header of 115 with 15 VAT stores 100. Every
            // party has the same VAT number, which the PDF check below counts once per row.
            int id = Convert.ToInt32(TestDb.Scalar(db.Db, "INSERT INTO TransactionsTable (Operation_ID, Transaction_No, Transaction_Dates, issyear, Transaction_Title, Transaction_Amount, VATLIN, VATAMT, TAX1AMT, ourref, VATNO, VATNAME, IsPosted, SupplierVATRegistered) " +
                $"VALUES ({op}, {no}, {Today}, {Today / 10000}, N'حركة {no}', {amount}, {vat}, {amount - vat}, 0, 'R{no}', '300000000000003', N'طرف {no}', 1, 1); SELECT CAST(SCOPE_IDENTITY() AS int)"));
            // Each tuple becomes a line of quantity 1, so the line's value equals its price.
            foreach (var l in lines)
                new DAL.TransactionsDT().Save(new Entity.TransactionDT { Transaction_ID = id, Operation_ID = op, Item_qty = 1, Item_Price = l.price, VAT = l.vat, VATProfileID = l.profile });
        }

        /// <summary>The text (pdftotext -raw) of the PDF that the PDF printer writes to ~/PDF after since.</summary>
        static string PrintedText(DateTime since)
        {
            // The PDF printer's files are looked for in the PDF folder under the user's home
            // folder.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // Polls every half second for up to a minute, then throws TimeoutException.
            for (var end = DateTime.Now.AddMinutes(1); DateTime.Now < end; System.Threading.Thread.Sleep(500))
            {
                // Takes the newest PDF written at or after since, or null when the folder is
                // missing or holds none.
                var pdf = Directory.Exists(dir) ? new DirectoryInfo(dir).GetFiles("*.pdf").Where(x => x.LastWriteTime >= since).OrderBy(x => x.LastWriteTime).LastOrDefault() : null;
                // A file written less than a second ago may still be growing, so the loop waits
                // for it to settle.
                if (pdf == null || (DateTime.Now - pdf.LastWriteTime).TotalSeconds < 1)
                    continue;
                // -raw keeps the text in content-stream order, the trailing - sends it to standard
                // output, and -q silences messages. The output is decoded as UTF-8 for the Arabic
                // text.
                var psi = new System.Diagnostics.ProcessStartInfo("pdftotext", "-q -raw \"" + pdf.FullName + "\" -") { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = System.Text.Encoding.UTF8 };
                using (var p = System.Diagnostics.Process.Start(psi))
                {
                    // All output is read before WaitForExit so the child process cannot block on a
                    // full pipe.
                    string text = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    // The PDF is deleted so a later call cannot pick it up again.
                    File.Delete(pdf.FullName);
                    return text;
                }
            }
            throw new TimeoutException("no PDF in " + dir);
        }

        /// <summary>
        /// Reads a non-public instance field declared on rptParent by reflection; f must derive
        /// from rptParent.
        /// </summary>
        static object Field(Form f, string name) => typeof(rptParent).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);

        [Fact]
        public void ReportRowsTotalsReviewPrintExportExit()
        {
            Doc(1, 11, 115, 15, (100, 15, 1));                  // purchase, standard rate
            // The sale's gross is 161: the 100 line plus 15% (15) plus the 40 line, with 21 VAT in
            // the header.
            Doc(3, 21, 161, 21, (100, 15, 1), (40, 0, 2));      // sale, standard and zero rate
            Doc(3, 22, 115, 15, (100, 15, 2));                  // sale whose VAT does not fit its category: to review
            Login();
            using (var main = Main())
            {
                Form f = Open(main, "التقارير", "تقرير العمليات الضريبية");
                var dg = Get<DataGridView>(f, "dgVAT");

                // Neither box ticked: nothing runs.
                Click(f, "btnShow");
                // With neither box ticked the grid stays empty and the VAT net box blank.
                Assert.Equal((0, ""), (dg.Rows.Count, Txt(f, "txtVATNet").Text));

                Get<CheckBox>(f, "ckPurchase").Checked = true;
                Get<CheckBox>(f, "ckSales").Checked = true;
                Click(f, "btnShow");
                // Visible columns in display order; hidden ones are left out of the check.
                Assert.Equal(new[] { "الحركة", "الرقم", "المرجع", "التاريخ", "الوصف", "الإجمالي", "خاضع للضريبة", "خاضع 0%", "معفى", "مراجعة ضريبية", "الضريبة", "الرقم الضريبي", "الحســـــاب" },
                    dg.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).Select(c => c.HeaderText));
                // Row 1 is sale 21. Its taxable 100 comes from the 15% line, not from the 140 (161
                // − 21) the header stores in VATAMT. The 0% line gives zero-rated 40, and nothing
                // is exempt or under review.
                Assert.Equal(new[] { "21", "R21", DateTime.Today.ToString("yyyy-MM-dd"), "حركة 21", 161m.ToString("n"), 100m.ToString("n"), 40m.ToString("n"), 0m.ToString("n"), 0m.ToString("n"), 21m.ToString("n"), "300000000000003", "طرف 21" },
                    new[] { "INVNO", "Ref", "ISSDAT", "Transaction_Title", "Transaction_Amount", "VATAMT", "ZEROAMT", "EXEMPTAMT", "VATREVIEWAMT", "VATLIN", "VATNO", "VATNAME" }.Select(c => dg.Rows[1].Cells[c].FormattedValue.ToString()));
                // Sales taxable 100 leaves out sale 22, whose 100 is counted as needing review in
                // the summary lines instead.
                Assert.Equal(new[] { 100m, 0m, 100m, 40m, 21m }.Select(v => v.ToString("n")),
                    new[] { "txtPurchaseNet", "txtNVPurchaseNet", "txtSalesNet", "txtNVSalesNet", "txtVATNet" }.Select(n => Txt(f, n).Text));

                // The row to review is highlighted; the alert button counts it and opens the review list.
                Assert.Equal(new[] { false, false, true }, dg.Rows.Cast<DataGridViewRow>().Select(r => r.DefaultCellStyle.BackColor == Color.LemonChiffon));
                var alert = Get<Button>(f, "btnVATReviewAlert");
                // The alert button is shown with the number of rows to review, here 1.
                Assert.Equal((true, "⚠ مراجعة ضريبية (1)"), (alert.Visible, alert.Text));
                string[] reviewed = null;
                // The timer reads the review dialog's only grid, joining each row's formatted
                // cells with |, then closes it so PerformClick can return.
                Modal(() => alert.PerformClick(), d => { reviewed = d.Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.FormattedValue))).ToArray(); d.Close(); });
                // One review row for sale 22, with its gross 115 and base 100.
                Assert.Equal(new[] { $"مبيع نقدي|22|{DateTime.Today:yyyy-MM-dd}|طرف 22 / حركة 22|{115m:n2}|{100m:n2}" }, reviewed);

                // Print and export get the report's title, period and three summary lines.
                string printed = null;
                // Starts one second before the print so a PDF written right away still passes the
                // LastWriteTime filter.
                DateTime since = DateTime.Now.AddSeconds(-1);
                // The preview's print button: Document.Print() to the printer (the preview may have set its own print controller).
                Modal(() => Click(f, "btnPrint"), d =>
                {
                    if (d is PrintPreviewDialog p)
                    {
                        printed = p.Document.DocumentName;
                        // StandardPrintController prints without the status dialog, so no further
                        // modal window comes up.
                        p.Document.PrintController = new System.Drawing.Printing.StandardPrintController();
                        p.Document.Print();
                    }
                    // Every modal seen is closed, the preview after printing, so the print
                    // button's click can return.
                    d.Close();
                });
                Assert.Equal("تقرير العمليات الضريبية", printed);
                string day = DateTime.Today.ToString("yyyy/MM/dd");

                // The page the PDF printer made holds every text whole: title, period, dates, VAT numbers, summary lines, page number.
                string text = Regex.Replace(PrintedText(since), @"[\s\u200e\u200f\u202a-\u202e]", "");
                Assert.Contains("تقرير", text);
                // The period, printed with slashes, is today to today; the spaces around the dash
                // were stripped above.
                Assert.Contains(day + "-" + day, text);
                // Three ISO dates and three VAT numbers appear, one per row.
                Assert.Equal(3, Regex.Matches(text, DateTime.Today.ToString("yyyy-MM-dd")).Count);
                Assert.Equal(3, Regex.Matches(text, "300000000000003").Count);
                Assert.Contains($"|{0m:n}%:0", text);       // purchases' zero-rated, then sales' zero-rated, then the VAT due and the page number
                Assert.Contains($"|{40m:n}%:0", text);
                // The VAT due 21 ends the text, followed only by non-digits and the page number 1.
                Assert.Matches(Regex.Escape($"{21m:n}:") + @"\D*1\D*$", text);
                // The unstripped period field keeps the spaces around the dash.
                Assert.Equal("الفترة " + day + " - " + day, Field(f, "ReportPeriod"));
                // Three summary lines: purchases, then sales with sale 22's 100 needing review,
                // then the VAT amount.
                Assert.Equal(new[] { $"مشتريات خاضعة للضريبة: {100m:n} | خاضعة 0%: {0m:n} | معفاة: {0m:n} | تحتاج مراجعة: {0m:n}",
                                     $"مبيعات خاضعة للضريبة: {100m:n} | خاضعة 0%: {40m:n} | معفاة: {0m:n} | تحتاج مراجعة: {100m:n}",
                                     $"مبلغ الضريبة   : {21m:n} " },
                    ((IEnumerable)Field(f, "SummLines")).Cast<DBL.Printing.TablePrinting.SummaryLine>().Select(l => l.Line));
                // A unique temp file name, so runs never collide.
                string csv = Path.Combine(Path.GetTempPath(), "vat-" + Guid.NewGuid().ToString("N") + ".csv");
                // Mono's save dialog: the file name box offers the title; then Save.
                Modal(() => Click(f, "btnExport"), d =>
                {
                    // The save dialog's file name combo is found by the name it proposes, the
                    // report title plus .csv, and replaced with the temp path.
                    d.Controls.OfType<ComboBox>().Single(c => c.Text == "تقرير العمليات الضريبية.csv").Text = csv;
                    d.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
                });
                // The export reports the written path in a toast.
                Assert.Contains("تم التصدير إلى " + csv, Toasts());
                string[] lines = File.ReadAllLines(csv);
                File.Delete(csv);
                // One header line plus one line per grid row.
                Assert.Equal(4, lines.Length);
                Assert.StartsWith("الحركة,الرقم,المرجع,التاريخ,", lines[0]);
                // The last line is sale 22, starting with its operation name rather than a number.
                Assert.StartsWith("مبيع نقدي,22,R22,", lines[3]);

                // Neither box ticked after a run: the grid keeps the run's rows.
                Doc(3, 23, 115, 15, (100, 15, 1));
                Get<CheckBox>(f, "ckPurchase").Checked = false;
                Get<CheckBox>(f, "ckSales").Checked = false;
                Click(f, "btnShow");
                Assert.Equal(3, dg.Rows.Count);
                Click(f, "btnExit");
                // Exit closes and disposes the report window.
                Assert.True(f.IsDisposed);
            }
        }
    }
}
