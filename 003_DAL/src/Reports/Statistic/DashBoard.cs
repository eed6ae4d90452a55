/*
 * Returns monthly sales totals for the dashboard from TransactionsTable. One method covers
 * operations 3 and 4 and the other covers 7 and 20, and in each pair the second operation's
 * amounts are subtracted. Each query groups by year and month, and the first row's Total is
 * parsed; no rows or an unparseable value gives 0.
 */
using System;
using System.Data;
using System.Linq;
using DALHelper;

namespace DAL.Reports.Statistic
{
    public class DashBoard
    {
        private readonly cSQLHelper helper = new cSQLHelper(cSingletone.db);


        public decimal getCashSales(int yyyy, string MM)
        {
            // The month is read as characters 5–6 of Transaction_Dates as text, so MM must have
            // two digits such as "03"; "3" matches nothing. Quotes in MM are doubled before it
            // goes into the literal, and a null MM becomes an empty string.
            string query = string.Format("select issyear,SUBSTRING(convert(char(10),Transaction_Dates),5,2) As Month,sum(IIF(Operation_ID = '4',Transaction_Amount * -1,Transaction_Amount)) As Total from TransactionsTable where issyear in ({0}) and Operation_ID in (3,4) and SUBSTRING(convert(char(10),Transaction_Dates),5,2) = '{1}'  group by issyear,SUBSTRING(convert(char(10),Transaction_Dates),5,2)", yyyy, (MM ?? "").Replace("'", "''"));
            DataTable dt = helper.executeQuery(query);

            decimal result = 0;
            if (dt?.Rows.Count > 0)
                decimal.TryParse(dt.Rows[0]["Total"].ToString(), out result);

            return result;
        }

        public decimal getCreditSales(int yyyy, string MM)
        {
            // Same month rule as getCashSales, with operation 20 subtracted from 7.
            string query = string.Format("select issyear,SUBSTRING(convert(char(10),Transaction_Dates),5,2) As Month,sum(IIF(Operation_ID = '20',Transaction_Amount * -1,Transaction_Amount)) As Total from TransactionsTable where issyear in ({0}) and Operation_ID in (7,20) and SUBSTRING(convert(char(10),Transaction_Dates),5,2) = '{1}'  group by issyear,SUBSTRING(convert(char(10),Transaction_Dates),5,2)", yyyy, (MM ?? "").Replace("'", "''"));
            DataTable dt = helper.executeQuery(query);

            decimal result = 0;
            if (dt?.Rows.Count > 0)
                decimal.TryParse(dt.Rows[0]["Total"].ToString(), out result);

            return result;
        }


    }
}
