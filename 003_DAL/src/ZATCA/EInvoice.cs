/*
 * Reads and writes the EInvoice table, where each row holds one machine's signed invoice text with
 * its hash, QR, counter (ICV), UUID and send status. getPreviceInvoice supplies the latest ICV,
 * UUID and hash of a machine so the next invoice can chain to them. Save inserts that invoice as
 * unsent, and Change_Status later records the send outcome with error and warning counts. The list
 * and lookup methods select rows by status, movement and type for sending, display and QR
 * printing. Reissue bookkeeping goes through stored procedures and a delete on EInvoiceReissue,
 * each on its own SqlConnection instead of the shared helper.
 */
using DAL.ZATCA;
using DALHelper;
using Entity.Zatca;
using ST.DAL.IDataBase;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;


namespace DAL.ZATCA
{
    public class EInvoice
    {
        /// <summary>
        /// Query helper bound to the process-wide cSingletone.db; every method except the reissue
        /// ones runs through it.
        /// </summary>
        cSQLHelper helper = new cSQLHelper(cSingletone.db);

        public EInvoice()
        {
        }

        /// <summary>
        /// Looks up by machine number and returns the row with the highest ICV, so rows with ICV 5
        /// and 7 yield the UUID and hash of ICV 7. A null MCNO is sent as an empty string. With no
        /// row, ICV is 0 and INVHASH is the fixed seed below, so a machine's first invoice chains
        /// to that seed, while UIID keeps the entity's default.
        /// </summary>
        public Entity.Zatca.EInvoice getPreviceInvoice(int ISSYEAR,int ISSDAT, string MCNO,string MOVMNT)
        {
            string sql = "SELECT TOP (1) ICV,UIID,INVHASH FROM EInvoice WHERE MCNO = @MCNO ORDER BY ICV DESC";
            Entity.Zatca.EInvoice EINV = new Entity.Zatca.EInvoice();
            DataTable dt = helper.executeQuery(sql, new SqlParameter("@MCNO", MCNO ?? ""));
            if (dt != null && dt.Rows.Count > 0)
            {
                // A NULL ICV reaches int.Parse as an empty string and throws FormatException.
                EINV.ICV = int.Parse(dt.Rows[0]["ICV"].ToString());
                EINV.UIID = dt.Rows[0]["UIID"].ToString();
                EINV.INVHASH = dt.Rows[0]["INVHASH"].ToString();
            }
            else
            {
                EINV.ICV = 0;
                EINV.INVHASH = "NWZlY2ViNjZmZmM4NmYzOGQ5NTI3ODZjNmQ2OTZjNzljMmRiYzIzOWRkNGU5MWI0NjcyOWQ3M2EyN2ZiNTdlOQ==";
                EINV.ICV = 0;
            }
            return EINV;

        }

        public int Save(Entity.Zatca.EInvoice EINV) {

            string sql = "insert into EINVOICE (ISSYEAR,ISSDAT,MCNO,MOVMNT,INVNO,ICV,UIID,INVHASH,QR,INVOICE,STATUS,INVTYPE) values (@ISSYEAR,@ISSDAT,@MCNO,@MOVMNT,@INVNO,@ICV,@UIID,@INVHASH,@QR,@INVOICE,@STATUS,@IVNTYPE)";
            List<SqlParameter> sql_param = new List<SqlParameter>();
            sql_param.Add(new SqlParameter("@ISSYEAR", EINV.ISSYEAR));
            sql_param.Add(new SqlParameter("@ISSDAT", EINV.ISSDAT));
            sql_param.Add(new SqlParameter("@MCNO", EINV.MCNO));
            sql_param.Add(new SqlParameter("@MOVMNT", EINV.MOVMNT));
            sql_param.Add(new SqlParameter("@INVNO", EINV.INVNO));
            sql_param.Add(new SqlParameter("@ICV", EINV.ICV));
            sql_param.Add(new SqlParameter("@UIID", EINV.UIID));
            sql_param.Add(new SqlParameter("@INVHASH", EINV.INVHASH));
            sql_param.Add(new SqlParameter("@QR", EINV.QR));
            sql_param.Add(new SqlParameter("@INVOICE", EINV.INVOICE));
            // STATUS is written as '0' whatever EINV.STATUS holds, so every new row starts as
            // unsent and is found by the status-0 queries such as NotSentAlart.
            sql_param.Add(new SqlParameter("@STATUS", '0'));
            sql_param.Add(new SqlParameter("@IVNTYPE", EINV.INVTYPE));

            int cnt = helper.executeCommand(sql, sql_param);

            return cnt;
        }

