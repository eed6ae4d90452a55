/*
 * Keeps the ZatcaAPI rows and marks one as active through IS_Active 'true'.
 */
using Entity.Zatca;
using DALHelper;
using ST.DAL.IDataBase;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;



namespace  DAL.ZATCA

{
    public class ZatcaAPI
    {
        public List<Entity.Zatca.ZatcaAPI> List()
        {
            DataTable dt = helper.executeQuery("select * from ZatcaAPI");
            List<Entity.Zatca.ZatcaAPI> Apis = new List<Entity.Zatca.ZatcaAPI>();
            foreach(DataRow dr in dt.Rows)
            {
                Apis.Add(getObect(dr));
            }
            return Apis;
        }

        public Entity.Zatca.ZatcaAPI getActiveAPI()
        {
            // Returns the first active row, or null when none is active.
            DataTable dt = helper.executeQuery("select * from ZatcaAPI where IS_Active = 'true'");
            if (dt != null && dt.Rows.Count > 0)
                return getObect(dt.Rows[0]);
            else
                return null;
        }

        public bool ActivateAPI(Entity.Zatca.ZatcaAPI api)
        {
            // Clears every flag, then sets the chosen one in a separate command with no
            // transaction; the result reflects only the second update, so an unknown API_ID leaves
            // all inactive and returns false.
            int cnt = helper.executeCommand("update  ZatcaAPI set IS_Active = 'false'");
            cnt =  helper.executeCommand(string.Format("update  ZatcaAPI set IS_Active = 'true' where API_ID = {0}",api.API_ID));
            if(cnt > 0)
                return true;
            
            return false;
        }

        Entity.Zatca.ZatcaAPI getObect(DataRow x)
        {
            Entity.Zatca.ZatcaAPI api = new Entity.Zatca.ZatcaAPI();
            // bool.Parse expects "True" or "False" text; a null row gives a default object.
            if (x != null) { 
                api.API_ID = int.Parse(x["API_ID"].ToString());
                api.API_Desc = x["API_Desc"].ToString();
                api.IS_Active = bool.Parse(x["IS_Active"].ToString());
            }
            return api;
        }
        cSQLHelper helper = new cSQLHelper(cSingletone.db);
    }
}
