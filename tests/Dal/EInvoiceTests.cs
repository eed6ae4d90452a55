/*
 * Checks DAL.ZATCA.EInvoice against the shared database: saving e-invoices onto a per-machine
 * chain, reading the chain tail, changing send status and listing. It also checks the reserve,
 * release and complete calls used to reissue a rejected invoice. Inv derives each invoice's hash
 * from its ICV and its QR from its number, so assertions can tell the rows apart. Each fact uses
 * its own machine number so the two chains never mix. In the reissue fact, a reservation needs the
 * current UUID, only one may be held at a time, and completion needs the held reservation, the
 * tail hash and the next ICV.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Xunit;
using EInv = Entity.Zatca.EInvoice;

namespace Tests.Dal
{
    [Collection(TestDb.Collection)]
    public class EInvoiceTests : IClassFixture<TestDb>
    {
        /// <summary>
        /// Expected INVHASH of the tail returned for a machine with no saved invoices.
        /// </summary>
        const string StartHash = "NWZlY2ViNjZmZmM4NmYzOGQ5NTI3ODZjNmQ2OTZjNzljMmRiYzIzOWRkNGU5MWI0NjcyOWQ3M2EyN2ZiNTdlOQ==";
        readonly TestDb db;

        public EInvoiceTests(TestDb db) { this.db = db; db.Use(); }

        // ListInvoice gives anonymous objects (internal to DAL), so they are read by reflection.
        static object P(object o, string name) => o.GetType().GetProperty(name).GetValue(o);

        /// <summary>
        /// Builds an invoice with a fixed year and day and a fresh UIID. Inv("2", 3, 201, 1) gets
        /// INVHASH "hash1" and QR "qr201".
        /// </summary>
        static EInv Inv(string mcno, int movmnt, int invNo, int icv, char type = 'S') => new EInv
        {
            ISSYEAR = 2025, ISSDAT = 20250310, MCNO = mcno, MOVMNT = movmnt.ToString(), INVNO = invNo, ICV = icv,
            UIID = Guid.NewGuid().ToString(), INVHASH = "hash" + icv, QR = "qr" + invNo, INVOICE = "PEludm9pY2U+", INVTYPE = type
        };

        [Fact]
        public void ChainStatusAndLists()
        {
            var dal = new DAL.ZATCA.EInvoice();
            // Before any save on machine "2", the tail has ICV 0 and StartHash.
            EInv first = dal.getPreviceInvoice(2025, 20250310, "2", "3");
            Assert.Equal(0, first.ICV);
            Assert.Equal(StartHash, first.INVHASH);

            // Three invoices on one machine with ICVs 1 to 3, for operations 3, 4 and 7. The last
            // one has type 'T'.
            EInv a = Inv("2", 3, 201, 1), b = Inv("2", 4, 202, 2), t = Inv("2", 7, 203, 3, 'T');
            Assert.Equal(1, dal.Save(a));
            Assert.Equal(1, dal.Save(b));
            Assert.Equal(1, dal.Save(t));
            // The tail is asked for with operation "3" yet returns the operation-7 invoice, so the
            // chain runs per machine across operations and types.
            EInv tail = dal.getPreviceInvoice(2025, 20250310, "2", "3");
            Assert.Equal(3, tail.ICV);
            Assert.Equal("hash3", tail.INVHASH);
            Assert.Equal(t.UIID, tail.UIID);
            Assert.Contains("2", dal.ListMC());

            // Status '0' lists the unsent invoices 201 and 202. The 'T' invoice 203 is not
            // included.
            Assert.Equal(new[] { 201, 202 }, dal.ListVATINVOICE("2", '0').Select(x => x.INVNO));
            // ListNotes returns only the operation-4 invoice 202.
            Assert.Equal(new[] { 202 }, dal.ListNotes('0').Where(x => x.MCNO == "2").Select(x => x.INVNO));
            Assert.Equal(a.UIID, dal.ListVATINVOICE(201, "3").UIID);
            // Called with the following day, all three unsent invoices are reported. Called with
            // the same day, nothing is.
            Assert.Equal(3, dal.NotSentAlart(2025, 20250311).Count(x => x.MCNO == "2"));
            Assert.Empty(dal.NotSentAlart(2025, 20250310));

            Assert.Equal(1, dal.Change_Status(2025, 201, a.UIID, '1', 0, 0));
            // The 2 passed here is read back later as ERRS 2 in ListInvoice.
            Assert.Equal(1, dal.Change_Status(2025, 202, b.UIID, '1', 2, 1));
            // After both changes, no invoice with status '0' remains on the machine.
            Assert.Empty(dal.ListVATINVOICE("2", '0'));
            Assert.Equal(new[] { 201, 202 }, dal.ListVATINVOICE("2", '1').Select(x => x.INVNO));

            EInv stored = dal.getEInvoice(2025, 3, 20250310, 2, 201);
            Assert.True(stored.STATUS);
            Assert.Equal('S', stored.INVTYPE);
            Assert.Equal("PEludm9pY2U+", stored.INVOICE);
            Assert.False(dal.getEInvoice(2025, 4, 20250310, 2, 202).STATUS);
            Assert.Null(dal.getEInvoice(2025, 3, 20250310, 2, 999));
            // getQR returns "" rather than null for a missing invoice.
            Assert.Equal("qr201", dal.getQR(2025, 201, "3", 2));
            Assert.Equal("", dal.getQR(2025, 999, "3", 2));

            // ListInvoice rows are anonymous, so their fields are read through P.
            object row = dal.ListInvoice(20250301, 20250331, 'S').Single(x => (int)P(x, "INVNO") == 202);
            Assert.Equal("Cash sales return", P(row, "Operation_Name"));
            Assert.Equal(2, P(row, "ERRS"));
            Assert.Equal(true, P(row, "STATUS"));
            Assert.Equal(false, P(row, "REISSUED"));
            // The 'T' list includes invoice 203.
            Assert.Single(dal.ListInvoice(20250301, 20250331, 'T'), x => (int)P(x, "INVNO") == 203);
        }

        [Fact]
        public void ReissueOfARejectedInvoice()
        {
            var dal = new DAL.ZATCA.EInvoice();
            EInv rejected = Inv("3", 3, 301, 1);
            dal.Save(rejected);
            dal.Change_Status(2025, 301, rejected.UIID, '1', 1, 0);
            // Adds a transaction header holding the rejected invoice's UUID. trId is the header
            // that the reissue calls work on.
            int trId = Convert.ToInt32(TestDb.Scalar(db.Db,
                "INSERT INTO TransactionsTable (Operation_ID, Transaction_No, Transaction_Dates, issyear, MCNO, Company_No, UUID, IsPosted) " +
                "VALUES (3, 301, 20250310, 2025, '3', 1, @uuid, 1); SELECT CAST(SCOPE_IDENTITY() AS int)",
                new SqlParameter("@uuid", rejected.UIID)));
            Guid old = Guid.Parse(rejected.UIID), n1 = Guid.NewGuid(), n2 = Guid.NewGuid();

            // Reserving with a UUID that is not the header's current one fails with error 51000.
            Assert.Equal(51000, Assert.Throws<SqlException>(() => dal.ReserveReissue(trId, 1, Guid.NewGuid(), n1)).Number);
            // Passing 2 in place of 1, even with the correct UUID, also fails with 51000.
            Assert.Equal(51000, Assert.Throws<SqlException>(() => dal.ReserveReissue(trId, 2, old, n1)).Number);
            dal.ReserveReissue(trId, 1, old, n1);
            // While n1 holds the reservation, another reservation fails with 51001 until
            // ReleaseReissue frees it.
            Assert.Equal(51001, Assert.Throws<SqlException>(() => dal.ReserveReissue(trId, 1, old, n2)).Number);
            dal.ReleaseReissue(trId, n1);
            dal.ReserveReissue(trId, 1, old, n2);

            EInv again = Inv("3", 3, 301, 2);
            // Completing with n1, whose reservation was released, fails with 51002.
            Assert.Equal(51002, Assert.Throws<SqlException>(() => dal.CompleteReissue(trId, n1, 3, 3, again, "hash1")).Number);
            // The 51003 error comes both from a hash other than the tail's "hash1" and, two steps
            // later, from ICV 3 where the chain expects 2.
            Assert.Equal(51003, Assert.Throws<SqlException>(() => dal.CompleteReissue(trId, n2, 3, 3, again, "other")).Number);
            again.ICV = 3;
            Assert.Equal(51003, Assert.Throws<SqlException>(() => dal.CompleteReissue(trId, n2, 3, 3, again, "hash1")).Number);
            again.ICV = 2;
            dal.CompleteReissue(trId, n2, 3, 3, again, "hash1");

            // After completion, the chain tail is the reissued invoice with ICV 2 and UUID n2, and
            // the header's UUID is switched to n2.
            EInv tail = dal.getPreviceInvoice(2025, 20250310, "3", "3");
            Assert.Equal(2, tail.ICV);
            Assert.Equal(n2.ToString(), tail.UIID);
            Assert.Equal(n2.ToString(), TestDb.Scalar(db.Db, "SELECT UUID FROM TransactionsTable WHERE Transaction_ID = " + trId));
            var listed = dal.ListInvoice(20250310, 20250310, 'S').Where(x => (int)P(x, "INVNO") == 301).ToList();
            // The rejected row is flagged REISSUED and the new row is not.
            Assert.Equal(true, P(listed.Single(x => (string)P(x, "UIID") == rejected.UIID), "REISSUED"));
            Assert.Equal(false, P(listed.Single(x => (string)P(x, "UIID") == n2.ToString()), "REISSUED"));
            // After completion, a reservation with the old UUID fails with 51001.
            Assert.Equal(51001, Assert.Throws<SqlException>(() => dal.ReserveReissue(trId, 1, old, Guid.NewGuid())).Number);
        }
    }
}
