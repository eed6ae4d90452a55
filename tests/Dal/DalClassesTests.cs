/*
 * Exercises the DAL lookup classes against the shared test database. Each fact inserts rows with
 * raw SQL or with the DAL's own Save methods, then checks two things: finders return what was
 * stored, and they give null, zero or an empty result for rows that do not exist. Hd and Id create
 * transaction headers and hand back the new Transaction_ID, so Ln and the lookups can refer to it.
 * The class shares the TestDb collection with the other DAL test classes, so each fact keeps its
 * data apart with its own years, numbers, companies and machines instead of relying on an empty
 * database.
 */
using System;
using System.Data;
using System.Linq;
using Entity;
using Entity.Accounting;
using Xunit;

namespace Tests.Dal
{
    /// <summary>The DAL classes of notes B.2 and the start readers: lookups find what saves stored, and missing rows.</summary>
    [Collection(TestDb.Collection)]
    public class DalClassesTests : IClassFixture<TestDb>
    {
        readonly TestDb db;

        /// <summary>
        /// xUnit builds a new instance for every fact, so Use runs before each one.
        /// </summary>
        public DalClassesTests(TestDb db) { this.db = db; db.Use(); }

        /// <summary>
        /// Appends SELECT CAST(SCOPE_IDENTITY() AS int) to the insert so the same batch returns the
        /// identity of the row just added. The insert must therefore be a single statement into a
        /// table with an identity column.
        /// </summary>
        int Id(string insert) => Convert.ToInt32(TestDb.Scalar(db.Db, insert + "; SELECT CAST(SCOPE_IDENTITY() AS int)"));

        /// <summary>
        /// Builds the header insert by string interpolation. Cash_Amount is always set equal to
        /// Transaction_Amount, a null uuid becomes SQL NULL, and the defaults are company 1,
        /// posted, year 2026. For example, Hd(3, 5, date, "2") stores Operation_ID 3,
        /// Transaction_No 5 and MCNO '2'.
        /// </summary>
        int Hd(int op, int no, int date, string mcno = "1", char type = 'S', int company = 1, int customer = 0, int dt = 0, int cr = 0,
               decimal amount = 0, bool posted = true, string uuid = null, int year = 2026) =>
            Id("INSERT INTO TransactionsTable (Operation_ID, Transaction_No, Transaction_Dates, issyear, MCNO, InvType, Company_No, Customer_ID, " +
               "Dt_Account_ID, Cr_Account_ID, Transaction_Amount, Cash_Amount, IsPosted, UUID) VALUES " +
               $"({op}, {no}, {date}, {year}, '{mcno}', '{type}', {company}, {customer}, {dt}, {cr}, {amount}, {amount}, {(posted ? 1 : 0)}, {(uuid == null ? "NULL" : "'" + uuid + "'")})");

        /// <summary>
        /// Saves one detail line through DAL.TransactionsDT. Unit_Qty is the count of pieces per
        /// unit: a line with qty 1 and unit 12 counts as 12 pieces in the stock checks below.
        /// </summary>
        static void Ln(int tr, int op, int item, string code, decimal qty, decimal price, int unit = 1, int wh = 1) =>
            new DAL.TransactionsDT().Save(new TransactionDT { Transaction_ID = tr, Operation_ID = op, Item_ID = item, Item_Code = code, Item_qty = qty, Item_Price = price, Unit_Qty = unit, WH_NO = wh });

