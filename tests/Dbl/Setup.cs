using System;
using System.IO;
using Entity.Zatca;
using ZATCA.Zalverix;

namespace Tests.Dbl
{
    /// <summary>
    /// What a program's start does for DBL, on a test database: the settings, the company and VAT,
    /// the program folder (EINV, ONBOARDING, CSR template), and a machine certificate that the ZATCA
    /// stand-in issues for a real CSR.
    /// </summary>
    static class Setup
    {
        public static string AppPath()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string app = Path.Combine(Path.GetTempPath(), "dbl-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(app, "EINV"));
            Directory.CreateDirectory(Path.Combine(app, "ONBOARDING"));
            foreach (var f in new[] { "CSR.csr", "ONBOARDING/cert.pem", "ONBOARDING/key.pem" })
                File.Copy(Path.Combine(bin, f), Path.Combine(app, f));
            return app;
        }

        /// <summary>Compliance CSID of the stand-in for a new CSR of the machine, stored in ZatcaCert.</summary>
        public static ZatcaCert Onboard(string mcno)
        {
            var csr = new ZATCA.Zalverix.DBL.CSR().Create("PC" + mcno, "Riyadh Branch", "EGS" + mcno, "Riyadh", "300000000000003", "مؤسسة الاختبار التجارية", 2);
            cCookies.ZatcaAPI = 0;
            ZATCA.Zalverix.DBL.WebAPI.CCSIDAsync(csr.csr, "123456").Wait();
            var dal = new DAL.ZATCA.ZatcaCert();
            dal.SaveCSR(new ZatcaCert { MCID = mcno, PRIVATEKEY = csr.pk, CSR = csr.csr, API = 0 });
            dal.SaveCertificate(new ZatcaCert { MCID = mcno, CERTIFICATE = cCookies.CCSID.binarySecurityToken, SECRET = cCookies.CCSID.secret, API = 0 });
            return dal.LoadCerificate(mcno, 0);
        }
    }
}
