/*
 * Exercises the ZalveRix.DB classes for item groups, item stock and prices, and invoices. Rows are
 * inserted with parameterized SQL through Exec, which binds each value as @p0, @p1 and so on and
 * returns the first column of the first row, here the SCOPE_IDENTITY key. The constructor selects
 * the database and sets DBL.MCSetting.Company_NO to 1, which the invoice lookups filter on. The
 * invoice test switches it to 2 and back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;
using ZalveRix.DB;

namespace Tests.Db
{
    /// <summary>The program's own database classes (ZalveRix.DB) on a fresh database.</summary>
    [Collection(TestDb.Collection)]
    public class DbClassesTests : IClassFixture<TestDb>
    {
        readonly TestDb db;

        public DbClassesTests(TestDb db) { this.db = db; db.Use(); DBL.MCSetting.Company_NO = 1; }

        /// <summary>Runs sql with @p0, @p1 ... bound to values; returns the first value.</summary>
        int Exec(string sql, params object[] values)
        {
            // A null value is bound as DBNull.Value, because a SqlParameter whose Value is null is
            // sent as not supplied.
            object r = TestDb.Scalar(db.Db, sql, values.Select((v, i) => new SqlParameter("@p" + i, v ?? DBNull.Value)).ToArray());
            // A null or DBNull result gives 0 instead of throwing in Convert.ToInt32.
            return r == null || r is DBNull ? 0 : Convert.ToInt32(r);
        }

        int Item(string code, int group, int sup) => Exec(
            "INSERT INTO ItemsTable (ItemCode, ItemDescription, GroupID, Sup_ID, SalesPrice) VALUES (@p0, @p1, @p2, @p3, 12); SELECT CAST(SCOPE_IDENTITY() AS int)",
            code, "صنف " + code, group, sup);

        /// <summary>
        /// Book defaults to 1 and UUID to NULL. Every header is dated 10 March 2025 in year 2025.
        /// </summary>
        int Header(int movmnt, int no, bool posted, int book = 1, string uuid = null) => Exec(
            "INSERT INTO TransactionsTable (Operation_ID, Transaction_No, Transaction_Dates, issyear, Book_ID, IsPosted, UUID) " +
            "VALUES (@p0, @p1, 20250310, 2025, @p2, @p3, @p4); SELECT CAST(SCOPE_IDENTITY() AS int)", movmnt, no, book, posted, uuid);

        int Line(int trId, int movmnt, int item, decimal qty, decimal price, int invln = 0) => Exec(
            "INSERT INTO TransactionsDetailsTable (Transaction_ID, Operation_ID, Item_ID, Item_qty, Item_Price, INVLN) " +
            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5); SELECT CAST(SCOPE_IDENTITY() AS int)", trId, movmnt, item, qty, price, invln);

        /// <summary>
        /// Converts one column of every row to int, so lists of ids can be compared.
        /// </summary>
        static int[] Ints(DataTable dt, string col) => dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[col])).ToArray();

        [Fact]
        public void ItemGroups_ListNameAddRenameDelete()
        {
            var g = new cItemGroup();
            g.AddNewGroup("مشروبات", "Drinks");
            // The new group's id is taken as the highest ID that GetItemsGroups('X') lists.
            int id = Ints(g.GetItemsGroups('X'), "ID").Max();

            // 'A' selects the Arabic name column and 'E' the English one.
            DataTable ar = g.GetItemsGroups('A'), en = g.GetItemsGroups('E');
            Assert.Equal(new[] { "ID", "ItemGroupName" }, ar.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "ID", "En_ItemGroupName" }, en.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("مشروبات", g.getGroupName(id, 'A'));
            Assert.Equal("Drinks", g.getGroupName(id, 'E'));
            Assert.Equal("", g.getGroupName(id, 'X'));      // no SQL for other letters: "" rather than an error
            // An id with no group also gives an empty name.
            Assert.Equal("", g.getGroupName(id + 50, 'A'));

            g.UpdateGroup(id, "عصائر", null);             // a null name is stored as ""
            Assert.Equal("عصائر", g.getGroupName(id, 'A'));
            Assert.Equal("", g.getGroupName(id, 'E'));

            g.DeleteGroup(id);
            Assert.DoesNotContain(id, Ints(g.GetItemsGroups('A'), "ID"));
        }

        [Fact]
        public void ItemPrices_StockHistoryCostIdsAndPriceLists()
        {
            int a = Item("A1", 5, 9), b = Item("B1", 0, 0);
            // Operation 8 is opening stock, 1 a purchase and 3 a sale. The draft purchase is saved
            // unposted.
            int open = Header(8, 1, true), p1 = Header(1, 7, true), p2 = Header(1, 8, true), sale = Header(3, 1, true), draft = Header(1, 9, false);
            Line(open, 8, a, 4, 5);
            Line(p1, 1, a, 10, 6);
            Line(p2, 1, a, 10, 7);
            Line(sale, 3, a, 9, 10);
            Line(draft, 1, a, 100, 1);                    // not posted: no stock, no cost

            var ip = new CItemPrices();
            Assert.Equal(new[] { a, b }, Ints(ip.getItemsQty(), "Item_ID").OrderBy(x => x));
            // Posted stock of a is 4 opening + 10 + 10 purchased - 9 sold = 15.
            Assert.Equal(15m, Convert.ToDecimal(ip.getItemsQty(a, true).Rows[0]["Qty"]));
            // The single-int overload filters by group 5, which only a has.
            Assert.Equal(new[] { a }, Ints(ip.getItemsQty(5), "Item_ID"));
            // Purchases, opening stock and orders, newest first, posted or not.
            Assert.Equal(new[] { 1m, 7m, 6m, 5m }, ip.getItemPurchasePrices(a).Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["Item_Price"])));
            Assert.Equal(4, ip.getItemPurchasePrices().Rows.Count);

            Assert.Equal(new[] { a, b }, Ints(ip.lstZeroCostItmeID(), "ID").OrderBy(x => x));
            // Stock 15 is costed from the newest posted receipts: 10 at 7 and 5 of the 10 at 6.
            ip.OneConnect();
            // Weighted cost is (10 * 7 + 5 * 6) / 15 = 100 / 15, or 6.67 when rounded. The last
            // cost is the newest receipt's 7. The call sits between OneConnect and OnedisConnect.
            ip.Update_Balance_Price(a, 0, false);
            ip.OnedisConnect();
            DataRow cost = ip.getItemBalanceePrices(a).Rows[0];
            Assert.Equal(6.67m, Convert.ToDecimal(cost["ItemBPrice"]));
            Assert.Equal(7m, Convert.ToDecimal(cost["ItemLastCost"]));

            // After costing, only b is left with zero cost.
            Assert.Equal(new[] { b }, Ints(ip.lstZeroCostItmeID(), "ID"));
            Assert.Equal(2, ip.lstItmeID().Rows.Count);
            Assert.Equal(new[] { a }, Ints(ip.lstItmeID("A1"), "ID"));
            // lstItmeID(9) filters by supplier 9, which only a has.
            Assert.Equal(new[] { a }, Ints(ip.lstItmeID(9), "ID"));

            DataTable all = ip.ItemPriceList();
            Assert.Equal(2, all.Rows.Count);
            Assert.All(all.Rows.Cast<DataRow>(), r => Assert.Equal(0, Convert.ToInt32(r["Profit"])));
            DataTable inStock = ip.ItemPriceListWithQty();
            // Only items with stock are listed, so b, with none, is left out.
            Assert.Equal(new[] { a }, Ints(inStock, "ID"));
            Assert.Equal(15m, Convert.ToDecimal(inStock.Rows[0]["Qty"]));
            Assert.Equal(new[] { a }, Ints(ip.ItemPriceList(9), "ID"));
            Assert.Equal(new[] { a }, Ints(ip.ItemPriceListWithQty(9), "ID"));
            // Purchase number 7 of 2025 holds item a, while number 70 matches no invoice.
            Assert.Equal(new[] { a }, Ints(ip.InvPriceList(2025, 7), "ID"));
            Assert.Empty(ip.InvPriceList(2025, 70).Rows);
        }

        [Fact]
        public void Invoices_HeaderLinesAndBook()
        {
            Guid u = Guid.NewGuid(), twice = Guid.NewGuid();
            // The UUID is stored in upper case, so the lookup below must ignore case.
            int inv = Header(3, 100, true, 2, u.ToString().ToUpperInvariant());
            // Invoice 100 also exists in book 3 under another UUID. Invoice 101 shares one UUID
            // across books 2 and 4, and invoice 102's UUID is not a GUID.
            Header(3, 100, true, 3, Guid.NewGuid().ToString());
            Header(3, 101, true, 2, twice.ToString());
            Header(3, 101, true, 4, twice.ToString());
            Header(3, 102, true, 2, "not-a-guid");
            // Lines are inserted out of INVLN order. GetTransactionDetails returns them by INVLN,
            // while GetInvoiceDetailsID is compared in any order.
            int l2 = Line(inv, 3, 0, 1, 10, 2), l1 = Line(inv, 3, 0, 1, 20, 1);

            var c = new cInvoices();
            // The arguments are invoice 100, operation 3, book 2 and year 2025; only the book-2
            // header matches.
            DataTable hd = c.GetTransactionInfo(100, 3, 2, 2025);
            Assert.Equal(inv, Convert.ToInt32(hd.Rows.Cast<DataRow>().Single()["Transaction_ID"]));
            // Under company 2 neither lookup finds the invoice.
            DBL.MCSetting.Company_NO = 2;
            Assert.Empty(c.GetTransactionInfo(100, 3, 2, 2025).Rows);
            Assert.Null(c.FindInvoiceBook(100, 3, 2025, u));
            DBL.MCSetting.Company_NO = 1;

            Assert.Equal(new[] { l1, l2 }, Ints(c.GetTransactionDetails(inv), "ID"));
            Assert.Equal(new[] { l1, l2 }.OrderBy(x => x), Ints(c.GetInvoiceDetailsID(inv), "ID").OrderBy(x => x));

            Assert.Equal(2, c.FindInvoiceBook(100, 3, 2025, u));       // UUID matched whatever its case
            Assert.Null(c.FindInvoiceBook(100, 3, 2025, Guid.NewGuid()));
            Assert.Null(c.FindInvoiceBook(101, 3, 2025, twice));       // two books: ambiguous
            Assert.Null(c.FindInvoiceBook(102, 3, 2025, Guid.NewGuid())); // text that is no GUID matches nothing
        }
    }
}
