/*
 * Runs the ZATCA start-up logic of `DBL.ZATCA` on a test database and a per-test program folder.
 * The first test drives `ZatcaSetting.Check` and `CheckTerminal` through a failing, a passing and
 * a second failing state, reading the error list `Errs` each time. The second test walks
 * `Cookies.Load_Zatca_Setting` through three stages: ZATCA off, ZATCA on with no certificate, and
 * onboarded. It then activates another API environment that has no certificate. Both tests write
 * to static `Cookies`, `cCookies`, `VAT` and `AppSetting` state, which carries over from one test
 * to the next.
 */
using System.IO;
using DBL;
using DBL.ZATCA;
using Xunit;
using ZATCA.Zalverix;

namespace Tests.Dbl
{
    /// <summary>The ZATCA state a start loads, and the settings check of the e-invoice screen.</summary>
    [Collection(TestDb.Collection)]
    public class ZatcaStartTests : IClassFixture<TestDb>, System.IDisposable
    {
        /// <summary>
        /// Each test gets a fresh folder from `Setup.AppPath()`, because xUnit builds one instance
        /// per test and disposes it afterwards.
        /// </summary>
        readonly string app = Setup.AppPath();

        public ZatcaStartTests(TestDb db) { db.Use(); }

        /// <summary>
        /// Deletes the folder recursively, including the EINV folder and any certificate files the
        /// test left in it.
        /// </summary>
        public void Dispose() => Directory.Delete(app, true);

        [Fact]
        public void CheckListsWhatIsMissing()
        {
            // A subfolder with nothing in it, so the check finds no certificate folder.
            string bare = Path.Combine(app, "bare");
            Directory.CreateDirectory(bare);
            Cookies.AppPath = bare;
            Cookies.CompInfo = new Entity.ComponyInfo { RegisterNo = "12345 " };
            Cookies.VATOBJ = new Entity.VAT { VATNO = "300000000000004" };
            // With the bare folder, a register number ending in a space and the `...004` VAT
            // number, the check fails and lists four messages in order. The first message is the
            // one reporting that the invoice folder was created.
            Assert.False(ZatcaSetting.Check());
            Assert.Equal(new[] { "تم إنشاء مجلد الفواتير بنجاح", "الرجاء التأكد من مجلد الشهادات الأساسي", "الرجاء التحقق من السجل التجاري",
                                 "الرجاء التحقق من إدخال رقم ضريبي صحيحح" }, ZatcaSetting.Errs);
            Assert.True(Directory.Exists(Path.Combine(bare, "EINV")));
            // The terminal check passes on this same state, so it does not test the register
            // number or this VAT number the way `Check` does.
            Assert.True(ZatcaSetting.CheckTerminal());

            Cookies.AppPath = app;
            Cookies.CompInfo.RegisterNo = "1010010000";
            Cookies.VATOBJ.VATNO = "300000000000003";
            // The real folder, a ten-digit register number and the `...003` VAT number clear every
            // message.
            Assert.True(ZatcaSetting.Check());
            Assert.Empty(ZatcaSetting.Errs);

            Cookies.AppPath = "";
            Cookies.VATOBJ.VATNO = "30000000000003";
            // An empty program path and a 14-digit VAT number fail the terminal check with two
            // messages.
            Assert.False(ZatcaSetting.CheckTerminal());
            Assert.Equal(new[] { "النظام يحتاج لإعادة تشغيل", "الرجاء التحقق من  الرقم الضريبي" }, ZatcaSetting.Errs);
        }

        [Fact]
        public void LoadZatcaSettingTakesTheActiveEnvironmentsCertificate()
        {
            Cookies.AppPath = app;
            VAT.VATOBJ = new Entity.VAT { ISVAT = true, VATPER = 15, VATNO = "300000000000003" };
            AppSetting.ZATCA = false;
            // With ZATCA off, the load returns no certificate at all.
            Assert.Null(Cookies.Load_Zatca_Setting("1"));

            AppSetting.ZATCA = true;
            cCookies.ZatcaAPI = 2;
            // With ZATCA on, the load resets `cCookies.ZatcaAPI` from 2 to 0 and copies the
            // program path, even though it finds nothing to load.
            Assert.Null(Cookies.Load_Zatca_Setting("1"));   // no certificate yet
            Assert.Equal(0, cCookies.ZatcaAPI);
            Assert.Equal(app, cCookies.AppPath);

            Entity.Zatca.ZatcaCert cert = Setup.Onboard("1");
            // Clearing the CCSID proves the load below fills it from the stored certificate's
            // secret.
            cCookies.CCSID = null;
            var x509 = Cookies.Load_Zatca_Setting("1");
            Assert.Contains("CN=EGS1", x509.Subject);
            Assert.Equal(cert.CERTIFICATE, Cookies.ZCertificate.CERTIFICATE);
            Assert.Equal(cert.SECRET, cCookies.CCSID.secret);
            Assert.Equal('F', cCookies.ISystem);
            Assert.Same(VAT.VATOBJ, Cookies.VATOBJ);

            // Activating API 1 switches the active environment, so the next load looks for that
            // environment's certificate and finds none.
            Assert.True(new DAL.ZATCA.ZatcaAPI().ActivateAPI(new Entity.Zatca.ZatcaAPI { API_ID = 1 }));
            Assert.Null(Cookies.Load_Zatca_Setting("1"));   // the machine has no certificate for the simulation
            Assert.Equal(1, cCookies.ZatcaAPI);
        }
    }
}
