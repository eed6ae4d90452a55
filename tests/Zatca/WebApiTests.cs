using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Org.BouncyCastle.X509;
using Xunit;
using ZATCA.Zalverix;
using ZATCA.Zalverix.DBL;
using ZATCA.Zalverix.Entity;
using static Tests.Zatca.ZatcaInvoiceTests;

// The program's callers block on WebAPI's tasks (.Wait()/.Result); the tests do the same, under xunit's context.
#pragma warning disable xUnit1031

namespace Tests.Zatca
{
    /// <summary>WebAPI against the ZATCA stand-in on 127.0.0.1:18080 (tests/App.config), started with --otp 123456.</summary>
    // The library statics (cCookies) are shared with the DBL e-invoice tests of the database collection.
    [Collection(TestDb.Collection)]
    public class WebApiTests : IDisposable
    {
        private const string Otp = "123456";
        private readonly string app = NewAppPath();

        public void Dispose() => Directory.Delete(app, true);

        private static ZATCA.Zalverix.Entity.CSR NewCsr() =>
            new ZATCA.Zalverix.DBL.CSR().Create("PC-1", "Riyadh Branch", "EGS1", "Riyadh", "300000000000003", "شركة", 2);

        /// <summary>A compliance CSID from the stand-in; the record signs with its certificate.</summary>
        private static ZATCA.Zalverix.Entity.CSR Onboard()
        {
            var r = NewCsr();
            WebAPI.CCSIDAsync(r.csr, Otp).Wait();
            r.Cer = cCookies.CCSID.binarySecurityToken;
            return r;
        }

        private static string[] Codes(System.Collections.Generic.List<ZATCA.Zalverix.API.MessageModel> m) => m.Select(x => x.code).ToArray();

        [Fact]
        public void CcsidFromCsrAndOtp()
        {
            var r = NewCsr();
            cCookies.CCSID = null;
            WebAPI.CCSIDAsync(r.csr, "000000").Wait();
            Assert.NotNull(cCookies.CCSID);
            Assert.True(string.IsNullOrEmpty(cCookies.CCSID.binarySecurityToken));

            WebAPI.CCSIDAsync(r.csr, Otp).Wait();
            var c = cCookies.CCSID;
            Assert.Equal("ISSUED", c.dispositionMessage);
            Assert.False(string.IsNullOrEmpty(c.secret));
            Assert.NotEqual(0UL, c.requestID);
            var cert = new X509CertificateParser().ReadCertificate(
                Convert.FromBase64String(Encoding.ASCII.GetString(Convert.FromBase64String(c.binarySecurityToken))));
            Assert.Equal(ReadCsr(r.csr).GetPublicKey(), cert.GetPublicKey());
        }

        [Fact]
        public void CheckPassesAndTamperedInvoiceGetsErrors()
        {
            Invoice ee = Ubl(3, 'S').CreateEInvoice(7, 3, 1, 15, PIH, 2, 'S', Onboard());
            Assert.True(WebAPI.CheckAsync(ee).Result);
            var v = WebAPI.Msg.validationResults;
            Assert.Empty(v.errorMessages);
            Assert.Empty(v.warningMessages);
            Assert.NotEmpty(v.infoMessages);

            ee.invoice = Base64.EncodeTo64(Base64.EncodeFrom64(ee.invoice).Replace("عميل الاختبار", "عميل آخر"));
            Assert.False(WebAPI.CheckAsync(ee).Result);
            Assert.Equal(new[] { "invalid-invoice-hash", "invalid-signed-invoice-hash", "invalid-signature" },
                         Codes(WebAPI.Msg.validationResults.errorMessages));
        }

