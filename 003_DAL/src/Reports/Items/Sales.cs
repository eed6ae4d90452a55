/*
 * Produces a sales-by-item report for one item group over an integer date range, limited to detail
 * lines of operations 3, 4, 7 and 20. Two flags choose among four SQL texts. IncludeVAT multiplies
 * each line's net value by (1 + VAT/100), and GroupByOperation splits the rows per operation
 * instead of netting them into one row per item. The single query result is returned, and a totals
 * row is appended only in the netted form.
 */
using System.Data;
using System.Linq;
using DALHelper;

namespace DAL.Reports.Items
{
    public class Sales
    {
        private readonly cSQLHelper helper = new cSQLHelper(cSingletone.db);

        /// <summary>
        /// Item_ID must belong to GroupID through a subquery on ItemsTable, so an unknown group
        /// yields an empty table.
        /// </summary>
        public DataTable getItemsSalesByGroup(int GroupID,
                                              int FDate,
                                              int TDate,
                                              bool GroupByOperation,
                                              bool IncludeVAT)
        {
            string query = "";
            if (!IncludeVAT)
            {
                // In the netted form, lines of operations whose Operation_Type is '-' count as
                // negative quantity and value. For example, 10 units under a '+' operation and 2
                // under a '-' operation give Qty 8.
                if (!GroupByOperation)
                    query = string.Format("SELECT d.Item_Code,d.itmname,d.untname,SUM(CASE WHEN o.Operation_Type = '-' THEN -d.Item_qty ELSE d.Item_qty END) AS Qty,SUM( (d.Item_qty * (d.item_price - d.Item_Discount)) * CASE WHEN o.Operation_Type = '-' THEN -1 ELSE 1 END ) AS Total FROM TransactionsDetailsTable AS d JOIN OperationsTable        AS o ON d.Operation_ID = o.Operation_ID WHERE d.Operation_ID IN (3,4,7,20) and Item_ID in (select id from ItemsTable where GroupID = {0})  and ISSDAT between {1} and {2} GROUP BY d.Item_Code, d.itmname, d.untname", GroupID, FDate, TDate);
                else
                    query = string.Format("select item_code,itmname,untname,sum(Item_qty) As Qty,sum(Item_qty * (item_price-Item_Discount)) As Total,o.Operation_Ar_Name,o.Operation_Type from TransactionsDetailsTable d,OperationsTable o where d.Operation_ID = o.Operation_ID and d.Operation_ID in (3,4,7,20) and Item_ID in (select id from ItemsTable where GroupID = {0})  and ISSDAT between {1} and {2}   group by item_code,itmname,untname,o.Operation_Ar_Name,o.Operation_Type", GroupID, FDate, TDate);
            }
            else
            {
                if (!GroupByOperation)
                {
                    // VAT is read as a percentage. A line of 2 × (50 − 5) with VAT 15 gives 90 ×
                    // 1.15 = 103.5 before the sign is applied.
                    query = string.Format(@"
SELECT 
    d.Item_Code,
    d.itmname,
    d.untname,

    SUM(CASE WHEN o.Operation_Type = '-' THEN -d.Item_qty ELSE d.Item_qty END) AS Qty,

    SUM(
        (d.Item_qty * (d.item_price - d.Item_Discount))
        * (1 + (d.VAT / 100.0))
        * CASE WHEN o.Operation_Type = '-' THEN -1 ELSE 1 END
    ) AS Total

FROM TransactionsDetailsTable AS d
JOIN OperationsTable AS o ON d.Operation_ID = o.Operation_ID
WHERE 
    d.Operation_ID IN (3,4,7,20)
    AND Item_ID IN (SELECT id FROM ItemsTable WHERE GroupID = {0})
    AND ISSDAT BETWEEN {1} AND {2}
GROUP BY 
    d.Item_Code,
    d.itmname,
    d.untname
",
                       GroupID, FDate, TDate);
                }
                else
                {
                    // This is the same per-operation shape as the form without VAT, with the VAT
                    // factor applied to each line before summing.
                    query = string.Format(@"
SELECT 
    item_code,
    itmname,
    untname,

    SUM(Item_qty) AS Qty,

    SUM(
        (Item_qty * (item_price - Item_Discount)) 
        * (1 + (VAT / 100.0))
    ) AS Total,

    o.Operation_Ar_Name,
    o.Operation_Type

FROM TransactionsDetailsTable d
JOIN OperationsTable o ON d.Operation_ID = o.Operation_ID
WHERE 
    d.Operation_ID IN (3,4,7,20)
    AND Item_ID IN (SELECT id FROM ItemsTable WHERE GroupID = {0})
    AND ISSDAT BETWEEN {1} AND {2}
GROUP BY 
    item_code,
    itmname,
    untname,
    o.Operation_Ar_Name,
    o.Operation_Type
",
                                          GroupID, FDate, TDate);
                }
            }



                // A null or empty result is returned unchanged, so an empty report never gets a
                // totals row.
                DataTable dt = helper.executeQuery(query);
                if (dt == null || dt.Rows.Count == 0)
                    return dt;
                
                // Only the netted form gets a totals row, because only there are Qty and Total
                // already signed per item.
                if (!GroupByOperation)
                {
                    //إضافة الإجمالي بالاخير كصف اخير
                    DataRow newRow = dt.NewRow();
                    // The placeholder code and the empty unit set the row apart from the item rows
                    // above it.
                    newRow["Item_Code"] = "-----";
                    newRow["itmname"] = "الإجمالي";
                    newRow["untname"] = "";

                    // Compute sums the signed columns over all item rows. For example, item totals
                    // of 300 and −40 give 260.
                    newRow["Qty"] = dt.Compute("SUM(Qty)", "");

                    newRow["Total"] = dt.Compute("SUM(Total)", "");

                    dt.Rows.Add(newRow);

                }

                return dt;
            }

        }
        
}
