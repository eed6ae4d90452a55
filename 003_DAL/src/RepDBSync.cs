using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DAL
{
    /// <summary>What the web report sync sends: the invoice headers the web service lacks.</summary>
    public class RepDBSync
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        /// <summary>
        /// The headers whose sync marker (UpdateNo, the Transaction_ID) is above MaxUpdate, the
        /// highest the web service holds, oldest first, each marked with the app id. Empty when
        /// there is nothing new.
        /// </summary>
        public List<Entity.SyncTransaction> SyncReport(string AppID, int MaxUpdate)
        {
            List<Entity.SyncTransaction> lst = new List<Entity.SyncTransaction>();
            DataTable dt = helper.executeQuery("select h.*, o.Operation_Name from TransactionsTable h join OperationsTable o on o.Operation_ID = h.Operation_ID where h.Transaction_ID > @MaxUpdate order by h.Transaction_ID",
                new SqlParameter("@MaxUpdate", MaxUpdate));
            foreach (DataRow x in dt.Rows)
                lst.Add(new Entity.SyncTransaction
                {
                    AppID = (AppID ?? "").Trim(),
                    UpdateNo = cRow.Int(x, "Transaction_ID"),
                    Transaction_ID = cRow.Int(x, "Transaction_ID"),
                    Operation_ID = cRow.Int(x, "Operation_ID"),
                    Operation_Name = cRow.Str(x, "Operation_Name"),
                    Transaction_No = cRow.Int(x, "Transaction_No"),
                    Transaction_Dates = cRow.Int(x, "Transaction_Dates"),
                    issyear = cRow.Int(x, "issyear"),
                    MCNO = cRow.Str(x, "MCNO").Trim(),
                    Company_No = cRow.Int(x, "Company_No"),
                    Customer_ID = cRow.Int(x, "Customer_ID"),
                    Transaction_Title = cRow.Str(x, "Transaction_Title"),
                    Transaction_Total = cRow.Dec(x, "Transaction_Total"),
                    Transaction_Discount = cRow.Dec(x, "Transaction_Discount"),
                    Transaction_Amount = cRow.Dec(x, "Transaction_Amount"),
                    VATLIN = cRow.Dec(x, "VATLIN"),
                    Cash_Amount = cRow.Dec(x, "Cash_Amount"),
                    Card_Amount = cRow.Dec(x, "Card_Amount"),
                    IsPosted = cRow.Bool(x, "IsPosted")
                });
            return lst;
        }
    }
}
