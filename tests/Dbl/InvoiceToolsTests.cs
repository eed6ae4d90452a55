/*
 * Checks InvoiceTools and the Accounting balance labels through their static and instance rules
 * alone: discount spreading, discount limits and conversions, totals, fraction removal,
 * movement-code classifiers, default accounts and prices, and return checks. Each test sets the
 * static AppSetting and VAT values it relies on, since those are shared by every test in the
 * database collection. The constructor resets VAT before each test because xUnit builds a new
 * instance per test, so a test that turns VAT off does not affect the next one.
 */
using System.Collections.Generic;
using System.Linq;
using DBL;
using VAT = DBL.VAT;
using Entity;
using Xunit;
using static DBL.InvoiceTools;
using Accounting = DBL.Tools.Accounting;

namespace Tests.Dbl
{
    /// <summary>InvoiceTools and account label rules that need no database (DBL statics: the database collection).</summary>
    [Collection(TestDb.Collection)]
    public class InvoiceToolsTests
    {
        /// <summary>
        /// Runs before every test, which restores ISVAT after RecalcolateSpreadsTheDiscount
        /// switches it off.
        /// </summary>
        public InvoiceToolsTests() { VAT.VATOBJ = new Entity.VAT { ISVAT = true, VATPER = 15, VATNO = "300000000000003" }; }

        /// <summary>
        /// Unit_Qty of 1 makes qty count single units, and a minimum price of 0 leaves the whole
        /// price open to discount.
        /// </summary>
        static TransactionDT Line(decimal price, decimal qty, decimal vat = 15, decimal min = 0) =>
            new TransactionDT { Item_ID = 1, Item_Code = "A", Item_Price = price, Item_qty = qty, Unit_Qty = 1, VAT = vat, Item_Min_Price = min };

        /// <summary>The comment's example: net 600 and 400 take 60 and 40 of 100; 3 units of the first drop by 20 each.</summary>
        [Fact]
        public void RecalcolateSpreadsTheDiscount()
        {
            // The first line is 600 net at 15% and the second is 400 net at 0%, 1000 in total.
            var t = new InvoiceTools { invdt = new List<TransactionDT> { Line(200, 3), Line(400, 1, 0) } };
            t.Recalcolate(100);
            // 900 is 1000 less 100, and 4 is 3 plus 1. The taxed net is 600 − 60 = 540, and 81 is
            // 15% of 540; the untaxed 400 adds no VAT.
            Assert.Equal(new[] { 900m, 1000m, 4m, 540m, 81m, 0m }, new[] { t.Total, t.TotalBeforeDiscount, t.TotalQty, t.VATABLEAMT, t.VATLIN, t.TAX1AMT });
            Assert.Equal(new[] { 20m, 40m }, t.RecalculatedItems.Select(x => x.Item_Discount));
            // 621 is the first line's 540 net plus its 81 VAT.
            Assert.Equal(621m, t.RecalculatedItems[0].Item_Total);

            t.Recalcolate(100, x => x.VAT > 0);          // only the first line carries it
            // With only the first line eligible, all 100 falls on its 3 units, 100/3 each. Both
            // sides do the same decimal division, so the comparison is exact.
            Assert.Equal(200m - 100m / 3, 200 - t.RecalculatedItems[0].Item_Discount);
            Assert.Equal(0m, t.RecalculatedItems[1].Item_Discount);
            VAT.VATOBJ.ISVAT = false;
            t.Recalcolate(0);
            // With ISVAT off, VATLIN is 0 even though the line still carries a 15% rate.
            Assert.Equal(0m, t.VATLIN);
        }

        /// <summary>The comments' examples: room 10 above the minimum; 1000 at 15% to a payable of 920 is 200, 20%.</summary>
        [Fact]
        public void MaxDiscountAndDiscountForAPayable()
        {
            // The first line leaves (50 − 5 − 40) × 2 = 10 above its minimum. The second is priced
            // under its minimum of 20, so it adds nothing and the total stays 10.
            var t = new InvoiceTools { invdt = new List<TransactionDT> { new TransactionDT { Item_Price = 50, Item_Discount = 5, Item_Min_Price = 40, Item_qty = 2 }, Line(10, 1, 15, 20) } };
            Assert.Equal(10m, t.GetMaxDiscountAmount());

            t.invdt = new List<TransactionDT> { Line(1000, 1) };
            Assert.True(t.TryGetDiscountForPayable(920, out decimal amount, out decimal percent));
            // The undiscounted payable is 1150, and 920 / 1.15 = 800 net, so the discount is 200,
            // or 20% of 1000. The values are rounded to 6 places because they come from a
            // division.
            Assert.Equal((200m, 20m, 920m), (decimal.Round(amount, 6), decimal.Round(percent, 6), decimal.Round(t.Total + t.VATLIN, 6)));

            Assert.False(t.TryGetDiscountForPayable(1151, out amount, out _));   // above the undiscounted 1150
            Assert.Equal(0m, amount);
            // A minimum of 900 allows at most 100 off, so the lowest payable is 900 × 1.15 = 1035.
            t.invdt[0].Item_Min_Price = 900;                                    // at most 100 off: 1035
            Assert.False(t.TryGetDiscountForPayable(920, out amount, out _));
            // A failed request leaves the lines as they were.
            Assert.Equal(1000m, t.Total);
            Assert.True(t.TryGetDiscountForPayable(1035, out amount, out _));
            Assert.Equal(100m, decimal.Round(amount, 6));
        }

