using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DAL
{
    /// <summary>
    /// Reads a cell of a DataRow as the entities hold it: NULL (or a missing column) becomes 0,
    /// false or "".
    /// </summary>
    internal static class cRow
    {
        static object V(DataRow r, string c)
        {
            return r.Table.Columns.Contains(c) ? r[c] : DBNull.Value;
        }

        public static int Int(DataRow r, string c)
        {
            object v = V(r, c);
            return v == DBNull.Value ? 0 : Convert.ToInt32(v);
        }

        public static decimal Dec(DataRow r, string c)
        {
            object v = V(r, c);
            return v == DBNull.Value ? 0 : Convert.ToDecimal(v);
        }

        public static bool Bool(DataRow r, string c)
        {
            object v = V(r, c);
            return v != DBNull.Value && Convert.ToBoolean(v);
        }

        public static string Str(DataRow r, string c)
        {
            return V(r, c).ToString();
        }

        public static char Chr(DataRow r, string c)
        {
            string s = Str(r, c);
            return s.Length > 0 ? s[0] : '\0';
        }

        /// <summary>
        /// "@p0,@p1,..." for an IN list, adding one int parameter per id to ps; "NULL" for no ids,
        /// so the IN matches nothing.
        /// </summary>
        public static string InList(IEnumerable<int> ids, string name, List<SqlParameter> ps)
        {
            List<string> names = new List<string>();
            foreach (int id in ids.Distinct())
            {
                names.Add("@" + name + names.Count);
                ps.Add(new SqlParameter(names[names.Count - 1], id));
            }
            return names.Count == 0 ? "NULL" : string.Join(",", names);
        }

        /// <summary>The whole numbers of a comma list such as "7,3"; other entries are skipped.</summary>
        public static List<int> Ints(string commaList)
        {
            List<int> ids = new List<int>();
            foreach (string part in (commaList ?? "").Split(','))
            {
                int id;
                if (int.TryParse(part.Trim(), out id))
                    ids.Add(id);
            }
            return ids;
        }
    }
}
