using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DAL.ZATCA
{
    /// <summary>Tax invoices as the authority cleared them (ClearedInvoice table).</summary>
    public class ClearedInvoice
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        /// <summary>Stores the cleared invoice (base64 XML), its hash, status and QR. Returns the rows stored.</summary>
        public int Save(int ISSYEAR, int MOVMNT, int MCNO, int ISSDAT, int INVNO, string INVHASH, string INVOICE, string STATUS, string QR)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            ps.Add(new SqlParameter("@ISSYEAR", ISSYEAR));
            ps.Add(new SqlParameter("@MOVMNT", MOVMNT));
            ps.Add(new SqlParameter("@MCNO", MCNO));
            ps.Add(new SqlParameter("@ISSDAT", ISSDAT));
            ps.Add(new SqlParameter("@INVNO", INVNO));
            ps.Add(new SqlParameter("@INVHASH", SqlDbType.VarChar, 128) { Value = INVHASH ?? "" });
            ps.Add(new SqlParameter("@INVOICE", SqlDbType.VarChar, -1) { Value = INVOICE ?? "" });
            ps.Add(new SqlParameter("@STATUS", STATUS));
            ps.Add(new SqlParameter("@QR", SqlDbType.VarChar, -1) { Value = QR });
            return helper.executeCommand("insert into ClearedInvoice (ISSYEAR, MOVMNT, MCNO, ISSDAT, INVNO, INVHASH, INVOICE, STATUS, QR) values (@ISSYEAR, @MOVMNT, @MCNO, @ISSDAT, @INVNO, @INVHASH, @INVOICE, @STATUS, @QR)", ps);
        }

        /// <summary>The latest cleared record of the invoice; null when there is none.</summary>
        public Entity.Zatca.EInvoice getEInvoice(int ISSYEAR, int MOVMNT, int ISSDAT, int MCNO, int INVNO)
        {
            return getEInvoice(ISSYEAR, MOVMNT, ISSDAT, MCNO, INVNO, null);
        }

        /// <summary>The latest cleared record of the invoice with that hash; null when there is none.</summary>
        public Entity.Zatca.EInvoice getEInvoice(int ISSYEAR, int MOVMNT, int ISSDAT, int MCNO, int INVNO, string INVHASH)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            ps.Add(new SqlParameter("@ISSYEAR", ISSYEAR));
            ps.Add(new SqlParameter("@MOVMNT", MOVMNT));
            ps.Add(new SqlParameter("@ISSDAT", ISSDAT));
            ps.Add(new SqlParameter("@MCNO", MCNO));
            ps.Add(new SqlParameter("@INVNO", INVNO));
            string sql = "select top (1) * from ClearedInvoice where ISSYEAR = @ISSYEAR and MOVMNT = @MOVMNT and ISSDAT = @ISSDAT and MCNO = @MCNO and INVNO = @INVNO";
            if (INVHASH != null)
            {
                sql += " and INVHASH = @INVHASH";
                ps.Add(new SqlParameter("@INVHASH", SqlDbType.VarChar, 128) { Value = INVHASH });
            }
            DataTable dt = helper.executeQuery(sql + " order by ID desc", ps.ToArray());
            if (dt.Rows.Count == 0)
                return null;
            DataRow x = dt.Rows[0];
            // Only tax invoices are cleared. UIID is the one stored, if any: the caller reads the
            // UUID from the cleared XML.
            return new Entity.Zatca.EInvoice
            {
                ISSYEAR = cRow.Int(x, "ISSYEAR"),
                ISSDAT = cRow.Int(x, "ISSDAT"),
                MCNO = cRow.Str(x, "MCNO"),
                MOVMNT = cRow.Str(x, "MOVMNT"),
                INVNO = cRow.Int(x, "INVNO"),
                UIID = cRow.Str(x, "UIID"),
                INVHASH = cRow.Str(x, "INVHASH"),
                QR = cRow.Str(x, "QR"),
                INVOICE = cRow.Str(x, "INVOICE"),
                INVTYPE = 'T'
            };
        }
    }
}
