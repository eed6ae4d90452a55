/*
 * Reads invoice data from SQL Server for the company in MCSetting.Company_NO: transaction headers
 * from QTransactions, their detail lines from TransactionsDetailsTable, and the book that holds a
 * given invoice. Each method calls the inherited Connect first and disConnect in a finally block.
 * The DataTable readers also reuse the inherited cmd and adapt fields, so calls on one instance
 * must not overlap.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DBL;

namespace ZalveRix.DB
{
    class cInvoices :cDB
    {
        /// <summary>
        /// Returns the header rows matching operation, number, book, year and company. A
        /// SqlException is logged rather than thrown, and the table comes back empty or partly
        /// filled.
        /// </summary>
        public DataTable GetTransactionInfo(int TransactionNo, int OperationID,int Book_No, int CurYear)
        {
            Connect();
            string Sql = string.Format("Select * from QTransactions where Operation_ID = {0} and Transaction_No ={1} and Book_ID = {2} and issyear = {3} and Company_No = {4}", OperationID, TransactionNo, Book_No, CurYear, MCSetting.Company_NO);
            cmd = new SqlCommand(Sql, con);
            adapt = new SqlDataAdapter();
            DataTable dt = new DataTable();
            adapt.SelectCommand = cmd;
            try
            { 
                adapt.Fill(dt);  
            }
            catch (SqlException ex)
            {

                ErrorLog.ErrLog(ex.ToString());
            }
            finally
            {
                disConnect();
            }
            return dt;
        }
        /// <summary>
        /// Finds the book an invoice lives in from its number, operation, year, company and UUID.
        /// Returns null when no row matches, when Book_ID is NULL, or when DISTINCT yields more
        /// than one book, so a value comes back only for an unambiguous match. Errors are not
        /// caught here; only the disconnect in finally runs.
        /// </summary>
        public int? FindInvoiceBook(int transactionNo, int operationId, int year, Guid uuid)
        {
            Connect();
            try
            {
                // TRY_CONVERT turns UUID text that is not a valid GUID into NULL, so such rows
                // never equal @uuid instead of failing the whole query.
                string Sql = "SELECT DISTINCT Book_ID FROM QTransactions\r\n" +
                             "                WHERE Transaction_No = @number AND Operation_ID = @operation\r\n" +
                             "                AND issyear = @year AND Company_No = @company\r\n" +
                             "                AND TRY_CONVERT(uniqueidentifier, UUID) = @uuid";
                using (SqlCommand command = new SqlCommand(Sql, con))
                {
                    command.Parameters.AddWithValue("@number", transactionNo);
                    command.Parameters.AddWithValue("@operation", operationId);
                    command.Parameters.AddWithValue("@year", year);
                    command.Parameters.AddWithValue("@company", MCSetting.Company_NO);
                    // Typed explicitly as UniqueIdentifier so the comparison is GUID to GUID.
                    command.Parameters.Add("@uuid", SqlDbType.UniqueIdentifier).Value = uuid;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (!reader.Read() || reader.IsDBNull(0))
                            return null;
                        int bookId = Convert.ToInt32(reader.GetValue(0));
                        // A second distinct row means the same identifiers match more than one
                        // book, so no single book is chosen.
                        if (reader.Read())
                            return null;
                        return bookId;
                    }
                }
            }
            finally
            {
                disConnect();
            }
        }
        /// <summary>
        /// Returns one transaction's detail lines ordered by INVLN. A SqlException is logged, and
        /// an empty or partial table is returned.
        /// </summary>
        public DataTable GetTransactionDetails(int TransactionID)
        {
            Connect();
            string Sql = @"Select * from TransactionsDetailsTable where  Transaction_ID =" + TransactionID.ToString() + " order by INVLN";
            cmd = new SqlCommand(Sql, con);
            adapt = new SqlDataAdapter();

            DataTable dt = new DataTable();
            adapt.SelectCommand = cmd;

            try
            {
                adapt.Fill(dt);
            }
            catch (SqlException ex)
            {
                ErrorLog.ErrLog(ex.ToString());
            }
            finally
            {
                disConnect();
            }
            return dt;
        }
        /// <summary>
        /// Returns only the ID column of each detail line for the transaction, with the same
        /// log-and-return error handling.
        /// </summary>
        public DataTable GetInvoiceDetailsID(int Transaction_ID)
        {
            Connect();
            string Sql = @"Select ID from TransactionsDetailsTable where  Transaction_ID =" + Transaction_ID.ToString();
            cmd = new SqlCommand(Sql, con);
            adapt = new SqlDataAdapter();

            DataTable dt = new DataTable();
            adapt.SelectCommand = cmd;

            try
            {
                adapt.Fill(dt);
            }
            catch (SqlException ex)
            {
                ErrorLog.ErrLog(ex.ToString());
            }
            finally
            {
                disConnect();
            }
            return dt;
        }
    }
}