        /// <summary>
        /// Covers the discount conversions, the invoice total and the net-total display under
        /// frcan.
        /// </summary>
        [Fact]
        public void DiscountConversionsAndTotals()
        {
            // '%' takes a percent of the amount (10% of 200 is 20); '=' and an unknown type give
            // the value back unchanged.
            Assert.Equal(new[] { 20m, 0m, -20m, 15m, 15m }, new[] { getDiscAmount('%', 200, 10), getDiscAmount('%', 200, 100),
                getDiscAmount('%', -200, -10), getDiscAmount('=', 200, 15), getDiscAmount('x', 200, 15) });
            // 20 out of 200 is 10%, and a zero base gives 0 rather than dividing by zero.
            Assert.Equal(new[] { 10m, 0m, 20m }, new[] { getDiscPerc('%', 200, 20), getDiscPerc('%', 0, 20), getDiscPerc('=', 200, 20) });

            // The total is price × Unit_Qty × qty: 5 × 12 × 2 = 120, plus 3 = 123.
            Assert.Equal(123m, getInvoiceTotal(new List<TransactionDT> { new TransactionDT { Item_Price = 5, Unit_Qty = 12, Item_qty = 2 }, new TransactionDT { Item_Price = 3, Unit_Qty = 1, Item_qty = 1 } }));

            AppSetting.frcan = true;
            AppSetting.TotalRounding = 2;
            // With frcan on and 2 places, 150.004 rounds to a whole 150 and is shown without
            // decimals. A fraction that remains is shown in the culture's "n" format.
            Assert.Equal("150", DisplyNetTotal(150.004m));
            Assert.Equal(150.5m.ToString("n"), DisplyNetTotal(150.5m));
            AppSetting.frcan = false;
            // With frcan off, the "n" format is always used, so the expected strings come from
            // ToString to match the test machine's culture.
            Assert.Equal(150m.ToString("n"), DisplyNetTotal(150.004m));
        }

        /// <summary>The comments' examples at 15%: 115.40 due on 100.35 drops 0.35 (0.35%), or 0.18% on top of an original 200.</summary>
        [Fact]
        public void FractionRemoval()
        {
            // Of 115.40 due on 100.35 net, the 0.35 fraction is dropped as an amount ('='), or as
            // a percent (0.35 / 100.35 ≈ 0.35%). A whole 115 leaves nothing, and 'x' gives 0.
            // Against an original 200, 0.35 is 0.175%, shown as 0.18.
            Assert.Equal(new[] { 0.35m, 0.35m, 0m, 0m, 0.35m, 0.18m }, new[] {
                AutoFractionRemove(115.40m, 100.35m, '='), AutoFractionRemove(115.40m, 100.35m, '%'),
                AutoFractionRemove(115m, 100m, '='), AutoFractionRemove(115.40m, 100.35m, 'x'),
                AutoFractionRemove(200m, 115.40m, 100.35m, '='), AutoFractionRemove(200m, 115.40m, 100.35m, '%') });
        }

        [Fact]
        public void MovementClassifiers()
        {
            // Lists the movement codes from 0 to 49 that a classifier accepts, so each assertion
            // pins down the full set.
            IEnumerable<int> M(System.Func<int, bool> f) => Enumerable.Range(0, 50).Where(f);
            Assert.Equal(new[] { 21, 28 }, M(ISBranchTransfare));
            Assert.Equal(new[] { 3, 4, 7, 13, 20, 21, 35 }, M(ISSALESINVOICE));
            Assert.Equal(new[] { 3, 4, 7, 20, 31, 32, 33, 34, 41 }, M(ISVATTRANSACTION));
            Assert.Equal(new[] { 1, 2, 8, 26, 27, 28 }, M(ISPURCHASEINVOICE));
            Assert.Equal(new[] { 1, 2, 7, 20 }, M(m => GetPaymentType(m) == "آجــــــل"));
            Assert.Equal(new[] { 3, 4, 26, 27 }, M(m => GetPaymentType(m) == "نـــــقدي"));
            AppSetting.ENTERASTABIN = true;
            AppSetting.ENTERASTABOUT = false;
            // With entry on the purchase side only, ENTERASTAB accepts exactly the purchase
            // movements.
            Assert.Equal(M(ISPURCHASEINVOICE), M(ENTERASTAB));
            AppSetting.ZEROSTOCK = true;
            AppSetting.PURRETSTK = false;
            // With zero-stock checking on and purchase returns not checked, only movements 3, 7
            // and 21 check stock.
            Assert.Equal(new[] { 3, 7, 21 }, M(CheckStockByMOVMNT));
            var service = new item { isService = true };
            // Each case passes: a service item skips the check, movement 2 is not checked, and a
            // stock of 5 covers a quantity of 5.
            Assert.True(CheckStock(3, service, 5) && CheckStock(2, new item(), 5) && CheckStock(7, new item { Stock = 5 }, 5));
        }

