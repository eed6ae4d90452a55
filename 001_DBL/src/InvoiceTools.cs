/*
 * Holds the invoice-entry arithmetic and checks. The core routine spreads an invoice-level
 * discount over the lines in proportion to their net value, then adds an extra tax and VAT per
 * line. It writes its results into shared total properties and a list of rebuilt lines. A
 * bisection search uses that routine to find the discount that brings the payable to a target. The
 * instance members all work on invdt, and each recalculation overwrites the totals left by the one
 * before. Static helpers classify movement codes, choose prices and default accounts, check stock
 * and credit limits, turn grid rows into line entities, and show cost or info popups. They read
 * the global AppSetting and VAT.VATOBJ settings.
 */
namespace DBL
{
    using DAL;
    using DAL.Accounting;
    using DBL.Tools;
    using DBL.ToastV2;
    using Entity;
    using Entity.Accounting;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Set invdt before calling Recalcolate, GetMaxDiscountAmount or TryGetDiscountForPayable.
    /// These methods read the lines from that property and return their results through the total
    /// properties rather than as return values.
    /// </summary>
    public class InvoiceTools
    {
        /// <summary>
        /// Shared item data access used for the VAT-profile lookup and for last-price lookups in
        /// the price helpers.
        /// </summary>
        private DAL.Item ITMDAL = new DAL.Item();

