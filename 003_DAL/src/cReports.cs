using System.Data;
using System.Data.SqlClient;

namespace DAL
{
    /// <summary>Account figures the invoice rules ask for.</summary>
    public class cReports
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        /// <summary>
        /// Debit and credit totals of the account in the year's journal (JRACC); null when the
        /// account has no entry that year. System_Type is not used: the journal holds one kind of
        /// entry.
        /// </summary>
        public Entity.Accounting.cAccounts getAccountBalance(int ISSYEAR, int Account_ID, char System_Type)
        {
            DataTable dt = helper.executeQuery("select COUNT(*) as Cnt, ISNULL(SUM(Db), 0) as Debit, ISNULL(SUM(Cr), 0) as Credit from JRACC where issyear = @issyear and ACCID = @ACCID",
                new SqlParameter("@issyear", ISSYEAR), new SqlParameter("@ACCID", Account_ID));
            if (dt.Rows.Count == 0 || cRow.Int(dt.Rows[0], "Cnt") == 0)
                return null;
            return new Entity.Accounting.cAccounts { Account_ID = Account_ID, Debit = cRow.Dec(dt.Rows[0], "Debit"), Credit = cRow.Dec(dt.Rows[0], "Credit") };
        }
    }

    /// <summary>Single figures looked up while an invoice is typed.</summary>
    public class GQuery
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        /// <summary>
        /// The price at which the item was last sold (posted operations 3 and 7) to the customer,
        /// or when CustomerID is 0 to the account on the invoice's credit side, for a package of
        /// QtyCnt base units. 0 when it was never sold to them.
        /// </summary>
        public decimal getLastSalesPrice(int CustomerID, int Account_ID, string ItemCode, decimal QtyCnt)
        {
            DataTable dt = helper.executeQuery("select top (1) d.Item_Price, d.Unit_Qty from TransactionsDetailsTable d join TransactionsTable h on h.Transaction_ID = d.Transaction_ID where d.Item_Code = @ItemCode and d.Operation_ID in (3, 7) and h.IsPosted = 1 and ((@CustomerID > 0 and h.Customer_ID = @CustomerID) or (@CustomerID = 0 and h.Cr_Account_ID = @Account_ID)) order by h.Transaction_Dates desc, d.ID desc",
                new SqlParameter("@ItemCode", (ItemCode ?? "").Trim()), new SqlParameter("@CustomerID", CustomerID), new SqlParameter("@Account_ID", Account_ID));
            if (dt.Rows.Count == 0)
                return 0;
            decimal unitQty = cRow.Dec(dt.Rows[0], "Unit_Qty");
            return cRow.Dec(dt.Rows[0], "Item_Price") / (unitQty > 0 ? unitQty : 1) * QtyCnt;
        }
    }
}
