/*
 * Tests InvoiceTools rules that read the database: the extra tax and minimum prices, purchase
 * prices, the cash box account, credit limits checked against the year's journal, and the stock
 * and cost pop-ups. The constructor selects the database, loads AppSetting and the VAT settings
 * and sets company 1. Tests then change AppSetting flags directly. Rows are inserted through
 * helpers imported statically from Setup and InvoiceToolsWindowsTests.
 */
using System.Collections.Generic;
using System.Linq;
using DBL;
using Entity;
using Entity.Accounting;
using Xunit;
using static DBL.InvoiceTools;
using static Tests.Dbl.InvoiceToolsWindowsTests;
using static Tests.Dbl.Setup;
using TAX = DBL.TAX;
using VAT = DBL.VAT;

namespace Tests.Dbl
{
    /// <summary>InvoiceTools rules that read the database: taxes, prices, books, balances and stock.</summary>
    [Collection(TestDb.Collection)]
    public class InvoiceToolsDbTests : IClassFixture<TestDb>
    {
        readonly TestDb db;

        public InvoiceToolsDbTests(TestDb db)
        {
            this.db = db;
            db.Use();
            AppSetting.Load();
            VAT.Load();
            MCSetting.Company_NO = 1;
        }

        const int Y = 2025;

        /// <summary>
        /// Inserts an item with sales price 20, average cost 8 and last cost 9. min sets MinPrice,
        /// vat ISVAT, perPack QtyinUnite and service isService.
        /// </summary>
        int Item(string code, decimal min, bool vat = true, int perPack = 1, bool service = false) =>
            Id(db, $"INSERT INTO ItemsTable (ItemCode, ItemDescription, MinPrice, ISVAT, QtyinUnite, isService, SalesPrice, ItemBPrice, ItemLastCost) VALUES ('{code}', N'صنف', {min}, {(vat ? 1 : 0)}, {perPack}, {(service ? 1 : 0)}, 20, 8, 9)");

        /// <summary>The comment's example: 10% extra tax on 100 is 10, and 15% VAT on 110 is 16.5; the tax record is read at each call.</summary>
        [Fact]
        public void RecalcolateWithTheExtraTaxAndMinimumPrices()
        {
            // Turns the extra tax on at 10% in every TAX row.
            Exec(db, "UPDATE TAXTable SET ISTAX = 1, Percentage = 10");
            var t = new InvoiceTools { invdt = new List<TransactionDT> { new TransactionDT { Item_Price = 100, Item_qty = 2, VAT = 15, TAX1 = 1 } } };
            t.Recalcolate(0);
            // The line is 2 * 100 = 200, the 10% tax adds 20, and 15% VAT on 220 is 33. Per unit,
            // the tax is 10 and the VAT 16.5, and the line total is 220 + 33 = 253.
            Assert.Equal(new[] { 200m, 20m, 33m, 220m }, new[] { t.Total, t.TAX1AMT, t.VATLIN, t.VATABLEAMT });
            Assert.Equal((10m, 10m, 16.5m, 253m), (t.RecalculatedItems[0].TAX1, t.RecalculatedItems[0].TAX1LIN, t.RecalculatedItems[0].VATAMT, t.RecalculatedItems[0].Item_Total));
            Assert.True(TAX.get().ISTAX);
            Exec(db, "DELETE FROM TAXTable");
            // With no TAX row left, the next Recalcolate drops the extra tax to 0.
            t.Recalcolate(0);
            Assert.Equal(0m, t.TAX1AMT);
            Assert.False(TAX.get().ISTAX);

            // Minimum prices: VAT-inclusive 115 is 100 before VAT; a non-VAT item keeps its 50.
            int a = Item("M1", 115), b = Item("M2", 50, false);
            var lines = new List<TransactionDT> { new TransactionDT { Item_ID = a, Item_Code = "M1 ", Item_qty = 2 }, new TransactionDT { Item_ID = b, Item_Code = "M2", Item_qty = 1 } };
            Assert.True(AppSetting.SalesPriceIncVAT);
            // For a, 115 / 1.15 = 100 per unit, times 2 = 200; b adds 50, for 250. The trailing
            // space in "M1 " still finds the item. Rounding to 6 places absorbs digits left by the
            // division.
            Assert.Equal(250m, decimal.Round(t.getMinItemsPrice(lines), 6));
            // The same item on a second line: VAT comes off its minimum price once for that line too.
            lines.Add(new TransactionDT { Item_ID = a, Item_Code = "M1", Item_qty = 1 });
            // The third line adds 115 / 1.15 = 100, giving 350.
            Assert.Equal(350m, decimal.Round(t.getMinItemsPrice(lines), 6));

            // Zero-VAT lines of standard-rated items: the line's own category wins over the item's profile.
            Exec(db, $"INSERT INTO ItemVATProfilesTable (ItemID, VATProfileID) VALUES ({a}, 1), ({b}, 2)");
            TransactionDT L(int id, decimal vat, string cat = null) => new TransactionDT { Item_ID = id, VAT = vat, VATCategoryCode = cat };
            var all = new List<TransactionDT> { L(a, 0), L(a, 15), L(a, 0, "Z"), L(b, 0), L(b, 0, "s"), L(0, 0, "S"), L(999, 0) };
            // all[0] is returned through a's standard profile 1, and all[4] through its own "s"
            // category in any letter case. "Z" overrides profile 1, and item 0 is skipped even
            // with "S".
            Assert.Equal(new[] { all[0], all[4] }, t.GetStandardRatedZeroVATLines(all));
            Assert.Empty(t.GetStandardRatedZeroVATLines(null));
        }

