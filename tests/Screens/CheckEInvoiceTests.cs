/*
 * Runs the e-invoice check screen `frmCheckEInvoice` from the main window's Settings menu, on the
 * state a start loads: the company, VAT, a PC id and a program folder holding the onboarding
 * certificate. `Run` presses the run button and answers the count question through `Ui.Modal`. The
 * check then works in the background, reporting progress and completion through the
 * synchronization context. When it ends, the manual-update button is shown and the grid is filled.
 * One test fails the settings check, so no question is asked; the other checks two invoices and
 * opens one of them in `frmEInvoice`.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DBL.ZATCA;
using Tests.Dbl;
using Xunit;
using ZalveRix;
using ZalveRix.GUI;
using ZalveRix.GUI.Settings.General;
using ZATCA.Zalverix;

namespace Tests.Screens
{
    /// <summary>
    /// The e-invoice check (Settings menu of the main window) against the ZATCA stand-in, on the
    /// state a start loads: company, VAT, settings, program folder with the onboarding certificate.
    /// </summary>
    [Collection(TestDb.Collection)]
    public class CheckEInvoiceTests : IClassFixture<TestDb>, IDisposable
    {
        /// <summary>
        /// A per-test program folder, deleted in `Dispose`.
        /// </summary>
        readonly string app = Setup.AppPath();
        readonly TestDb db;

        public CheckEInvoiceTests(TestDb db)
        {
            this.db = db;
            db.Use();
            Ui.Login();
            DBL.VAT.Load();
            cUserCookie.PCID = "PC01";
            cUserCookie.componyInfo = new DAL.Settings().getCompany(1);
            Cookies.AppPath = cCookies.AppPath = app;
            Cookies.CompInfo = cUserCookie.componyInfo;
            Cookies.VATOBJ = DBL.VAT.VATOBJ;
            // The API choice and the CCSID are cleared so each test starts with no compliance
            // credentials, which the check must then obtain itself.
            cCookies.ZatcaAPI = 0;
            cCookies.CCSID = null;
        }

        public void Dispose() => Directory.Delete(app, true);

        static frmCheckEInvoice Open(frmMain main) => (frmCheckEInvoice)Ui.Open(main, "الإعدادات", "التحقق من الفواتير الإلكترونية");

        /// <summary>Presses "تنفيذ", answering the count it asks about (Yes unless told); gives the question (null: none).</summary>
        static string Run(frmCheckEInvoice f, DialogResult answer = DialogResult.Yes)
        {
            string text = null;
            // Returns null when the click shows no message box, because the modal handler never
            // runs.
            Ui.Modal(() => Ui.Click(f, "btnShow"), m =>
            {
                // Mono's message box keeps its text in msgbox_text.
                text = m.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(m) as string;
                // Mono's window context posts a worker's progress and completion to the first window thread
                // of the process (the program has one, the tests several): here they come back to this one.
                System.Threading.SynchronizationContext.SetSynchronizationContext(new Ui.OnThread(f));
                // The answer closes the box; with No the check does not go ahead.
                m.DialogResult = answer;
            });
            return text;
        }

        [Fact]
        public void BadSetupListsTheErrorsInRedAndSendsNothing()
        {
            Cookies.CompInfo = new Entity.ComponyInfo { RegisterNo = "12345" };
            // A five-digit register number and the `...004` VAT number fail the settings check.
            Cookies.VATOBJ = new Entity.VAT { VATNO = "300000000000004" };
            InvoiceToolsWindowsTests.Sta(() =>
            {
                using (var main = Ui.Main())
                {
                    var f = Open(main);
                    // The settings check fails before any count is asked for.
                    Assert.Null(Run(f));
                    var labels = Ui.Get<FlowLayoutPanel>(f, "pnlZATCASetting").Controls.Cast<Label>().ToList();
                    Assert.Equal(new[] { "الرجاء التحقق من السجل التجاري", "الرجاء التحقق من إدخال رقم ضريبي صحيحح" }, labels.Select(l => l.Text));
                    Assert.All(labels, l => Assert.Equal(System.Drawing.Color.DarkRed, l.ForeColor));
                    Assert.Equal(0, Ui.Get<ProgressBar>(f, "progressBar1").Value);
                    // The progress bar and the manual-update button stay untouched because nothing
                    // was sent.
                    Assert.False(Ui.Get<Button>(f, "btnManulUpdate").Visible);
                }
            });
        }

        [Fact]
        public void ChecksTheTickedInvoicesAndShowsOne()
        {
            // Invoices for operations 3, 7 and 4. Only the first two are ticked below, which is
            // why the count is 2.
            int a = Setup.Hd(db, 3, 501, amount: 20), b = Setup.Hd(db, 7, 502, amount: 10), c = Setup.Hd(db, 4, 503, amount: 5);
            Setup.Ln(a, 3, 1, "1001", 2, 10);
            Setup.Ln(b, 7, 2, "1002", 1, 10);
            Setup.Ln(c, 4, 1, "1001", 1, 5);
            InvoiceToolsWindowsTests.Sta(() =>
            {
                using (var main = Ui.Main())
                {
                    var f = Open(main);
                    // Each date control keeps its text in an inner `txtDate` box, which sets the
                    // March range.
                    Ui.Get<TextBox>(Ui.Get<Control>(f, "dtFrom"), "txtDate").Text = "2025/03/01";
                    Ui.Get<TextBox>(Ui.Get<Control>(f, "dtTo"), "txtDate").Text = "2025/03/31";
                    Assert.Equal("يوجد عدد 0", Run(f, DialogResult.No));     // no operation ticked: no invoice
                    Ui.Get<CheckBox>(f, "checkBox1").Checked = true;   // cash sale (3)
                    Ui.Get<CheckBox>(f, "checkBox2").Checked = true;   // credit sale (7)
                    Assert.Equal("يوجد عدد 2", Run(f));
                    var show = Ui.Get<Button>(f, "btnShow");
                    Assert.False(show.Enabled);                          // no second run while this one works

                    var manual = Ui.Get<Button>(f, "btnManulUpdate");
                    var until = DateTime.Now.AddSeconds(60);
                    // Waits up to 60 seconds, pumping messages so the posted progress and
                    // completion can run. Showing the manual-update button marks the end.
                    while (!manual.Visible && DateTime.Now < until) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                    Assert.True(manual.Visible);
                    Assert.True(show.Enabled);
                    var grid = Ui.Get<DataGridView>(f, "dgResult");
                    Assert.Equal(2, grid.Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow));   // shown as the check ends
                    // The check obtained the compliance CSID token before sending.
                    Assert.False(string.IsNullOrEmpty(cCookies.CCSID?.binarySecurityToken));
                    var bar = Ui.Get<ProgressBar>(f, "progressBar1");
                    Assert.Equal(2, bar.Maximum);
                    // The bar's maximum is the invoice count, and each checked invoice adds one.
                    Assert.Equal(2, bar.Value);

                    manual.PerformClick();
                    var rows = grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).ToList();
                    Assert.Equal(2, rows.Count);
                    // Every row gets a UUID that parses as a GUID.
                    Assert.All(rows, r => Assert.True(Guid.TryParse(r.Cells["UUID"].Value.ToString(), out _)));
                    // Signed with the onboarding certificate, not the compliance CSID: no errors, that one warning.
                    Assert.All(rows, r => Assert.Equal(0, r.Cells["Errs"].Value));
                    Assert.All(rows, r => Assert.Equal(1, r.Cells["Warrning"].Value));

                    string uuid = rows[1].Cells["UUID"].Value.ToString();
                    grid.CurrentCell = rows[1].Cells["UUID"];
                    // Double-click is raised through the protected `OnDoubleClick`, as in the list
                    // tests, to open the selected invoice.
                    typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { EventArgs.Empty });
                    Application.DoEvents();
                    // `Single` also asserts that exactly one invoice window opened.
                    using (var inv = Application.OpenForms.OfType<frmEInvoice>().Single())
                    {
                        Assert.Equal(uuid, Ui.Get<TextBox>(inv, "txtUUID").Text);
                        Assert.NotEmpty(Ui.Get<TextBox>(inv, "txtHash").Text);
                        Assert.NotEmpty(Ui.Get<TextBox>(inv, "txtQR").Text);
                        Assert.Contains("<cbc:UUID>" + uuid + "</cbc:UUID>", Ui.Get<TextBox>(inv, "txtXML").Text);
                        var msg = Ui.Get<DataGridView>(inv, "dgMsg");
                        // The first message code is the warning counted in the grid.
                        Assert.Equal("invalid-signing-certificate", msg.Rows[0].Cells["code"].Value);
                    }
                }
            });
        }
    }
}
