/*
 * Exercises the DAL.TransactionsDT data class on the shared test database. The first test saves,
 * updates, reads, marks and deletes local invoice lines, and the second sends a line to the remote
 * copy and marks it loaded. Both tests build their lines with Line, which fixes operation 3,
 * invoice 500 and year 2025, so the lookups by operation and by invoice number find them.
 */
using System.Linq;
using Entity;
using Xunit;

namespace Tests.Dal
{
    [Collection(TestDb.Collection)]
    public class TransactionsDTTests : IClassFixture<TestDb>
    {
        public TransactionsDTTests(TestDb db) { db.Use(); }

        /// <summary>
        /// Builds a line of the given transaction. Price 12.5 times quantity 2 gives the 25 that
        /// the remote test reads back. With discount 1 and VAT 15, the header read expects (12.5 -
        /// 1) * 15 / 100 = 1.725 of VAT.
        /// </summary>
        static TransactionDT Line(int trId, int invLn) => new TransactionDT
        {
            Transaction_ID = trId, Operation_ID = 3, INVNO = 500, INVLN = invLn, Item_ID = 7, Item_Code = "1001",
            Unit_Qty = 6, Item_qty = 2, Item_Price = 12.5m, Item_Cost = 8, Item_Discount = 1, VAT = 15,
            ISSYEAR = 2025, ISSDAT = 20250310, ItemDescription = "صنف", UnitName = "كرتون", WH_NO = 1,
            VATCategoryCode = "S", VATProfileID = 1
        };

        [Fact]
        public void SaveReadMarkAndDeleteLocalLines()
        {
            var dal = new DAL.TransactionsDT();
            TransactionDT a = Line(41, 1), b = Line(41, 2);
            b.Unit_Qty = 2.5m;
            // Save with ID 0 inserts the row and returns the new key. With the key set, it updates
            // that row and returns the same key, so a and b end up with ascending ids.
            int id = dal.Save(a);
            Assert.True(id > 0);
            a.ID = id;
            a.Item_qty = 3;
            Assert.Equal(id, dal.Save(a));
            b.ID = dal.Save(b);
            Assert.True(b.ID > id);

            var read = dal.getTransactionDetails(41).OrderBy(x => x.INVLN).ToList();
            Assert.Equal(new[] { id, b.ID }, read.Select(x => x.ID));
            Assert.Equal(3m, read[0].Item_qty);
            Assert.Equal(6m, read[0].Unit_Qty);
            // Item_Total is Item_qty times Item_Price after the update: 3 * 12.5 = 37.5. Unit_Qty
            // 6 plays no part in it.
            Assert.Equal(37.5m, read[0].Item_Total);
            Assert.Equal("S", read[0].VATCategoryCode);
            Assert.Equal(1, read[0].VATProfileID);
            // The two-argument overload also filters by operation, so operation 3 finds both lines
            // and operation 4 finds none. The three-argument call matches operation 3, invoice 500
            // and year 2025.
            Assert.Equal(2, dal.getTransactionDetails(41, 3).Count);
            Assert.Empty(dal.getTransactionDetails(41, 4));
            Assert.Equal(2, dal.getTransactionDetails(3, 500, 2025).Count);

            var full = dal.getByHeader(new TransactionsHD { Transaction_ID = 41 }).OrderBy(x => x.INVLN).ToList();
            Assert.Equal(2, full.Count);
            Assert.Equal("صنف", full[0].ItemDescription);
            Assert.Equal("كرتون", full[0].UnitName);
            Assert.Equal(6m, full[0].Unit_Qty);
            Assert.Equal(37.5m, full[0].Item_Total);
            // VATAMT is taken per unit, (price - discount) * rate / 100, so the quantity of 3 does
            // not scale it.
            Assert.Equal((12.5m - 1) * 15 / 100, full[0].VATAMT);
            Assert.Equal(2.5m, full[1].Unit_Qty);

            // NotSentList holds both lines until MarkAsSent is called on a with isSent 1; after
            // that only b is left.
            Assert.Equal(new[] { 6m, 2.5m }, dal.NotSentList().Where(x => x.Transaction_ID == 41).OrderBy(x => x.INVLN).Select(x => x.Unit_Qty));
            a.isSent = 1;
            dal.MarkAsSent(a);
            Assert.Equal(new[] { b.ID }, dal.NotSentList().Where(x => x.Transaction_ID == 41).Select(x => x.ID));

            // Delete removes one row by its id and returns 1. delete(41, 3) then clears what is
            // left of transaction 41 under operation 3.
            Assert.Equal(1, dal.Delete(a));
            dal.delete(41, 3);
            Assert.Empty(dal.getTransactionDetails(41));
        }

        [Fact]
        public void SendLinesToTheRemoteCopy()
        {
            var dal = new DAL.TransactionsDT();
            TransactionDT line = Line(42, 1);
            line.ID = 99;
            // Send writes the line to the remote copy and returns the remote key. The local ID
            // comes back reset to 0, and no local row is written.
            int remoteId = dal.Send(line);
            Assert.True(remoteId > 0);
            Assert.Equal(0, line.ID);
            Assert.Empty(dal.getTransactionDetails(42));

            var remote = dal.getRemoteByHeader(new TransactionsHD { Transaction_ID = 42 });
            Assert.Equal(remoteId, Assert.Single(remote).ID);
            Assert.Equal(25m, remote[0].Item_Total);
            Assert.Contains(dal.NotLoadedList(), x => x.ID == remoteId);

            line.isSent = 1;
            // MarkAsLoaded is called on the same object, whose ID is now 0, and it takes the
            // remote row out of NotLoadedList.
            dal.MarkAsLoaded(line);
            Assert.DoesNotContain(dal.NotLoadedList(), x => x.ID == remoteId);
        }
    }
}
