using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// The windows, toasts and message boxes of one test would be taken for another's: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Class fixture for tests that need the database: two fresh databases on the SQL Server at
    /// 127.0.0.1 (port SQL_PORT, default 14330), each loaded with Database/schema.sql, with
    /// DAL.cSingletone.db and RemoteDB pointing at them. Test classes using it carry
    /// [Collection(TestDb.Collection)], so they run one after another (cSingletone is static).
    /// </summary>
    public class TestDb : IDisposable
    {
        public const string Collection = "Database";

        public string Db { get; }
        public string RemoteDb { get; }

        public TestDb()
        {
            Db = Create();
            RemoteDb = Create();
            Use();
        }

        /// <summary>Points DAL.cSingletone at this fixture's databases.</summary>
        public void Use()
        {
            DAL.cSingletone.db = new ST.DAL.IDataBase.cSQLDataBase(Db);
            DAL.cSingletone.RemoteDB = new ST.DAL.IDataBase.cSQLDataBase(RemoteDb);
        }

        public static string ConnectionString(string database)
        {
            string port = Environment.GetEnvironmentVariable("SQL_PORT");
            if (string.IsNullOrEmpty(port)) port = "14330";
            return "Data Source=127.0.0.1," + port + ";Initial Catalog=" + database + ";User ID=sa;Password=sa;";
        }

        /// <summary>Runs one batch on the given database and returns the first value.</summary>
        public static object Scalar(string connectionString, string sql, params SqlParameter[] ps)
        {
            using (var con = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(sql, con))
            {
                cmd.Parameters.AddRange(ps);
                con.Open();
                return cmd.ExecuteScalar();
            }
        }

        static string Create()
        {
            string name = "t" + Guid.NewGuid().ToString("N");
            Scalar(ConnectionString("master"), "CREATE DATABASE [" + name + "]");
            string cs = ConnectionString(name);
            string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "schema.sql"));
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                if (batch.Trim().Length > 0)
                    Scalar(cs, batch);
            return cs;
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            foreach (string cs in new[] { Db, RemoteDb })
            {
                try { Scalar(ConnectionString("master"), "DROP DATABASE [" + new SqlConnectionStringBuilder(cs).InitialCatalog + "]"); }
                catch (SqlException) { }
            }
        }
    }

    [CollectionDefinition(TestDb.Collection)]
    public class DatabaseCollection { }
}
