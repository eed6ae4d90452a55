/*
 * Tests the Onboarding class against a test database: it builds the signed invoices sent for the
 * compliance check, either from stored transactions or from fixed sample data, and signs single
 * invoices. Each instance sets up a program folder of its own and runs Setup.Start, which loads
 * settings, VAT, the company and machine 1's certificate before Onboarding receives the company
 * and VAT. Read decodes each signed base64 XML invoice and pulls out the fields the assertions
 * compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DBL.ZATCA;
using Xunit;
using static Tests.Dbl.Setup;
using Invoice = ZATCA.Zalverix.Entity.Invoice;

namespace Tests.Dbl
{
    /// <summary>Compliance onboarding: stored and fixed test invoices signed for the authority's compliance check.</summary>
    [Collection(TestDb.Collection)]
    public class OnboardingTests : IClassFixture<TestDb>, IDisposable
    {
        readonly TestDb db;
        /// <summary>
        /// A new temp folder for each test, holding EINV, ONBOARDING and the CSR template, and
        /// deleted in Dispose.
        /// </summary>
        readonly string app = AppPath();
        readonly Onboarding onb = new Onboarding();

        public OnboardingTests(TestDb db)
        {
            // Start must run first, because it fills Cookies.CompInfo and VATOBJ, which the next
            // two lines hand over.
            this.db = db;
            Start(db, app);
            onb.compony = Cookies.CompInfo;
            onb.VATObj = DBL.VAT.VATOBJ;
        }

        public void Dispose() => Directory.Delete(app, true);

        /// <summary>Number, type code, billing reference and buyer of a signed invoice.</summary>
        static (string no, string code, string billed, string buyer) Read(Invoice inv)
        {
            var doc = Tests.Zatca.ZatcaInvoiceTests.Load(Convert.FromBase64String(inv.invoice), out var ns);
            // Gives null when a node is missing, so an absent billing reference compares as null
            // instead of throwing.
            string T(string x) => doc.SelectSingleNode(x, ns)?.InnerText;
            return (T("/inv:Invoice/cbc:ID"), T("/inv:Invoice/cbc:InvoiceTypeCode"), T("//cac:BillingReference//cbc:ID"),
                    T("//cac:AccountingCustomerParty//cac:PartyLegalEntity/cbc:RegistrationName"));
        }

        int Customer() => Id(db, "INSERT INTO CustomersTable (Customer_Name, VATNO, StreetName, BuildingNumber, PlotIdentification, CitySubdivisionName, CityName, PostalZone, IdentificationCode) " +
                                 "VALUES (N'شركة العميل', '311111111111113', N'شارع الملك', '1234', '12', N'العليا', N'الرياض', '12345', 'TIN')");

        /// <summary>
        /// A header with an amount of 200 and one line of 2 at 100, so the line and the header
        /// agree.
        /// </summary>
        int Stored(int op, int no, char type = 'S', int customer = 0)
        {
            int id = Hd(db, op, no, type, customer, amount: 200);
            Ln(id, op, 1, "1001", 2, 100);
            return id;
        }

        /// <summary>The latest stored invoice per movement (3, 4) and type, and a copy as 35 of each return.</summary>
        [Fact]
        public void ComplianceInvoicesFromStoredTransactions()
        {
            int cust = Customer();
            Stored(3, 11); Stored(3, 12); Stored(3, 13, 'T', cust); Stored(4, 14); Stored(4, 15, 'T', cust);
            List<Invoice> lst = onb.Load_Invoice_Form_Complance(2025, "1", new List<char> { 'S', 'T' });
            // Only the latest stored invoice is kept per movement and type, so 11 is dropped. Each
            // return, 14 and 15, is followed by its copy as movement 35.
            Assert.Equal(new[] { "12", "13", "14", "14", "15", "15" }, lst.Select(i => Read(i).no));
            // Sales invoices carry 388 and returns carry 381.
            Assert.Equal(new[] { "388", "388", "381", "381" }, new[] { 0, 1, 2, 4 }.Select(i => Read(lst[i]).code));   // [3], [5]: the copies as 35
            // Hd stores ourref "1" on a movement-4 header, which becomes the billing reference.
            // The tax return names the inserted customer as buyer.
            Assert.Equal(("1", "شركة العميل"), (Read(lst[4]).billed, Read(lst[4]).buyer));
            Assert.True(ZATCA.Zalverix.DBL.WebAPI.CheckAsync(lst[0]).Result);
        }

        /// <summary>Fixed invoices 1000001 on: per movement and type, the return billed to the one before, the fixed buyer on tax invoices.</summary>
        [Fact]
        public void MockInvoices()
        {
            List<Invoice> lst = onb.CreateMockInvoice(new List<char> { 'S', 'T' }, 2025, 20250310);
            var read = lst.Select(Read).ToList();
            // Numbering starts at 1000001, and each return repeats for its movement-35 copy.
            Assert.Equal(new[] { "1000001", "1000002", "1000003", "1000003", "1000004", "1000004" }, read.Select(r => r.no));
            Assert.Equal(new[] { "388", "388", "381", "381" }, new[] { 0, 1, 2, 4 }.Select(i => read[i].code));
            Assert.Equal(("1000002", "1000003", "شركة نماذج فاتورة المحدودة"), (read[2].billed, read[4].billed, read[4].buyer));
            // Six invoices but only four distinct UUIDs.
            Assert.Equal(6, lst.Select(i => i.uuid).Distinct().Count() + 2);    // each 35 copy keeps its source's UUID
            Assert.True(lst.Take(3).All(i => ZATCA.Zalverix.DBL.WebAPI.CheckAsync(i).Result));
        }

        /// <summary>Every stored sales invoice of the range and machine is signed again; one invoice is signed with the machine's certificate.</summary>
        [Fact]
        public void InvoicesToCheckAndOneInvoice()
        {
            int cust = Customer();
            Stored(3, 21); Stored(7, 22, 'T', cust); Stored(4, 23); Stored(1, 24);
            var lst = onb.LoadInvoiceToCheck(20250301, 20250331, "1", "3,7");
            // The filter ignores rows that other tests in the shared database may have added. 23
            // and 24 are excluded because their movements are not in "3,7".
            Assert.Equal(new[] { "21", "22" }, lst.Select(i => Read(i).no).Where(n => n == "21" || n == "22"));
            Assert.Equal("شركة العميل", Read(lst.Single(i => Read(i).no == "22")).buyer);

            Invoice one = onb.CreateEInvoice(2025, 3, 1, 21);
            var doc = Tests.Zatca.ZatcaInvoiceTests.Load(Convert.FromBase64String(one.invoice), out var ns);
            string signer = doc.SelectSingleNode("//ds:X509Certificate", ns).InnerText;
            // The signer is identified by the certificate embedded in the signature, compared with
            // the one stored for machine 1.
            Assert.Equal(new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(signer)).Subject,
                         Cookies.Load_Zatca_Setting("1").Subject);
            ZATCA.Zalverix.DBL.WebAPI.ReportAsync2(one).Wait();
            Assert.Empty(ZATCA.Zalverix.DBL.WebAPI.Msg.validationResults.warningMessages);
            // No stored invoice has number 99, so null comes back.
            Assert.Null(onb.CreateEInvoice(2025, 3, 1, 99));
        }
    }
}