        /// <summary>Each movement takes its side of the book; a sales book with only a credit account gives it to 27 (opening sales).</summary>
        [Fact]
        public void DefaultAccountAndLinePrice()
        {
            var t = new InvoiceTools();
            var book = new Entity.Book.BooksAccount { Cr_ID = 9, Cr_Acc_No = 1101, Cr_Acc_Name = "الصندوق" };
            AppSetting.chgacsiv = false;
            var acc = t.getDefaultAccount(book, 27, out bool change);
            Assert.Equal((9, 1101, "الصندوق", true), (acc.Account_ID, acc.Account_Number, acc.Account_Name, change));
            // A book with only a credit account fills movements 2, 3 and 7 as well as 27, while
            // the other movements shown get account 0.
            Assert.Equal(new[] { 0, 9, 9, 0, 9, 0, 0, 0 }, new[] { 1, 2, 3, 4, 7, 13, 20, 26 }.Select(m => t.getDefaultAccount(book, m, out _).Account_ID));
            t.getDefaultAccount(book, 3, out change);
            Assert.False(change);
            AppSetting.chgacsiv = true;
            t.getDefaultAccount(book, 3, out change);
            Assert.True(change);
            t.getDefaultAccount(book, 13, out change);
            // Movement 13 takes no account from this book, so change stays false even with
            // chgacsiv on.
            Assert.False(change);

            var itm = new item { SalesPrice = 12, HSPrice = 10, ItemBPrice = 7 };
            // Sales movements take the named price field, or SalesPrice when the name is empty.
            // Movement 8 takes ItemBPrice whatever the name. An unknown movement or field gives 0.
            Assert.Equal(new[] { 12m, 10m, 12m, 7m, 0m, 0m }, new[] { t.getInvoicePirce(itm, 3, ""), t.getInvoicePirce(itm, 20, "HSPrice"),
                t.getInvoicePirce(itm, 7, "SalesPrice"), t.getInvoicePirce(itm, 8, "HSPrice"), t.getInvoicePirce(itm, 99, null), t.getPriceOnFieldName(itm, "xx") });
        }

        /// <summary>The comment's example: 2 packs of 12 sold, 10 returned, 15 asked is rejected; an item not sold is rejected once.</summary>
        [Fact]
        public void ItemsToReturn()
        {
            // Item 1 sold 2 packs of 12, which is 24 units. After 10 returned, 14 are left.
            var sold = new List<TransactionDT> { new TransactionDT { Item_ID = 1, Item_qty = 2, Unit_Qty = 12 }, new TransactionDT { Item_ID = 2, Item_qty = 5, Unit_Qty = 1 } };
            var returned = new List<TransactionsReturns> { new TransactionsReturns { Item_ID = 1, Qty = 10, QtyCnt = 1 } };
            TransactionDT R(int id, decimal qty) => new TransactionDT { Item_ID = id, Item_qty = qty, Unit_Qty = 1 };
            var asked = new List<TransactionDT> { R(1, 15), R(2, 5), R(3, 1), R(3, 1) };
            // 15 of item 1 is over 14, and item 3 was never sold. The all-5 return of item 2
            // passes, and the repeated line for item 3 is reported only once.
            Assert.Equal(new[] { asked[0], asked[2] }, CheckItemsToReturn(sold, returned, asked));
            // Requested lines are added up per item: 7 + 8 = 15 is over 14, so one line is
            // reported.
            Assert.Single(CheckItemsToReturn(sold, returned, new List<TransactionDT> { R(1, 7), R(1, 8) }));
        }

        /// <summary>The comments' examples: Cr 1500.255 under '+' is "(1500.26)"; the other side is plain "n".</summary>
        [Fact]
        public void BalanceLabels()
        {
            DBL.AppSetting.ROUNDING = 2;
            // 1500.255 rounds to 1500.26, and a credit balance under '+' is shown in parentheses.
            Assert.Equal("(1500.26)", Accounting.getBalance('+', 1500.255m, 0));
            Assert.Equal(1500.26m.ToString("n"), Accounting.getBalance('-', 1500.255m, 0));
            // 20.505 becomes 20.51, so a half rounds away from zero and not to even. A debit
            // balance under '-' takes the parentheses.
            Assert.Equal("(20.51)", Accounting.getBalance('-', 0, 20.505m));
            Assert.Equal(20.5m.ToString("n"), Accounting.getBalance('x', 0, 20.5m));
            // '-' gives the first label for a positive balance and the second for a negative one,
            // and '+' swaps them. A zero balance or an unknown type gives an empty string.
            Assert.Equal(new[] { "عليــكم", "لــكــم", "لــكــم", "عليــكم", "", "" },
                new[] { Accounting.getBalanceDesc('-', 5), Accounting.getBalanceDesc('-', -5), Accounting.getBalanceDesc('+', 5),
                        Accounting.getBalanceDesc('+', -5), Accounting.getBalanceDesc('+', 0), Accounting.getBalanceDesc('x', 5) });
        }
    }
}
