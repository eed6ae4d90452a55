using System.Configuration;
using ST.DAL.IDataBase;

namespace DAL
{
    /// <summary>
    /// The databases every DAL class works on: db is the company's own database, RemoteDB the
    /// remote (cloud) copy with the same schema.
    /// </summary>
    public static class cSingletone
    {
        public static IDataBase db { get; set; }
        public static IDataBase RemoteDB { get; set; }

        /// <summary>
        /// Reads the connection strings named "db" and "RemoteDB" from the program's App.config.
        /// A missing entry leaves that database unset.
        /// </summary>
        public static void Load()
        {
            ConnectionStringSettings local = ConfigurationManager.ConnectionStrings["db"];
            ConnectionStringSettings remote = ConfigurationManager.ConnectionStrings["RemoteDB"];
            db = local == null ? null : new cSQLDataBase(local.ConnectionString);
            RemoteDB = remote == null ? null : new cSQLDataBase(remote.ConnectionString);
        }
    }
}
