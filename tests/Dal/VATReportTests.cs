/*
 * Checks that DAL.Reports.VAT.getVATTransaction returns one row per header, with the property
 * names the VAT report binds to and the line amounts split by VAT profile and rate. Headers are
 * inserted straight into TransactionsTable with fixed totals, and lines go through
 * DAL.TransactionsDT.Save. The rows are read by reflection through P, since only their property
 * names are checked.
 */
using System;
using System.Linq;
using Entity;
using Xunit;

namespace Tests.Dal
{
    [Collection(TestDb.Collection)]
    public class VATReportTests : IClassFixture<TestDb>
    {
        readonly TestDb db;

        public VATReportTests(TestDb db) { this.db = db; db.Use(); }

        /// <summary>
        /// Reads a property by name through reflection. A missing property makes GetProperty return
        /// null, and the call then throws, which fails the test.
        /// </summary>
        static object P(object o, string name) => o.GetType().GetProperty(name).GetValue(o);

        /// <summary>
        /// Inserts a posted header dated 10 March 2025, with amount 115, VAT 15 and VATAMT 100, and
        /// returns its identity key.
        /// </summary>
        int Header(int movmnt, int no)
        {
            return Convert.ToInt32(TestDb.Scalar(db.Db,
                "INSERT INTO TransactionsTable (Operation_ID, Transaction_No, Transaction_Dates, issyear, Transaction_Title, " +
                "Transaction_Amount, VATLIN, VATAMT, TAX1AMT, ourref, VATNO, VATNAME, IsPosted) VALUES (" + movmnt + ", " + no +
                ", 20250310, 2025, N'بيع', 115, 15, 100, 0, '', '310000000000003', N'عميل', 1); SELECT CAST(SCOPE_IDENTITY() AS int)"));
        }

        void Line(int trId, int movmnt, decimal price, decimal vat, int profile)
        {
            new DAL.TransactionsDT().Save(new TransactionDT { Transaction_ID = trId, Operation_ID = movmnt, Item_qty = 1, Item_Price = price, VAT = vat, VATProfileID = profile });
        }

        [Fact]
        public void RowsCarryTheNamesTheReportReads()
        {
            int sale = Header(3, 1), ret = Header(4, 2);
            Line(sale, 3, 100, 15, 1);
            Line(sale, 3, 40, 0, 2);
            Line(sale, 3, 30, 0, 3);       // exempt
            Line(sale, 3, 20, 5, 1);       // standard profile at another rate: to review
            Line(ret, 4, 100, 15, 1);

            // The period covers 1 to 31 March 2025, and the list "3,4" takes in both sales and
            // returns; the sale row comes first.
            var rows = new DAL.Reports.VAT().getVATTransaction(20250301, 20250331, "3,4");
            Assert.Equal(2, rows.Count);
            object s = rows[0], r = rows[1];
            // From the sale's lines: the 15% line of 100 matches VATAMT, the profile 2 line of 40
            // at 0% shows as both ZEROAMT and NOTVATAMT, the profile 3 line of 30 shows as exempt,
            // and profile 1 at 5% goes to VATREVIEWAMT.
            Assert.Equal(3, P(s, "MOVMNT"));
            Assert.Equal(100m, P(s, "VATAMT"));
            Assert.Equal(40m, P(s, "ZEROAMT"));
            Assert.Equal(40m, P(s, "NOTVATAMT"));
            Assert.Equal(30m, P(s, "EXEMPTAMT"));
            Assert.Equal(20m, P(s, "VATREVIEWAMT"));
            Assert.Equal(0m, P(s, "OUTSCOPEAMT"));
            Assert.Equal(15m, P(s, "VATLIN"));
            Assert.Equal(115m, P(s, "Transaction_Amount"));
            Assert.Equal("بيع", P(s, "Transaction_Title"));
            Assert.Equal("", P(s, "Ref"));
            Assert.Equal("+", P(s, "VATOPR").ToString());
            // The return row, of operation 4, carries VATAMT, VATLIN and Transaction_Amount
            // negated.
            Assert.Equal(new object[] { -100m, -15m, -115m }, new[] { P(r, "VATAMT"), P(r, "VATLIN"), P(r, "Transaction_Amount") });
        }
    }
}
