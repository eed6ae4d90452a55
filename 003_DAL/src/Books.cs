using System.Data;
using System.Data.SqlClient;

namespace DAL
{
    /// <summary>Books of a company per operation, and their accounts (BooksAccountsTable).</summary>
    public class Books
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        /// <summary>
        /// The debit and credit accounts of the book (operation, book, company) with their numbers
        /// and names; null when the book has no accounts row. A side with no account has id 0.
        /// </summary>
        public Entity.Book.BooksAccount getBookAccount(Entity.Books B)
        {
            DataTable dt = helper.executeQuery("select b.Db_ID, da.Account_Number as Db_Acc_No, da.Account_Name as Db_Acc_Name, b.Cr_ID, ca.Account_Number as Cr_Acc_No, ca.Account_Name as Cr_Acc_Name from BooksAccountsTable b left join AccountsTable da on da.Account_ID = b.Db_ID left join AccountsTable ca on ca.Account_ID = b.Cr_ID where b.Operation_ID = @Operation_ID and b.Book_ID = @Book_ID and b.Company_NO = @Company_NO",
                new SqlParameter("@Operation_ID", B.Operation_ID), new SqlParameter("@Book_ID", B.Book_ID), new SqlParameter("@Company_NO", B.Company_NO));
            if (dt.Rows.Count == 0)
                return null;
            DataRow x = dt.Rows[0];
            return new Entity.Book.BooksAccount
            {
                Db_ID = cRow.Int(x, "Db_ID"),
                Db_Acc_No = cRow.Int(x, "Db_Acc_No"),
                Db_Acc_Name = cRow.Str(x, "Db_Acc_Name"),
                Cr_ID = cRow.Int(x, "Cr_ID"),
                Cr_Acc_No = cRow.Int(x, "Cr_Acc_No"),
                Cr_Acc_Name = cRow.Str(x, "Cr_Acc_Name")
            };
        }
    }
}