        [Fact]
        public void InvoiceHeaders()
        {
            string uuid = Guid.NewGuid().ToString();
            // This is the only header given a UUID, and its id is kept for the lookups by number
            // and by UUID.
            int five = Hd(3, 5, 20290105, "2", uuid: uuid, year: 2029);
            Hd(3, 7, 20290110, "2", year: 2029);
            // This header has type 'T', so it is numbered apart from the 'S' headers when
            // getMaxTrans is called.
            Hd(3, 9, 20290111, "2", 'T', year: 2029);
            Hd(7, 8, 20290112, "3", year: 2029);
            // Belongs to company 2 but still appears in the machine-2 ListSalesInvoice result
            // below.
            Hd(3, 20, 20290113, "2", company: 2, year: 2029);
            // Falls outside the month range used by ListSalesInvoice but still counts for the
            // year's maximum.
            Hd(3, 30, 20290201, "2", year: 2029);

            var dal = new DAL.TransactionsHD();
            MaxMin max = dal.getMaxTrans(2029, 3, 1, 1, 'S');
            // Expected result for 'S' on operation 3: the highest number is 30, returned together
            // with MOVMNT 3 and MCNO 2.
            Assert.Equal(new[] { 30, 3, 2 }, new[] { max.Max, max.MOVMNT, max.MCNO });
            Assert.Equal(9, dal.getMaxTrans(2029, 3, 1, 1, 'T').Max);
            // No operation-4 header exists, so the result is null rather than a zero-filled
            // MaxMin.
            Assert.Null(dal.getMaxTrans(2029, 4, 1, 1, 'S'));

            // The lookup passes MCNO "02" and must find the header stored with "2". The returned
            // MCNO is the stored "2".
            Entity.TransactionsHD hd = dal.getByNumber(new Entity.TransactionsHD { issyear = 2029, Operation_ID = 3, MCNO = "02", Transaction_No = 5 });
            Assert.Equal(five, hd.Transaction_ID);
            Assert.Equal(new object[] { "2", uuid, 'S', 20290105 }, new object[] { hd.MCNO, hd.UUID, hd.InvType, hd.Transaction_Dates });
            // Machine 3 has no operation-3 header numbered 5, so the result is null.
            Assert.Null(dal.getByNumber(new Entity.TransactionsHD { issyear = 2029, Operation_ID = 3, MCNO = "3", Transaction_No = 5 }));

            // The operations are passed as a comma-separated list. The result includes the 'T'
            // header 9 and the company-2 header 20, ordered by number. Number 30 is outside the
            // range and number 8 belongs to machine 3.
            Assert.Equal(new[] { 5, 7, 9, 20 }, dal.ListSalesInvoice(20290101, 20290131, 2, "7,3").Select(x => x.Transaction_No));
            // A space after the comma in the operation list is accepted.
            Assert.Equal(new[] { 8 }, dal.ListSalesInvoice(20290101, 20290131, 3, "7, 3").Select(x => x.Transaction_No));
            Assert.Empty(dal.ListSalesInvoice(20290101, 20290131, 2, "7"));

            Assert.Equal('T', dal.getHD(2029, 3, 1, 9).InvType);
            Assert.Null(dal.getHD(2029, 3, 1, 99));
            // The UUID overload still matches when the UUID is upper-cased, so the comparison
            // ignores case.
            Assert.Equal(five, dal.getHD(2029, 3, uuid.ToUpperInvariant(), 5).Transaction_ID);
            // An unknown UUID gives null even when the year, operation and number match.
            Assert.Null(dal.getHD(2029, 3, Guid.NewGuid().ToString(), 5));
        }

