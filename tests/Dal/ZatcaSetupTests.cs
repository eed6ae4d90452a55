/*
 * Covers the ZATCA setup data classes: machines and their certificates per environment, the active
 * API environment, and the stored validation messages of an invoice. The certificate test follows
 * the onboarding order. A CSR is saved first, then the certificate for the same machine and
 * environment. lstMachie(0) and lstMachie(1) list the machines without and with a saved CSR.
 */
using System.Linq;
using Entity.Zatca;
using Xunit;

namespace Tests.Dal
{
    [Collection(TestDb.Collection)]
    public class ZatcaSetupTests : IClassFixture<TestDb>
    {
        public ZatcaSetupTests(TestDb db) { db.Use(); }

        [Fact]
        public void CertificatesPerMachineAndEnvironment()
        {
            var onboarding = new DAL.ZATCA.OnBoarding();
            var certs = new DAL.ZATCA.ZatcaCert();
            // The seeded database holds one machine, MCNO "1" on PC01. lstMachie(0) lists it while
            // it has no CSR.
            Entity.Machines machine = Assert.Single(onboarding.lstMachie(0));
            Assert.Equal("1", machine.MCNO);
            Assert.Equal("PC01", machine.PC_NO);

            // After SaveCSR the machine moves from lstMachie(0) to lstMachie(1). Its certificate
            // then reads back as an empty string until one is saved.
            Assert.Equal(1, certs.SaveCSR(new ZatcaCert { MCID = "1", PRIVATEKEY = "key", CSR = "csr", API = 0 }));
            Assert.Empty(onboarding.lstMachie(0));
            Assert.Single(onboarding.lstMachie(1));
            Assert.Equal("", certs.LoadCerificate("1", 0).CERTIFICATE);

            // MCID "1 " with a trailing space still updates machine 1's row, as the load below
            // shows. Environment 2, where no CSR was saved, gets 0.
            Assert.Equal(1, certs.SaveCertificate(new ZatcaCert { MCID = "1 ", CERTIFICATE = "cert", SECRET = "secret", API = 0 }));
            Assert.Equal(0, certs.SaveCertificate(new ZatcaCert { MCID = "1", CERTIFICATE = "c", SECRET = "s", API = 2 }));
            ZatcaCert loaded = certs.LoadCerificate("1", 0);
            Assert.Equal(new[] { "key", "csr", "cert", "secret" }, new[] { loaded.PRIVATEKEY, loaded.CSR, loaded.CERTIFICATE, loaded.SECRET });
            // The same machine in another environment has no row, so LoadCerificate returns null.
            Assert.Null(certs.LoadCerificate("1", 1));
            Assert.Equal("1", Assert.Single(certs.ListCerificate(0)).MCID);
            Assert.Empty(certs.ListCerificate(2));
        }

        [Fact]
        public void ActiveEnvironment()
        {
            var api = new DAL.ZATCA.ZatcaAPI();
            // Environments 0, 1 and 2 are seeded with 0 active. After activating 2, it is the only
            // active one.
            Assert.Equal(new[] { 0, 1, 2 }, api.List().Select(x => x.API_ID).OrderBy(x => x));
            Assert.Equal(0, api.getActiveAPI().API_ID);
            Assert.True(api.ActivateAPI(new ZatcaAPI { API_ID = 2 }));
            Assert.Equal("Core API", api.getActiveAPI().API_Desc);
            Assert.Equal(new[] { 2 }, api.List().Where(x => x.IS_Active).Select(x => x.API_ID));
            // Activating an unknown id returns false and also leaves no environment active, so
            // getActiveAPI returns null.
            Assert.False(api.ActivateAPI(new ZatcaAPI { API_ID = 9 }));
            Assert.Null(api.getActiveAPI());
        }

        [Fact]
        public void MessagesOfAnInvoice()
        {
            var dal = new DAL.ZATCA.ZatacMessages();
            dal.Save(new ZatacMessages { ISSYEAR = 2025, ISSDAT = 20250310, MCNO = 1, MOVMNT = 3, INVNO = 77, category = "KSA", code = "BR-KSA-01", message = "خطأ", MType = 'E' });
            // A null message is read back as an empty string.
            dal.Save(new ZatacMessages { ISSYEAR = 2025, ISSDAT = 20250310, MCNO = 1, MOVMNT = 3, INVNO = 77, message = null, MType = 'W' });
            dal.Save(new ZatacMessages { ISSYEAR = 2025, ISSDAT = 20250310, MCNO = 2, MOVMNT = 3, INVNO = 77, code = "BR-KSA-02", MType = 'E' });   // machine 2's invoice 77
            // The arguments are date, operation, invoice number, year and machine, so machine 2's
            // message is not in machine 1's list.
            var list = dal.List(20250310, 3, 77, 2025, 1).OrderBy(x => x.MType).ToList();
            Assert.Equal(new[] { 'E', 'W' }, list.Select(x => x.MType));
            Assert.Equal("BR-KSA-01", list[0].code);
            Assert.Equal("خطأ", list[0].message);
            Assert.Equal("", list[1].message);
            Assert.Empty(dal.List(20250310, 3, 78, 2025, 1));
            Assert.Equal("BR-KSA-02", Assert.Single(dal.List(20250310, 3, 77, 2025, 2)).code);
        }
    }
}
