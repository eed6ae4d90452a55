/*
 * Reads every account kind from AccountsDescTable into a list of Acc_ID and Acc_Desc pairs sorted
 * by Acc_ID; an empty table gives an empty list.
 */
using System.Collections.Generic;
using System.Data;

namespace DAL.Accounting
{
    /// <summary>Account kinds (AccountsDescTable): 1 supplier, 2 customer.</summary>
    public class AccountsDesc
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        public List<Entity.Accounting.AccountsDesc> ListType()
        {
            List<Entity.Accounting.AccountsDesc> lst = new List<Entity.Accounting.AccountsDesc>();
            // Only these two columns are fetched and mapped.
            foreach (DataRow dr in helper.executeQuery("select Acc_ID, Acc_Desc from AccountsDescTable order by Acc_ID").Rows)
                lst.Add(new Entity.Accounting.AccountsDesc { Acc_ID = cRow.Int(dr, "Acc_ID"), Acc_Desc = cRow.Str(dr, "Acc_Desc") });
            return lst;
        }
    }
}
