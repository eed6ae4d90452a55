using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ST.DAL.IDataBase;

namespace DALHelper
{
    /// <summary>
    /// Runs SQL on one database, a connection per call. Errors do not escape: a query gives an
    /// empty DataTable, a command -1, and LastError holds the message.
    /// </summary>
    public class cSQLHelper
    {
        readonly IDataBase db;

        public string LastError { get; set; } = "";

        /// <summary>The connection string is asked for only when a call runs.</summary>
        public cSQLHelper(IDataBase db)
        {
            this.db = db;
        }

        public DataTable executeQuery(string sql)
        {
            return executeQuery(sql, new SqlParameter[0]);
        }

        public DataTable executeQuery(string sql, params SqlParameter[] ps)
        {
            return Fill(sql, CommandType.Text, ps);
        }

        public DataTable executeReportProcedure(string name, List<SqlParameter> ps)
        {
            return Fill(name, CommandType.StoredProcedure, ps);
        }

        public int executeCommand(string sql)
        {
            return executeCommand(sql, new List<SqlParameter>());
        }

        public int executeCommand(string sql, List<SqlParameter> ps)
        {
            return NonQuery(sql, CommandType.Text, ps);
        }

        /// <summary>
        /// The caller's own parameters go into the command, so an output or ReturnValue parameter
        /// in the list holds the procedure's answer afterwards.
        /// </summary>
        public int executeProcedure(string name, List<SqlParameter> ps)
        {
            return NonQuery(name, CommandType.StoredProcedure, ps);
        }

        public object executeScalar(string sql)
        {
            try
            {
                using (SqlConnection con = Open())
                using (SqlCommand cmd = new SqlCommand(sql, con))
                    return cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return null;
            }
        }

        DataTable Fill(string sql, CommandType type, IEnumerable<SqlParameter> ps)
        {
            DataTable dt = new DataTable();
            try
            {
                using (SqlConnection con = Open())
                using (SqlCommand cmd = Command(sql, type, con, ps))
                using (SqlDataAdapter adapt = new SqlDataAdapter(cmd))
                {
                    adapt.Fill(dt);
                    cmd.Parameters.Clear();
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                dt = new DataTable();
            }
            return dt;
        }

        int NonQuery(string sql, CommandType type, IEnumerable<SqlParameter> ps)
        {
            try
            {
                using (SqlConnection con = Open())
                using (SqlCommand cmd = Command(sql, type, con, ps))
                {
                    int cnt = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    return cnt;
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return -1;
            }
        }

        SqlConnection Open()
        {
            SqlConnection con = new SqlConnection(db.getConnectionString());
            con.Open();
            return con;
        }

        /// <summary>
        /// SqlClient cannot send a char, skips a null input and cannot hold a date before 1753
        /// (DateTime.MinValue stands for "no date" in the entities): such values go as a
        /// one-character string and as NULL.
        /// </summary>
        static SqlCommand Command(string sql, CommandType type, SqlConnection con, IEnumerable<SqlParameter> ps)
        {
            SqlCommand cmd = new SqlCommand(sql, con) { CommandType = type };
            if (ps == null) return cmd;
            foreach (SqlParameter p in ps)
            {
                if (p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput)
                {
                    if (p.Value == null)
                        p.Value = DBNull.Value;
                    else if (p.Value is char)
                        p.Value = p.Value.ToString();
                    else if (p.Value is DateTime && (DateTime)p.Value < new DateTime(1753, 1, 1))
                        p.Value = DBNull.Value;
                }
                cmd.Parameters.Add(p);
            }
            return cmd;
        }
    }
}
