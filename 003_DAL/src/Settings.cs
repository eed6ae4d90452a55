/*
 * Reads the settings, company, VAT and tax records, plus users and their per-form rights. Each
 * getter runs one parameterised query and maps rows through cRow, so NULL or absent columns become
 * 0, false or "". Settings and Users each build their own helper from cSingletone.db when they are
 * constructed, so cSingletone.Load must have run first. The single-record getters return null when
 * the query finds no row, and callers must check for it.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DAL
{
    /// <summary>The business settings a program loads at start.</summary>
    public class Settings
    {
        /// <summary>
        /// Built with whatever cSingletone.db holds when this object is created, so an instance
        /// made before Load gets the unset value.
        /// </summary>
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        /// <summary>The SettingsTable rows: Setting_Name, Setting_Value (text).</summary>
        public DataTable getSettings()
        {
            // Returned as the raw table without mapping, so values keep their stored types and
            // NULLs.
            return helper.executeQuery("select Setting_Name, Setting_Value from SettingsTable");
        }

        /// <summary>The company record; null when there is none.</summary>
        public Entity.ComponyInfo getCompany(int Company_No)
        {
            DataTable dt = helper.executeQuery("select * from CompanyTable where Company_No = @Company_No", new SqlParameter("@Company_No", Company_No));
            if (dt.Rows.Count == 0)
                return null;
            // If more than one row carries the number, only the first is mapped.
            DataRow x = dt.Rows[0];
            return new Entity.ComponyInfo
            {
                Company_No = cRow.Int(x, "Company_No"),
                Compony_Name = cRow.Str(x, "Compony_Name"),
                RegisterNo = cRow.Str(x, "RegisterNo"),
                StreetName = cRow.Str(x, "StreetName"),
                BuildingNumber = cRow.Str(x, "BuildingNumber"),
                PlotIdentification = cRow.Str(x, "PlotIdentification"),
                CitySubdivisionName = cRow.Str(x, "CitySubdivisionName"),
                CityName = cRow.Str(x, "CityName"),
                PostalZone = cRow.Str(x, "PostalZone")
            };
        }

        /// <summary>The VAT record; null when there is none.</summary>
        public Entity.VAT getVAT()
        {
            DataTable dt = helper.executeQuery("select top (1) ISVAT, VATPER, VATNO from VATTable");
            if (dt.Rows.Count == 0)
                return null;
            // A NULL ISVAT reads as false and a NULL VATPER as 0. A NULL VATNO reads as "", so the
            // Trim cannot fail on it.
            return new Entity.VAT { ISVAT = cRow.Bool(dt.Rows[0], "ISVAT"), VATPER = cRow.Dec(dt.Rows[0], "VATPER"), VATNO = cRow.Str(dt.Rows[0], "VATNO").Trim() };
        }

        /// <summary>The TAX record; null when there is none.</summary>
        public Entity.TAX getTAX()
        {
            DataTable dt = helper.executeQuery("select top (1) ISTAX, Percentage from TAXTable");
            if (dt.Rows.Count == 0)
                return null;
            // The mapping matches VAT: a NULL ISTAX comes back false and a NULL Percentage comes
            // back 0.
            return new Entity.TAX { ISTAX = cRow.Bool(dt.Rows[0], "ISTAX"), Percentage = cRow.Dec(dt.Rows[0], "Percentage") };
        }
    }

    /// <summary>Users (UsersTable) and their rights per form (UserRightsTable).</summary>
    public class Users
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        /// <summary>The user; null when there is none.</summary>
        public Entity.Users getUser(int User_ID)
        {
            DataTable dt = helper.executeQuery("select * from UsersTable where User_ID = @User_ID", new SqlParameter("@User_ID", User_ID));
            if (dt.Rows.Count == 0)
                return null;
            // A NULL AllowCreditSales comes back false, so the flag is true only when the column
            // holds a true value.
            return new Entity.Users { User_ID = cRow.Int(dt.Rows[0], "User_ID"), User_Name = cRow.Str(dt.Rows[0], "User_Name"), AllowCreditSales = cRow.Bool(dt.Rows[0], "AllowCreditSales") };
        }

        /// <summary>The user's rights, one per form name; empty when the user has none.</summary>
        public List<Entity.UserRights> getRights(int User_ID)
        {
            // Stays empty, never null, when the user has no rows.
            List<Entity.UserRights> lst = new List<Entity.UserRights>();
            // Rows come sorted by FormName, and each FormName is trimmed so trailing spaces stored
            // in the column do not reach callers.
            foreach (DataRow x in helper.executeQuery("select * from UserRightsTable where User_ID = @User_ID order by FormName", new SqlParameter("@User_ID", User_ID)).Rows)
                lst.Add(new Entity.UserRights
                {
                    User_ID = cRow.Int(x, "User_ID"),
                    FormName = cRow.Str(x, "FormName").Trim(),
                    AllowNew = cRow.Bool(x, "AllowNew"),
                    AllowSave = cRow.Bool(x, "AllowSave"),
                    AllowEdit = cRow.Bool(x, "AllowEdit")
                });
            return lst;
        }
    }
}
