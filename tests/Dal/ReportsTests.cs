/*
 * Runs DAL.Reports queries over rows that each fact inserts, and checks totals traced by hand from
 * the inserted quantities, prices, discounts, VAT and costs. Acc saves an account and Item inserts
 * an item with a group and prices. Hd inserts a header with debit and credit accounts, while Ln
 * saves a line through DAL.TransactionsDT. Every fact isolates its rows by its own period, year,
 * item group or warehouse, because the database is shared with the other test classes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Entity;
using Entity.Accounting;
using Xunit;

namespace Tests.Dal
{
    /// <summary>The report queries of DAL.Reports on rows each test makes (its own dates, years or accounts).</summary>
    [Collection(TestDb.Collection)]
    public class ReportsTests : IClassFixture<TestDb>
    {
        readonly TestDb db;

        public ReportsTests(TestDb db) { this.db = db; db.Use(); }

        static object P(object o, string name) => o.GetType().GetProperty(name).GetValue(o);
        /// <summary>
        /// Converts a cell or property to decimal, whether the query returns decimal or another
        /// numeric type.
        /// </summary>
        static decimal D(object v) => Convert.ToDecimal(v);
        /// <summary>
        /// Formats a date as an int in yyyyMMdd form, the form the tables store.
        /// </summary>
        static int Ymd(DateTime d) => int.Parse(d.ToString("yyyyMMdd"));

        /// <summary>
        /// The account number is 900000 plus the name's length, and a VAT number is set only when
        /// vat is true.
        /// </summary>
        static int Acc(string name, int kind, bool vat = false) =>
            new DAL.Accounting.Accounts().FSave(new cAccounts { Account_Name = name, Account_Number = 900000 + name.Length, Acc_Desc = kind, ISVAT = vat, VATNO = vat ? "310000000000003" : "" });

        /// <summary>
        /// Unlike the header helper in DalClassesTests, this one takes the debit and credit
        /// accounts, the amount and VATLIN, and defaults the year to 2025.
        /// </summary>
        int Hd(int op, int no, int date, int dt, int cr, decimal amount, int year = 2025, bool posted = true, decimal vatlin = 0) =>
            Convert.ToInt32(TestDb.Scalar(db.Db,
                "INSERT INTO TransactionsTable (Operation_ID, Transaction_No, Transaction_Dates, issyear, Dt_Account_ID, Cr_Account_ID, Transaction_Amount, VATLIN, Transaction_Title, IsPosted) " +
                $"VALUES ({op}, {no}, {date}, {year}, {dt}, {cr}, {amount}, {vatlin}, N'حركة', {(posted ? 1 : 0)}); SELECT CAST(SCOPE_IDENTITY() AS int)"));

        static void Ln(int tr, int op, int date, string code, decimal qty, decimal price, decimal vat = 0, decimal disc = 0, decimal cost = 0,
                       int item = 0, int unit = 1, int wh = 1, decimal tax = 0, int? profile = null) =>
            new DAL.TransactionsDT().Save(new TransactionDT
            {
                Transaction_ID = tr, Operation_ID = op, ISSDAT = date, Item_Code = code, ItemDescription = "صنف " + code, UnitName = "حبة",
                Item_qty = qty, Item_Price = price, VAT = vat, Item_Discount = disc, Item_Cost = cost, Item_ID = item, Unit_Qty = unit,
                WH_NO = wh, TAX1LIN = tax, VATProfileID = profile
            });

        int Item(string code, int group, decimal bPrice = 0, decimal lastCost = 0) =>
            Convert.ToInt32(TestDb.Scalar(db.Db,
                $"INSERT INTO ItemsTable (ItemCode, ItemDescription, GroupID, ItemBPrice, ItemLastCost) VALUES ('{code}', N'صنف {code}', {group}, {bPrice}, {lastCost}); SELECT CAST(SCOPE_IDENTITY() AS int)"));

        [Fact]
        public void VATSummaryDetailsAndBuckets()
        {
            const int d = 20250415;
            // The customer and the first supplier are VAT-registered and the second supplier is
            // not. The sales account uses kind 0.
            int cust = Acc("عميل ضريبي", 2, true), sup = Acc("مورد مسجل", 1, true), sup2 = Acc("مورد غير مسجل", 1), sales = Acc("المبيعات", 0);
            int s = Hd(3, 11, d, 0, sales, 287.5m);
            // Quantity 2 at 100, with VAT 15, a discount of 10 per piece and TAX1LIN 20. Line B
            // has no VAT.
            Ln(s, 3, d, "A", 2, 100, 15, 10, tax: 20);
            Ln(s, 3, d, "B", 1, 50);
            Ln(Hd(4, 12, d, sales, 0, 46), 4, d, "A", 1, 40, 15);
            Ln(Hd(1, 13, d, sup, 0, 230), 1, d, "P", 1, 200, 15);
            Ln(Hd(1, 14, d, sup2, 0, 115), 1, d, "P", 1, 100, 15);
            Ln(Hd(2, 15, d, 0, sup, 34.5m), 2, d, "P", 1, 30, 15);
            // This line is unposted, so none of the totals below include it.
            Ln(Hd(3, 16, d, 0, cust, 500, posted: false), 3, d, "A", 1, 500, 15);

            // Maps each Operation_ID to a pair of {Cr, Db}.
            Func<DataTable, Dictionary<int, decimal[]>> byOp = t => t.Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r["Operation_ID"]), r => new[] { D(r["Cr"]), D(r["Db"]) });
            var vat = new DAL.Reports.VAT();
            var sum = byOp(vat.getTransactionSummary(20250401, 20250430, true));
            Assert.Equal(new[] { 1, 2, 3, 4 }, sum.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 200m, 0m }, sum[3]);   // (100-10)*2 + (20-10)*2 from TAX1LIN
            Assert.Equal(new[] { 30m, 0m }, sum[2]);
            Assert.Equal(new[] { 0m, 200m }, sum[1]);   // the unregistered supplier is left out
            Assert.Equal(new[] { 0m, 40m }, sum[4]);
            // With false, only the no-VAT line B shows up, as a credit of 50 on operation 3.
            Assert.Equal(new[] { 50m, 0m }, byOp(vat.getTransactionSummary(20250401, 20250430, false)).Single().Value);

            // Only the registered supplier's purchase 13 and the return 15 appear. Purchase 14
            // from the unregistered supplier is left out.
            DataTable inv = vat.getInVATDetails(20250401, 20250430, true);
            Assert.Equal(2, inv.Rows.Count);
            DataRow purchase = inv.Select("INVNO = 13").Single();
            Assert.Equal(new object[] { "مورد مسجل", "310000000000003", 200m }, new[] { purchase["ACCOUNT"], purchase["VATNO"], D(purchase["Db"]) });
            Assert.Equal(30m, D(inv.Select("INVNO = 15").Single()["Cr"]));

            DataTable outv = vat.getOutVATDetails(20250401, 20250430, true);
            // 180 is (100 - 10) × 2.
            Assert.Equal(180m, D(outv.Select("ACCOUNT = 'المبيعات' and Cr > 0").Single()["Cr"]));   // TAX1LIN left out here
            Assert.Equal(40m, D(outv.Select("Db > 0").Single()["Db"]));
            Assert.Equal(50m, D(vat.getOutVATDetails(20250401, 20250430, false).Rows[0]["Cr"]));

            // Exempt, outside-scope and a rate that does not match its profile; a credit return is negative.
            int b = Hd(3, 21, 20250320, 0, cust, 100);
            // Profile 3 puts 70 into the exempt amount, profile 4 puts 2 × 10 = 20 into the
            // outside-scope amount, and profile 1 with VAT 5 puts 10 into the review amount.
            Ln(b, 3, 20250320, "E", 1, 70, 0, profile: 3);
            Ln(b, 3, 20250320, "O", 2, 10, 0, profile: 4);
            Ln(b, 3, 20250320, "R", 1, 10, 5, profile: 1);
            Ln(Hd(20, 22, 20250320, cust, 0, 30), 20, 20250320, "E", 1, 30, 0, profile: 3);
            // The operations are passed as a comma-separated list.
            var rows = vat.getVATTransaction(20250320, 20250320, "3,20");
            object sale = rows.Single(x => (int)P(x, "INVNO") == 21), ret = rows.Single(x => (int)P(x, "INVNO") == 22);
            Assert.Equal(new[] { 0m, 0m, 70m, 10m, 20m }, new[] { "VATAMT", "ZEROAMT", "EXEMPTAMT", "VATREVIEWAMT", "OUTSCOPEAMT" }.Select(n => (decimal)P(sale, n)));
            Assert.Equal(new[] { -30m, -30m }, new[] { (decimal)P(ret, "EXEMPTAMT"), (decimal)P(ret, "Transaction_Amount") });
        }

        [Fact]
        public void CustomerPurchasesAndItemProfit()
        {
            int k = Acc("عميل الأرباح", 2), sales = Acc("مبيعات", 0);
            // Two credit sales and one return, all with a header amount of 0, because these
            // reports sum the lines.
            int s1 = Hd(7, 31, 20250505, k, sales, 0), s2 = Hd(7, 32, 20250506, k, sales, 0), r = Hd(20, 33, 20250507, sales, k, 0);
            Ln(s1, 7, 20250505, "A", 2, 10, cost: 6);
            Ln(s1, 7, 20250505, "B", 1, 20, disc: 2, cost: 15);
            Ln(s2, 7, 20250506, "A", 3, 10, cost: 6);
            Ln(r, 20, 20250507, "A", 1, 10, cost: 6);
            Ln(Hd(7, 34, 20250601, k, sales, 0), 7, 20250601, "A", 50, 10);   // after the period

            var dal = new DAL.Reports.Customers.Transactions();
            // The four lines in the period are returned, and the line after the period is not.
            DataTable lines = dal.getCustomerPurchase(k, 20250501, 20250531, false);
            Assert.Equal(4, lines.Rows.Count);
            Assert.Equal("+", lines.Select("Operation_ID = 20").Single()["Stock_Affect"].ToString());
            DataTable grouped = dal.getCustomerPurchase(k, 20250501, 20250531, true);
            Assert.Equal(3, grouped.Rows.Count);
            // When grouped, item A under operation 7 sums 2 + 3 = 5. The return stays in its own
            // row, giving three rows.
            Assert.Equal(5m, D(grouped.Select("Item_Code = 'A' and Operation_ID = 7").Single()["Item_qty"]));

            DataTable profit = dal.GetCustomerItemsProfit(k, 20250501, 20250531);
            // Reads one profit row by item name as doubles, in the order qty, sales, cost, profit.
            Func<string, double[]> row = n => { DataRow x = profit.Select("ITMNAME = '" + n + "'").Single(); return new[] { "Item_qty", "Sales_Total", "Cost_Total", "Profit" }.Select(c => (double)x[c]).ToArray(); };
            Assert.Equal(3, profit.Rows.Count);
            // For item A: 2 + 3 − 1 = 4 pieces, 4 × 10 = 40 sales, 4 × 6 = 24 cost and 16 profit.
            // For item B: 20 − 2 = 18 sales against a cost of 15.
            Assert.Equal(new[] { 4d, 40d, 24d, 16d }, row("صنف A"));
            Assert.Equal(new[] { 1d, 18d, 15d, 3d }, row("صنف B"));
            Assert.Equal(new[] { 5d, 58d, 39d, 19d }, row("الإجمالي"));
            // An empty period gives no rows at all, not even the total row.
            Assert.Equal(0, dal.GetCustomerItemsProfit(k, 20240101, 20240131).Rows.Count);
        }

        [Fact]
        public void ItemSalesByGroup()
        {
            // X7 and Y7 are in group 77. Z8 is in group 78 and never appears.
            int x = Item("X7", 77), y = Item("Y7", 77), z = Item("Z8", 78);
            const int d = 20250710;
            // A cash sale of 2 at 100 with a discount of 10 per piece, a credit sale of 1, and a
            // return of 1, all at VAT 15.
            Ln(Hd(3, 41, d, 0, 0, 0), 3, d, "X7", 2, 100, 15, 10, item: x);
            Ln(Hd(7, 42, d, 0, 0, 0), 7, d, "X7", 1, 100, 15, item: x);
            Ln(Hd(4, 43, d, 0, 0, 0), 4, d, "X7", 1, 100, 15, item: x);
            Ln(Hd(3, 44, d, 0, 0, 0), 3, d, "Y7", 4, 5, item: y);
            Ln(Hd(3, 45, d, 0, 0, 0), 3, d, "Z8", 9, 5, item: z);

            var dal = new DAL.Reports.Items.Sales();
            Func<DataTable, string, decimal[]> row = (t, f) => { DataRow r = t.Select(f).Single(); return new[] { D(r["Qty"]), D(r["Total"]) }; };
            DataTable net = dal.getItemsSalesByGroup(77, 20250701, 20250731, false, false);
            Assert.Equal(3, net.Rows.Count);
            // Net X7 quantity is 2 + 1 − 1 = 2. The total is 2 × 90 + 100 − 100 = 180, and the
            // total row adds Y7's 4 pieces at 5 for 6 and 200.
            Assert.Equal(new[] { 2m, 180m }, row(net, "Item_Code = 'X7'"));
            Assert.Equal(new[] { 6m, 200m }, row(net, "itmname = 'الإجمالي'"));
            DataTable netVat = dal.getItemsSalesByGroup(77, 20250701, 20250731, false, true);
            // With VAT the figures are 180 × 1.15 = 207, and 207 + 20 = 227.
            Assert.Equal(new[] { 2m, 207m }, row(netVat, "Item_Code = 'X7'"));
            Assert.Equal(new[] { 6m, 227m }, row(netVat, "itmname = 'الإجمالي'"));
            DataTable byOp = dal.getItemsSalesByGroup(77, 20250701, 20250731, true, false);
            // Split by operation there are four rows, one for each X7 operation plus Y7, and no
            // total row.
            Assert.Equal(4, byOp.Rows.Count);   // no total row
            Assert.Equal(new[] { 1m, 100m }, row(byOp, "item_code = 'X7' and Operation_Type = '-'"));
            // The row matched by operation name is the cash sale: 2 pieces, 180 net, 207 with VAT.
            Assert.Equal(new[] { 2m, 207m }, row(dal.getItemsSalesByGroup(77, 20250701, 20250731, true, true), "item_code = 'X7' and Operation_Ar_Name = 'مبيع نقدي'"));
            Assert.Equal(0, dal.getItemsSalesByGroup(77, 20250801, 20250831, false, false).Rows.Count);
        }

        [Fact]
        public void AgingAndCustomerBalances()
        {
            const int y = 2031;
            int a = Acc("عميل دائن", 2), owes = Acc("عميل مدين", 2), sales = Acc("مبيعات", 0);
            // Gives the day n days before today as yyyyMMdd, so the ages are measured from the
            // current date.
            Func<int, int> ago = n => Ymd(DateTime.Today.AddDays(-n));
            // Journal credits of 100, 200 and 300 at ages of 10, 45 and 120 days, plus a debit of
            // 50 at 75 days, all on account a.
            foreach (var (days, db_, cr) in new[] { (10, 0, 100), (45, 0, 200), (75, 50, 0), (120, 0, 300) })
                TestDb.Scalar(db.Db, $"INSERT INTO JournalsTable (issyear, ISSDAT, MOVMNT, JRNO, ACCID, Db, Cr, JRDESC) VALUES ({y}, {ago(days)}, 0, 1, {a}, {db_}, {cr}, N'قيد')");
            // The posted return adds a 40 credit at 10 days. The unposted 999 is ignored, and the
            // other customer gets only a 70 debit.
            Hd(20, 51, ago(10), sales, a, 40, y);
            Hd(20, 52, ago(10), sales, a, 999, y, posted: false);
            Hd(7, 53, ago(10), owes, sales, 70, y);

            object aging = Assert.Single(new DAL.Reports.Statistic.Accounting().getAgingReport(y), r => (string)P(r, "CustomerName") == "عميل دائن");
            // The buckets hold 100 + 40 = 140, 200, −50 and 300, and the overall total is 590.
            Assert.Equal(new[] { 140m, 200m, -50m, 300m, 590m }, new[] { "DUE_A", "DUE_B", "DUE_C", "DUE_D", "DUE_E" }.Select(n => (decimal)P(aging, n)));

            var dal = new DAL.Reports.Statistic.Accounting();
            // Only account a is listed, with a balance of 590. The account with only a debit does
            // not appear.
            DataRow bal = dal.ListCustomerWithBalance(y).Rows.Cast<DataRow>().Single();
            Assert.Equal(a, Convert.ToInt32(bal["Account_ID"]));
            Assert.Equal(590m, D(bal["Balance"]));
            DataTable tr = dal.ListCustomerWithBalanceTransactions(y);
            // The ages listed are the four credit movements: both 10-day credits, 45 and 120. The
            // 75-day debit is not listed.
            Assert.Equal(new[] { 10, 10, 45, 120 }, tr.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["TDays"])).OrderBy(n => n));
            Assert.Equal(DateTime.Today.AddDays(-45), (DateTime)tr.Select("TDays = 45").Single()["ISSDAT"]);
        }

        [Fact]
        public void DashBoardMonthSales()
        {
            // All these headers use number 60 in their own year and differ by operation, date and
            // amount.
            foreach (var (op, date, amount) in new[] { (3, 20320505, 100), (3, 20320520, 50), (4, 20320521, 30), (3, 20320601, 999), (7, 20320510, 200), (20, 20320511, 20) })
                Hd(op, 60, date, 0, 0, amount, 2032);
            var dal = new DAL.Reports.Statistic.DashBoard();
            // Cash sales for the month: 100 + 50 − 30 (the operation-4 return) = 120. The 999 in
            // the next month is excluded.
            Assert.Equal(120m, dal.getCashSales(2032, "05"));
            // Credit sales for the month: 200 − 20 (the operation-20 return) = 180. The next month
            // has none.
            Assert.Equal(180m, dal.getCreditSales(2032, "05"));
            Assert.Equal(0m, dal.getCreditSales(2032, "06"));
        }

        [Fact]
        public void WarehouseStockValue()
        {
            // W1 has a buy price of 2.5 and a last cost of 3. W2 sits in warehouse 6 and is absent
            // from the warehouse-5 rows.
            int w = Item("W1", 90, 2.5m, 3), v = Item("W2", 90, 1, 1);
            // Two units of 6 give 12 pieces in. The posted sale takes 4 out, and the unposted sale
            // of 3 is ignored.
            Ln(Hd(1, 71, 20250801, 0, 0, 0), 1, 20250801, "W1", 2, 30, item: w, unit: 6, wh: 5);
            Ln(Hd(3, 72, 20250802, 0, 0, 0), 3, 20250802, "W1", 4, 5, item: w, wh: 5);
            Ln(Hd(3, 73, 20250802, 0, 0, 0, posted: false), 3, 20250802, "W1", 3, 5, item: w, wh: 5);
            Ln(Hd(1, 74, 20250801, 0, 0, 0), 1, 20250801, "W2", 5, 1, item: v, wh: 6);

            var dal = new DAL.Reports.wherehouse();
            DataRow b = dal.getItemsStock(5, 'B').Rows.Cast<DataRow>().Single();
            // Mode 'B' values the stock of 8 at the buy price: 8 × 2.5 = 20.
            Assert.Equal(new[] { 12m, 4m, 8m, 20m }, new[] { "InQty", "OutQty", "Stock", "Total" }.Select(c => D(b[c])));
            DataRow l = dal.getItemsStock(5, 'L').Rows.Cast<DataRow>().Single();
            // Mode 'L' uses the last cost instead: 8 × 3 = 24.
            Assert.Equal(new[] { 3m, 24m }, new[] { D(l["Price"]), D(l["Total"]) });
        }
    }
}
