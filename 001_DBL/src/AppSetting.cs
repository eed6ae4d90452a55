using System;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace DBL
{
    /// <summary>
    /// Business settings, loaded once at start from the settings table (one row per name:
    /// Setting_Name, Setting_Value as text). A name the table lacks keeps its default here.
    /// </summary>
    public static class AppSetting
    {
        #region ZATCA
        public static bool ZATCA { get; set; }
        public static int ZTCCALMTD { get; set; } = 1;
        #endregion

        #region Invoices
        public static bool SalesPriceIncVAT { get; set; }
        public static char DISCTYPE { get; set; } = '=';
        public static bool chgacsiv { get; set; }
        public static bool CRBLC { get; set; }
        public static bool ZEROSTOCK { get; set; }
        public static bool PURRETSTK { get; set; }
        public static bool POPCOST { get; set; }
        public static bool frcan { get; set; }
        public static int TotalRounding { get; set; } = 2;
        public static int ROUNDING { get; set; } = 2;
        public static bool ENTERASTABIN { get; set; }
        public static bool ENTERASTABOUT { get; set; }
        public static decimal MaxRmd { get; set; }
        public static bool CardFixAt { get; set; }
        #endregion

        #region Web report sync
        public static bool syncsrv { get; set; }
        public static string apiurl { get; set; } = "";
        public static string appid { get; set; } = "";
        public static string seckey { get; set; } = "";
        /// <summary>Minutes between two sync passes.</summary>
        public static int synctm { get; set; }
        #endregion

        #region Accounts
        public static bool ATOACCNO { get; set; }
        public static int ACCNOLEN { get; set; }
        public static bool ckNationAdd { get; set; }
        public static bool AtCuSpCd { get; set; }
        #endregion

        /// <summary>
        /// Reads the settings table of the database; the programs' starts call it once.
        /// </summary>
        public static void Load()
        {
            Load(new DAL.Settings().getSettings());
        }

        /// <summary>
        /// Takes each row's Setting_Value into the setting named by Setting_Name. Booleans are
        /// 'true'/'false' (or 1/0), numbers in invariant form, DISCTYPE its first character.
        /// </summary>
        public static void Load(DataTable settings)
        {
            foreach (DataRow dr in settings.Rows)
            {
                PropertyInfo p = typeof(AppSetting).GetProperty(dr["Setting_Name"].ToString().Trim(), BindingFlags.Public | BindingFlags.Static);
                if (p == null)
                    continue;
                string v = dr["Setting_Value"] == DBNull.Value ? "" : dr["Setting_Value"].ToString();
                object value;
                if (p.PropertyType == typeof(string))
                    value = v;
                else if (p.PropertyType == typeof(bool))
                    value = v.Trim() == "1" || v.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                else if (p.PropertyType == typeof(char))
                    value = v.Length > 0 ? v[0] : '=';
                else
                    value = Convert.ChangeType(v.Trim() == "" ? "0" : v.Trim(), p.PropertyType, CultureInfo.InvariantCulture);
                p.SetValue(null, value);
            }
        }
    }
}