        [Fact]
        public void ItemsStockAndPrices()
        {
            // I-1 has a minimum price of 8, VAT, 12 pieces per unit and a sales price of 10. Only
            // I-1 gets a VAT profile, in the next statements.
            int i1 = Id("INSERT INTO ItemsTable (ItemCode, ItemDescription, MinPrice, ISVAT, QtyinUnite, SalesPrice) VALUES ('I-1', N'صنف', 8, 1, 12, 10)");
            int i2 = Id("INSERT INTO ItemsTable (ItemCode, ItemDescription, ISVAT, isService) VALUES ('I-2', N'خدمة', 0, 1)");
            TestDb.Scalar(db.Db, $"INSERT INTO ItemVATProfilesTable (ItemID, VATProfileID) VALUES ({i1}, 2)");
            // Two posted purchases of one carton of 12 into warehouse 2 (60 and 72 per carton),
            // one unposted purchase at 120, a sale of 5 pieces at 10 to customer 9, and a credit
            // sale of a carton in warehouse 3.
            Ln(Hd(1, 101, 20260201), 1, i1, "I-1", 1, 60, 12, 2);
            Ln(Hd(1, 102, 20260301), 1, i1, "I-1", 1, 72, 12, 2);
            Ln(Hd(1, 103, 20260401, posted: false), 1, i1, "I-1", 1, 120, 12, 2);
            Ln(Hd(3, 104, 20260302, customer: 9), 3, i1, "I-1", 5, 10, 1, 2);
            Ln(Hd(7, 105, 20260303, cr: 55), 7, i1, "I-1", 1, 24, 12, 3);   // a credit sale: the customer's account on the credit side

            var dal = new DAL.Item();
            // i1 appears twice in the array, yet the Single below expects one row for it, so
            // duplicate ids do not duplicate rows.
            DataTable vat = dal.GetItemVATProfileDetails(new[] { i1, i2, i1 });
            Assert.Equal("Z", vat.Select("ItemID = " + i1).Single()["VATCategoryCode"].ToString());
            Assert.Empty(vat.Select("ItemID = " + i2));
            // An empty id array returns a table rather than throwing.
            Assert.Empty(dal.GetItemVATProfileDetails(new int[0]).Select("ItemID = 1"));

            // The ids are passed as one comma-joined string.
            var min = dal.getItemsMinSalesPrice(i1 + "," + i2).OrderBy(x => x.ID).ToList();
            Assert.Equal(new[] { "I-1", "I-2" }, min.Select(x => x.ItemCode));
            Assert.True(min[0].ISVAT && min[1].isService);
            Assert.Equal(8m, min[0].MinPrice);

            // The latest posted purchase cost 72 per carton of 12, giving 6 per piece. The
            // unposted 120 purchase is ignored, and an item with no purchases gives 0.
            Assert.Equal(6m, dal.LastPrice(i1));
            Assert.Equal(0m, dal.LastPrice(i2));
            // Counts posted moves in one warehouse only. Warehouse 4 has none, so it gives 0.
            Assert.Equal(19m, dal.getItemStock(2, i1));   // 2 cartons of 12 in, 5 out
            Assert.Equal(0m, dal.getItemStock(4, i1));
            // getByID totals posted moves over all warehouses: 24 pieces in, 5 out in warehouse 2
            // and 12 out in warehouse 3, leaving 7.
            Assert.Equal(new[] { 7m, 12m, 10m }, new[] { dal.getByID(i1).Stock, dal.getByID(i1).QtyinUnite, dal.getByID(i1).SalesPrice });
            // A missing id returns an object with ID 0, not null.
            Assert.Equal(0, dal.getByID(9999).ID);
            // The leading space in the code is trimmed before matching.
            Assert.Equal(i2, dal.ItemQuery(" I-2").ID);
            Assert.Null(dal.ItemQuery("none"));

            var q = new DAL.GQuery();
            // Customer 9 paid 10 per piece, and the price is asked for a unit of 12, giving 120.
            Assert.Equal(120m, q.getLastSalesPrice(9, 0, "I-1", 12));
            // Account 55's credit sale was 24 for 12 pieces, which is 2 per piece, and for a unit
            // of 6 that gives 12.
            Assert.Equal(12m, q.getLastSalesPrice(0, 55, "I-1", 6));
            // Customer 8 never bought the item, so the price is 0.
            Assert.Equal(0m, q.getLastSalesPrice(8, 0, "I-1", 12));
        }

