/*
 * Stores certificate material per machine (MCID) and API in zatcaCert. SaveCSR inserts the row
 * with the private key and CSR, SaveCertificate later fills CERTIFICATE and SECRET on the row with
 * the same MCID and API, and ListCerificate and LoadCerificate read rows back through getObject.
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
    public class ZatcaCert
    {
        cSQLHelper helper = new cSQLHelper(cSingletone.db);
        public ZatcaCert()
        {
        }

        /// <summary>
        /// Each call inserts one more row and returns the helper's count; it does not look for an
        /// existing MCID and API pair.
        /// </summary>
        public int SaveCSR(Entity.Zatca.ZatcaCert Cer)
        {
            string sql = "insert into ZatcaCert (MCID,PRIVATEKEY,CSR,API) values (@MCID,@PRIVATEKEY,@CSR,@API)";
            List<SqlParameter> sql_param = new List<SqlParameter>();
            sql_param.Add(new SqlParameter("@MCID", Cer.MCID));
            sql_param.Add(new SqlParameter("@PRIVATEKEY", Cer.PRIVATEKEY));
            sql_param.Add(new SqlParameter("@CSR", Cer.CSR));
            sql_param.Add(new SqlParameter("@API", Cer.API));
            int cnt = helper.executeCommand(sql, sql_param);
            string err = helper.LastError;

            return cnt;
        }

        /// <summary>
        /// Updates every row matching the trimmed MCID and API and returns the count, 0 when
        /// SaveCSR has not yet created a row for that pair.
        /// </summary>
        public int SaveCertificate(Entity.Zatca.ZatcaCert Cer)
        {
            string sql = "update zatcaCert set CERTIFICATE = @CERTIFICATE, SECRET=@SECRET where MCID = @MCID and API = @API";
            List<SqlParameter> sql_param = new List<SqlParameter>();
            sql_param.Add(new SqlParameter("@CERTIFICATE", Cer.CERTIFICATE));
            sql_param.Add(new SqlParameter("@SECRET", Cer.SECRET));
            sql_param.Add(new SqlParameter("@MCID", Cer.MCID.Trim()));
            sql_param.Add(new SqlParameter("@API", Cer.API));
            return helper.executeCommand(sql, sql_param);
        }

        public List<Entity.Zatca.ZatcaCert> ListCerificate(int API)
        {
            // All rows for one API, ordered by MCID.
            DataTable dt = helper.executeQuery(string.Format("select * from zatcaCert where API = {0} order by MCID", API));
            List<Entity.Zatca.ZatcaCert> Cer = new List<Entity.Zatca.ZatcaCert>();
            foreach(DataRow dr in dt.Rows)
                Cer.Add(getObject(dr));

            return Cer;
        }

        /// <summary>
        /// Returns the first matching row, or null when none matches; a null MCID is sent as an
        /// empty string.
        /// </summary>
        public Entity.Zatca.ZatcaCert LoadCerificate(string MCID,int API)
        {
            DataTable dt = helper.executeQuery(string.Format("select * from zatcaCert where MCID = @MCID and API = {0}", API), new SqlParameter("@MCID", MCID ?? ""));
            Entity.Zatca.ZatcaCert Cer = null;
            if (dt != null && dt.Rows.Count > 0)
                Cer = getObject(dt.Rows[0]);
            return Cer;
        }

        /// <summary>
        /// NULL text columns come back as "", and an API value that fails to parse leaves API at 0.
        /// </summary>
        Entity.Zatca.ZatcaCert getObject(DataRow x)
        {
            Entity.Zatca.ZatcaCert Cer = new Entity.Zatca.ZatcaCert();
            Cer.MCID = x["MCID"].ToString();
            Cer.CSR = x["CSR"].ToString();
            Cer.PRIVATEKEY = x["PRIVATEKEY"].ToString();
            Cer.CERTIFICATE = x["CERTIFICATE"].ToString();
            Cer.SECRET = x["SECRET"].ToString();
            int API = 0;
            int.TryParse(x["API"].ToString(), out API);
            Cer.API = API;
            return Cer;
        }
    }

    }
