/*
 * Saves and reads the messages kept for an invoice, keyed by year, date, machine, movement and
 * invoice number. Save hands every field to the stored procedure PZatcaMessage and returns the
 * count executeProcedure reports; List runs a keyed select and maps each row through getObject.
 */
using Entity.Zatca;
using DALHelper;
using ST.DAL.IDataBase;

using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;


namespace DAL.ZATCA
{
    public class ZatacMessages
    {
        public int Save(Entity.Zatca.ZatacMessages Msg) {
            List<SqlParameter> sql_param = new List<SqlParameter>();
            sql_param.Add(new SqlParameter("@ISSYEAR", Msg.ISSYEAR));
            sql_param.Add(new SqlParameter("@ISSDAT", Msg.ISSDAT));
            sql_param.Add(new SqlParameter("@MCNO", Msg.MCNO));
            sql_param.Add(new SqlParameter("@MOVMNT", Msg.MOVMNT));
            sql_param.Add(new SqlParameter("@INVNO", Msg.INVNO));
            sql_param.Add(new SqlParameter("@category", Msg.category));
            sql_param.Add(new SqlParameter("@code", Msg.code));
            sql_param.Add(new SqlParameter("@message", Msg.message));
            sql_param.Add(new SqlParameter("@MType", Msg.MType));


            int cnt = helper.executeProcedure("PZatcaMessage", sql_param);

            return cnt;
        }

        /// <summary>
        /// An invoice with no stored messages yields an empty list.
        /// </summary>
        public List<Entity.Zatca.ZatacMessages> List(int ISSDAT,int MOVMNT,int INVNO,int ISSYEAR,int MCNO) {
            List<Entity.Zatca.ZatacMessages> lstMsg = new List<Entity.Zatca.ZatacMessages>();


            // Matches on date, movement and number, and on the year and machine the messages were
            // saved with, so the same invoice number of another machine brings none of its own.
            string sql = string.Format("select * from ZatacMessages where  ISSDAT = {0} and MOVMNT = {1} and INVNO = {2} and ISSYEAR = @ISSYEAR and MCNO = @MCNO", ISSDAT,MOVMNT,INVNO);
            DataTable dt = helper.executeQuery(sql, new SqlParameter("@ISSYEAR", ISSYEAR), new SqlParameter("@MCNO", MCNO));
            foreach(DataRow dr in dt.Rows)
            {
                lstMsg.Add(getObject(dr));
            }
            return lstMsg;
        }

        /// <summary>
        /// A null row gives a default object; for a real row, int.Parse throws on a NULL key column
        /// and char.Parse throws unless MType is exactly one character, while NULL text columns
        /// become "".
        /// </summary>
        Entity.Zatca.ZatacMessages getObject(DataRow dr)
        {
            Entity.Zatca.ZatacMessages Msg = new Entity.Zatca.ZatacMessages();
            if (dr != null)
            {
                Msg.INVNO = int.Parse(dr["INVNO"].ToString());
                Msg.ISSDAT = int.Parse(dr["ISSDAT"].ToString());
                Msg.ISSYEAR = int.Parse(dr["ISSYEAR"].ToString());
                Msg.MCNO = int.Parse(dr["MCNO"].ToString());
                Msg.MOVMNT = int.Parse(dr["MOVMNT"].ToString());
                Msg.message = dr["message"].ToString();
                Msg.category = dr["category"].ToString();
                Msg.code = dr["code"].ToString();
                Msg.MType = char.Parse(dr["MType"].ToString());
            }
            return Msg;
        }

        cSQLHelper helper = new cSQLHelper(cSingletone.db);
    }
}