        [Fact]
        public void AccountsCardsAndBooks()
        {
            var acc = new DAL.Accounting.Accounts();
            Assert.Equal(new[] { 1, 2 }, new DAL.Accounting.AccountsDesc().ListType().Select(x => x.Acc_ID));
            DataRow parent = acc.getParentInfo(2).Rows.Cast<DataRow>().Single();
            // getParentInfo(2) returns one row: level 2, parent 2, final account 1 and state "D".
            Assert.Equal(new object[] { 2, 2, 1, "D" }, new object[] { Convert.ToInt32(parent["levelid"]), Convert.ToInt32(parent["parentid"]), Convert.ToInt32(parent["finalaccount"]), parent["account_state"].ToString() });
            // With true, the first new 6-digit number under parent 2 is 120101. With false, the
            // result is 0.
            Assert.Equal(120101, acc.getNewNO(true, 6, 2));
            Assert.Equal(0, acc.getNewNO(false, 6, 2));

            cAccounts a = new cAccounts { Account_Number = 120101, Account_Name = "عميل", Acc_Desc = 2, ISVAT = true, VATNO = "310000000000003", CR_ALLOW = true, CR_LMT = 500, levelid = 2, parentid = 2, Account_State = "D", IdentificationCode = "TIN" };
            a.Account_ID = acc.FSave(a);
            Assert.True(a.Account_ID > 0);
            // Once 120101 is saved, the next number becomes 120102.
            Assert.Equal(120102, acc.getNewNO(true, 6, 2));
            a.Account_Name = "عميل معدل";
            // FSave with a nonzero Account_ID updates the row and returns the same id.
            Assert.Equal(a.Account_ID, acc.FSave(a));
            cAccounts read = acc.getAccount(a.Account_ID);
            // Address was never set and reads back as "", not null.
            Assert.Equal(new object[] { "عميل معدل", 120101, true, 500m, "TIN", "D", "" }, new object[] { read.Account_Name, read.Account_Number, read.ISVAT, read.CR_LMT, read.IdentificationCode, read.Account_State, read.Address });
            // A missing account returns an object with Account_ID 0.
            Assert.Equal(0, acc.getAccount(9999).Account_ID);

            var cu = new DAL.cCuostomer();
            // PCustomer inserts when Customer_ID is 0 and returns the new id. Find(int) looks the
            // customer up by account id.
            int cid = cu.PCustomer(new Customer { Account_ID = a.Account_ID, Customer_Name = "عميل", VATNO = "310000000000003", CityName = "الرياض" });
            Assert.Equal(cid, cu.Find(a.Account_ID).Customer_ID);
            // Passing an existing Customer_ID updates the row and returns that id. CityName is not
            // given here, so it reads back as "" (checked two lines below).
            Assert.Equal(cid, cu.PCustomer(new Customer { Customer_ID = cid, Account_ID = a.Account_ID, Customer_Name = "عميل معدل", IdentificationCode = "TIN" }));
            Customer c = cu.Find(new Customer { Customer_ID = cid });
            Assert.Equal(new[] { "عميل معدل", "TIN", "" }, new[] { c.Customer_Name, c.IdentificationCode, c.CityName });
            // Both Find overloads return null for a missing row.
            Assert.Null(cu.Find(9999));
            Assert.Null(cu.Find(new Customer { Customer_ID = 9999 }));

            var su = new DAL.Supplier();
            int sid = su.FSave(new Entity.Supplier { Account_ID = 1, SupplierName = "مورد", SupplierVATRegistered = true });
            Assert.Equal(sid, su.FSave(new Entity.Supplier { ID = sid, Account_ID = 1, SupplierName = "مورد معدل", VATNO = "300000000000003", SupplierVATRegistered = true }));
            // FindSupplier is called with the account id used at save, not with the supplier id.
            Entity.Supplier s = su.FindSupplier(1);
            Assert.Equal(new object[] { sid, "مورد معدل", "300000000000003", true }, new object[] { s.ID, s.SupplierName, s.VATNO, s.SupplierVATRegistered });
            Assert.Null(su.FindSupplier(9999));

            var ids = new DAL.BuyerIdentification();
            Assert.Contains("TIN", ids.List(false).Select(x => x.code));
            // List(true) excludes the TIN code but still includes CRN.
            Assert.DoesNotContain("TIN", ids.List(true).Select(x => x.code));
            Assert.Contains("CRN", ids.List(true).Select(x => x.code));

            TestDb.Scalar(db.Db, $"INSERT INTO BooksAccountsTable (Company_NO, Operation_ID, Book_ID, Db_ID, Cr_ID) VALUES (1, 3, 1, 0, {a.Account_ID})");
            Entity.Book.BooksAccount book = new DAL.Books().getBookAccount(new Books { Operation_ID = 3, Book_ID = 1, Company_NO = 1 });
            // getBookAccount joins the credit account's number and name. Db_ID stays 0.
            Assert.Equal(new object[] { 0, a.Account_ID, 120101, "عميل معدل" }, new object[] { book.Db_ID, book.Cr_ID, book.Cr_Acc_No, book.Cr_Acc_Name });
            // The same book under company 2 has no row, so the result is null.
            Assert.Null(new DAL.Books().getBookAccount(new Books { Operation_ID = 3, Book_ID = 1, Company_NO = 2 }));

            // These headers carry issyear 2027 while their transaction dates fall in another year,
            // and the 2027 balance still includes them. The unposted 900 debit is left out.
            Hd(7, 201, 20260110, dt: a.Account_ID, amount: 100, year: 2027);
            Hd(20, 202, 20260111, cr: a.Account_ID, amount: 30, year: 2027);
            Hd(7, 203, 20260112, dt: a.Account_ID, amount: 900, year: 2027, posted: false);
            cAccounts bal = new DAL.cReports().getAccountBalance(2027, a.Account_ID, 'A');
            // The posted operation-7 header gives a debit of 100 and the operation-20 header a
            // credit of 30.
            Assert.Equal(new[] { 100m, 30m }, new[] { bal.Debit, bal.Credit });
            Assert.Null(new DAL.cReports().getAccountBalance(2028, a.Account_ID, 'A'));
        }

