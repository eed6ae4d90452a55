using System.Data;
using System.IO;
using System.Text.RegularExpressions;

namespace DAL
{
    /// <summary>
    /// Creates the tables, views, procedures and reference rows of Database/schema.sql on the
    /// company's database when it is still empty (first start of a program).
    /// </summary>
    public static class DBSetup
    {
        public static void Create(string scriptPath)
        {
            DALHelper.cSQLHelper sql = new DALHelper.cSQLHelper(cSingletone.db);
            DataTable dt = sql.executeQuery("IF OBJECT_ID(N'dbo.SettingsTable', N'U') IS NULL SELECT 0 AS Found; ELSE SELECT 1 AS Found;");
            if (dt.Rows.Count == 0 || dt.Rows[0][0].ToString() != "0") return;
            foreach (string batch in Regex.Split(File.ReadAllText(scriptPath), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim() == "") continue;
                sql.LastError = "";
                if (sql.executeCommand(batch) < 0 && sql.LastError != "")
                    throw new System.InvalidOperationException(sql.LastError);
            }
        }
    }
}