        /// <summary>
        /// Returns the lines that carry a zero VAT rate even though their category code is "S". A
        /// code set on the line wins over the item's stored VAT profile. A null or empty input
        /// returns an empty list without querying.
        /// </summary>
        public List<Entity.TransactionDT> GetStandardRatedZeroVATLines(List<Entity.TransactionDT> lines)
        {
            List<Entity.TransactionDT> result = new List<Entity.TransactionDT>();
            if (lines == null || lines.Count == 0)
            {
                return result;
            }

            // Profiles for every line's item are fetched in one call before any filtering, so each
            // line is then matched in memory instead of one query per line.
            DataTable itemVATProfiles = this.ITMDAL.GetItemVATProfileDetails(lines.Select(x => x.Item_ID));
            foreach (Entity.TransactionDT line in lines)
            {
                // Only lines with a positive item id and a VAT rate of exactly zero are examined.
                // Null lines are skipped.
                if (line == null || line.Item_ID <= 0 || line.VAT != 0)
                {
                    continue;
                }

                // The DataTable filter expression is built from an int, so it matches rows whose
                // ItemID column equals this line's item.
                DataRow[] profileRows = itemVATProfiles.Select("ItemID = " + line.Item_ID.ToString());
                // The line's own trimmed code is used first, then the first matching profile row's
                // code, else empty, which never matches. For example, a blank line code with a
                // profile code of " s " yields "s", which matches "S" because the comparison
                // ignores case.
                string categoryCode = (!string.IsNullOrWhiteSpace(line.VATCategoryCode) ? line.VATCategoryCode.Trim() : (profileRows.Length > 0 ? profileRows[0]["VATCategoryCode"].ToString().Trim() : string.Empty));
                if (categoryCode.Equals("S", StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(line);
                }
            }

            return result;
        }

        /// <summary>
        /// The invoice lines that the recalculation methods read. Recalcolate builds new line
        /// objects for RecalculatedItems and leaves these entries unchanged.
        /// </summary>
        public List<Entity.TransactionDT> invdt { get; set; }

        public decimal InvItmQty { get; set; }

        /// <summary>
        /// Sums minimum price times quantity over the given lines, which hide the invdt property of
        /// the same name. Items are fetched in one call from a comma-joined id list, then matched
        /// to lines by trimmed item code.
        /// </summary>
        public decimal getMinItemsPrice(List<Entity.TransactionDT> invdt)
        {
            string itemsId = "";
            DAL.Item itemDal = new DAL.Item();

            // Builds the id list with commas only between entries. For example, ids 12, 15 and 20
            // give "12,15,20".
            for (int i = 0; i < invdt.Count; i++)
            {
                itemsId = itemsId + invdt[i].Item_ID.ToString();
                if (i + 1 != invdt.Count)
                    itemsId = itemsId + ",";
            }
            List<Entity.item> Lst = itemDal.getItemsMinSalesPrice(itemsId);

            decimal ret = 0;
            item tmpitm;
            foreach (Entity.TransactionDT l in invdt)
            {
                // The match is by code, not by id, so several lines for one code all resolve to
                // the same fetched item.
                tmpitm = Lst.Find(x => x.ItemCode.Trim() == l.Item_Code.Trim());
                // The promotion call runs before MinPrice is read, so any change it makes to the
                // item is reflected in the price used below.
                PROMO.getPromo(tmpitm);
                // Lines of the same item share one fetched item, so VAT comes off a copy of its price.
                decimal minPrice = tmpitm.MinPrice;

                // VAT is taken out only when VAT is on globally, the item is VAT-able and sales
                // prices are entered VAT-inclusive. Otherwise the stored minimum price is used as
                // it is.
                if (VAT.VATOBJ.ISVAT && tmpitm.ISVAT && AppSetting.SalesPriceIncVAT)
                {
                    minPrice = VAT.getPriceBeforeVAT(tmpitm.MinPrice);
                }

                // For example, a minimum price of 10 on a line of quantity 3 adds 30.
                ret = ret + (minPrice * l.Item_qty);
            }
            return ret;
        }

        /// <summary>
        /// Total, TotalBeforeDiscount, TotalQty, VATLIN, VATABLEAMT and TAX1AMT are outputs of the
        /// private Recalcolate and are reset to zero at the start of each run. Total is the
        /// discounted net before taxes, so the payable is Total + TAX1AMT + VATLIN.
        /// </summary>
        public decimal Total { get; set; }
        public decimal TotalBeforeDiscount { get; set; }
        public decimal TotalQty { get; set; }
        public decimal VATLIN { get; set; }
        public decimal VATABLEAMT { get; set; }
        public decimal TAX1AMT { get; set; }
        /// <summary>
        /// Replaced by a new list on every recalculation, so a reference taken earlier keeps the
        /// older lines.
        /// </summary>
        public List<Entity.TransactionDT> RecalculatedItems { get; private set; } = new List<Entity.TransactionDT>();

        /// <summary>
        /// Spreads the discount over every line, since no eligibility filter is given.
        /// </summary>
        public void Recalcolate(decimal Discount)
        {
            Recalcolate(Discount, null);
        }

        public void Recalcolate(decimal Discount, Predicate<Entity.TransactionDT> includeDiscount)
        {
            // The extra-tax setting is fetched only when some line has TAX1 above zero. Passing
            // null turns that tax off for the whole run.
            Entity.TAX tax1Setting = (invdt != null && invdt.Any(x => x.TAX1 > 0) ? TAX.get() : null);
            Recalcolate(Discount, includeDiscount, tax1Setting);
        }

        /// <summary>
        /// Returns the largest discount the eligible lines can absorb without going below their
        /// minimum price, clamped per line at zero. For example, price 100, existing discount 10,
        /// minimum 70 and quantity 2 give (100 - 10 - 70) * 2 = 40. No lines give 0.
        /// </summary>
        public decimal GetMaxDiscountAmount(Predicate<Entity.TransactionDT> includeDiscount = null)
        {
            if (invdt == null || invdt.Count == 0)
            {
                return 0;
            }

            return invdt.Where(x => includeDiscount == null || includeDiscount(x))
                        .Sum(x => Math.Max(0, (x.Item_Price - x.Item_Discount - x.Item_Min_Price) * x.Item_qty));
        }

        /// <summary>
        /// Distributes Discount across the eligible lines by their share of the net base. It then
        /// computes the extra tax on each discounted unit price and VAT on the discounted price
        /// plus that tax, accumulating the totals and a rebuilt copy of each line.
        /// </summary>
        private void Recalcolate(decimal Discount, Predicate<Entity.TransactionDT> includeDiscount, Entity.TAX tax1Setting)
        {
            Total = 0;
            TotalBeforeDiscount = 0;
            TotalQty = 0;
            VATLIN = 0;
            VATABLEAMT = 0;
            TAX1AMT = 0;
            RecalculatedItems = new List<Entity.TransactionDT>();

            if (invdt == null || invdt.Count == 0)
            {
                return;
            }

            // The base is the net value (price minus existing discount, times quantity) of the
            // eligible lines only. It is not clamped per line here, so a negative line lowers it.
            decimal discountBase = invdt.Where(x => includeDiscount == null || includeDiscount(x))
                                          .Sum(x => (x.Item_Price - x.Item_Discount) * x.Item_qty);
            bool tax1Enabled = tax1Setting != null && tax1Setting.ISTAX;
            bool vatEnabled = VAT.VATOBJ != null && VAT.VATOBJ.ISVAT;

            foreach (Entity.TransactionDT line in invdt)
            {
                decimal effectiveUnitPrice = line.Item_Price - line.Item_Discount;
                decimal beforeDiscount = effectiveUnitPrice * line.Item_qty;
                TotalBeforeDiscount += beforeDiscount;
                TotalQty += line.Item_qty;

                bool eligible = includeDiscount == null || includeDiscount(line);
                decimal lineDiscountTotal = 0;
                // A zero base leaves every line undiscounted and avoids dividing by zero.
                // Ineligible lines also get no share.
                if (eligible && discountBase != 0)
                {
                    // The share is proportional to the line's net value. For example, eligible
                    // lines worth 60 and 40 with a discount of 10 receive 6 and 4.
                    lineDiscountTotal = (beforeDiscount / discountBase) * Discount;
                }

                // Converts the line's share into a per-unit amount. A zero-quantity line gets no
                // per-unit discount.
                decimal additionalUnitDiscount = (line.Item_qty != 0 ? lineDiscountTotal / line.Item_qty : 0);
                decimal discountedUnitPrice = effectiveUnitPrice - additionalUnitDiscount;
                decimal discountedLineTotal = line.Item_qty * discountedUnitPrice;
                Total += discountedLineTotal;

                // The percentage comes from the tax setting. The line's own TAX1 value only acts
                // as an on/off flag through being above zero.
                decimal tax1Percentage = tax1Enabled && line.TAX1 > 0 ? tax1Setting.Percentage : 0;
                decimal tax1Unit = discountedUnitPrice * tax1Percentage / 100;
                decimal tax1Amount = line.Item_qty * tax1Unit;
                TAX1AMT += tax1Amount;

                decimal vatPercentage = vatEnabled && line.VAT > 0 ? line.VAT : 0;
                // VAT is charged on the discounted unit price plus the extra tax. For example, a
                // unit price of 100 with a 5% extra tax (5) and 15% VAT gives (100 + 5) * 15 / 100
                // = 15.75 VAT per unit.
                decimal vatUnit = (discountedUnitPrice + tax1Unit) * vatPercentage / 100;
                // Lines with no VAT rate, or with VAT off globally, add nothing to the VAT base or
                // VAT total. The VAT base includes the extra-tax amount.
                if (vatPercentage > 0)
                {
                    decimal taxableAmount = discountedLineTotal + tax1Amount;
                    VATABLEAMT += taxableAmount;
                    VATLIN += line.Item_qty * vatUnit;
                }

                // In the copy, Item_Discount accumulates the old and new per-unit discount, VATAMT
                // and TAX1LIN are per-unit amounts, and TAX1 holds the applied percentage, or 0
                // when the tax is off. Item_Total is the full line total including both taxes.
                RecalculatedItems.Add(new Entity.TransactionDT
                {
                    Item_ID = line.Item_ID,
                    Item_Code = line.Item_Code,
                    Item_qty = line.Item_qty,
                    Unit_Qty = line.Unit_Qty,
                    Item_Price = line.Item_Price,
                    Item_Discount = line.Item_Discount + additionalUnitDiscount,
                    VAT = line.VAT,
                    VATAMT = vatUnit,
                    TAX1 = tax1Percentage,
                    TAX1LIN = tax1Unit,
                    Item_Total = line.Item_qty * (discountedUnitPrice + tax1Unit + vatUnit)
                });
            }
        }

        /// <summary>
        /// Finds a discount amount that makes Total + TAX1AMT + VATLIN equal requiredPayable,
        /// searching between zero and the minimum-price limit by bisection. On success it returns
        /// the amount and its percentage of the net base, and leaves the totals computed at that
        /// amount. On failure the totals are left at zero discount.
        /// </summary>
        public bool TryGetDiscountForPayable(decimal requiredPayable, out decimal discountAmount, out decimal discountPercent, Predicate<Entity.TransactionDT> includeDiscount = null)
        {
            discountAmount = 0;
            discountPercent = 0;

            if (invdt == null || invdt.Count == 0 || requiredPayable < 0)
            {
                return false;
            }

            IEnumerable<Entity.TransactionDT> eligibleLines = invdt.Where(x => includeDiscount == null || includeDiscount(x));
            // The extra-tax setting is fetched once here and passed to every run below, instead of
            // being fetched again on each recalculation.
            Entity.TAX tax1Setting = invdt.Any(x => x.TAX1 > 0) ? TAX.get() : null;
            // Unlike the base inside Recalcolate, each line is clamped at zero here. This value
            // caps the search and is the denominator of the returned percentage.
            decimal discountBase = eligibleLines.Sum(x => Math.Max(0, (x.Item_Price - x.Item_Discount) * x.Item_qty));
            decimal maximumDiscountAmount = GetMaxDiscountAmount(includeDiscount);

            // This zero-discount run sets the baseline. It also leaves the totals undiscounted if
            // the next check rejects the request.
            Recalcolate(0, includeDiscount, tax1Setting);
            decimal baselinePayable = Total + TAX1AMT + VATLIN;
            // A discount can only lower the payable, so a target more than 0.005 above the
            // baseline is unreachable. An empty net base is also rejected.
            if (discountBase <= 0 || baselinePayable < 0 || requiredPayable > baselinePayable + 0.005M)
            {
                return false;
            }

            // The search range is capped by both the minimum-price limit and the net base.
            maximumDiscountAmount = Math.Min(maximumDiscountAmount, discountBase);
            Recalcolate(maximumDiscountAmount, includeDiscount, tax1Setting);
            decimal maximumPayable = Total + TAX1AMT + VATLIN;
            if (requiredPayable < maximumPayable - 0.005M)
            {
                // The required payable is below what the maximum discount allows, so keep the invoice unchanged.
                Recalcolate(0, includeDiscount, tax1Setting);
                return false;
            }

            // The starting best is zero discount with its baseline gap. If the target already
            // equals the baseline, zero discount wins and the method returns true with amount and
            // percent 0.
            decimal lowerBound = 0;
            decimal upperBound = maximumDiscountAmount;
            decimal bestAmount = 0;
            decimal bestDifference = Math.Abs(baselinePayable - requiredPayable);
            // Each pass halves the bracket. For example, a range of 100 narrows below 0.0001 after
            // 20 passes, so 96 passes go well past the precision that decimal can split.
            for (int iteration = 0; iteration < 96; iteration++)
            {
                decimal middle = lowerBound + ((upperBound - lowerBound) / 2);
                if (middle <= lowerBound || middle >= upperBound)
                {
                    // Decimal converged to its finest representable value.
                    break;
                }

                Recalcolate(middle, includeDiscount, tax1Setting);
                decimal payableWithDiscount = Total + TAX1AMT + VATLIN;
                decimal difference = Math.Abs(payableWithDiscount - requiredPayable);
                if (difference < bestDifference)
                {
                    bestDifference = difference;
                    bestAmount = middle;
                }

                if (payableWithDiscount > requiredPayable)
                {
                    // More discount lowers the payable.
                    lowerBound = middle;
                }
                else
                {
                    upperBound = middle;
                }
            }

            // Check the final bracketing values and the exact edges exactly once.
            foreach (decimal candidate in new[] { lowerBound, upperBound, maximumDiscountAmount })
            {
                if (candidate < 0 || candidate > maximumDiscountAmount)
                {
                    continue;
                }

                Recalcolate(candidate, includeDiscount, tax1Setting);
                decimal difference = Math.Abs((Total + TAX1AMT + VATLIN) - requiredPayable);
                if (difference < bestDifference)
                {
                    bestDifference = difference;
                    bestAmount = candidate;
                }
            }

            // A match within 0.00000001 is required for success. Otherwise the closest amount
            // found is discarded and zero discount is restored.
            if (bestDifference > 0.00000001M)
            {
                // Do not save a silently altered total when the returned amount cannot fit the invoice.
                Recalcolate(0, includeDiscount, tax1Setting);
                return false;
            }

            discountAmount = bestAmount;
            // For example, a found amount of 15 over a net base of 300 gives 5 percent.
            discountPercent = discountBase > 0 ? (bestAmount / discountBase) * 100 : 0;
            // The loop's last run may have used a different candidate, so this run makes the
            // totals and RecalculatedItems reflect the returned amount.
            Recalcolate(bestAmount, includeDiscount, tax1Setting);
            return true;
        }

        /// <summary>
        /// Picks an initial line price by movement code. Codes 1, 2, 14, 26 and 27 use the last
        /// price times units per package. Codes 3, 4, 7, 13, 20 and 21 use the sales price or a
        /// named price field. Code 8 uses ItemBPrice. Any other code returns 0.
        /// </summary>
        public decimal getInvoicePirce(item ITM, int MOVMNT, string BOOKPRICFIELD)
        {
            decimal result = 0m;
            switch (MOVMNT)
            {
                case 1:
                case 2:
                case 14:
                case 26:
                case 27:
                    result = ITMDAL.LastPrice(ITM.ID) * ITM.QtyinUnite;
                    break;

                case 3:
                case 4:
                case 7:
                case 13:
                case 20:
                case 21:
                    // A null or empty field name falls back to the plain sales price.
                    if (BOOKPRICFIELD == null || BOOKPRICFIELD == "")
                        result = ITM.SalesPrice;
                    else
                        result = getPriceOnFieldName(ITM, BOOKPRICFIELD);
                    break;

                case 8:
                    result = ITM.ItemBPrice;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Maps a price field name to a value by exact, case-sensitive match. "PurchasePrice" uses
        /// the same last-price-times-units rule as the purchase codes. Any other name returns 0.
        /// </summary>
        public decimal getPriceOnFieldName(item ITM, string FNAME)
        {
            decimal ret = 0;
            switch (FNAME)
            {
                case "PurchasePrice":
                    ret = ITMDAL.LastPrice(ITM.ID) * ITM.QtyinUnite;
                    break;
                case "SalesPrice":
                    ret = ITM.SalesPrice;
                    break;
                case "HSPrice":
                    ret = ITM.HSPrice;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Picks the debit or credit side of the book's accounts as the default account for the
        /// movement code. The returned account stays an empty new object when the chosen side's id
        /// is not positive, and also for code 13 and for unlisted codes. AllowToChange is true
        /// unless a case below turns it off.
        /// </summary>
        public cAccounts getDefaultAccount(Entity.Book.BooksAccount ACCS, int MOVMNT, out bool AllowToChange)
        {
            AllowToChange = true;
            cAccounts Cash_Account = new cAccounts();
            switch (MOVMNT)
            {
                case 1:     //Purchase Invoice From Supplier
                    if (ACCS.Db_ID > 0)
                    {
                        Cash_Account.Account_ID = ACCS.Db_ID;
                        Cash_Account.Account_Number = ACCS.Db_Acc_No;
                        Cash_Account.Account_Name = ACCS.Db_Acc_Name;
                    }
                    AllowToChange = true;
                    break;

                case 2:     //Return purchase Invoice
                    if (ACCS.Cr_ID > 0)
                    {
                        Cash_Account.Account_ID = ACCS.Cr_ID;
                        Cash_Account.Account_Number = ACCS.Cr_Acc_No;
                        Cash_Account.Account_Name = ACCS.Cr_Acc_Name;
                    }
                    AllowToChange = true;
                    break;

                case 3:     //Sales Invoice
                    if (ACCS.Cr_ID > 0)
                    {
                        Cash_Account.Account_ID = ACCS.Cr_ID;
                        Cash_Account.Account_Number = ACCS.Cr_Acc_No;
                        Cash_Account.Account_Name = ACCS.Cr_Acc_Name;
                    }
                    // Only a sales invoice lets a setting lock the account. Changing it is allowed
                    // only when chgacsiv is on.
                    if (!AppSetting.chgacsiv)
                        AllowToChange = false;
                    else
                        AllowToChange = true;
                    break;

                case 4:     //Sales Return
                    if (ACCS.Db_ID > 0)
                    {
                        Cash_Account.Account_ID = ACCS.Db_ID;
                        Cash_Account.Account_Number = ACCS.Db_Acc_No;
                        Cash_Account.Account_Name = ACCS.Db_Acc_Name;
                    }
                    AllowToChange = true;
                    break;

                case 7:     //Delivery

                    if (ACCS.Cr_ID > 0)
                    {
                        Cash_Account.Account_ID = ACCS.Cr_ID;
                        Cash_Account.Account_Number = ACCS.Cr_Acc_No;
                        Cash_Account.Account_Name = ACCS.Cr_Acc_Name;
                    }
                    AllowToChange = true;
                    break;

                case 13: //Sales Quotation
                    // Quotations return an empty account that cannot be changed.
                    AllowToChange = false;
                    break;

                case 20:     // Saler Scale

                    if (ACCS.Db_ID > 0)
                    {
                        Cash_Account.Account_ID = ACCS.Db_ID;
                        Cash_Account.Account_Number = ACCS.Db_Acc_No;
                        Cash_Account.Account_Name = ACCS.Db_Acc_Name;
                    }
                    AllowToChange = true;
                    break;

                case 26: //Open Purchase Book ==> Cash Box
                    if (ACCS.Db_ID > 0)
                    {
                        Cash_Account.Account_ID = ACCS.Db_ID;
                        Cash_Account.Account_Number = ACCS.Db_Acc_No;
                        Cash_Account.Account_Name = ACCS.Db_Acc_Name;
                    }
                    AllowToChange = true;
                    break;

                case 27: //Open Sales Book ==> Cash Box
                    if (ACCS.Cr_ID > 0)
                    {
                        Cash_Account.Account_ID = ACCS.Cr_ID;
                        Cash_Account.Account_Number = ACCS.Cr_Acc_No;
                        Cash_Account.Account_Name = ACCS.Cr_Acc_Name;
                    }
                    AllowToChange = true;
                    break;
            }
            return Cash_Account;
        }

        /// <summary>
        /// Converts a discount entry into an amount. '=' and unknown types return Amount unchanged.
        /// '%' takes that percentage of Total, and a rate of 100 or more gives 0. For example, 10%
        /// of 200 is 20. With Total -200 and Amount -10, the product gives 20 and the sign flip
        /// returns -20, so the result follows Total's sign.
        /// </summary>
        public static decimal getDiscAmount(char DiscType, decimal Total, decimal Amount)
        {
            decimal Disc = 0;
            switch (DiscType)
            {
                case '=':
                    Disc = Amount;
                    break;
                case '%':
                    if (Amount < 100)
                    {
                        Disc = (Total * Amount) / 100;
                        if (Amount < 0 && Total < 0)
                            Disc = Disc * -1;
                    }
                    else
                        Disc = 0;
                    break;
                default:
                    Disc = Amount;
                    break;
            }
            return Disc;
        }

        /// <summary>
        /// The reverse of getDiscAmount. '%' turns an amount into a percentage of Total, so 20 of
        /// 200 gives 10, and a Total of zero or below gives 0. Other types return the amount
        /// unchanged.
        /// </summary>
        public static decimal getDiscPerc(char DiscType, decimal Total, decimal DiscountAmount)
        {
            decimal ret = 0;
            switch (DiscType)
            {
                case '=':
                    ret = DiscountAmount;
                    break;
                case '%':
                    if (Total > 0)
                        ret = (DiscountAmount / Total) * 100;
                    break;
                default:
                    ret = DiscountAmount;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// True only for codes 21 and 28.
        /// </summary>
        public static bool ISBranchTransfare(int MOVMNT)
        {
            if (MOVMNT == 21 || MOVMNT == 28)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Code 21 is counted here as well as in ISBranchTransfare.
        /// </summary>
        public static bool ISSALESINVOICE(int MOVMNT)
        {
            if (MOVMNT == 3 || MOVMNT == 4 || MOVMNT == 7 || MOVMNT == 13 || MOVMNT == 20 || MOVMNT == 21 || MOVMNT == 35)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns a fixed Arabic label: the deferred (credit) payment one for codes 1, 2, 7 and
        /// 20, the cash one for codes 3, 4, 26 and 27, and empty for any other code.
        /// </summary>
        public static string GetPaymentType(int MOVMNT)
        {
            string result;
            switch (MOVMNT)
            {
                case 1:
                case 2:
                case 7:
                case 20:
                    {
                        result = "آجــــــل";
                        break;
                    }
                case 3:
                case 4:
                case 26:
                case 27:
                    {
                        result = "نـــــقدي";
                        break;
                    }
                default:
                    {
                        result = "";
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Lists the codes treated as VAT-bearing. Codes 1, 2, 8, 13 and 21 are not among them.
        /// </summary>
        public static bool ISVATTRANSACTION(int MOVMNT)
        {
            if (MOVMNT == 3 || MOVMNT == 4 || MOVMNT == 7 || MOVMNT == 20 || MOVMNT == 31 || MOVMNT == 32 || MOVMNT == 33 || MOVMNT == 34 || MOVMNT == 41)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Code 28 is counted here as well as in ISBranchTransfare, so ENTERASTAB treats it as
        /// incoming.
        /// </summary>
        public static bool ISPURCHASEINVOICE(int MOVMNT)
        {
            if (MOVMNT == 1 || MOVMNT == 2 || MOVMNT == 8 || MOVMNT == 26 || MOVMNT == 27 || MOVMNT == 28)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Looks up the book account for operation id 3 and book id 1 in the current company and
        /// returns its credit side. The result is an empty account when no record or credit id is
        /// found.
        /// </summary>
        public static cAccounts getBOXACCOUNT()
        {
            cAccounts CashBox_Account = new cAccounts();
            DAL.Books B_DAL = new DAL.Books();
            Entity.Books B = new Entity.Books();
            B.Operation_ID = 3;
            B.Book_ID = 1;
            B.Company_NO = MCSetting.Company_NO;
            Entity.Book.BooksAccount ACCS = B_DAL.getBookAccount(B);
            if (ACCS != null && ACCS.Cr_ID > 0)
            {
                CashBox_Account.Account_ID = ACCS.Cr_ID;
                CashBox_Account.Account_Name = ACCS.Cr_Acc_Name;
                CashBox_Account.Account_Number = ACCS.Cr_Acc_No;
            }
            return CashBox_Account;
        }

        /// <summary>
        /// Turns grid rows into invoice lines. Rows whose Item_ID cell is null or blank are
        /// skipped. Numeric cells that are null or fail to parse stay 0, and text cells are
        /// trimmed.
        /// </summary>
        public static List<Entity.TransactionDT> getObjectList(DataGridView dg)
        {
            List<Entity.TransactionDT> Lines = new List<Entity.TransactionDT>();
            for (int i = 0; i < dg.Rows.Count; i++)
            {
                Entity.TransactionDT line = new Entity.TransactionDT();
                if (dg["Item_ID", i].Value != null && dg["Item_ID", i].Value.ToString().Trim() != "")
                {
                    int ITMID = 0;
                    int TraId = 0;
                    int INVLN = 0;
                    decimal ITMQTY = 0;
                    decimal UNITQTY = 0;
                    decimal Price = 0;
                    decimal Total = 0;
                    decimal VATAMT = 0;
                    decimal VAT = 0;
                    if (dg["Tra_ID", i].Value != null)
                        int.TryParse(dg["Tra_ID", i].Value.ToString(), out TraId);
                    if (dg["Item_ID", i].Value != null)
                        int.TryParse(dg["Item_ID", i].Value.ToString(), out ITMID);
                    if (dg["NO", i].Value != null)
                        int.TryParse(dg["NO", i].Value.ToString(), out INVLN);
                    if (dg["Qty", i].Value != null)
                        decimal.TryParse(dg["Qty", i].Value.ToString(), out ITMQTY);
                    if (dg["Price", i].Value != null)
                        decimal.TryParse(dg["Price", i].Value.ToString(), out Price);
                    if (dg["VATAMT", i].Value != null)
                        decimal.TryParse(dg["VATAMT", i].Value.ToString(), out VATAMT);
                    if (dg["Total", i].Value != null)
                        decimal.TryParse(dg["Total", i].Value.ToString(), out Total);
                    if (dg["VAT", i].Value != null)
                        decimal.TryParse(dg["VAT", i].Value.ToString(), out VAT);
                    if (dg["Units", i].Value != null)
                        decimal.TryParse(dg["Units", i].Value.ToString(), out UNITQTY);

                    line.INVLN = INVLN;
                    line.Item_ID = ITMID;
                    line.Item_qty = ITMQTY;
                    line.Item_Total = Total;
                    line.Item_Price = Price;
                    line.VAT = VAT;
                    line.VATAMT = VATAMT;

                    if (dg["Item_Code", i].Value != null)
                        line.Item_Code = dg["Item_Code", i].Value.ToString().Trim();
                    if (dg["Description", i].Value != null)
                        line.ItemDescription = dg["Description", i].Value.ToString().Trim();
                    if (dg["UnitName", i].Value != null)
                        line.UnitName = dg["UnitName", i].Value.ToString().Trim();

                    line.Unit_Qty = UNITQTY;

                    // Note and RegisterNO default to empty strings, while the code, description
                    // and unit name stay unset when their cells are null.
                    if (dg["Note", i].Value != null)
                        line.Item_Note = dg["Note", i].Value.ToString().Trim();
                    else
                        line.Item_Note = "";

                    if (dg["RegisterNO", i].Value != null)
                        line.RegisterNO = dg["RegisterNO", i].Value.ToString().Trim();
                    else
                        line.RegisterNO = "";

                    Lines.Add(line);
                }
            }
            return Lines;
        }

        /// <summary>
        /// Purchase codes follow the ENTERASTABIN setting, and every other code follows
        /// ENTERASTABOUT.
        /// </summary>
        public static bool ENTERASTAB(int MOVMNT)
        {
            bool ret = false;
            if (ISPURCHASEINVOICE(MOVMNT))
            {
                if (AppSetting.ENTERASTABIN)
                    ret = true;
            }
            else
            {
                if (AppSetting.ENTERASTABOUT)
                    ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Decides whether an account may be chosen. Only code 7 with CRBLC on is checked; every
        /// other case returns true. With CR_ALLOW off, the balance must show debit above credit. A
        /// CR_LMT of 0 means no limit. A positive limit blocks the account once its
        /// debit-minus-credit balance is nonzero and at or below minus the limit. A negative limit
        /// returns false.
        /// </summary>
        public static bool Can_Select_Account(cAccounts Acc, int MOVMNT, char System_Type, int ISSYEAR)
        {

            bool ret = false;
            if (MOVMNT == 7)
            {
                if (AppSetting.CRBLC)
                {
                    decimal Acc_Balance = 0;
                    cReports Rep_DAL = new cReports();
                    cAccounts Balanced_Acc = Rep_DAL.getAccountBalance(ISSYEAR, Acc.Account_ID, System_Type);
                    if (Acc.CR_ALLOW == false)
                    {
                        if (Balanced_Acc != null)
                        {
                            if (Balanced_Acc.Debit > Balanced_Acc.Credit)
                                ret = true;
                        }
                        else
                            ret = false;
                    }
                    else if (Acc.CR_LMT == 0)
                        ret = true;
                    else if (Acc.CR_LMT > 0)
                    {
                        if (Balanced_Acc != null)
                            Acc_Balance = Balanced_Acc.Debit - Balanced_Acc.Credit;

                        // For example, with a limit of 1000, a balance of -1000 blocks the account
                        // and -999 allows it.
                        if (Acc_Balance != 0 && (Acc.CR_LMT * (-1)) >= Acc_Balance)
                        {
                            ret = false;
                        }
                        else
                            ret = true;
                    }
                }
                else
                    ret = true;
            }
            else
                ret = true;
            return ret;
        }

        /// <summary>
        /// The save-time version of the credit check for code 7. It does not depend on CRBLC,
        /// always refuses when CR_ALLOW is off, and adds InvTotal to the balance before comparing.
        /// For example, limit 1000, balance -800 and InvTotal -250 give -1050, which is at or below
        /// -1000, so the save is refused.
        /// </summary>
        public static bool Check_Account_Balance_BeforeSave(cAccounts Acc, int MOVMNT, char System_Type, int ISSYEAR, decimal InvTotal)
        {
            bool ret = false;
            if (MOVMNT == 7)
            {
                if (Acc.CR_ALLOW == false)
                    ret = false;
                else if (Acc.CR_LMT == 0)
                    ret = true;
                else if (Acc.CR_LMT > 0)
                {
                    cReports Rep_DAL = new cReports();
                    decimal Acc_Balance = 0;
                    cAccounts Balanced_Acc = Rep_DAL.getAccountBalance(ISSYEAR, Acc.Account_ID, System_Type);
                    if (Balanced_Acc != null)
                        Acc_Balance = Balanced_Acc.Debit - Balanced_Acc.Credit;
                    Acc_Balance = Acc_Balance + InvTotal;

                    if (Acc_Balance != 0 && (Acc.CR_LMT * (-1)) >= Acc_Balance)
                    {
                        ret = false;
                    }
                    else
                        ret = true;
                }
            }
            else
                ret = true;
            return ret;
        }

        /// <summary>
        /// Raises each positive price in the grid by a fixed 15 percent in place and recomputes
        /// Total rounded to AppSetting.ROUNDING. For example, price 100 and quantity 2 become 115
        /// and 230. A second call raises the price again, so 115 becomes 132.25.
        /// </summary>
        public static void ChangePriceToVAT(DataGridView dg)
        {
            for (int i = 0; i < dg.Rows.Count; i++)
            {
                if (dg["Item_ID", i].Value != null && dg["Item_ID", i].Value.ToString().Trim() != "")
                {
                    decimal Price = 0;
                    decimal ITMQTY = 0;
                    decimal.TryParse(dg["Price", i].Value.ToString(), out Price);
                    decimal.TryParse(dg["Qty", i].Value.ToString(), out ITMQTY);
                    if (Price > 0)
                    {
                        dg["Price", i].Value = Price + (Price * 15) / 100;
                        dg["Total", i].Value = Math.Round((Price + (Price * 15) / 100) * ITMQTY, AppSetting.ROUNDING);
                    }
                }
            }
        }

        /// <summary>
        /// Only codes 3 and 7 are checked, and only when ZEROSTOCK is on. Any positive stock passes
        /// whatever the quantity asked for. A failure shows a modal message box.
        /// </summary>
        public static bool CheckStock(int MOVMNT, item itm)
        {
            bool ret = true;
            if ((MOVMNT == 3 || MOVMNT == 7) && AppSetting.ZEROSTOCK)
            {
                if (itm.Stock > 0)
                    ret = true;
                else
                {
                    ret = false;
                    MessageBox.Show("عفوا لا يوجد رصيد كافي");
                }
            }
            else
                ret = true;
            return ret;
        }

        /// <summary>
        /// Tells which setting controls stock checks for a code. Codes 3, 7 and 21 follow
        /// ZEROSTOCK, codes 2 and 27 follow PURRETSTK, and any other code returns false.
        /// </summary>
        public static bool CheckStockByMOVMNT(int MOVMNT)
        {
            bool ret = false;
            if (MOVMNT == 3 || MOVMNT == 7 || MOVMNT == 21)
                ret = AppSetting.ZEROSTOCK;
            else if (MOVMNT == 2 || MOVMNT == 27)
                ret = AppSetting.PURRETSTK;
            return ret;
        }
        /// <summary>
        /// Quantity-aware check. Service items always pass. Otherwise stock must be positive and at
        /// least CurQty, so stock 5 against CurQty 6 fails and shows a warning toast.
        /// </summary>
        public static bool CheckStock(int MOVMNT, item itm, decimal CurQty)
        {
            bool StockControllMov = CheckStockByMOVMNT(MOVMNT);
            if (!StockControllMov)
                return true;
            if (itm.isService)
                return true;
            if (itm.Stock > 0 && itm.Stock >= CurQty)
                return true;
            else
            {
                User_Message.Show("عفوا لا يوجد رصيد كافي", null, ToastType.Warning);
                return false;
            }
        }
        /// <summary>
        /// Checks against the warehouse stock read from the database, not the item's Stock field. A
        /// quantity equal to the stock passes, and unlike the other overload, zero stock passes a
        /// zero quantity.
        /// </summary>
        public static bool CheckStock(int MOVMNT,int ITMID,int WHNO,decimal InvItemQty)
        {
            bool StockControllMov = CheckStockByMOVMNT(MOVMNT);
            if (!StockControllMov)
                return true;
            if (new DAL.Item().getByID(ITMID).isService)
                return true;

            decimal storeStock = 0;
            storeStock = new DAL.Item().getItemStock(WHNO, ITMID);
            if(InvItemQty > storeStock)
            {
                User_Message.Show("عفوا لا يوجد رصيد كافي", null, ToastType.Warning);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Items with the LK flag set are refused with a modal message box.
        /// </summary>
        public static bool CheckItemSaleStatus(item itm)
        {
            bool ret = true;
            if (itm.LK)
            {
                ret = false;
                MessageBox.Show("لا يمكن بيع هذا الصنف");
            }
            else
                ret = true;
            return ret;
        }

        /// <summary>
        /// Works out the discount that brings a VAT-inclusive total down to its whole-number floor.
        /// It converts that floor to a net amount at the global VAT rate. '=' returns TOTAL minus
        /// that net and '%' returns it as a percentage of TOTAL, both rounded to 2 places. For
        /// example, VATPER 15, VATTotal 115.50 and TOTAL 100.43 give 115 / 1.15 = 100, so 0.43 or
        /// 0.43%. A whole VATTotal returns 0. Values outside int range make Convert.ToInt32 throw
        /// OverflowException.
        /// </summary>
        public static decimal AutoFractionRemove(decimal VATTotal, decimal TOTAL, char DICTYPE)
        {
            int VATInt = Convert.ToInt32(Math.Floor(VATTotal));
            decimal vatFrac = VATTotal - VATInt;

            if (vatFrac > 0)
            {
                if (DICTYPE == '=')
                {
                    decimal vatBeforeVAT = VATInt / (1 + (VAT.VATOBJ.VATPER / 100));

                    return Math.Round(TOTAL - vatBeforeVAT, 2, MidpointRounding.AwayFromZero);
                }
                else if (DICTYPE == '%')
                {
                    decimal vatBeforeVAT = VATInt / (1 + (VAT.VATOBJ.VATPER / 100));

                    return Math.Round(((TOTAL - vatBeforeVAT) / TOTAL) * 100, 2, MidpointRounding.AwayFromZero);
                }
                else
                    return 0;
            }
            else
                return 0;
        }

        /// <summary>
        /// Same as the three-argument form, except that '%' returns the extra percentage on top of
        /// a discount already applied to OriganlTotal. For example, original 200, TOTAL 100.43
        /// (already 49.785% off) and VATTotal 115.50 give a net of 100, so 50 minus 49.785 is
        /// 0.215, rounded to 0.22.
        /// </summary>
        public static decimal AutoFractionRemove(decimal OriganlTotal, decimal VATTotal, decimal TOTAL, char DICTYPE)
        {
            int VATInt = Convert.ToInt32(Math.Floor(VATTotal));
            decimal vatFrac = VATTotal - VATInt;

            if (vatFrac > 0)
            {
                if (DICTYPE == '=')
                {
                    decimal vatBeforeVAT = VATInt / (1 + (VAT.VATOBJ.VATPER / 100));

                    return Math.Round(TOTAL - vatBeforeVAT, 2, MidpointRounding.AwayFromZero);
                }
                else if (DICTYPE == '%')
                {
                    decimal vatBeforeVAT = VATInt / (1 + (VAT.VATOBJ.VATPER / 100));
                    decimal perOriginal = ((OriganlTotal - TOTAL) / OriganlTotal) * 100;
                    decimal perAfterCal = ((OriganlTotal - vatBeforeVAT) / OriganlTotal) * 100;

                    return Math.Round(perAfterCal - perOriginal, 2, MidpointRounding.AwayFromZero);
                }
                else
                    return 0;
            }
            else
                return 0;
        }

        /// <summary>
        /// Lets the user pick one .txt file, reads it into a table and builds an item per row from
        /// its BARCODE, Qty, Price and Expire columns. Numbers that fail to parse become 0.
        /// Cancelling the dialog leaves FileName empty and returns an empty list.
        /// </summary>
        public static List<Entity.item> Import_Items_From_File()
        {
            cTools TLS = new cTools();
            OpenFileDialog op = new OpenFileDialog();
            op.Multiselect = false;
            op.Filter = "txt|*.txt";
            op.ShowDialog();
            List<Entity.item> Lst_Imp = new List<Entity.item>();
            if (op.FileName != "")
            {
                DataTable dt = TLS.ReadFile(op.FileName);

                foreach (DataRow dr in dt.Rows)
                {
                    decimal qty = 0;
                    decimal price = 0;
                    int exp = 0;
                    decimal.TryParse(dr["Qty"].ToString(), out qty);
                    decimal.TryParse(dr["Price"].ToString(), out price);
                    int.TryParse(dr["Expire"].ToString(), out exp);
                    item itm = new item();
                    itm.ItemCode = dr["BARCODE"].ToString().Trim();
                    itm.ITMQTY = qty;
                    itm.ItemPrice = price;
                    itm.Expired = exp;
                    Lst_Imp.Add(itm);
                }
            }
            return Lst_Imp;
        }


        /// <summary>
        /// A gross total with no discount or tax: price times units per package times quantity. For
        /// example, 10 * 12 * 2 adds 240.
        /// </summary>
        public static decimal getInvoiceTotal(List<Entity.TransactionDT> lst)
        {
            decimal ret = 0;
            foreach (Entity.TransactionDT item in lst)
                ret += item.Item_Price * item.Unit_Qty * item.Item_qty;

            return ret;
        }

        /// <summary>
        /// Adds each line's VATAMT exactly as stored, without multiplying by quantity.
        /// </summary>
        public static decimal getInvoiceVATTotal(List<Entity.TransactionDT> lst)
        {
            decimal ret = 0;
            foreach (Entity.TransactionDT item in lst)
                ret += item.VATAMT;

            return ret;
        }

        /// <summary>
        /// With frcan on, the total is rounded to TotalRounding, and a zero fraction shows as a
        /// bare integer, so 150.00 gives "150". A nonzero fraction shows the unrounded Total in "n"
        /// format. If the rounded text has no '.', the raw Total text is returned. With frcan off,
        /// "n" format is always used.
        /// </summary>
        public static string DisplyNetTotal(decimal Total)
        {
            string F = "n";
            if (AppSetting.frcan)
            {
                string vTot = Math.Round(Total, AppSetting.TotalRounding).ToString();
                string[] vT = vTot.Split('.');
                if (vT.Length > 1)
                {
                    int frt = 0;
                    int.TryParse(vT[1], out frt);
                    if (frt == 0)
                        return int.Parse(vT[0]).ToString();
                    else
                        return Total.ToString(F);
                }
                else
                    return Total.ToString();
            }
            else
                return Total.ToString(F);
        }

        /// <summary>
        /// Shows the message as an info toast with the given title.
        /// </summary>
        public static void ShowPopInfo(string Title, string Message)
        {
            User_Message.Show(Message, Title, ToastType.Info);
        }

        /// <summary>
        /// Shows a cost popup only when POPCOST is on and the code resolves to an item with a
        /// positive id. Every user sees the minimum price. Average cost (ItemBPrice times units per
        /// package) and last cost appear only when CanSeeCost is true, and last cost is printed
        /// without number formatting.
        /// </summary>
        public static void ShowPopCost(string ITMCODE, bool CanSeeCost)
        {
            if (AppSetting.POPCOST)
            {
                item Itm;
                DAL.Item Itm_DAL = new DAL.Item();
                Itm = Itm_DAL.ItemQuery(ITMCODE);
                if (Itm != null && Itm.ID > 0)
                {
                    string msg = "";

                    if (CanSeeCost)
                    {
                        msg = string.Format("أقل سعر  : {0:n} \n", Itm.MinPrice);
                        msg = msg + string.Format("متوسط التكلفة  : {0:n} \n", Itm.ItemBPrice * Itm.QtyinUnite);
                        msg = msg + string.Format("آخر شراء       : {0}", Itm.ItemLastCost);

                    }
                    else
                    {
                        msg = string.Format("أقل سعر  : {0:n} \n", Itm.MinPrice);

                    }

                    User_Message.Show(msg, null, ToastType.Info);
                }
            }
        }
        /// <summary>
        /// Like the shorter overload, but adds the last sales price for this customer, account and
        /// quantity, and shows the figures VAT-inclusive for VAT-able items. When prices are
        /// entered net, the minimum and cost figures go through VAT.getVATPRIC. The last sales
        /// price is converted for every VAT-able item. A rate note is added only when VAT is on
        /// globally and the item is VAT-able.
        /// </summary>
        public static void ShowPopCost(string ITMCODE, decimal QtyCnt, int CustomerID, int Account_ID, bool CanSeeCost)
        {
            if (AppSetting.POPCOST)
            {
                item Itm;
                DAL.Item Itm_DAL = new DAL.Item();
                Itm = Itm_DAL.ItemQuery(ITMCODE);
                if (Itm != null && Itm.ID > 0)
                {
                    decimal MINP = 0;
                    decimal ITMB = 0;
                    decimal ITML = 0;
                    decimal ILP = 0;
                    GQuery qur = new GQuery();
                    ILP = qur.getLastSalesPrice(CustomerID, Account_ID, ITMCODE, QtyCnt);

                    if (Itm.ISVAT)
                    {
                        if (AppSetting.SalesPriceIncVAT)
                        {
                            MINP = Itm.MinPrice;
                            ITMB = Itm.ItemBPrice * Itm.QtyinUnite;
                            ITML = Itm.ItemLastCost;
                        }
                        else
                        {
                            MINP = VAT.getVATPRIC(Itm.MinPrice);
                            ITMB = VAT.getVATPRIC(Itm.ItemBPrice * Itm.QtyinUnite);
                            ITML = VAT.getVATPRIC(Itm.ItemLastCost);
                        }

                        ILP = VAT.getVATPRIC(ILP);
                    }
                    else
                    {
                        MINP = Itm.MinPrice;
                        ITMB = Itm.ItemBPrice * Itm.QtyinUnite;
                        ITML = Itm.ItemLastCost;
                    }


                    string msg = "";

                    if (CanSeeCost)
                    {
                        msg = string.Format("أقل سعر  : {0:n} \n", MINP);
                        msg = msg + string.Format("متوسط التكلفة  : {0:n} \n", ITMB);
                        msg = msg + string.Format("آخر شراء       : {0:n} \n", ITML);
                    }
                    else
                    {
                        msg = string.Format("أقل سعر  : {0:n} \n", MINP);

                    }

                    msg = msg + string.Format("آخر سعر بيع       : {0:n} \n", ILP);

                    if (VAT.VATOBJ.ISVAT && Itm.ISVAT)
                        msg = msg + $" بنسبة {VAT.VATOBJ.VATPER} الأسعار شاملة للضريبة";

                    User_Message.Show(msg, null, ToastType.Info, null, true);
                }
            }
        }

        /// <summary>
        /// Shows sales, cost and profit only when POPCOST and CanSeeCost are both true. The "0.#"
        /// format keeps at most one decimal, so 150.0 prints as "150".
        /// </summary>
        public static void ShowPopTotalCost(decimal TSales, decimal TCost, bool CanSeeCost)
        {
            if (AppSetting.POPCOST)
            {
                if (CanSeeCost)
                {
                    string msg = string.Format("إجمالي البيع : {0:0.#} \n", TSales);
                    msg = msg + string.Format("إجمالي التكلفة : {0:0.#} \n", TCost);
                    msg = msg + string.Format("إجمالي الربح       : {0:0.#}", TSales - TCost);

                    User_Message.Show(msg, "إجمالي الفاتورة", ToastType.Info, null, true);
                }
            }

        }

        /// <summary>
        /// Returns the lines of the current return to be removed: those whose item is not on the
        /// source invoice, and those whose item's total returned quantity, in base units across all
        /// current lines, exceeds the source quantity minus earlier returns. For example, source 2
        /// * 12 = 24, earlier 1 * 12 = 12 and current 2 * 12 = 24 exceeds 12, so the item is
        /// flagged. Each item is added at most once.
        /// </summary>
        public static List<Entity.TransactionDT> CheckItemsToReturn(List<Entity.TransactionDT> Soure, List<Entity.TransactionsReturns> Returend, List<Entity.TransactionDT> CurrentReturn)
        {
            List<Entity.TransactionDT> toRemove = new List<Entity.TransactionDT>();
            foreach (Entity.TransactionDT _Line in CurrentReturn)
            {
                List<Entity.TransactionDT> _SRC = Soure.FindAll(x => x.Item_ID == _Line.Item_ID);
                List<Entity.TransactionDT> _Cur = CurrentReturn.FindAll(x => x.Item_ID == _Line.Item_ID);
                List<Entity.TransactionsReturns> _Ret = Returend.FindAll(x => x.Item_ID == _Line.Item_ID);
                if (_SRC.Count == 0)
                {
                    if (toRemove.FindAll(x => x.Item_ID == _Line.Item_ID).Count == 0)
                        toRemove.Add(_Line);
                }
                else
                {
                    decimal _SRCQ = _SRC.Sum(x => x.Item_qty * x.Unit_Qty);
                    decimal _CurQ = _Cur.Sum(x => x.Item_qty * x.Unit_Qty);
                    decimal _RetQ = _Ret.Sum(x => x.Qty * x.QtyCnt);

                    if (_CurQ > (_SRCQ - _RetQ))
                    {
                        if (toRemove.FindAll(x => x.Item_ID == _Line.Item_ID).Count == 0)
                            toRemove.Add(_Line);
                    }
                }
            }
            return toRemove;
        }
    }
}
