/*
 * Builds two customer report tables from the transaction header, detail and operation tables.
 * getCustomerPurchase formats one SQL query that matches a customer account on either the debit or
 * the credit side within an integer date range, and it can collapse the lines per item and
 * operation. GetCustomerItemsProfit passes named parameters to a stored procedure and then appends
 * a grand-total row to whatever the procedure returns.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DALHelper;

namespace DAL.Reports.Customers
{
    public class Transactions
    {
        /// <summary>
        /// Each instance builds its own cSQLHelper over the shared cSingletone.db setting.
        /// </summary>
        private readonly cSQLHelper helper = new cSQLHelper(cSingletone.db);

        public DataTable getCustomerPurchase(int AccID,
                                            int fdate,
                                            int tdate,
                                            bool WithGrouping)
        {
            string query = "";

            // Without grouping, every detail line is returned with its date and invoice number.
            // With grouping, those two columns are dropped so that Item_qty can be summed per
            // item, unit and operation.
            if (!WithGrouping)
                query = string.Format("select issdat,invno,Item_Code,itmname,untname,Item_qty,h.Operation_ID,Operation_Ar_Name,Stock_Affect from TransactionsTable h,TransactionsDetailsTable d ,OperationsTable o where h.Transaction_ID = d.Transaction_ID and h.Operation_ID = o.Operation_ID and issdat between {0} and {1}  and (Dt_Account_ID = {2} or h.Cr_Account_ID = {3})", fdate, tdate, AccID, AccID);
            else
                query = string.Format("select Item_Code,itmname,untname,sum(Item_qty) As Item_qty,h.Operation_ID,Operation_Ar_Name,Stock_Affect from TransactionsTable h,TransactionsDetailsTable d ,OperationsTable o where h.Transaction_ID = d.Transaction_ID and h.Operation_ID = o.Operation_ID and issdat between {0} and {1}  and (Dt_Account_ID = {2} or h.Cr_Account_ID = {3}) group by Item_Code,itmname,untname,h.Operation_ID,Operation_Ar_Name,Stock_Affect", fdate, tdate, AccID, AccID);

            return helper.executeQuery(query);
        }


        public DataTable GetCustomerItemsProfit(int accID , int fromDate , int toDate)
        {
            List<System.Data.SqlClient.SqlParameter> mypar = new List<System.Data.SqlClient.SqlParameter>();
            mypar.Add(new System.Data.SqlClient.SqlParameter("@AccID", accID));
            mypar.Add(new System.Data.SqlClient.SqlParameter("@FromDate", fromDate));
            mypar.Add(new System.Data.SqlClient.SqlParameter("@ToDate", toDate));
            // معاملات إجراء تقرير مخصص
            DataTable dt = helper.executeReportProcedure("sp_RPT_CustomerItemProfit", mypar);

            // The totals row is added only when the procedure returned rows. Each of the four
            // summed columns must hold double values for Field<double> to read them. Only ITMNAME
            // and the four sums are set, so every other column of the totals row stays null.
            if (dt.Rows.Count > 0)
            {
                DataRow r = dt.NewRow();
                r["ITMNAME"] = "الإجمالي" ;
                // For example, quantities of 2 and 3.5 give 5.5 in the totals row.
                r["Item_qty"] = dt.AsEnumerable().Sum(row => row.Field<double>("Item_qty"));
                r["Sales_Total"] = dt.AsEnumerable().Sum(row => row.Field<double>("Sales_Total"));
                r["Cost_Total"] = dt.AsEnumerable().Sum(row => row.Field<double>("Cost_Total"));
                r["Profit"] = dt.AsEnumerable().Sum(row => row.Field<double>("Profit"));
                dt.Rows.Add(r);
            }

            return dt;
        }




    }
}