        /// <summary>
        /// Hands the transaction, company and old/new UUID pair to dbo.ReserveEInvoiceReissue;
        /// nothing is read back, and a failure raised by the procedure surfaces as a SqlException
        /// from ExecuteReissueCommand.
        /// </summary>
        public void ReserveReissue(int transactionId, int companyNo, Guid oldUuid, Guid newUuid)
        {
            ExecuteReissueCommand(
                "dbo.ReserveEInvoiceReissue",
                CommandType.StoredProcedure,
                new SqlParameter("@TransactionID", transactionId),
                new SqlParameter("@CompanyNo", companyNo),
                new SqlParameter("@OldUUID", oldUuid),
                new SqlParameter("@NewUUID", newUuid));
        }

        /// <summary>
        /// Machine and movement come from the integer arguments, not from the string fields
        /// invoice.MCNO and invoice.MOVMNT. Hashes go as varchar(128), QR and invoice text as
        /// varchar(max) since size -1 means max, a null QR as DBNull, and INVTYPE as a
        /// one-character string.
        /// </summary>
        public void CompleteReissue(int transactionId, Guid newUuid, int machineNo, int movement, Entity.Zatca.EInvoice invoice, string previousHash)
        {
            ExecuteReissueCommand(
                "dbo.CompleteEInvoiceReissue",
                CommandType.StoredProcedure,
                new SqlParameter("@TransactionID", transactionId),
                new SqlParameter("@NewUUID", newUuid),
                new SqlParameter("@IssYear", invoice.ISSYEAR),
                new SqlParameter("@IssDate", invoice.ISSDAT),
                new SqlParameter("@MachineNo", machineNo),
                new SqlParameter("@Movement", movement),
                new SqlParameter("@InvoiceNo", invoice.INVNO),
                new SqlParameter("@ICV", invoice.ICV),
                new SqlParameter("@PreviousHash", SqlDbType.VarChar, 128) { Value = previousHash },
                new SqlParameter("@InvoiceHash", SqlDbType.VarChar, 128) { Value = invoice.INVHASH },
                new SqlParameter("@QR", SqlDbType.VarChar, -1) { Value = invoice.QR ?? (object)DBNull.Value },
                new SqlParameter("@Invoice", SqlDbType.VarChar, -1) { Value = invoice.INVOICE },
                new SqlParameter("@InvoiceType", SqlDbType.Char, 1) { Value = invoice.INVTYPE.ToString() });
        }

        /// <summary>
        /// Deletes only a reservation still open for this transaction and new UUID; rows whose
        /// CompletedAtUtc is set stay, and when nothing matches the call returns without error.
        /// </summary>
        public void ReleaseReissue(int transactionId, Guid newUuid)
        {
            ExecuteReissueCommand(
                @"DELETE dbo.EInvoiceReissue
                WHERE TransactionID = @TransactionID AND NewUUID = @NewUUID AND CompletedAtUtc IS NULL",
                CommandType.Text,
                new SqlParameter("@TransactionID", transactionId),
                new SqlParameter("@NewUUID", newUuid));
        }

