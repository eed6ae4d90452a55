using System.Data;
using System.Data.SqlClient;

namespace ZalveRix.DB
{
    /// <summary>
    /// Base of the program's own database classes: one connection to the company database
    /// (DAL.cSingletone.db), kept for the object's life, with the command and adapter the
    /// derived classes build on it.
    /// </summary>
    class cDB
    {
        protected SqlConnection con;
        protected SqlCommand cmd;
        protected SqlDataAdapter adapt;

        /// <summary>
        /// Leaves con open. Calling it again while open does nothing, so methods that connect
        /// without disconnecting, or run inside OneConnect, reuse the one connection.
        /// </summary>
        protected void Connect()
        {
            if (con == null)
                con = new SqlConnection(DAL.cSingletone.db.getConnectionString());
            if (con.State == ConnectionState.Open)
                return;
            if (con.State != ConnectionState.Closed)
                con.Close();
            con.Open();
        }

        protected void disConnect()
        {
            if (con != null && con.State != ConnectionState.Closed)
                con.Close();
        }
    }
}
