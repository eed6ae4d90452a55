/*
 * Zs holds what the ZATCA screen tests share, and ZatcaReportTests checks the report screen.
 * Invoice inserts a posted header for machine 1 with one line and a matching EInvoice row whose
 * ICV equals the number. OpenReport loads the start settings and opens frmReport from the main
 * menu, and Run sets dates and type before generating. Get, Pick, Numbers, Raise and Texts find
 * and drive controls. Boxes and Pump keep the message loop running while the code under test works
 * or shows message boxes. The tests cover listing, counts, filters, re-issued colouring, rebuild
 * enabling and the double-click paths.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZalveRix.GUI;
using ZalveRix.GUI.Zatca;
using static Tests.Screens.Zs;

namespace Tests.Screens
{
    /// <summary>What the ZATCA screens' tests share: stored invoices with their e-invoices, the report
    /// opened from the main window's menu, and the way to reach the forms' controls.</summary>
    static class Zs
    {
        public static string G() => Guid.NewGuid().ToString();

        public static object Sql(TestDb db, string sql, params object[] values) =>
            TestDb.Scalar(db.Db, sql, values.Select((v, i) => new SqlParameter("@p" + i, v)).ToArray());

        /// <summary>A posted header of 2025, machine 1, with one line (2 × 50, 15%), and its e-invoice; the header's id.</summary>
        public static int Invoice(TestDb db, int op, int no, int date, string uuid, bool sent, int? errs, char type = 'S')
        {
            // Only operation, number, date, type and UUID vary. Total and amount are fixed at 100
            // with VAT 15, and MCNO is stored as the text '1'.
            int id = Convert.ToInt32(Sql(db, "INSERT INTO TransactionsTable (Operation_ID, Transaction_No, Transaction_Dates, issyear, MCNO, InvType, Transaction_Total, " +
                "Transaction_Amount, VATLIN, IsPosted, UUID, Tim, VATNAME) VALUES (@p0, @p1, @p2, 2025, '1', @p3, 100, 100, 15, 1, @p4, '10:15:00', N'عميل نقدي'); " +
                "SELECT CAST(SCOPE_IDENTITY() AS int)", op, no, date, type.ToString(), uuid));
            // One line of item A1, quantity 2 at 50, which makes up the header's 100.
            Dbl.Setup.Ln(id, op, 1, "A1", 2, 50);
            // STATUS is the sent flag, UIID the header's UUID and ICV the invoice number; INVHASH
            // and INVOICE are fixed base64 texts. A null errs is sent as DBNull.Value because a
            // SqlParameter whose Value is null counts as not supplied.
            Sql(db, "INSERT INTO EInvoice (ISSYEAR, ISSDAT, MCNO, MOVMNT, INVNO, ICV, UIID, INVHASH, INVOICE, STATUS, INVTYPE, ERRS, WARNING) " +
                    "VALUES (2025, @p0, 1, @p1, @p2, @p2, @p3, 'aGFzaA==', 'PEludm9pY2UvPg==', @p4, @p5, @p6, 0)", date, op, no, uuid, sent, type.ToString(), (object)errs ?? DBNull.Value);
            return id;
        }

        /// <summary>The start's settings, then the report opened from the main window's ZATCA menu.</summary>
        public static frmReport OpenReport(TestDb db, out frmMain main)
        {
            db.Use();
            DBL.AppSetting.Load();
            DBL.VAT.Load();
            // Company 1 is the company the stored headers and reissue rows are checked against.
            DBL.MCSetting.Company_NO = 1;
            ZalveRix.cUserCookie.DatType = 'G';
            main = new frmMain();
            main.Show();
            // Searches the entries of every top-level menu for the report's text, so the test does
            // not depend on which menu holds it; Single fails on none or on duplicates.
            main.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.Cast<ToolStripItem>())
                .Single(i => i.Text == "تقرير الربط مع الزكاه").PerformClick();
            // The report opens as an MDI child of the main window.
            return main.MdiChildren.OfType<frmReport>().Single();
        }

        /// <summary>Dates, type (0 simplified, 1 tax), then "تنفيذ".</summary>
        public static DataGridView Run(frmReport f, int from, int to, int type)
        {
            // The yyyyMMdd integer is split into year (/ 10000), month (/ 100 % 100) and day (%
            // 100).
            Get<ZalveRix.CustomControl.DateControl>(f, "dtFrom").Date = new DateTime(from / 10000, from / 100 % 100, from % 100);
            Get<ZalveRix.CustomControl.DateControl>(f, "dtTo").Date = new DateTime(to / 10000, to / 100 % 100, to % 100);
            Get<ComboBox>(f, "cmbInvType").SelectedIndex = type;
            Get<Button>(f, "btnGenerate").PerformClick();
            // The same grid control is returned on every run, so earlier references still see
            // later results.
            return Get<DataGridView>(f, "dg");
        }

        public static T Get<T>(Control c, string name) where T : Control => (T)c.Controls.Find(name, true).Single();

        /// <summary>
        /// Invoice numbers of the rows now shown, ascending, so filters can be compared independent
        /// of row order.
        /// </summary>
        public static int[] Numbers(DataGridView dg) => dg.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToInt32(r.Cells["INVNO"].Value)).OrderBy(n => n).ToArray();

        /// <summary>
        /// Moving the current cell to the row changes the selection the report's controls react to;
        /// First throws when the number is not listed.
        /// </summary>
        public static void Pick(DataGridView dg, int no) =>
            dg.CurrentCell = dg.Rows.Cast<DataGridViewRow>().First(r => Convert.ToInt32(r.Cells["INVNO"].Value) == no).Cells["INVNO"];

        /// <summary>
        /// Calls a non-public On… method whose single parameter type matches e's runtime type, so
        /// grid events run without mouse input.
        /// </summary>
        public static void Raise(Control c, string on, EventArgs e) =>
            c.GetType().GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });

        /// <summary>
        /// Depth-first texts of a control and all its descendants, the control's own text first.
        /// </summary>
        public static IEnumerable<string> Texts(Control c) => new[] { c.Text }.Concat(c.Controls.Cast<Control>().SelectMany(Texts));

        /// <summary>Runs act; each message box it opens is read (Mono keeps the text in msgbox_text) and closed.</summary>
        public static List<string> Boxes(Action act)
        {
            var seen = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Every modal form open at the tick is read and closed, including ones left from
                // earlier ticks.
                foreach (Form m in Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList())
                {
                    // Mono keeps a message box's text in the private field msgbox_text; modal
                    // forms without it add null.
                    seen.Add(m.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(m) as string);
                    m.Close();
                }
            };
            timer.Start();
            // The timer is stopped even when act throws.
            try { act(); } finally { timer.Stop(); }
            return seen;
        }

        /// <summary>Handles window messages until done, at most a minute.</summary>
        public static void Pump(Func<bool> done)
        {
            // Pumps messages every 20 ms until done holds or a minute passes.
            for (var end = DateTime.Now.AddMinutes(1); !done() && DateTime.Now < end; Thread.Sleep(20))
                Application.DoEvents();
            // Fails the test if the minute ran out before done held.
            Assert.True(done());
        }
    }

    [Collection(TestDb.Collection)]
    public class ZatcaReportTests : IClassFixture<TestDb>
    {
        readonly TestDb db;

        public ZatcaReportTests(TestDb db) { this.db = db; }

        [Fact]
        public void ListsCountsFiltersMarksReissuedAndEnablesRebuild() => Dbl.InvoiceToolsWindowsTests.Sta(() =>
        {
            string reissued = G();
            // Invoices 1–5 fall in March: 1 is accepted, 2 rejected, 3 (operation 7) unsent, 4
            // rejected and already re-issued, and 5 a tax invoice. Invoice 6 falls in April.
            Invoice(db, 3, 1, 20250302, G(), true, 0);
            Invoice(db, 3, 2, 20250303, G(), true, 2);
            Invoice(db, 7, 3, 20250304, G(), false, null);
            int d = Invoice(db, 3, 4, 20250305, reissued, true, 1);
            Invoice(db, 7, 5, 20250306, G(), true, 0, 'T');
            Invoice(db, 3, 6, 20250401, G(), false, null);
            // A completed reissue row for invoice 4's UUID is what marks it as re-issued.
            Sql(db, "INSERT INTO EInvoiceReissue (TransactionID, CompanyNo, OldUUID, NewUUID, ReservedAtUtc, ExpiresAtUtc, CompletedAtUtc) " +
                    "VALUES (@p0, 1, @p1, @p2, GETUTCDATE(), GETUTCDATE(), GETUTCDATE())", d, Guid.Parse(reissued), Guid.NewGuid());

            var f = OpenReport(db, out var main);
            var dg = Run(f, 20250301, 20250331, 0);
            // March simplified invoices: 5 is left out as a tax invoice and 6 by its date.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Numbers(dg));
            // Sent 3 (invoices 1, 2, 4), not sent 1 (invoice 3).
            Assert.Equal(new[] { "3", "1" }, new[] { Get<TextBox>(f, "txtSent").Text, Get<TextBox>(f, "txtNotSent").Text });

            // Only invoice 4 is drawn as re-issued, and the legend says so.
            var legend = f.Controls.OfType<Label>().Single(l => l.Text == "أُعيد إصدارها");
            Assert.True(legend.Visible);
            Color Back(int no)
            {
                // Formatting arguments for column 0 of the invoice's row; raising OnCellFormatting
                // lets the grid's handlers set the back colour.
                var e = new DataGridViewCellFormattingEventArgs(0, dg.Rows.Cast<DataGridViewRow>().First(r => Convert.ToInt32(r.Cells["INVNO"].Value) == no).Index, null, typeof(string), new DataGridViewCellStyle());
                Raise(dg, "OnCellFormatting", e);
                return e.CellStyle.BackColor;
            }
            Assert.Equal(new[] { false, false, false, true }, new[] { 1, 2, 3, 4 }.Select(n => Back(n) == Color.FromArgb(229, 244, 232)));

            // Rebuild: only the sent, rejected, not re-issued invoice 2.
            var rebuild = Get<Button>(f, "button1");
            // Rebuild is enabled only for invoice 2: 1 is accepted, 3 was never sent and 4 is
            // already re-issued.
            Assert.Equal(new[] { false, true, false, false }, new[] { 1, 2, 3, 4 }.Select(n => { Pick(dg, n); return rebuild.Enabled; }));

            var unsent = Get<CheckBox>(f, "ckUnSentOption");
            var rejected = Get<CheckBox>(f, "rejectedOnly");
            unsent.Checked = true;
            // Filters apply to the listed rows without another run.
            Assert.Equal(new[] { 3 }, Numbers(dg));
            // The legend is hidden when no re-issued row is shown.
            Assert.False(legend.Visible);
            rejected.Checked = true;
            // The unsent and rejected boxes exclude each other: ticking one clears the other.
            Assert.False(unsent.Checked);
            // Rejected lists 2 and 4, the sent invoices with errors, re-issued or not.
            Assert.Equal(new[] { 2, 4 }, Numbers(dg));
            unsent.Checked = true;
            Assert.False(rejected.Checked);
            Assert.Equal(new[] { 3 }, Numbers(dg));

            unsent.Checked = false;
            Run(f, 20250301, 20250331, 1);
            // Tax invoices of March: only 5, sent.
            Assert.Equal(new[] { 5 }, Numbers(dg));
            Assert.Equal(new[] { "1", "0" }, new[] { Get<TextBox>(f, "txtSent").Text, Get<TextBox>(f, "txtNotSent").Text });

            // An empty result after rows (no unsent tax invoice, then a period without e-invoices) shows no rows; the next run lists again.
            unsent.Checked = true;
            // No tax invoice is unsent, so the filter empties the grid and rebuild is disabled.
            Assert.Empty(Numbers(dg));
            Assert.False(rebuild.Enabled);
            unsent.Checked = false;
            Assert.Equal(new[] { 5 }, Numbers(dg));
            // A start after the end gives no rows and zero counts.
            Run(f, 20250701, 20250630, 0);
            Assert.Empty(Numbers(dg));
            Assert.Equal(new[] { "0", "0" }, new[] { Get<TextBox>(f, "txtSent").Text, Get<TextBox>(f, "txtNotSent").Text });
            Assert.False(rebuild.Enabled);
            Run(f, 20250301, 20250331, 0);
            // A new run lists the March simplified invoices again.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Numbers(dg));
            main.Dispose();
        });

        [Fact]
        public void DoubleClickShowsMessagesOrOpensTheRejectedInvoice() => Dbl.InvoiceToolsWindowsTests.Sta(() =>
        {
            string u = G();
            // Invoice 11 is rejected with messages; 12 has an unusable UUID; 13 uses operation 31;
            // and 14's header is deleted while its EInvoice row stays.
            Invoice(db, 3, 11, 20250410, u, true, 2);
            Invoice(db, 3, 12, 20250411, "not-a-document-id", true, 1);
            Invoice(db, 31, 13, 20250412, G(), true, 1);
            int lost = Invoice(db, 7, 14, 20250413, G(), true, 1);
            Sql(db, "DELETE FROM TransactionsTable WHERE Transaction_ID = @p0", lost);
            // Two messages of machine 1 for invoice 11 (an E and a W), one for invoice 12, and one
            // for invoice 11 on machine 2, which must not show.
            Sql(db, "INSERT INTO ZatacMessages (ISSYEAR, ISSDAT, MCNO, MOVMNT, INVNO, category, code, message, MType) VALUES " +
                    "(2025, 20250410, 1, 3, 11, 'KSA', 'BR-KSA-37', N'رقم المبنى', 'E'), (2025, 20250410, 1, 3, 11, 'KSA', 'BR-KSA-F-06', N'الحقول', 'W'), " +
                    "(2025, 20250411, 1, 3, 12, 'KSA', 'BR-KSA-40', N'غيرها', 'E'), (2025, 20250410, 2, 3, 11, 'KSA', 'BR-KSA-41', N'آلة أخرى', 'E')");

            var f = OpenReport(db, out var main);
            var dg = Run(f, 20250401, 20250430, 0);
            Pick(dg, 11);
            // In the default mode a double click opens the invoice's ZATCA messages.
            Raise(dg, "OnDoubleClick", EventArgs.Empty);
            using (var msgs = Application.OpenForms.OfType<frmZatcaMessages>().Single())
            {
                Assert.Equal("رسائل هيئة الزكاة للفاتورة", msgs.Text);
                var rows = Get<DataGridView>(msgs, "dg").Rows.Cast<DataGridViewRow>();
                // Only machine 1's two messages for invoice 11 are listed.
                Assert.Equal(new[] { "BR-KSA-37 E", "BR-KSA-F-06 W" }, rows.Select(r => r.Cells["code"].Value + " " + r.Cells["MType"].Value).OrderBy(s => s));
            }

            // In rejected mode the invoice itself opens, read-only, with its header and line.
            Get<CheckBox>(f, "rejectedOnly").Checked = true;
            Pick(dg, 11);
            Raise(dg, "OnDoubleClick", EventArgs.Empty);
            using (var inv = Application.OpenForms.OfType<ZalveRix.GUI.Transactions.frmInvoices>().Single())
            {
                // The window is titled with the operation name and number 11, and shows the UUID
                // and date among its texts.
                Assert.Equal("مبيع نقدي رقم 11", inv.Text);
                Assert.Contains(u, Texts(inv));
                Assert.Contains("2025/04/10", Texts(inv));
                // Every text box in the header panel is read-only, as is the lines grid.
                Assert.True(inv.Controls.OfType<Panel>().Single().Controls.OfType<TextBox>().All(t => t.ReadOnly));
                var line = Get<DataGridView>(inv, "dgLines");
                Assert.True(line.ReadOnly);
                // The line is the item A1 from Invoice, quantity 2 at 50.
                Assert.Equal(new object[] { "A1", "صنف A1", 2m, 50m }, new[] { "Item_Code", "ITMNAME", "Item_qty", "Item_Price" }.Select(c => line.Rows[0].Cells[c].Value).ToArray());
            }

            // Otherwise it says why it cannot.
            var said = Boxes(() => { foreach (int n in new[] { 12, 13, 14 }) { Pick(dg, n); Raise(dg, "OnDoubleClick", EventArgs.Empty); } });
            Assert.Equal(new[] { "معرّف المستند الإلكتروني غير صالح.", "هذا النوع من المستندات لا يفتح من شاشة الفواتير.",
                                 "تعذّر مطابقة المستند المرفوض مع فاتورة واحدة في الشركة الحالية." }, said);
            // None of these double clicks opened an invoice window.
            Assert.Empty(Application.OpenForms.OfType<ZalveRix.GUI.Transactions.frmInvoices>());
            main.Dispose();
        });
    }
}