        /// <summary>
        /// Opens a fresh connection per call and disposes command and connection even when
        /// ExecuteNonQuery throws. No transaction spans the separate reserve, complete and release
        /// calls, and the affected-row count is discarded.
        /// </summary>
        static void ExecuteReissueCommand(string sql, CommandType commandType, params SqlParameter[] parameters)
        {
            using (var connection = new SqlConnection(cSingletone.db.getConnectionString()))
            using (var command = new SqlCommand(sql, connection) { CommandType = commandType })
            {
                // A SqlParameter can belong to only one collection at a time, so each call needs a
                // new set, as the public methods build.
                command.Parameters.AddRange(parameters);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Writes STATUS, Errs and warning on rows matching year, invoice number and trimmed UUID;
        /// STATUS '1', Errors 0, Warning 2 stores exactly those. Returns the affected count, 0 when
        /// nothing matches, and a null UIID throws NullReferenceException at Trim.
        /// </summary>
        public int Change_Status(int ISSYEAR,int INVNO,string UIID,char STATUS,int Errors,int Warning)
        {

            string sql = string.Format("update EINVOICE set STATUS = '{0}',Errs = {1},warning ={2} where ISSYEAR = {3} and INVNO = {4} and UIID = @UIID",STATUS,Errors,Warning,ISSYEAR,INVNO);
            List<SqlParameter> sql_param = new List<SqlParameter>();
            sql_param.Add(new SqlParameter("@UIID", UIID.Trim()));


            int cnt = helper.executeCommand(sql, sql_param);

            return cnt;
        }

        /// <summary>
        /// Returns one machine's rows with the given status, movement 3, 7, 4, 20 or 35 and type
        /// 'S', in ascending ICV so they come out in counter order. ICV, QR and INVTYPE are not
        /// filled.
        /// </summary>
        public List<Entity.Zatca.EInvoice> ListVATINVOICE(string MCNO,char SendStatus){
            List<Entity.Zatca.EInvoice> lstInv = new List<Entity.Zatca.EInvoice>();
            string sql = string.Format("select * from EInvoice where MCNO = @MCNO and  status = '{0}' and MOVMNT in (3,7,4,20,35) and invtype = 'S' order by ICV", SendStatus);

            DataTable dt = helper.executeQuery(sql, new SqlParameter("@MCNO", MCNO ?? ""));

            foreach (DataRow dr in dt.Rows) {
                Entity.Zatca.EInvoice Inv = new Entity.Zatca.EInvoice();
                Inv.INVNO = int.Parse(dr["INVNO"].ToString());
                Inv.ISSYEAR = int.Parse(dr["ISSYEAR"].ToString());
                Inv.ISSDAT = int.Parse(dr["ISSDAT"].ToString());
                Inv.MCNO = dr["MCNO"].ToString();
                Inv.MOVMNT = dr["MOVMNT"].ToString();
                Inv.INVHASH = dr["INVHASH"].ToString();
                Inv.UIID = dr["UIID"].ToString();
                Inv.INVOICE = dr["INVOICE"].ToString();
                lstInv.Add(Inv);
            }

            return lstInv;
        }

        /// <summary>
        /// Matches on invoice number and movement only, across years and machines; without ORDER
        /// BY, when several rows match, the first the server returns is used. With no match an
        /// empty entity comes back, not null.
        /// </summary>
        public Entity.Zatca.EInvoice ListVATINVOICE(int INVNO, string MOVMNT)
        {
            Entity.Zatca.EInvoice Inv = new Entity.Zatca.EInvoice();
            string sql = string.Format("select * from EInvoice where INVNO = {0} and  MOVMNT = @MOVMNT", INVNO);


            DataTable dt = helper.executeQuery(sql, new SqlParameter("@MOVMNT", MOVMNT ?? ""));
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];


                
                Inv.INVNO = int.Parse(dr["INVNO"].ToString());
                Inv.ISSYEAR = int.Parse(dr["ISSYEAR"].ToString());
                Inv.MCNO = dr["MCNO"].ToString();
                Inv.INVHASH = dr["INVHASH"].ToString();
                Inv.UIID = dr["UIID"].ToString();
                Inv.INVOICE = dr["INVOICE"].ToString();
                
            }

            return Inv;
        }




        /// <summary>
        /// Same status and type filter over every machine, for movements 4, 20 and 35 only; each
        /// machine keeps its own ICV sequence, so ordering by ICV interleaves machines.
        /// </summary>
        public List<Entity.Zatca.EInvoice> ListNotes(char SendStatus)
        {
            List<Entity.Zatca.EInvoice> lstInv = new List<Entity.Zatca.EInvoice>();
            string sql = string.Format("select * from EInvoice where status = '{0}' and MOVMNT in (4,20,35) and invtype = 'S' order by ICV", SendStatus);

            DataTable dt = helper.executeQuery(sql);

            foreach (DataRow dr in dt.Rows)
            {
                Entity.Zatca.EInvoice Inv = new Entity.Zatca.EInvoice();
                Inv.INVNO = int.Parse(dr["INVNO"].ToString());
                Inv.ISSYEAR = int.Parse(dr["ISSYEAR"].ToString());
                Inv.ISSDAT = int.Parse(dr["ISSDAT"].ToString());
                Inv.MCNO = dr["MCNO"].ToString();
                Inv.INVHASH = dr["INVHASH"].ToString();
                Inv.UIID = dr["UIID"].ToString();
                Inv.INVOICE = dr["INVOICE"].ToString();
                lstInv.Add(Inv);
            }

            return lstInv;
        }

