namespace ST.DAL.IDataBase
{
    /// <summary>A database the DAL works on: gives the SqlClient connection string.</summary>
    public interface IDataBase
    {
        string getConnectionString();
    }

    /// <summary>A database given by its SqlClient connection string.</summary>
    public class cSQLDataBase : IDataBase
    {
        readonly string connectionString;

        public cSQLDataBase(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public string getConnectionString()
        {
            return connectionString;
        }
    }
}
