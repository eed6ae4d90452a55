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
        readonly string app = Setup.AppPath();
        readonly TestDb db;

        public CheckEInvoiceTests(TestDb db)
        {
            this.db = db;
            db.Use();
            DBL.AppSetting.Load();
            DBL.VAT.Load();
            cUserCookie.DatType = 'G';
            cUserCookie.PCID = "PC01";
            cUserCookie.componyInfo = new DAL.Settings().getCompany(1);
            Cookies.AppPath = cCookies.AppPath = app;
            Cookies.CompInfo = cUserCookie.componyInfo;
            Cookies.VATOBJ = DBL.VAT.VATOBJ;
            cCookies.ZatcaAPI = 0;
            cCookies.CCSID = null;
        }

        public void Dispose() => Directory.Delete(app, true);

        static T Get<T>(Control f, string name) where T : Control => (T)f.Controls.Find(name, true)[0];

        /// <summary>The main window, and its Settings entry pressed as a user would.</summary>
        static frmCheckEInvoice Open(frmMain main)
        {
            main.Show();
            var settings = main.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(m => m.Text == "الإعدادات");
            settings.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "التحقق من الفواتير الإلكترونية").PerformClick();
            Application.DoEvents();
            return main.MdiChildren.OfType<frmCheckEInvoice>().Single();
        }

        /// <summary>Runs act while a timer answers the message box it opens with Yes; gives the box's text (null: none).</summary>
        static string AnswerYes(Form home, Action act)
        {
            string text = null;
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    timer.Stop();
                    // Mono's message box keeps its text in msgbox_text.
                    text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) as string;
                    // Mono's window context posts a worker's progress and completion to the first window thread
                    // of the process (the program has one, the tests several): here they come back to this one.
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new ThisThread(home));
                    f.DialogResult = DialogResult.Yes;
                }
            };
            timer.Start();
            act();
            timer.Stop();
            return text;
        }

        class ThisThread : System.Threading.SynchronizationContext
        {
            readonly Control c;
            public ThisThread(Control c) { this.c = c; }
            public override void Post(System.Threading.SendOrPostCallback d, object state) => c.BeginInvoke(d, state);
        }

        [Fact]
        public void BadSetupListsTheErrorsInRedAndSendsNothing()
        {
            Cookies.CompInfo = new Entity.ComponyInfo { RegisterNo = "12345" };
            Cookies.VATOBJ = new Entity.VAT { VATNO = "300000000000004" };
            InvoiceToolsWindowsTests.Sta(() =>
            {
                using (var main = new frmMain())
                {
                    var f = Open(main);
                    string asked = AnswerYes(f, () => Get<Button>(f, "btnShow").PerformClick());
                    Assert.Null(asked);
                    var labels = Get<FlowLayoutPanel>(f, "pnlZATCASetting").Controls.Cast<Label>().ToList();
                    Assert.Equal(new[] { "الرجاء التحقق من السجل التجاري", "الرجاء التحقق من إدخال رقم ضريبي صحيحح" }, labels.Select(l => l.Text));
                    Assert.All(labels, l => Assert.Equal(System.Drawing.Color.DarkRed, l.ForeColor));
                    Assert.Equal(0, Get<ProgressBar>(f, "progressBar1").Value);
                    Assert.False(Get<Button>(f, "btnManulUpdate").Visible);
                }
            });
        }

        [Fact]
        public void ChecksTheTickedInvoicesAndShowsOne()
        {
            int a = Setup.Hd(db, 3, 501, amount: 20), b = Setup.Hd(db, 7, 502, amount: 10), c = Setup.Hd(db, 4, 503, amount: 5);
            Setup.Ln(a, 3, 1, "1001", 2, 10);
            Setup.Ln(b, 7, 2, "1002", 1, 10);
            Setup.Ln(c, 4, 1, "1001", 1, 5);
            InvoiceToolsWindowsTests.Sta(() =>
            {
                using (var main = new frmMain())
                {
                    var f = Open(main);
                    Get<TextBox>(Get<Control>(f, "dtFrom"), "txtDate").Text = "2025/03/01";
                    Get<TextBox>(Get<Control>(f, "dtTo"), "txtDate").Text = "2025/03/31";
                    Get<CheckBox>(f, "checkBox1").Checked = true;   // cash sale (3)
                    Get<CheckBox>(f, "checkBox2").Checked = true;   // credit sale (7)
                    string asked = AnswerYes(f, () => Get<Button>(f, "btnShow").PerformClick());
                    Assert.Equal("يوجد عدد 2", asked);

                    var manual = Get<Button>(f, "btnManulUpdate");
                    var until = DateTime.Now.AddSeconds(60);
                    while (!manual.Visible && DateTime.Now < until) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                    Assert.True(manual.Visible);
                    Assert.False(string.IsNullOrEmpty(cCookies.CCSID?.binarySecurityToken));
                    var bar = Get<ProgressBar>(f, "progressBar1");
                    Assert.Equal(2, bar.Maximum);
                    Assert.Equal(2, bar.Value);

                    manual.PerformClick();
                    var grid = Get<DataGridView>(f, "dgResult");
                    var rows = grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).ToList();
                    Assert.Equal(2, rows.Count);
                    Assert.All(rows, r => Assert.True(Guid.TryParse(r.Cells["UUID"].Value.ToString(), out _)));
                    // Signed with the onboarding certificate, not the compliance CSID: no errors, that one warning.
                    Assert.All(rows, r => Assert.Equal(0, r.Cells["Errs"].Value));
                    Assert.All(rows, r => Assert.Equal(1, r.Cells["Warrning"].Value));

                    string uuid = rows[1].Cells["UUID"].Value.ToString();
                    grid.CurrentCell = rows[1].Cells["UUID"];
                    typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { EventArgs.Empty });
                    Application.DoEvents();
                    using (var inv = Application.OpenForms.OfType<frmEInvoice>().Single())
                    {
                        Assert.Equal(uuid, Get<TextBox>(inv, "txtUUID").Text);
                        Assert.NotEmpty(Get<TextBox>(inv, "txtHash").Text);
                        Assert.NotEmpty(Get<TextBox>(inv, "txtQR").Text);
                        Assert.Contains("<cbc:UUID>" + uuid + "</cbc:UUID>", Get<TextBox>(inv, "txtXML").Text);
                        var msg = Get<DataGridView>(inv, "dgMsg");
                        Assert.Equal("invalid-signing-certificate", msg.Rows[0].Cells["code"].Value);
                    }
                }
            });
        }
    }
}
