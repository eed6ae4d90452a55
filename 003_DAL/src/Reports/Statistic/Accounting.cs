/*
 * Serves receivables statistics for one fiscal year, ISSYEAR. getAgingReport reads a database view
 * of bucketed balances and maps each row to an anonymous object. The other two methods pick
 * accounts with Acc_Desc = 2 whose credits exceed their debits for the year. The first returns one
 * balance row per account; the second returns the individual credit entries of those same
 * accounts, together with their age in days.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DALHelper;

namespace DAL.Reports.Statistic
{
    public class Accounting
    {        
        private readonly cSQLHelper helper = new cSQLHelper(cSingletone.db);

        public List<object> getAgingReport(int ISSYEAR)
        {
            string query = string.Format(@"select * from vw_AgingReport where ISSYEAR = {0}", ISSYEAR);
            DataTable dt = helper.executeQuery(query);
            List<object> items = new List<object>();
            // Each bucket is parsed with TryParse, so a null or non-numeric cell becomes 0 instead
            // of failing. DUE_A to DUE_D follow the 0–30, 31–60, 61–90 and over-90 columns, and
            // DUE_E holds the total balance.
            foreach (DataRow r in dt.Rows)
            {
                decimal dueA = 0;
                decimal dueB = 0;
                decimal dueC = 0;
                decimal dueD = 0;
                decimal dueE = 0;

                decimal.TryParse(r["0_30"].ToString(), out dueA);
                decimal.TryParse(r["31_60"].ToString(), out dueB);
                decimal.TryParse(r["61_90"].ToString(), out dueC);
                decimal.TryParse(r["Over_90"].ToString(), out dueD);                
                decimal.TryParse(r["TotalBalance"].ToString(), out dueE);                

                // One item is added per view row, so a year with no rows gives an empty list.
                items.Add(new { 
                              CustomerName = r["CustomerName"].ToString(),
                              DUE_A = dueA,
                              DUE_B = dueB,
                              DUE_C = dueC,
                              DUE_D = dueD,
                              DUE_E = dueE
                              });
            }
            return items;
        }

        public DataTable ListCustomerWithBalance(int ISSYEAR)
        {
            // Balance is Cr − Db summed over the year's journal rows, and HAVING keeps only
            // positive results. For example, credits of 500 and debits of 300 give 200, and the
            // account is listed.
            string query = string.Format("select Account_ID,Account_Number,Account_Name,sum(Cr-Db) as Balance from AccountsTable A,JRACC J where A.Account_ID = J.ACCID and Acc_Desc = 2 and issyear = {0} group by Account_ID,Account_Number,Account_Name having sum(Cr-Db) > 0", ISSYEAR);
            return helper.executeQuery(query);
        }

        public DataTable ListCustomerWithBalanceTransactions(int ISSYEAR)
        {
            // The subquery repeats the balance filter of ListCustomerWithBalance, so both methods
            // cover the same accounts. ISSDAT is an integer in yyyymmdd form that is turned into a
            // date through an 8-character string. TDays counts the days from that date to the
            // server's current date, so it changes each day the report runs.
            string query = string.Format(@"
        select 
            ACCID,
            MOVMNT,
            CONVERT(DATE, CONVERT(VARCHAR(8), ISSDAT)) As ISSDAT,
            CR,
            JRDESC,
            Customer_ID,
            DATEDIFF(
                DAY,
                CONVERT(DATE, CONVERT(VARCHAR(8), ISSDAT)),
                GETDATE()
            ) As TDays
        from JRACC
        where issyear = {0}
          and CR <> 0
          and ACCID in
          (
              select Account_ID
              from AccountsTable A, JRACC J
              where A.Account_ID = J.ACCID
                and Acc_Desc = 2
                and issyear = {1}
              group by Account_ID
              having sum(Cr-Db) > 0
          )", ISSYEAR, ISSYEAR);
            return helper.executeQuery(query);
        }

    }
}
