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
        /// <summary>The ICV and PIH a signed invoice (base64 XML) carries.</summary>
        public static (string icv, string pih) Chain(string invoice)
        {
            var doc = Tests.Zatca.ZatcaInvoiceTests.Load(Convert.FromBase64String(invoice), out var ns);
            return (doc.SelectSingleNode("//cac:AdditionalDocumentReference[cbc:ID='ICV']/cbc:UUID", ns).InnerText,
                    doc.SelectSingleNode("//cac:AdditionalDocumentReference[cbc:ID='PIH']//cbc:EmbeddedDocumentBinaryObject", ns).InnerText);
        }

        /// <summary>Runs an INSERT on the test database and gives the new identity.</summary>
        public static int Id(TestDb db, string insert) => Convert.ToInt32(TestDb.Scalar(db.Db, insert + "; SELECT CAST(SCOPE_IDENTITY() AS int)"));

        public static void Exec(TestDb db, string sql) => TestDb.Scalar(db.Db, sql);

        /// <summary>A posted header of 2025 on machine 1.</summary>
        public static int Hd(TestDb db, int op, int no, char type = 'S', int customer = 0, decimal amount = 0) =>
            Id(db, "INSERT INTO TransactionsTable (Operation_ID, Transaction_No, Transaction_Dates, issyear, InvType, Customer_ID, Transaction_Total, Transaction_Amount, " +
                   $"VATLIN, Cash_Amount, IsPosted, UUID, Tim, ourref) VALUES ({op}, {no}, 20250310, 2025, '{type}', {customer}, {amount}, {amount}, {amount * 0.15m}, " +
                   $"{amount * 1.15m}, 1, '{Guid.NewGuid()}', '10:15:00', '{(op == 4 ? "1" : "")}')");

        /// <summary>A line of a header: qty packs of unit at price, 15% VAT, warehouse 1.</summary>
        public static void Ln(int tr, int op, int item, string code, decimal qty, decimal price, int unit = 1) =>
            new DAL.TransactionsDT().Save(new Entity.TransactionDT { Transaction_ID = tr, Operation_ID = op, INVLN = 1, Item_ID = item, Item_Code = code, ItemDescription = "صنف " + code,
                Item_qty = qty, Item_Price = price, Unit_Qty = unit, WH_NO = 1, VAT = 15, VATCategoryCode = "S", ISSYEAR = 2025, ISSDAT = 20250310 });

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

        /// <summary>
        /// A start on the test database: settings, VAT, company, the program folder, a certificate of
        /// the stand-in for machine 1, and Cookies.Load_Zatca_Setting.
        /// </summary>
        public static ZatcaCert Start(TestDb db, string app)
        {
            db.Use();
            DBL.AppSetting.Load();
            DBL.VAT.Load();
            DBL.MCSetting.Company_NO = 1;
            DBL.ZATCA.Cookies.CompInfo = new DAL.Settings().getCompany(1);
            DBL.ZATCA.Cookies.AppPath = app;
            DBL.ZATCA.Cookies.Load_Zatca_Setting("1");      // no certificate yet: pushes AppPath for the CSR
            ZatcaCert cert = new DAL.ZATCA.ZatcaCert().LoadCerificate("1", 0) ?? Onboard("1");   // once per database
            DBL.ZATCA.Cookies.Load_Zatca_Setting("1");
            return cert;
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
