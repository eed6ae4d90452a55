/*
 * Tests DBL.ZATCA.EInvoice from creation on: signed invoices that chain by hash and counter,
 * clearance of tax invoices, reporting of simplified ones through Reporter, and the helpers that
 * total headers and map reservations. The constructor runs Setup.Start with a new application
 * folder and keeps the certificate it returns, and Dispose deletes the folder. The tests work on
 * machines 2, 3 and 1 apart from each other. Static settings such as AppSetting.ZATCA and
 * Cookies.ZCertificate are changed and put back before the checks that follow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DBL;
using DBL.ZATCA;
using Entity;
using Xunit;
using static Tests.Dbl.Setup;
using EInvoice = DBL.ZATCA.EInvoice;

namespace Tests.Dbl
{
    /// <summary>E-invoices: create and chain, clear, report and read back, against the ZATCA stand-in.</summary>
    [Collection(TestDb.Collection)]
    public class EInvoiceTests : IClassFixture<TestDb>, IDisposable
    {
        /// <summary>
        /// The previous-invoice hash expected on the first invoice of a machine that has no earlier
        /// invoice.
        /// </summary>
        const string StartHash = "NWZlY2ViNjZmZmM4NmYzOGQ5NTI3ODZjNmQ2OTZjNzljMmRiYzIzOWRkNGU5MWI0NjcyOWQ3M2EyN2ZiNTdlOQ==";
        readonly string app = AppPath();
        readonly Entity.Zatca.ZatcaCert cert;

        /// <summary>
        /// The certificate Start returns is the one the reporter test puts back into
        /// Cookies.ZCertificate.
        /// </summary>
        public EInvoiceTests(TestDb db) { cert = Start(db, app); }

        public void Dispose() => Directory.Delete(app, true);

        /// <summary>
        /// Builds a header dated 10 March 2025 with a new UUID. Totals 200 + VAT 30 = cash 230
        /// match Lines. Operation 4 gets ourref "1", and every other operation gets an empty one.
        /// </summary>
        static TransactionsHD Hd(int no, int op = 3, char type = 'S', string mcno = "1") => new TransactionsHD
        {
            Operation_ID = op, Transaction_No = no, Transaction_Dates = 20250310, issyear = 2025, MCNO = mcno, InvType = type, UUID = Guid.NewGuid().ToString(),
            Tim = "10:15:00", Transaction_Total = 200, VATLIN = 30, Cash_Amount = 230, DISCTYPE = '=', ourref = op == 4 ? "1" : ""
        };

        /// <summary>
        /// One standard-rated line of 2 at 100 with 15% VAT, giving Hd's 200 and 30.
        /// </summary>
        static List<TransactionDT> Lines() => new List<TransactionDT>
        {
            new TransactionDT { INVLN = 1, Item_ID = 1, Item_Code = "1001", ItemDescription = "صنف", Item_qty = 2, Item_Price = 100, VAT = 15, VATCategoryCode = "S" }
        };

        static Entity.Accounting.cAccounts Buyer() => new Entity.Accounting.cAccounts
        {
            Account_Name = "شركة العميل", VATNO = "311111111111113", StreetName = "شارع الملك", BuildingNumber = "1234", PlotIdentification = "12",
            CitySubdivisionName = "العليا", CityName = "الرياض", PostalZone = "12345"
        };

        /// <summary>Each signed invoice carries the previous hash and ICV + 1 and is stored; the next one chains to it.</summary>
        [Fact]
        public void CreateSignsAndChains()
        {
            var e = new EInvoice();
            // The first invoice of machine 2 gets ICV 1 and the starting hash as its previous
            // hash. Chain reads the counter and that hash back from the XML.
            var first = e.Create(Hd(101, mcno: "2"), Lines(), null, null, out string pih, out int icv);
            Assert.Equal((StartHash, 1), (pih, icv));
            Assert.Equal(("1", StartHash), Chain(first.invoice));
            // The stored row is keyed by year, operation, date, machine and number. It keeps the
            // counter, hash, QR, XML and UUID.
            var stored = new DAL.ZATCA.EInvoice().getEInvoice(2025, 3, 20250310, 2, 101);
            Assert.Equal((1, first.invoiceHash, first.QR, first.invoice, first.uuid), (stored.ICV, stored.INVHASH, stored.QR, stored.INVOICE, stored.UIID));

            // The next invoice, a return with a buyer, takes ICV 2 and the first invoice's hash.
            var second = e.Create(Hd(102, 4, mcno: "2"), Lines(), Buyer(), null, out pih, out icv);
            Assert.Equal((first.invoiceHash, 2), (pih, icv));
            Assert.Equal(("2", first.invoiceHash), Chain(second.invoice));
            e.Create(Hd(103, mcno: "2"), Lines(), null, null, out pih, out icv, false);    // not saved: the chain stays
            // Since invoice 103 was not saved, its out values still show the next place in the
            // chain: the second invoice's hash and counter 3.
            Assert.Equal((second.invoiceHash, 3), (pih, icv));
            Assert.Null(new DAL.ZATCA.EInvoice().getEInvoice(2025, 3, 20250310, 2, 103));

            // A tax invoice ('T') without a buyer cannot build its XML, so it throws with this
            // message.
            var ex = Assert.Throws<InvalidOperationException>(() => e.Create(Hd(104, 3, 'T'), Lines(), null, null));
            Assert.Equal("تعذر إنشاء XML للفاتورة الضريبية: بيانات العميل أو الحساب غير متوفرة.", ex.Message);
            // Operation 1 produces no e-invoice: null comes back, with pih null and icv 0.
            Assert.Null(e.Create(Hd(105, 1), Lines(), null, null, out pih, out icv));
            Assert.Equal((null, 0), (pih, icv));
            // With ZATCA switched off Create returns null. The setting is restored at once.
            AppSetting.ZATCA = false;
            Assert.Null(e.Create(Hd(106), Lines(), null, null));
            AppSetting.ZATCA = true;
        }

        /// <summary>A cleared tax invoice is stored as cleared and read back so; a rejected one keeps its messages.</summary>
        [Fact]
        public void ClearanceAndReadBack()
        {
            var e = new EInvoice();
            TransactionsHD hd = Hd(201, 7, 'T', "3");
            var signed = e.Create(hd, Lines(), Buyer(), null);
            string signedXml = signed.invoice, signedQr = signed.QR;
            // Clearance is awaited through Result. The answer sets CLEARED and leaves ErrMsg
            // empty.
            var cleared = e.Clearance(hd, signed).Result;
            Assert.True(cleared.CLEARED);
            Assert.Equal("", cleared.ErrMsg);
            // Reading with 'T' returns the cleared copy, with the QR that clearance returned and
            // the XML and hash of the cleared record.
            var back = e.getEInvoice('T', 2025, 7, 20250310, 3, 201);
            var stored = new DAL.ZATCA.ClearedInvoice().getEInvoice(2025, 7, 20250310, 3, 201);
            Assert.True(back.CLEARED);
            Assert.Equal((hd.UUID, cleared.QR, stored.INVOICE, stored.INVHASH), (back.uuid, back.QR, back.invoice, back.invoiceHash));
            Assert.True(new DAL.ZATCA.EInvoice().getEInvoice(2025, 7, 20250310, 3, 201).STATUS);
            // getCleardEInvoice returns the invoice as signed at creation, with CLEARED false.
            var plain = e.getCleardEInvoice(2025, 7, 20250310, 3, 201);
            Assert.Equal((signedXml, signedQr, false), (plain.invoice, plain.QR, plain.CLEARED));

            // A simplified invoice sent to clearance is refused.
            TransactionsHD s = Hd(202, mcno: "3");
            var refused = e.Clearance(s, e.Create(s, Lines(), null, null)).Result;
            Assert.False(refused.CLEARED);
            Assert.Contains("must be sent to reporting", refused.ErrMsg);
            // The refusal is stored as a single error message, invalid-invoice-type, for machine
            // 3's invoice 202.
            var msgs = new DAL.ZATCA.ZatacMessages().List(20250310, 3, 202, 2025, 3);
            Assert.Equal("invalid-invoice-type", Assert.Single(msgs).code);
            Assert.Equal('E', msgs[0].MType);
            Assert.False(new DAL.ZATCA.EInvoice().getEInvoice(2025, 3, 20250310, 3, 202).STATUS);   // sent, with an error
            var simplified = e.getEInvoice('S', 2025, 3, 20250310, 3, 202);
            Assert.False(simplified.CLEARED);
            // Type 'X' gives null, and so does getCleardEInvoice for invoice 999, which was never
            // created.
            Assert.Null(e.getEInvoice('X', 2025, 3, 20250310, 3, 202));
            Assert.Null(e.getCleardEInvoice(2025, 3, 20250310, 3, 999));
        }

        /// <summary>Pending simplified invoices of each machine with a certificate are reported once: status 1, counts, warnings.</summary>
        [Fact]
        public void ReporterReportsPendingInvoices()
        {
            var e = new EInvoice();
            e.Create(Hd(301), Lines(), null, null);
            e.Create(Hd(302, 4), Lines(), null, null);
            Cookies.ZCertificate = new Entity.Zatca.ZatcaCert();                 // signed with a certificate the authority did not issue
            e.Create(Hd(303), Lines(), null, null);
            e.Create(Hd(304, 3, 'T'), Lines(), Buyer(), null);                  // tax invoices are cleared, not reported
            Cookies.ZCertificate = cert;
            var reporter = new Reporter();
            // Run reports machine 1's pending simplified invoices 301, 302 and 303 and returns 3;
            // tax invoice 304 is not among them. Invoice 303 is still reported but draws a
            // warning.
            Assert.Equal(3, reporter.Run().Result);
            var dal = new DAL.ZATCA.EInvoice();
            Assert.Empty(dal.ListVATINVOICE("1", '0'));
            Assert.True(dal.getEInvoice(2025, 3, 20250310, 1, 301).STATUS && dal.getEInvoice(2025, 4, 20250310, 1, 302).STATUS);
            var w = Assert.Single(new DAL.ZATCA.ZatacMessages().List(20250310, 3, 303, 2025, 1));
            Assert.Equal(('W', "invalid-signing-certificate"), (w.MType, w.code));
            Assert.Equal(3, reporter.Run().Result);                             // nothing new: the count stays

            // The loop of one machine, started on a window's thread, reports at once, then waits its interval
            // (10 hours here) without holding that thread: the step it posted back returns.
            e.Create(Hd(305), Lines(), null, null);
            // A loop bound to one certificate and machine "1". Its interval of 600 is the one the
            // comment calls 10 hours.
            var loop = new Reporter(cert, "1");
            var window = new Steps();
            // The context is set only around Run, so the loop's first await captures Steps and
            // posts its continuation there. The finally clears it so later code runs without it.
            System.Threading.SynchronizationContext.SetSynchronizationContext(window);
            try { loop.Run(600); }
            finally { System.Threading.SynchronizationContext.SetSynchronizationContext(null); }
            // Polls up to 100 times at 100 ms, about 10 seconds, until a posted step has run.
            for (int i = 0; i < 100 && window.Returned == 0; i++) System.Threading.Thread.Sleep(100);
            Assert.Equal(1, window.Returned);
            // The loop reported one invoice, 305.
            Assert.Equal(1, loop.InvCount);
            Assert.True(dal.getEInvoice(2025, 3, 20250310, 1, 305).STATUS);
        }

        /// <summary>A window thread's context: runs each posted step and counts the steps that gave the thread back.</summary>
        sealed class Steps : System.Threading.SynchronizationContext
        {
            /// <summary>
            /// Incremented through Interlocked on whatever thread posts, and read by the polling
            /// loop.
            /// </summary>
            public int Returned;

            public override void Post(System.Threading.SendOrPostCallback d, object state)
            {
                // Runs the step inline on the posting thread instead of queuing it, then counts
                // it.
                d(state);
                System.Threading.Interlocked.Increment(ref Returned);
            }
        }

        /// <summary>Tobacco lines count once in the header totals, as other lines; a reservation maps to an invoice of operation 7.</summary>
        [Fact]
        public void ReCalTotalsAndReservations()
        {
            var e = new EInvoice();
            var hd = new TransactionsHD { DISCTYPE = '%', Transaction_Total = 300, Transaction_Discount = 10 };
            var head = new ZATCA.Zalverix.Entity.Shared.TrHD();
            // The '%' discount of 10 on a total of 300 gives DISAMT 30. TOTAL is 100 + 100 * 2 =
            // 300, so the TAX1 line counts like any other.
            e.ReCalTotals(hd, new List<TransactionDT> { new TransactionDT { Item_Price = 100, Item_qty = 1 }, new TransactionDT { Item_Price = 100, Item_qty = 2, TAX1 = 100 } }, head);
            Assert.Equal((300m, 30m), (head.TOTAL, head.DISAMT));

            var r = new Entity.Reservations.cReservationsHD { Reservation_No = 9, Reservation_Date = new DateTime(2025, 3, 10, 18, 5, 0), Reservation_Total = 200,
                Reservation_Discount = 10, DISC_TYPE = '%', VATLIN = 27, Cash_Amount = 207, Card_Amount = 0 };
            // The reservation maps to operation 7, with the date as yyyymmdd, the time as HH:mm:ss
            // and the 10% discount of 200 = 20. The type is 'S' and the UUID a new GUID.
            TransactionsHD t = e.getObject(r);
            Assert.Equal((7, 9, 20250310, "18:05:00", 20m, 'S'), (t.Operation_ID, t.Transaction_No, t.Transaction_Dates, t.Tim, t.Transaction_Discount, t.InvType));
            Assert.True(Guid.TryParse(t.UUID, out _));
            // Each reservation line maps field by field: LNNO to INVLN, code, description,
            // quantity, price and VAT.
            var lines = e.getList(new List<Entity.Reservations.ReservationsDT> { new Entity.Reservations.ReservationsDT { LNNO = 1, ItemCode = "55", ItemDesc = "غرفة", ItemQty = 2, ItemPrice = 100, VAT = 15 } });
            Assert.Equal((1, "55", "غرفة", 2m, 100m, 15m), (lines[0].INVLN, lines[0].Item_Code, lines[0].ItemDescription, lines[0].Item_qty, lines[0].Item_Price, lines[0].VAT));
        }
    }
}