        [Fact]
        public void ReportSimplifiedAndClearTaxInvoice()
        {
            var rec = Onboard();
            Invoice s = Ubl(3, 'S').CreateEInvoice(7, 3, 1, 15, PIH, 2, 'S', rec);
            var rs = WebAPI.ReportAsync2(s).Result;
            Assert.Equal("REPORTED", rs.reportingStatus);
            Assert.Equal("PASS", rs.validationResults.status);
            Assert.Empty(WebAPI.Msg.validationResults.errorMessages);

            Invoice t = Ubl(3, 'T').CreateEInvoice(7, 3, 1, 16, s.invoiceHash, 3, 'T', rec);
            var cl = WebAPI.ClearanceAsync2(t).Result;
            Assert.Equal("CLEARED", cl.clearanceStatus);
            Assert.NotNull(cl.validationResults.infoMessages);
            var tool = new XInvoiceTool("");
            Assert.Equal(t.QR, tool.getQR(cl.clearedInvoice));
            Assert.Equal(t.invoiceHash, tool.getInvoiceHash(cl.clearedInvoice));
            Assert.Empty(WebAPI.ValidationResult.validationResults.errorMessages);

            // A simplified invoice sent to clearance: NOT_CLEARED, the reason in ValidationResult
            cl = WebAPI.ClearanceAsync2(s).Result;
            Assert.Equal("NOT_CLEARED", cl.clearanceStatus);
            Assert.Null(cl.clearedInvoice);
            Assert.Equal(new[] { "invalid-invoice-type" }, Codes(WebAPI.ValidationResult.validationResults.errorMessages));
        }

        [Fact]
        public void RefusedCsidLeavesNoResult()
        {
            Invoice ee = Ubl(3, 'S').CreateEInvoice(7, 3, 1, 15, PIH, 2, 'S', Onboard());
            Assert.NotNull(WebAPI.ReportAsync2(ee).Result);
            cCookies.CCSID = new ResponseObject { binarySecurityToken = cCookies.CCSID.binarySecurityToken, secret = "wrong" };
            // 401: Reporter keeps the invoice's status (null), and no stale messages remain
            Assert.Null(WebAPI.ReportAsync2(ee).Result);
            Assert.Null(WebAPI.Msg);
            Assert.Null(WebAPI.ClearanceAsync2(ee).Result);
            Assert.Null(WebAPI.ValidationResult);
        }

        // OnBoarding goes to the compliance check, signed with AppPath\ONBOARDING (a certificate the stand-in did not
        // issue: one warning); otherwise 'S' is reported and 'T' cleared (the wrong endpoint would give invalid-invoice-type).
        [Theory]
        [InlineData(false, 'S')]
        [InlineData(false, 'T')]
        [InlineData(true, 'S')]
        [InlineData(true, 'T')]
        public void CreateXmlSignsAndSubmits(bool onBoarding, char type)
        {
            var ubl = Ubl(3, type);
            var msg = ubl.CreateXML(7, 3, 1, 15, type, PIH, 2, false, onBoarding, Onboard());
            Assert.Same(WebAPI.Msg, msg);
            Assert.Empty(msg.validationResults.errorMessages);
            Assert.Equal(onBoarding ? new[] { "invalid-signing-certificate" } : new string[0], Codes(msg.validationResults.warningMessages));
            Assert.True(File.Exists(Path.Combine(app, onBoarding ? "ONBOARDING" : "EINV", "7-3-1-15.xml")));
        }

        [Fact]
        public void CanReachZatcaOnlyWhenItsUrlAnswers()
        {
            Assert.True(WebAPI.CanReachZatcaAsync().Result);

            // "Down": Mono's AppSettings is read-only and RefreshSection does nothing, so the probe runs in an
            // AppDomain whose config file points the environments at a port where nothing listens.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string config = Path.Combine(app, "down.config");
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("127.0.0.1:18080", "127.0.0.1:" + port));
            var down = AppDomain.CreateDomain("down", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                down.DoCallBack(Probe);
                Assert.Equal(false, down.GetData("reach"));
            }
            finally { AppDomain.Unload(down); }
        }

        private static void Probe() => AppDomain.CurrentDomain.SetData("reach", WebAPI.CanReachZatcaAsync().Result);
    }
}