        [Fact]
        public void PurchasePricesCashBoxAndCreditLimits()
        {
            int itm = Item("P1", 0, perPack: 6);
            int buy = Hd(db, 1, 1);
            Ln(buy, 1, itm, "P1", 1, 24, 12);                       // 2 per unit
            var t = new InvoiceTools();
            var card = new item { ID = itm, QtyinUnite = 6 };
            // Each lookup returns 12 for this item, whatever the quantity or the price field
            // named.
            Assert.Equal(new[] { 12m, 12m, 12m }, new[] { t.getInvoicePirce(card, 1, ""), t.getInvoicePirce(card, 27, "HSPrice"), t.getPriceOnFieldName(card, "PurchasePrice") });

            // Before any books row exists, the cash box account id is 0.
            Assert.Equal(0, getBOXACCOUNT().Account_ID);
            int box = Id(db, "INSERT INTO AccountsTable (Account_Number, Account_Name) VALUES (1101, N'الصندوق')");
            // The cash box is the credit account of book 1 for operation 3 in company 1.
            Exec(db, $"INSERT INTO BooksAccountsTable (Company_NO, Operation_ID, Book_ID, Db_ID, Cr_ID) VALUES (1, 3, 1, 0, {box})");
            var acc = getBOXACCOUNT();
            Assert.Equal((box, 1101, "الصندوق"), (acc.Account_ID, acc.Account_Number, acc.Account_Name));

            // Balance = debit - credit of the year's journal.
            int cust = Id(db, "INSERT INTO AccountsTable (Account_Number, Account_Name) VALUES (1201, N'عميل')");
            var c = new cAccounts { Account_ID = cust, CR_ALLOW = true, CR_LMT = 1000 };
            var noCredit = new cAccounts { Account_ID = cust };
            void Jr(int no, decimal db, decimal cr) => Exec(this.db, $"INSERT INTO JournalsTable (issyear, ISSDAT, MOVMNT, JRNO, ACCID, Db, Cr) VALUES (2025, 20250101, 7, {no}, {cust}, {db}, {cr})");
            // With CRBLC off, any account may be selected. With it on, an account with no credit
            // and no debit balance is refused for operation 7 but not for operation 3.
            AppSetting.CRBLC = false;
            Assert.True(Can_Select_Account(noCredit, 7, 'A', Y));
            AppSetting.CRBLC = true;
            Assert.False(Can_Select_Account(noCredit, 7, 'A', Y));   // may not take credit, no balance
            Assert.True(Can_Select_Account(noCredit, 3, 'A', Y));
            Assert.True(Can_Select_Account(c, 7, 'A', Y));
            Jr(1, 0, 999);
            Assert.True(Can_Select_Account(c, 7, 'A', Y));
            Assert.False(Can_Select_Account(noCredit, 7, 'A', Y));
            Jr(2, 0, 1);
            Assert.False(Can_Select_Account(c, 7, 'A', Y));                             // -1000 at a limit of 1000
            // An account that allows credit but has CR_LMT left unset is accepted at the same
            // balance of -1000.
            Assert.True(Can_Select_Account(new cAccounts { Account_ID = cust, CR_ALLOW = true }, 7, 'A', Y));
            Jr(3, 1200, 0);
            Assert.True(Can_Select_Account(noCredit, 7, 'A', Y));  // debit above credit

            // Before saving (the comment's example): limit 500, balance -300, invoice -200 is refused.
            Exec(db, $"UPDATE JournalsTable SET Db = 0, Cr = 300 WHERE JRNO = 3; DELETE FROM JournalsTable WHERE JRNO < 3");
            c.CR_LMT = 500;
            // -300 + -200 = -500 reaches the limit of 500 and is refused, while -199 gives -499
            // and passes.
            Assert.False(Check_Account_Balance_BeforeSave(c, 7, 'A', Y, -200));
            Assert.True(Check_Account_Balance_BeforeSave(c, 7, 'A', Y, -199));
            // Without credit, even an invoice of 0 is refused at a balance of -300. Operation 3
            // passes whatever the amount.
            Assert.False(Check_Account_Balance_BeforeSave(noCredit, 7, 'A', Y, 0));
            Assert.True(Check_Account_Balance_BeforeSave(new cAccounts(), 3, 'A', Y, -9999));
        }

