/*
 * Builds VAT report data from the QrptVATBASE view and from transaction headers and their detail
 * lines. The three DataTable methods each pick one of two fixed SQL texts by ISVAT, which keeps
 * either lines with VAT > 0 or lines with VAT = 0. Each text unions per-operation sums into Cr and
 * Db columns over an integer date range. getVATTransaction parses a comma list of operation IDs
 * and loads posted headers, dropping some empty ones. It then sorts every detail line into one of
 * five category buckets by VAT category code and rate, and merges those buckets back into one
 * signed object per header.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DALHelper;

namespace DAL.Reports
{
    public class VAT
    {
        private readonly cSQLHelper helper = new cSQLHelper(cSingletone.db);

        public DataTable getTransactionSummary(int FDATE,
                                              int TDATE,
                                              bool ISVAT)
        {
            string query = "";

            // Every part of the union uses the same line value: net price times quantity, plus
            // (TAX1LIN − discount) × quantity when TAX1LIN is positive. For example, price 100,
            // discount 10, TAX1LIN 20 and qty 2 give 180 + 20 = 200. Operations 2, 3 and 7 go to
            // Cr, and 1 and 4 go to Db. For 1 and 2, the line's SupplierVATRegistered flag
            // decides, with the account's ISVAT as the fallback when it is null.
            if (ISVAT)
                query = string.Format(@"select Operation_ID, Operation_Ar_Name, sum(((item_price - item_discount) * item_qty) + iif(TAX1LIN > 0,((TAX1LIN - item_discount) * item_qty),0)) As Cr, 0 As Db from QrptVATBASE where Transaction_Dates between {0} and {1} and Operation_ID = 2 and VAT > 0  and ISNULL(SupplierVATRegistered, Cr_ISVAT) = 1 group by Operation_ID,Operation_Ar_Name union all select Operation_ID, Operation_Ar_Name, sum(((item_price - item_discount) * item_qty) + iif(TAX1LIN > 0,((TAX1LIN - item_discount) * item_qty),0)) As Cr, 0 As Db from QrptVATBASE where Transaction_Dates between {2} and {3} and Operation_ID in (3,7) and VAT > 0 group by Operation_ID,Operation_Ar_Name union all select Operation_ID, Operation_Ar_Name, 0 As Cr, sum(((item_price - item_discount) * item_qty) + iif(TAX1LIN > 0,((TAX1LIN - item_discount) * item_qty),0)) As Db from QrptVATBASE where Transaction_Dates between {4} and {5}  and Operation_ID = 1 and ISNULL(SupplierVATRegistered, Db_ISVAT) = 1 and  VAT > 0  group by Operation_ID,Operation_Ar_Name union all select Operation_ID, Operation_Ar_Name, 0 As Cr, sum(((item_price - item_discount) * item_qty) + iif(TAX1LIN > 0,((TAX1LIN - item_discount) * item_qty),0)) As Db from QrptVATBASE where Transaction_Dates between {6} and {7}  and Operation_ID = 4 and VAT > 0 group by Operation_ID,Operation_Ar_Name", FDATE, TDATE, FDATE, TDATE, FDATE, TDATE, FDATE, TDATE);
            else
                query = string.Format(@"select Operation_ID, Operation_Ar_Name, sum(((item_price - item_discount) * item_qty) + iif(TAX1LIN > 0,((TAX1LIN - item_discount) * item_qty),0)) As Cr, 0 As Db from QrptVATBASE where Transaction_Dates between {0} and {1} and Operation_ID = 2 and VAT = 0  and ISNULL(SupplierVATRegistered, Cr_ISVAT) = 1 group by Operation_ID,Operation_Ar_Name union all select Operation_ID, Operation_Ar_Name, sum(((item_price - item_discount) * item_qty) + iif(TAX1LIN > 0,((TAX1LIN - item_discount) * item_qty),0)) As Cr, 0 As Db from QrptVATBASE where Transaction_Dates between {2} and {3} and Operation_ID in (3,7) and VAT = 0 group by Operation_ID,Operation_Ar_Name union all select Operation_ID, Operation_Ar_Name, 0 As Cr, sum(((item_price - item_discount) * item_qty) + iif(TAX1LIN > 0,((TAX1LIN - item_discount) * item_qty),0)) As Db from QrptVATBASE where Transaction_Dates between {4} and {5}  and Operation_ID = 1 and ISNULL(SupplierVATRegistered, Db_ISVAT) = 1 and  VAT = 0  group by Operation_ID,Operation_Ar_Name union all select Operation_ID, Operation_Ar_Name, 0 As Cr, sum(((item_price - item_discount) * item_qty) + iif(TAX1LIN > 0,((TAX1LIN - item_discount) * item_qty),0)) As Db from QrptVATBASE where Transaction_Dates between {6} and {7}  and Operation_ID = 4 and VAT = 0 group by Operation_ID,Operation_Ar_Name", FDATE, TDATE, FDATE, TDATE, FDATE, TDATE, FDATE, TDATE);
            return helper.executeQuery(query);
        }

        public DataTable getInVATDetails(int FDATE,
                                         int TDATE,
                                         bool ISVAT)
        {
            string query = "";

            // Lists the input side per invoice. Operations 1 and 26 appear as Db under the debit
            // account's name and VAT number, and 2 and 27 appear as Cr under the credit account's.
            // Operations 25 and 30 are added only in the VAT > 0 form. Registration is judged as
            // in getTransactionSummary.
            if (ISVAT)
                query = string.Format(@"select  Operation_Ar_Name,Transaction_Dates,INVNO,DB_Name As ACCOUNT,DB_VATNO AS VATNO,0 As Cr,sum(((item_price - item_discount) * item_qty) + iif(TAX1LIN > 0,((TAX1LIN - item_discount) * item_qty),0)) As Db from QrptVATBASE where Transaction_Dates between {0} and {1} and Operation_ID in (1,26,25) and VAT > 0 and ISNULL(SupplierVATRegistered, Db_ISVAT) = 1 group by Operation_ID, Operation_Ar_Name,Transaction_Dates,INVNO,DB_Name,DB_VATNO union all select  Operation_Ar_Name,Transaction_Dates,INVNO,Cr_Name As ACCOUNT,Cr_VATNO AS VATNO,sum(((item_price - item_discount) * item_qty) + iif(TAX1LIN > 0,((TAX1LIN - item_discount) * item_qty),0)) As Cr,0 As Db from QrptVATBASE where Transaction_Dates between {2} and {3} and Operation_ID in (2,27,30) and VAT > 0 and ISNULL(SupplierVATRegistered, Cr_ISVAT) = 1 group by  Operation_Ar_Name,Transaction_Dates,INVNO,Cr_Name,Cr_VATNO", FDATE, TDATE, FDATE, TDATE);
            else
                query = string.Format(@"select  Operation_Ar_Name,Transaction_Dates,INVNO,DB_Name As ACCOUNT,DB_VATNO AS VATNO,0 As Cr,sum(((item_price - item_discount) * item_qty) + iif(TAX1LIN > 0,((TAX1LIN - item_discount) * item_qty),0)) As Db from QrptVATBASE where Transaction_Dates between {0} and {1} and Operation_ID in (1,26) and VAT = 0 and ISNULL(SupplierVATRegistered, Db_ISVAT) = 1 group by Operation_ID, Operation_Ar_Name,Transaction_Dates,INVNO,DB_Name,DB_VATNO union all select  Operation_Ar_Name,Transaction_Dates,INVNO,Cr_Name As ACCOUNT,Cr_VATNO AS VATNO,sum(((item_price - item_discount) * item_qty) + iif(TAX1LIN > 0,((TAX1LIN - item_discount) * item_qty),0)) As Cr,0 As Db from QrptVATBASE where Transaction_Dates between {2} and {3} and Operation_ID in (2,27) and VAT = 0 and ISNULL(SupplierVATRegistered, Cr_ISVAT) = 1 group by  Operation_Ar_Name,Transaction_Dates,INVNO,Cr_Name,Cr_VATNO", FDATE, TDATE, FDATE, TDATE);

            return helper.executeQuery(query);
        }

        public DataTable getOutVATDetails(int FDATE,
                                          int TDATE,
                                          bool ISVAT)
        {
            string query = "";

            // The output side is grouped per date and account rather than per invoice, so INVNO
            // and VATNO are blank strings. Here the line value is only (price − discount) ×
            // quantity, without the TAX1LIN term. Operations 3 and 7 go to Cr, and 4 and 20 go to
            // Db.
            if (ISVAT)
                query = string.Format(@"select  Operation_Ar_Name,Transaction_Dates,' ' as INVNO,Cr_Name as ACCOUNT,' '  AS VATNO,sum((item_price - item_discount) * item_qty ) As Cr,0 As Db from QrptVATBASE where Transaction_Dates between {0} and {1} and Operation_ID in (3,7) and VAT > 0 group by Operation_ID, Operation_Ar_Name,Transaction_Dates,Cr_Name union all  select  Operation_Ar_Name,Transaction_Dates,' ' as INVNO,Db_NAME as ACCOUNT,' '  AS VATNO,0 as Cr,sum((item_price - item_discount) * item_qty) As Db from QrptVATBASE where Transaction_Dates between {2} and {3} and Operation_ID in (4,20) and VAT > 0 group by  Operation_Ar_Name,Transaction_Dates,Db_Name", FDATE, TDATE, FDATE, TDATE);
            else
                query = string.Format(@"select  Operation_Ar_Name,Transaction_Dates,' ' as INVNO,Cr_Name as ACCOUNT,' '  AS VATNO,sum((item_price - item_discount) * item_qty ) As Cr,0 As Db from QrptVATBASE where Transaction_Dates between {0} and {1} and Operation_ID in (3,7) and VAT = 0 group by Operation_ID, Operation_Ar_Name,Transaction_Dates,Cr_Name union all  select  Operation_Ar_Name,Transaction_Dates,' ' as INVNO,Db_NAME as ACCOUNT,' '  AS VATNO,0 as Cr,sum((item_price - item_discount) * item_qty) As Db from QrptVATBASE where Transaction_Dates between {2} and {3} and Operation_ID in (4,20) and VAT = 0 group by  Operation_Ar_Name,Transaction_Dates,Db_Name", FDATE, TDATE, FDATE, TDATE);
            return helper.executeQuery(query);
        }

        public List<object> getVATTransaction(int FDate, int TDate, string Operations)
        {
            // Operations is a comma-separated list. An entry that does not parse as an int is
            // skipped, so "1, 2,x" gives IDs 1 and 2. An empty or fully invalid list returns an
            // empty list without running any query.
            if (string.IsNullOrWhiteSpace(Operations))
                return new List<object>();

            List<int> operationIDs = new List<int>();
            foreach (string part in Operations.Split(','))
            {
                int operationID;
                if (int.TryParse(part.Trim(), out operationID))
                    operationIDs.Add(operationID);
            }
            if (operationIDs.Count == 0)
                return new List<object>();
            // Only the parsed integers are joined into the IN list used by both queries, for
            // example "1,2".
            string operationList = string.Join(",", operationIDs);

            // Cleared so that any error text appended to the exceptions below comes from this call
            // and not from an earlier one.
            helper.LastError = string.Empty;

            // Headers must be posted and belong to an operation whose vatopr is '-' or '+'. For
            // operations 1, 2, 26 and 27, the party must also be VAT registered. The transaction's
            // SupplierVATRegistered decides, and the fallback is ISVAT of the party account: the
            // debit account for 1, 26 and 25, and the credit account otherwise. Results are
            // ordered by operation and then transaction number.
            DataTable dt = helper.executeQuery(string.Format("select t.Transaction_ID as TRID, o.Operation_ID as MOVMNT, o.Operation_ar_name as TransName, t.Transaction_No as INVNO, t.Transaction_Dates as ISSDAT, t.Transaction_Title, t.Transaction_Amount, t.VATLIN, t.VATAMT, t.ourref, t.yorref, t.VATNO, t.VATNAME, o.vatopr, t.TAX1AMT from TransactionsTable t inner join OperationsTable o on t.operation_id = o.operation_id left join AccountsTable pa on pa.Account_ID = case when t.Operation_ID in (1,26,25) then t.Dt_Account_ID else t.Cr_Account_ID end where o.vatopr in ('-','+') and t.Transaction_Dates between {0} and {1} and o.operation_id in ({2}) and t.IsPosted = 'true' and (t.Operation_ID not in (1,2,26,27) or ISNULL(t.SupplierVATRegistered, pa.ISVAT) = 1) order by o.operation_id,t.Transaction_No", FDate, TDate, operationList));
            // A null table, or one without MOVMNT, is treated as a failed query.
            if (dt == null || !dt.Columns.Contains("MOVMNT"))
                throw new InvalidOperationException("تعذر تحميل بيانات تقرير الضريبة. " + helper.LastError);

            // Headers of operations 25 and 30 with VATLIN 0 are removed. AcceptChanges commits the
            // deletes so the loop over dt.Rows later never reads a row in the Deleted state, whose
            // fields cannot be accessed.
            DataRow[] emptyRows = dt.Select("MOVMNT in (25,30) and VATLIN = 0");
            foreach (DataRow row in emptyRows)
                row.Delete();
            if (emptyRows.Length != 0) dt.AcceptChanges();

            // The line query uses the same date, operation and posted filters, but not the vatopr
            // or registration conditions. Lines may therefore belong to headers that were filtered
            // or deleted above, and those entries are simply never looked up. CategoryCode prefers
            // the line's own non-blank code, then the line's VAT profile, then the item's profile.
            // ProfileRate takes the line profile's rate before the item profile's.
            DataTable lines = helper.executeQuery(string.Format(@"
SELECT d.Transaction_ID, d.Item_qty, d.Item_Price, d.Item_Discount, d.TAX1LIN, d.VAT,
       COALESCE(NULLIF(LTRIM(RTRIM(d.VATCategoryCode)), ''), ps.VATCategoryCode, pc.VATCategoryCode) AS CategoryCode,
       COALESCE(ps.VATRate, pc.VATRate) AS ProfileRate
FROM dbo.TransactionsDetailsTable d
LEFT JOIN dbo.VATProfilesTable ps ON ps.VATProfileID = d.VATProfileID
LEFT JOIN dbo.ItemVATProfilesTable ip ON ip.ItemID = d.Item_ID
LEFT JOIN dbo.VATProfilesTable pc ON pc.VATProfileID = ip.VATProfileID
WHERE d.Transaction_ID IN (SELECT t.Transaction_ID FROM dbo.TransactionsTable t
    WHERE t.Transaction_Dates BETWEEN {0} AND {1} AND t.Operation_ID IN ({2}) AND t.IsPosted = 'true')", FDate, TDate, operationList));
            // A failed line query fails the report as the header query does, rather than showing
            // header VAT with empty categories.
            if (lines == null || !lines.Columns.Contains("Transaction_ID"))
                throw new InvalidOperationException("تعذر تحميل بيانات تقرير الضريبة. " + helper.LastError);
            // Maps a transaction ID to five gross sums: [0] code S, [1] Z, [2] E, [3] any line
            // matching no rule, and [4] O.
            Dictionary<int, decimal[]> lineDetails = new Dictionary<int, decimal[]>();
            if (lines != null)
            {
                foreach (DataRow ln in lines.Rows)
                {
                    int id = Convert.ToInt32(ln["Transaction_ID"]);
                    decimal qty = ToDecimal(ln["Item_qty"]), price = ToDecimal(ln["Item_Price"]), discount = ToDecimal(ln["Item_Discount"]), tax = ToDecimal(ln["TAX1LIN"]), vat = ToDecimal(ln["VAT"]);
                    // Gross includes the line tax. For example, (100 − 10 + 5) × 2 = 190.
                    decimal gross = (price - discount + tax) * qty;
                    // Codes are trimmed and upper-cased, so " s " counts as S. A DBNull code
                    // becomes empty and falls through to bucket [3].
                    string code = ln["CategoryCode"] == DBNull.Value ? "" : ln["CategoryCode"].ToString().Trim().ToUpperInvariant();
                    decimal profile = ToDecimal(ln["ProfileRate"]);
                    // The array is created on a transaction's first line, so any transaction with
                    // lines has an entry even if all its sums stay 0.
                    if (!lineDetails.ContainsKey(id)) lineDetails[id] = new decimal[5];
                    // The rules are checked in order. Z needs both profile rate and line VAT to be
                    // 0, E needs line VAT 0, and O is accepted at any rate. S needs a positive
                    // line VAT equal to the profile rate within 0.0001. A line that fails its
                    // code's condition, such as S with VAT 15 against profile 5, lands in [3].
                    if (code == "Z" && profile == 0 && vat == 0) lineDetails[id][1] += gross;
                    else if(code == "E" && vat == 0) lineDetails[id][2] += gross;
                    else if(code == "O") lineDetails[id][4] += gross;
                    else if(code == "S" && profile > 0 && vat > 0 && Math.Abs(vat - profile) < 0.0001m) lineDetails[id][0] += gross; else lineDetails[id][3] += gross;
                }
            }

            List<object> items = new List<object>();
            foreach (DataRow r in dt.Rows)
            {
                // The reference shown is ourref when it is non-empty, otherwise yorref.
                string stakeHolder = "";
                if (r["ourref"].ToString() != "")
                    stakeHolder = r["ourref"].ToString();
                else
                    stakeHolder = r["yorref"].ToString();

                int movmnt = 0;
                int.TryParse(r["MOVMNT"].ToString(), out movmnt);

                decimal amount = 0;
                decimal vatAmount = 0;
                decimal grossAmount = 0;
                decimal taxAmount = 0;

                // TryParse leaves 0 for null or non-numeric cells, so a header without TAX1AMT
                // adds nothing.
                decimal.TryParse(r["TAX1AMT"].ToString(), out taxAmount);
                decimal.TryParse(r["Transaction_Amount"].ToString(), out amount);

                // The reported Transaction_Amount includes the header TAX1AMT.
                amount += taxAmount;
                decimal.TryParse(r["VATLIN"].ToString(), out grossAmount);
                decimal.TryParse(r["VATAMT"].ToString(), out vatAmount);

               // Amount and header VAT are negated for operations 2, 4, 20, 27 and 30. For
               // example, an amount of 1000 with TAX1AMT 50 is reported as −1050.
               if (movmnt == 2
                    || movmnt == 4
                    || movmnt == 20
                    || movmnt == 30
                    || movmnt == 27)
                {
                    amount *= -1;
                    vatAmount *= -1;
                }

                // VATLIN is signed separately, by vatopr '-' alone.
                if (r["vatopr"].ToString().Trim() == "-")
                    grossAmount *= -1;

                int transactionID = Convert.ToInt32(r["TRID"]);
                // When the transaction has detail lines, VATAMT is bucket [0], not the
                // header VATAMT. Without detail lines, the header VATAMT is used and every
                // category amount is 0.
                decimal[] details = lineDetails.ContainsKey(transactionID) ? lineDetails[transactionID] : new decimal[5];
                bool hasExactDetails = lineDetails.ContainsKey(transactionID);
                // Same operation set as the negation above, so the signed columns agree in sign
                // with Transaction_Amount.
                decimal signMultiplier = (movmnt == 2 || movmnt == 4 || movmnt == 20 || movmnt == 27 || movmnt == 30) ? -1m : 1m;
                // With details, bucket [0] is signed here. Without them, vatAmount was already
                // negated in the block above, so it is not multiplied again.
                decimal signedVatAmount = hasExactDetails ? details[0] * signMultiplier : vatAmount;
                decimal zeroPart = hasExactDetails ? details[1] : 0, exemptPart = hasExactDetails ? details[2] : 0, otherPart = hasExactDetails ? details[3] : 0, outsidePart = hasExactDetails ? details[4] : 0;
                // Every category column gets the same sign, and NOTVATAMT carries the same
                // zero-rated sum as ZEROAMT.
                items.Add(
                    new
                    {
                        MOVMNT = r["MOVMNT"],
                        TransName = r["TransName"],
                        INVNO = r["INVNO"],
                        Ref = stakeHolder,
                        ISSDAT = r["ISSDAT"],
                        Transaction_Title = r["Transaction_Title"],
                        Transaction_Amount = amount,
                        VATAMT = signedVatAmount,
                        ZEROAMT = zeroPart * signMultiplier,
                        EXEMPTAMT = exemptPart * signMultiplier,
                        VATREVIEWAMT = otherPart * signMultiplier,
                        OUTSCOPEAMT = outsidePart * signMultiplier,
                        NOTVATAMT = zeroPart * signMultiplier,
                        VATLIN = grossAmount,
                        VATNO = r["VATNO"],
                        VATNAME = r["VATNAME"],
                        VATOPR = r["vatopr"]
                    });
            }

            return items;
        }

        /// <summary>
        /// Null and DBNull map to 0. Any other value goes through Convert.ToDecimal, which throws
        /// on text that is not numeric.
        /// </summary>
        private static decimal ToDecimal(object value)
        {
            return value == null || value == DBNull.Value ? 0 : Convert.ToDecimal(value);
        }
    }
}
