/*
 * Finds machines still to be onboarded for one API: lstMachie returns each MachinesTable row whose
 * MCNO has no ZatcaCert row with that API, copying MCNO, PC_NO and MC_Name trimmed.
 */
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
    public class OnBoarding
    {
        public List<Entity.Machines> lstMachie(int API)
        {
            List<Entity.Machines> Mach = new List<Entity.Machines>();
            DataTable dt = helper.executeQuery(String.Format("select * from MachinesTable where MCNO not in (select MCID from ZatcaCert where API = {0})",API));
            foreach(DataRow dr in dt.Rows)
            {
                Entity.Machines obj = new Entity.Machines();
                obj.MCNO = dr["MCNO"].ToString().Trim();
                obj.PC_NO = dr["PC_NO"].ToString().Trim();
                obj.MC_Name = dr["MC_Name"].ToString().Trim();
                Mach.Add(obj);
            }
            return Mach;
        }

        /// <summary>
        /// Field initializers run before any constructor body, so helper is ready before lstMachie
        /// can be called.
        /// </summary>
        cSQLHelper helper = new cSQLHelper(cSingletone.db);
    }

}
