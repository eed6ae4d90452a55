/*
 * Maps the application's numeric movement codes and line records onto UBL invoice values: invoice
 * type codes, payment codes, whether a note reason is needed, per-line VAT categories with
 * exemption reasons, zero-rate line totals and document-level discount allowances. getCODE and
 * getNoteValute both go through getInvoiceTypeValue, and RequiresCreditDebitNoteReason returns
 * true for exactly the movements that map to "381" or "383". The total and discount helpers round
 * to the decimal places in cCookies.rounding, with midpoints away from zero, so their results
 * depend on that shared setting. No method keeps state, so they can be called in any order.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UblSharp;
using UblSharp.UnqualifiedDataTypes;
using UblSharp.CommonAggregateComponents;
using ZATCA.Zalverix.Entity;
using ZATCA.Zalverix.Entity.Shared;


namespace ZATCA.Zalverix.DBL
{
    public static class UBLTool
    {
        /// <summary>
        /// Builds a CodeType whose Value is the type code for MOVMNT and whose name depends on
        /// INVTYPE. A character other than 'T' or 'S' leaves name empty, and an unmapped MOVMNT
        /// leaves Value empty; neither case throws.
        /// </summary>
        public static CodeType getCODE(int MOVMNT, char INVTYPE)
        {
            CodeType codeType = null;

            string value = "";
            string name = "";

            switch (INVTYPE)
            {
                case 'T':
                    name = "0100000";
                    break;
                case 'S':
                    name = "0200000";
                    break;
            }

            value = getInvoiceTypeValue(MOVMNT);

            codeType = new CodeType
            {
                name = name,
                Value = value
            };
            return codeType;
        }

        /// <summary>
        /// Chooses the payment code from hd.MOVMNT alone. Movement 3 gives "48" only when CARDAMT
        /// is positive, and 7 and 20 give "30". Every other movement, including 5 and 6, keeps the
        /// default "10"; for example, MOVMNT 3 with CARDAMT 0 returns "10".
        /// </summary>
        public static string getPayment(TrHD hd)
        {
            string paymentCode = "10";

            switch (hd.MOVMNT)
            {
                case 3:
                    if (hd.CARDAMT > 0)
                        paymentCode = "48"; 
                    else
                        paymentCode = "10";
                    break;
                case 4:
                    paymentCode = "10"; 
                    break;
                case 7:
                    paymentCode = "30"; 
                    break;
                case 20:
                    paymentCode = "30"; 
                    break;
                case 5:
                    break;
                case 6:
                    break;
            }

            return paymentCode;
        }
        /// <summary>
        /// Shared mapping from movement to type code. Any movement not listed falls to default and
        /// yields an empty string.
        /// </summary>
        private static string getInvoiceTypeValue(int MOVMNT)
        {
            string value = "";

            switch (MOVMNT)
            {
                case 3:
                case 7:
                case 31:
                case 33:
                    value = "388";
                    break;
                case 4:
                case 20:
                case 32:
                case 34:
                    value = "381"; // Credit Note
                    break;
                case 41:
                    value = "383"; // Debit Note
                    break;

                default:
                   
                    break;
            }

            return value;
        }

        /// <summary>
        /// The cases here must match the "381" and "383" cases in getInvoiceTypeValue. Adding a
        /// note movement to only one of the two methods would let a note go out without its reason
        /// check.
        /// </summary>
        public static bool RequiresCreditDebitNoteReason(int MOVMNT)
        {
            bool required = false;

            switch (MOVMNT)
            {
                case 4:
                case 20:
                case 32:
                case 34:
                case 41:
                    required = true;
                    break;
            }

            return required;
        }

        /// <summary>
        /// Resolves the VAT category for one line, attaches exemption data to non-S categories, and
        /// then checks the rate against the category. Every failed rule throws
        /// InvalidOperationException with an Arabic message that includes dt.INVLN.
        /// </summary>
        public static VAT getLineVATCat(TrDT dt)
        {
            if (dt == null) throw new ArgumentNullException(nameof(dt));

            string vatCategory = (dt.VATCategoryCode ?? string.Empty).Trim().ToUpperInvariant();
            // Only these four letters, after trimming and upper-casing, are taken as given. Any
            // other code, including null or empty, falls back to a choice based on the rate.
            bool hasExactDrugClassification =
                vatCategory == "S" || vatCategory == "Z" || vatCategory == "E" || vatCategory == "O";

            if (!hasExactDrugClassification)
            {
                // For example, code "X" with VAT 15 becomes "S" and with VAT 0 becomes "Z". A
                // negative VAT also becomes "Z", and the rate check below then throws because the
                // rate is not zero.
                vatCategory = dt.VAT > 0 ? "S" : "Z";
            }

            var result = new VAT
            {
                TypeCode = vatCategory,
                Percentage = dt.VAT
            };

            if (vatCategory != "S")
            {
                // The English reason is preferred, and the Arabic text is used only when the
                // English one is blank.
                result.ExemptionReasonCode = (dt.VATReasonCode ?? string.Empty).Trim();
                result.ExemptionReason = !string.IsNullOrWhiteSpace(dt.VATReasonEn)
                    ? dt.VATReasonEn.Trim()
                    : (dt.VATReasonAr ?? string.Empty).Trim();

                // A category reached through the fallback always gets this fixed code and text,
                // which replace anything read from the line.
                if (!hasExactDrugClassification)
                {
                    result.ExemptionReasonCode = "VATEX-SA-35";
                    result.ExemptionReason = "Medicines and medical equipment";
                }

                // Only an explicit Z, E or O with a blank code or blank text can reach this throw,
                // since the fallback has already filled both fields.
                if (string.IsNullOrWhiteSpace(result.ExemptionReasonCode) || string.IsNullOrWhiteSpace(result.ExemptionReason))
                {
                    throw new InvalidOperationException(
                        "سبب المعاملة الضريبية غير مكتمل في سطر الفاتورة " + dt.INVLN +
                        ". راجع ملف VAT للصنف.");
                }
            }

            // The rate checks run after the reason check, so an explicit "S" with VAT 0 fails
            // here.
            if (vatCategory == "S" && dt.VAT <= 0)
            {
                throw new InvalidOperationException(
                    "الفئة الضريبية S تتطلب نسبة أكبر من صفر في سطر الفاتورة " + dt.INVLN + ".");
            }

            if (vatCategory != "S" && dt.VAT != 0)
            {
                throw new InvalidOperationException(
                    "الفئة الضريبية " + vatCategory + " تتطلب نسبة صفر في سطر الفاتورة " + dt.INVLN + ".");
            }

            return result;
        }

        /// <summary>
        /// Adds price minus discount plus TAX1LIN for lines whose VAT is exactly 0. Each product is
        /// rounded before it is added, and the total is rounded again. With rounding 2, PRIC 10.005
        /// and ITMQTY 1 give 10.01.
        /// </summary>
        public static decimal getZeroVAT(List<TrDT> lst, TrHD hd)
        {
            int rounding = cCookies.rounding;

            decimal result = 0m;

            foreach (var x in lst)
            {
                if (x.VAT == 0)
                {
                    decimal totalBeforeDiscount = Math.Round(x.PRIC * x.ITMQTY, rounding, MidpointRounding.AwayFromZero);
                    decimal discount = Math.Round(x.DISAMT * x.ITMQTY, rounding, MidpointRounding.AwayFromZero);
                    decimal tax = Math.Round(x.TAX1LIN * x.ITMQTY, rounding, MidpointRounding.AwayFromZero);

                    result += totalBeforeDiscount - discount + tax;
                }
            }

            return Math.Round(result, rounding, MidpointRounding.AwayFromZero);
        }



        /// <summary>
        /// Returns the same type code that getCODE places in its Value.
        /// </summary>
        public static string getNoteValute(int MOVMNT)
        {
            return getInvoiceTypeValue(MOVMNT);
        }

        /// <summary>
        /// Builds at most two document-level allowances: one for lines at exactly 15 percent and
        /// one for lines at 0. Discounts on lines at any other rate are not counted.
        /// </summary>
        public static List<AllowanceChargeType> getAllowanceChargeType(List<TrDT> dt)
        {
            int rounding = cCookies.rounding;

            // The per-line DISAMT × ITMQTY amounts are summed first and rounded once. DISAMT 2.5
            // with ITMQTY 3 gives 7.5.
            decimal discount15 = Math.Round(dt.Where(x => x.VAT == 15).Sum(x => x.DISAMT * x.ITMQTY), rounding, MidpointRounding.AwayFromZero);

            decimal discount0 = Math.Round(dt.Where(x => x.VAT == 0).Sum(x => x.DISAMT * x.ITMQTY), rounding, MidpointRounding.AwayFromZero);

            List<AllowanceChargeType> lst = new List<AllowanceChargeType>();


            // A total of zero or less adds no entry, so the list can come back empty.
            if (discount15 > 0)
            {
                lst.Add(new AllowanceChargeType
                {
                    ChargeIndicator = new IndicatorType { Value = false },
                    AllowanceChargeReason = new List<TextType>
                    {
                        new TextType { Value = "discount" }
                    },
                    Amount = new AmountType
                    {
                        Value = discount15,
                        currencyID = "SAR"
                    },
                    TaxCategory = new List<TaxCategoryType>
                    {
                        new TaxCategoryType
                        {
                            ID = "S",
                            Percent = 15,          
                            TaxScheme = new TaxSchemeType { ID = "VAT" }
                        }
                    }
                });
            }

            // -------- Zero --------
            if (discount0 > 0)
            {
                lst.Add(new AllowanceChargeType
                {
                    ChargeIndicator = new IndicatorType { Value = false },
                    AllowanceChargeReason = new List<TextType>
                    {
                        new TextType { Value = "discount" }
                    },
                    Amount = new AmountType
                    {
                        Value = discount0,
                        currencyID = "SAR"
                    },
                    TaxCategory = new List<TaxCategoryType>
                    {
                        new TaxCategoryType
                        {
                            // This fixed exemption pair matches the one getLineVATCat gives to
                            // zero-rate lines reached through its fallback.
                            ID = "Z",
                            Percent = 0,
                            TaxExemptionReasonCode = "VATEX-SA-35",
                            TaxExemptionReason = new List<TextType>
                            {
                                new TextType { Value = "Medicines and medical equipment" }
                            },
                            TaxScheme = new TaxSchemeType { ID = "VAT" }
                        }
                    }
                });
            }

            return lst;
        }


    }
}