        /// <summary>
        /// Distinct machine numbers that have at least one EInvoice row.
        /// </summary>
        public List<string> ListMC()
        {
            DataTable dt = helper.executeQuery("select distinct MCNO from EINVOICE");
            List<string> MCs = new List<string>();

            foreach (DataRow dr in dt.Rows)
                MCs.Add(dr["MCNO"].ToString());

            return MCs;
        }

        /// <summary>
        /// Lists rows of one type whose ISSDAT lies between FDate and TDate inclusive. Without
        /// dbo.EInvoiceReissue REISSUED is 0 for every row; otherwise it is 1 when a completed
        /// reissue's OldUUID equals the row's UIID and its transaction matches year, movement,
        /// invoice number and machine. TRY_CONVERT turns a non-GUID UIID or non-numeric MCNO into
        /// NULL, so such rows count as not reissued instead of failing.
        /// </summary>
        public List<Object> ListInvoice(int FDate,int TDate,char INVTYPE)
        {
            DataTable dt = helper.executeQuery(@"IF OBJECT_ID(N'dbo.EInvoiceReissue', N'U') IS NULL
                SELECT e.MOVMNT,o.Operation_Name,e.INVNO,e.ISSDAT,e.ERRS,e.WARNING,e.STATUS,e.ISSYEAR,e.UIID,e.MCNO, CAST(0 AS bit) AS REISSUED FROM dbo.EInvoice AS e
                JOIN dbo.OperationsTable AS o ON o.Operation_ID = e.MOVMNT
                WHERE e.InvType = @type AND e.ISSDAT BETWEEN @fromDate AND @toDate;
                ELSE
                SELECT e.MOVMNT,o.Operation_Name,e.INVNO,e.ISSDAT,e.ERRS,e.WARNING,e.STATUS,e.ISSYEAR,e.UIID,e.MCNO, CAST(CASE WHEN EXISTS (
                    SELECT 1 FROM dbo.EInvoiceReissue AS r
                    JOIN dbo.TransactionsTable AS h ON h.Transaction_ID = r.TransactionID
                    WHERE r.CompletedAtUtc IS NOT NULL AND r.OldUUID = TRY_CONVERT(uniqueidentifier, e.UIID)
                      AND h.issyear = e.ISSYEAR AND h.Operation_ID = e.MOVMNT
                      AND h.Transaction_No = e.INVNO AND TRY_CONVERT(int, h.MCNO) = e.MCNO
                ) THEN 1 ELSE 0 END AS bit) AS REISSUED FROM dbo.EInvoice AS e
                JOIN dbo.OperationsTable AS o ON o.Operation_ID = e.MOVMNT
                WHERE e.InvType = @type AND e.ISSDAT BETWEEN @fromDate AND @toDate;",
                new SqlParameter("@type", SqlDbType.Char, 1) { Value = INVTYPE.ToString() },
                new SqlParameter("@fromDate", FDate), new SqlParameter("@toDate", TDate));

            List<Object> lstInv = new List<Object>();
            // Values stay raw column objects, so a NULL column arrives as DBNull.Value.
            foreach (DataRow dr in dt.Rows)
                lstInv.Add(new
                {
                    MOVMNT = dr["MOVMNT"],
                    Operation_Name = dr["Operation_Name"],
                    INVNO = dr["INVNO"],
                    ISSDAT = dr["ISSDAT"],
                    ERRS = dr["ERRS"],
                    WARNING = dr["WARNING"],
                    STATUS = dr["STATUS"],
                    ISSYEAR = dr["ISSYEAR"],
                    UIID = dr["UIID"],
                    REISSUED = dr["REISSUED"],
                    MCNO = dr["MCNO"],
                });

            return lstInv;
        }

