/*
 * Drives the rejected e-invoice rebuild window from the ZATCA report. Open stores a rejected sale
 * for machine 1 and opens the report. It sets the machine's certificate row, company, ZATCA
 * settings and web-service credentials in the static cookies, then selects the invoice, presses
 * the report's rebuild button and checks what the new window shows. Each test then presses
 * btnRebuild and reads the four stage labels and the details box. Reservations in EInvoiceReissue
 * are checked through Pending, and Dispose removes the folder the rebuild writes its XML into.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DBL.ZATCA;
using Xunit;
using ZalveRix;
using ZalveRix.GUI;
using ZalveRix.GUI.Zatca;
using static Tests.Screens.Zs;

namespace Tests.Screens
{
    /// <summary>Rebuild of a rejected e-invoice from the report: machine 1 holds a certificate of the ZATCA
    /// stand-in and is registered (CustID 5) with the web service stand-in, whose licence always refuses.</summary>
    [Collection(TestDb.Collection)]
    public class ReissueTests : IClassFixture<TestDb>, IDisposable
    {
        readonly TestDb db;
        /// <summary>
        /// The folder from Dbl.Setup.AppPath is set as Cookies.AppPath. The signed XML is read back
        /// from its EINV subfolder.
        /// </summary>
        readonly string app = Dbl.Setup.AppPath();

        public ReissueTests(TestDb db) { this.db = db; }

        /// <summary>
        /// xUnit disposes the class after each test, so each test's written XML files are deleted
        /// with the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(app, true);

        /// <summary>
        /// Counts reservations for the old UUID whose CompletedAtUtc is still null. The UUID is
        /// passed as a Guid parameter. Zero means no unfinished rebuild holds the invoice.
        /// </summary>
        int Pending(string old) => Convert.ToInt32(Sql(db, "SELECT COUNT(*) FROM EInvoiceReissue WHERE OldUUID = @p0 AND CompletedAtUtc IS NULL", Guid.Parse(old)));

        /// <summary>A rejected invoice of machine 1, the report opened on it, and its rebuild window.</summary>
        frmReCreateEInvoice Open(int no, string uuid, out int id, out frmMain main)
        {
            // A sale (operation 3) that was sent and has ERRS 3, dated in May on day 10 plus no %
            // 10. Number 21 lands on day 11 and number 33 on day 13, so both fall in the month the
            // report runs on below.
            id = Invoice(db, 3, no, 20250510 + no % 10, uuid, true, 3);
            var report = OpenReport(db, out main);
            // The machine's start: its registration with the web service, the company and its ZATCA certificate.
            if (Convert.ToInt32(Sql(db, "SELECT COUNT(*) FROM CertificatesTable")) == 0)
                Sql(db, "INSERT INTO CertificatesTable (PC_NO, CustID, AppNO) VALUES ('PC01', 5, 1)");
            // The cookies are static and shared by every test in the process, so each Open sets
            // them again.
            Cookies.AppPath = app;
            Cookies.CompInfo = new DAL.Settings().getCompany(1);
            // The first load's result is discarded; the second load, after onboarding, must return
            // settings.
            Cookies.Load_Zatca_Setting("1");
            // Onboarding runs only while ZatcaCert is empty, so a later test on the same class
            // fixture reuses the certificate made earlier.
            if (Convert.ToInt32(Sql(db, "SELECT COUNT(*) FROM ZatcaCert")) == 0)
                Dbl.Setup.Onboard("1");
            Assert.NotNull(Cookies.Load_Zatca_Setting("1"));
            // PCID and AppNO match the PC01 / AppNO 1 row inserted into CertificatesTable above.
            cUserCookie.PCID = "PC01";
            cUserCookie.AppNO = 1;
            cUserCookie.APIURL = "https://localhost:18443/";
            cUserCookie.APIID = "ZR-APP-1";
            cUserCookie.APIKey = "ZR-KEY-1";
            // Runs simplified invoices (type 0) over the whole of May.
            var dg = Run(report, 20250501, 20250531, 0);
            Pick(dg, no);
            // button1 is the report's rebuild button. Clicking it opens frmReCreateEInvoice, and
            // Single requires exactly one such window.
            Get<Button>(report, "button1").PerformClick();
            var re = Application.OpenForms.OfType<frmReCreateEInvoice>().Single();
            // Lets the new window handle its pending messages before its controls are read.
            Application.DoEvents();
            // Posted callbacks now go to the rebuild window's thread through BeginInvoke, where
            // Pump's DoEvents runs them.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new Ui.OnThread(re));
            // The window is filled from the picked row: the invoice number, year 2025 and the old
            // UUID.
            Assert.Equal(new[] { no.ToString(), "2025", uuid }, new[] { "txtINVNO", "txtISSYEAR", "txtUIID" }.Select(t => Get<TextBox>(re, t).Text));
            // Layout check: the details box ends above the exit button.
            Assert.True(Get<TextBox>(re, "txtDetails").Bottom < Get<Button>(re, "btnExit").Top);
            return re;
        }

        /// <summary>
        /// Index 0 is the build stage, 1 the check stage, 2 the save stage and 3 the overall
        /// status.
        /// </summary>
        static string[] Stages(Form re) => new[] { "lblBuildStage", "lblCheckStage", "lblSaveStage", "lblStatus" }.Select(l => Get<Label>(re, l).Text).ToArray();

        [Fact]
        public void RebuildSignsANewVersionAndStopsAtTheLicence() => Dbl.InvoiceToolsWindowsTests.Sta(() =>
        {
            string old = G();
            using (var re = Open(21, old, out int id, out var main))
            {
                // Invoice stores ICV equal to the invoice number, so the expected counter is one
                // above the highest ICV of machine 1, here at least 22.
                int icv = Convert.ToInt32(Sql(db, "SELECT MAX(ICV) FROM EInvoice WHERE MCNO = 1")) + 1;
                // PerformClick returns while the licence request is still pending.
                Get<Button>(re, "btnRebuild").PerformClick();
                // Reserved and signed; the licence request is under way.
                Assert.Equal("الفحص · جارٍ", Stages(re)[1]);
                var reserved = (Guid)Sql(db, "SELECT NewUUID FROM EInvoiceReissue WHERE TransactionID = @p0 AND CompletedAtUtc IS NULL", id);
                // The XML file name is built from 2025, 3, 1 and 21, matching the invoice's year,
                // operation, machine and number.
                string xml = File.ReadAllText(Path.Combine(app, "EINV", "2025-3-1-21.xml"));
                // The first cbc:UUID in the signed XML is the reserved UUID, which differs from
                // the rejected invoice's.
                Assert.Equal(reserved.ToString(), Regex.Match(xml, "<cbc:UUID>(.*?)</cbc:UUID>").Groups[1].Value);
                Assert.NotEqual(Guid.Parse(old), reserved);
                // Whitespace between tags is removed so the ICV reference reads as one string: the
                // reference with ID ICV carries the counter in its UUID element.
                Assert.Contains("<cbc:ID>ICV</cbc:ID><cbc:UUID>" + icv + "</cbc:UUID>", Regex.Replace(xml, @">\s+<", "><"));

                // Waits up to a minute for the check stage to leave its running text.
                Pump(() => Stages(re)[1] != "الفحص · جارٍ");
                // Build complete, check stopped, save never started, and the status reports the
                // stop.
                Assert.Equal(new[] { "إعادة البناء · اكتمل", "الفحص · توقف", "الحفظ · بانتظار البدء", "توقفت إعادة البناء" }, Stages(re));
                Assert.Equal("تعذّر قراءة ترخيص جهاز ZalveRix من الخادم.", Get<TextBox>(re, "txtDetails").Text);
                // After the refusal the button is enabled again, so the rebuild can be retried.
                Assert.True(Get<Button>(re, "btnRebuild").Enabled);
                // The reservation made for the rebuild is no longer pending.
                Assert.Equal(0, Pending(old));
                // The transaction keeps its old UUID, and no second EInvoice row is written for
                // number 21.
                Assert.Equal(old, Sql(db, "SELECT UUID FROM TransactionsTable WHERE Transaction_ID = @p0", id));
                Assert.Equal(1, Convert.ToInt32(Sql(db, "SELECT COUNT(*) FROM EInvoice WHERE INVNO = 21")));
                // The refusal is the service's answer, not an unreachable service.
                var answer = new ApiClient.AppClient("ZR-APP-1", "ZR-KEY-1") { URI = cUserCookie.APIURL }.Get("AppCopy?CustID=5&PCNO=PC01&AppNO=1").Result;
                // The service answered with 403 Forbidden, which shows it was reached.
                Assert.Equal(System.Net.HttpStatusCode.Forbidden, answer.StatusCode);
                // Disposing the main window also closes the report opened as its MDI child.
                main.Dispose();
            }
        });

        [Fact]
        public void ReservedReissuedOrNotRejectedShowTheProcedureMessages() => Dbl.InvoiceToolsWindowsTests.Sta(() =>
        {
            string old = G();
            using (var re = Open(33, old, out int id, out var main))
            {
                // Presses the rebuild button and waits for the build stage to leave its running
                // text; gives the build stage text and the details text.
                string[] Rebuild()
                {
                    Get<Button>(re, "btnRebuild").PerformClick();
                    Pump(() => Stages(re)[0] != "إعادة البناء · جارٍ");
                    return new[] { Stages(re)[0], Get<TextBox>(re, "txtDetails").Text };
                }
                // Expected outcome for an invoice already held by a rebuild or already re-issued.
                string[] busy = { "إعادة البناء · توقف", "الفاتورة سبق إعادة إصدارها أو يُعاد إصدارها الآن." };

                // Another rebuild holds the reservation: it stays.
                new DAL.ZATCA.EInvoice().ReserveReissue(id, 1, Guid.Parse(old), Guid.NewGuid());
                Assert.Equal(busy, Rebuild());
                // The failed attempt neither removes the existing reservation nor adds one.
                Assert.Equal(1, Pending(old));

                // That rebuild completed: the invoice is re-issued.
                Sql(db, "UPDATE EInvoiceReissue SET CompletedAtUtc = GETUTCDATE() WHERE TransactionID = @p0", id);
                // A completed reservation gives the same message as an open one.
                Assert.Equal(busy, Rebuild());

                // Meanwhile accepted: no longer rejected.
                Sql(db, "DELETE FROM EInvoiceReissue WHERE TransactionID = @p0; UPDATE EInvoice SET ERRS = 0 WHERE INVNO = 33", id);
                // With ERRS at 0 the invoice no longer counts as rejected, so no single rejected
                // invoice matches and the message changes.
                Assert.Equal(new[] { "إعادة البناء · توقف", "تعذّر تحديد فاتورة مرفوضة واحدة مطابقة للحركة." }, Rebuild());
                // When no rejected invoice is found, no reservation is created.
                Assert.Equal(0, Convert.ToInt32(Sql(db, "SELECT COUNT(*) FROM EInvoiceReissue")));
                main.Dispose();
            }
        });
    }
}