        [Fact]
        public void WarehouseStockAndCostPopups()
        {
            int itm = Item("S1", 10), svc = Item("S2", 0, service: true);
            Ln(Hd(db, 1, 2), 1, itm, "S1", 5, 10);
            Ln(Hd(db, 3, 3, customer: 4), 3, itm, "S1", 2, 23);          // the customer's last price: 23
            AppSetting.ZEROSTOCK = true;
            AppSetting.POPCOST = true;
            // With prices shown excluding VAT, the pop-up adds 15%: the minimum 10 becomes 11.5
            // and the customer's last price 23 becomes 26.45.
            AppSetting.SalesPriceIncVAT = false;
            Sta(() =>
            {
                // Stock is 5 received - 2 sold = 3, so asking 3 passes. The service item passes at
                // any quantity, and operation 4 is not held back. Operation 7 asking 4 fails and
                // shows a toast.
                Assert.True(CheckStock(3, itm, 1, 3) && CheckStock(3, svc, 1, 9) && CheckStock(4, itm, 1, 9));
                Assert.False(CheckStock(7, itm, 1, 4));
                Assert.Contains("عفوا لا يوجد رصيد كافي", Toasts());

                ShowPopCost("S1", true);
                // The sales pop-up shows the item row's minimum price 10, average cost 8 and last
                // purchase cost 9.
                Assert.Contains(string.Format("أقل سعر  : {0:n} \nمتوسط التكلفة  : {1:n} \nآخر شراء       : 9.0000", 10m, 8m), Toasts());
                ShowPopCost("S1", 1, 4, 0, false);
                Assert.Contains(string.Format("أقل سعر  : {0:n} \nآخر سعر بيع       : {1:n} \n بنسبة 15.0000 الأسعار شاملة للضريبة", 11.5m, 26.45m), Toasts());
                ShowPopCost("none", true);
                // An unknown item code adds no toast.
                Assert.Empty(Toasts(5));
            });
        }
    }
}