        /// <summary>
        /// Returns the latest attempt for the full invoice key, highest ICV first and then highest
        /// UIID, or null when none exists.
        /// </summary>
        public Entity.Zatca.EInvoice getEInvoice(int Year,int MOVMNT,int ISSDAT, int MCNO,int INVNO)
        {
            DataTable dt = helper.executeQuery(@"SELECT TOP (1) * FROM dbo.EInvoice
                WHERE ISSYEAR = @year AND MOVMNT = @movement AND ISSDAT = @issueDate
                  AND INVNO = @invoiceNo AND MCNO = @machineNo
                ORDER BY ICV DESC, UIID DESC",
                new SqlParameter("@year", Year), new SqlParameter("@movement", MOVMNT),
                new SqlParameter("@issueDate", ISSDAT), new SqlParameter("@invoiceNo", INVNO),
                new SqlParameter("@machineNo", MCNO));

            if (dt == null || dt.Rows.Count == 0)
                return null;

            var row = dt.Rows[0];
            var invoice = getObject(row);
            // STATUS reports success only when the stored flag is true and ERRS is NULL or 0; a
            // stored true with ERRS 3 gives false.
            invoice.STATUS = invoice.STATUS
                && (row.IsNull("ERRS") || Convert.ToInt32(row["ERRS"]) == 0);
            return invoice;
        }

        public string getQR(int ISSYEAR,int INVNO,string MOVMNT,int MCNO)
        {
            // Prefers a row accepted without errors, then an unsent one (STATUS 0 or NULL), then
            // the rest, breaking ties by highest ICV; given ICV 9 with STATUS 1 and ERRS 2 and ICV
            // 8 with STATUS 1 and ERRS 0, ICV 8's QR wins. No row, or a NULL or empty QR, gives
            // "".
            DataTable dt = helper.executeQuery(string.Format("select top (1) QR from EInvoice where ISSYEAR = {0} and MOVMNT = @MOVMNT and INVNO = {1} and MCNO = {2} order by case when STATUS = 1 and isnull(ERRS, 0) = 0 then 0 when isnull(STATUS, 0) = 0 then 1 else 2 end, ICV desc, UIID", ISSYEAR, INVNO, MCNO),
                new SqlParameter("@MOVMNT", MOVMNT ?? ""));
            object qr = (dt != null && dt.Rows.Count > 0) ? dt.Rows[0]["QR"] : null;
            if (qr != null && qr.ToString() != "")
                return qr.ToString();
            return "";
        }

        /// <summary>
        /// int.Parse throws on any NULL numeric column, char.Parse needs INVTYPE to be exactly one
        /// character, and bool.Parse accepts only "True" or "False" text, which is what a bit
        /// column's Boolean gives through ToString.
        /// </summary>
        Entity.Zatca.EInvoice getObject(DataRow x)
        {
            Entity.Zatca.EInvoice EINV = new Entity.Zatca.EInvoice();
            EINV.ISSYEAR = int.Parse(x["ISSYEAR"].ToString());
            EINV.ISSDAT = int.Parse(x["ISSDAT"].ToString());
            EINV.MCNO = x["MCNO"].ToString();
            EINV.MOVMNT = x["MOVMNT"].ToString();
            EINV.INVNO = int.Parse(x["INVNO"].ToString());
            EINV.ICV = int.Parse(x["ICV"].ToString());
            EINV.UIID = x["UIID"].ToString();
            EINV.INVHASH = x["INVHASH"].ToString();
            EINV.QR = x["QR"].ToString();
            EINV.INVOICE = x["INVOICE"].ToString();
            EINV.INVTYPE = char.Parse(x["INVTYPE"].ToString());
            EINV.STATUS =  bool.Parse(x["STATUS"].ToString());
            return EINV;
        }


        /// <summary>
        /// This method lists all invoices of Previous Days that has not being sent! 
        /// </summary>
        public List<Entity.Zatca.EInvoice> NotSentAlart(int Year, int ISSDAT)
        {
            // ISSDAT is compared as a plain integer across all machines, so with ISSDAT 15 rows of
            // that year with ISSDAT 14 or lower qualify.
            DataTable dt = helper.executeQuery(string.Format("select * from EInvoice where ISSYEAR = {0} and  ISSDAT < {1} and STATUS = 0", Year, ISSDAT));
            List<Entity.Zatca.EInvoice> lstInv = new List<Entity.Zatca.EInvoice>();

            foreach (DataRow dr in dt.Rows)
            {
                if (dt != null && dt.Rows.Count > 0)
                    lstInv.Add(getObject(dr));
            }

            return lstInv;
        }


    }
}