        [Fact]
        public void ListsSyncAndClearedInvoices()
        {
            TestDb.Scalar(db.Db, "INSERT INTO CarsTable (CarNumber, CarType) VALUES (N'أ ب ج 123', N'نقل'); INSERT INTO DriversTable (DriverName, Phone) VALUES (N'سائق', '0500000000')");
            TestDb.Scalar(db.Db, "INSERT INTO CertificatesTable (PC_NO, CustID, AppNO) VALUES ('PC01', 42, 3)");
            // Expects exactly one seeded machine.
            Assert.Equal("الجهاز الرئيسي", new DAL.Machines().List().Single().MC_Name);
            Assert.Equal("نقل", new DAL.Cars().ListCars().Single().CarType);
            Assert.Equal("0500000000", new DAL.Drivers().ListDrivers().Single().Phone);
            // The trailing space in the PC number is trimmed.
            Assert.Equal(42, new DAL.Certificates().Load("PC01 ").CustID);
            Assert.Null(new DAL.Certificates().Load("PC02"));

            // Records the highest existing id so the sync report sees only the two headers added
            // here.
            int last = Convert.ToInt32(TestDb.Scalar(db.Db, "SELECT ISNULL(MAX(Transaction_ID), 0) FROM TransactionsTable"));
            int a = Hd(3, 301, 20260115, amount: 115), b = Hd(4, 302, 20260116, posted: false);
            // SyncReport returns the headers whose id is above last, in id order, with the id as
            // UpdateNo.
            var sync = new DAL.RepDBSync().SyncReport("app1 ", last);
            Assert.Equal(new[] { a, b }, sync.Select(x => x.UpdateNo));
            // The app id comes back trimmed, operation 3 is named "Cash sale", and the unposted
            // header is still listed with IsPosted false.
            Assert.Equal(new object[] { "app1", "Cash sale", 115m, false }, new object[] { sync[0].AppID, sync[0].Operation_Name, sync[0].Transaction_Amount, sync[1].IsPosted });
            // Passing the newest id as last leaves nothing to report.
            Assert.Empty(new DAL.RepDBSync().SyncReport("app1", b));

            var cl = new DAL.ZATCA.ClearedInvoice();
            // Both saves use the same keys and each returns 1. The second save carries a null QR.
            Assert.Equal(1, cl.Save(2026, 7, 1, 20260110, 8, "h1", "SU5WMQ==", "PASS", "qr1"));
            Assert.Equal(1, cl.Save(2026, 7, 1, 20260110, 8, "h2", "SU5WMg==", "PASS", null));
            Entity.Zatca.EInvoice e = cl.getEInvoice(2026, 7, 20260110, 1, 8);
            // Without a hash, the second save's row is read back. Its null QR reads as "", and
            // operation 7 gives INVTYPE 'T' and MOVMNT "7".
            Assert.Equal(new object[] { "h2", "SU5WMg==", "", 'T', "7" }, new object[] { e.INVHASH, e.INVOICE, e.QR, e.INVTYPE, e.MOVMNT });
            // The hash overload selects the earlier row with "h1".
            Assert.Equal("qr1", cl.getEInvoice(2026, 7, 20260110, 1, 8, "h1").QR);
            Assert.Null(cl.getEInvoice(2026, 7, 20260110, 1, 8, "h3"));
            // Changing the fourth argument from 1 to 2 finds nothing.
            Assert.Null(cl.getEInvoice(2026, 7, 20260110, 2, 8));
        }

        [Fact]
        public void StartReaders()
        {
            var set = new DAL.Settings();
            Assert.Equal("6", set.getSettings().Select("Setting_Name = 'ACCNOLEN'").Single()["Setting_Value"]);
            // Company 1 exists and company 2 gives null.
            Assert.Equal("1010010000", set.getCompany(1).RegisterNo);
            Assert.Null(set.getCompany(2));
            Entity.VAT vat = set.getVAT();
            Assert.Equal(new object[] { true, 15m, "300000000000003" }, new object[] { vat.ISVAT, vat.VATPER, vat.VATNO });
            Assert.False(set.getTAX().ISTAX);

            var users = new DAL.Users();
            Assert.True(users.getUser(1).AllowCreditSales);
            Assert.Null(users.getUser(2));
            // User 1's rights come back in this order. An unknown user gets an empty list, not
            // null.
            Assert.Equal(new[] { "frmCheckEInvoice", "frmSimpeAccount" }, users.getRights(1).Select(x => x.FormName));
            Assert.Empty(users.getRights(2));

            Entity.Machines mc = new DAL.Machines().getMachine("01");
            // The lookup with "01" finds machine "1", so the leading zero does not matter. Machine
            // "7" does not exist.
            Assert.Equal(new object[] { "1", "PC01", 1 }, new object[] { mc.MCNO, mc.PC_NO, mc.Company_NO });
            Assert.Null(new DAL.Machines().getMachine("7"));
        }
    }
}
