/*
 * Loads and stores customer cards in CustomersTable, with the same shape as the supplier code.
 * Both Find overloads and ListCustomers map rows through getObject, and Find goes through First to
 * turn an empty result into null. PCustomer writes all thirteen card columns and returns the key
 * read back in the same query, choosing insert or update from Customer_ID.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DAL
{
    /// <summary>Customer cards (CustomersTable), each linked to an account.</summary>
    public class cCuostomer
    {
        /// <summary>
        /// Takes cSingletone.db as it stands when this object is built, so Load must come first.
        /// </summary>
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        /// <summary>The customer with the key's Customer_ID; null when there is none.</summary>
        public Entity.Customer Find(Entity.Customer Cust)
        {
            // Only Cust.Customer_ID is read; the other fields of the argument play no part in the
            // lookup.
            return First(helper.executeQuery("select * from CustomersTable where Customer_ID = @Customer_ID", new SqlParameter("@Customer_ID", Cust.Customer_ID)));
        }

        /// <summary>The customer card linked to the account; null when there is none.</summary>
        public Entity.Customer Find(int Account_ID)
        {
            // When several cards link to the same account, the lowest Customer_ID is returned.
            return First(helper.executeQuery("select top (1) * from CustomersTable where Account_ID = @Account_ID order by Customer_ID", new SqlParameter("@Account_ID", Account_ID)));
        }

        /// <summary>
        /// Inserts the card when Customer_ID is 0, otherwise updates that card. Returns the
        /// Customer_ID, or 0 when nothing was stored.
        /// </summary>
        public int PCustomer(Entity.Customer Cust)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            // @Customer_ID is passed in both cases, but only the update text uses it.
            ps.Add(new SqlParameter("@Customer_ID", Cust.Customer_ID));
            ps.Add(new SqlParameter("@Account_ID", Cust.Account_ID));
            // A null name is sent as ""; the other fields go as they are.
            ps.Add(new SqlParameter("@Customer_Name", Cust.Customer_Name ?? ""));
            ps.Add(new SqlParameter("@Customer_Address", Cust.Customer_Address));
            ps.Add(new SqlParameter("@Customer_Mobile", Cust.Customer_Mobile));
            ps.Add(new SqlParameter("@VATNO", Cust.VATNO));
            ps.Add(new SqlParameter("@GLN", Cust.GLN));
            ps.Add(new SqlParameter("@StreetName", Cust.StreetName));
            ps.Add(new SqlParameter("@BuildingNumber", Cust.BuildingNumber));
            ps.Add(new SqlParameter("@PlotIdentification", Cust.PlotIdentification));
            ps.Add(new SqlParameter("@CitySubdivisionName", Cust.CitySubdivisionName));
            ps.Add(new SqlParameter("@CityName", Cust.CityName));
            ps.Add(new SqlParameter("@PostalZone", Cust.PostalZone));
            ps.Add(new SqlParameter("@IdentificationCode", Cust.IdentificationCode));
            // Customer_ID 0 inserts and returns SCOPE_IDENTITY cast to int. Any other value
            // updates that row and selects its Customer_ID back under the alias ID, so both
            // branches yield a column named ID for the read that follows.
            string sql = Cust.Customer_ID == 0
                ? "insert into CustomersTable (Account_ID, Customer_Name, Customer_Address, Customer_Mobile, VATNO, GLN, StreetName, BuildingNumber, PlotIdentification, CitySubdivisionName, CityName, PostalZone, IdentificationCode) values (@Account_ID, @Customer_Name, @Customer_Address, @Customer_Mobile, @VATNO, @GLN, @StreetName, @BuildingNumber, @PlotIdentification, @CitySubdivisionName, @CityName, @PostalZone, @IdentificationCode); select CAST(SCOPE_IDENTITY() AS int) as ID"
                : "update CustomersTable set Account_ID = @Account_ID, Customer_Name = @Customer_Name, Customer_Address = @Customer_Address, Customer_Mobile = @Customer_Mobile, VATNO = @VATNO, GLN = @GLN, StreetName = @StreetName, BuildingNumber = @BuildingNumber, PlotIdentification = @PlotIdentification, CitySubdivisionName = @CitySubdivisionName, CityName = @CityName, PostalZone = @PostalZone, IdentificationCode = @IdentificationCode where Customer_ID = @Customer_ID; select Customer_ID as ID from CustomersTable where Customer_ID = @Customer_ID";
            DataTable dt = helper.executeQuery(sql, ps.ToArray());
            // For example, a new card inserted as identity 57 returns 57, while an update of
            // Customer_ID 30 with no such row selects nothing and returns 0.
            return dt.Rows.Count == 0 ? 0 : cRow.Int(dt.Rows[0], "ID");
        }

        /// <summary>All customer cards, by name.</summary>
        public List<Entity.Customer> ListCustomers()
        {
            List<Entity.Customer> lst = new List<Entity.Customer>();
            // Every card is read, sorted by Customer_Name.
            foreach (DataRow dr in helper.executeQuery("select * from CustomersTable order by Customer_Name").Rows)
                lst.Add(getObject(dr));
            return lst;
        }

        /// <summary>
        /// Maps only the first row, and returns null when the table is empty.
        /// </summary>
        Entity.Customer First(DataTable dt)
        {
            return dt.Rows.Count == 0 ? null : getObject(dt.Rows[0]);
        }

        Entity.Customer getObject(DataRow x)
        {
            // All address and identity fields are strings, so a NULL or absent column arrives as
            // "" and never as null.
            return new Entity.Customer
            {
                Customer_ID = cRow.Int(x, "Customer_ID"),
                Account_ID = cRow.Int(x, "Account_ID"),
                Customer_Name = cRow.Str(x, "Customer_Name"),
                Customer_Address = cRow.Str(x, "Customer_Address"),
                Customer_Mobile = cRow.Str(x, "Customer_Mobile"),
                VATNO = cRow.Str(x, "VATNO"),
                GLN = cRow.Str(x, "GLN"),
                StreetName = cRow.Str(x, "StreetName"),
                BuildingNumber = cRow.Str(x, "BuildingNumber"),
                PlotIdentification = cRow.Str(x, "PlotIdentification"),
                CitySubdivisionName = cRow.Str(x, "CitySubdivisionName"),
                CityName = cRow.Str(x, "CityName"),
                PostalZone = cRow.Str(x, "PostalZone"),
                IdentificationCode = cRow.Str(x, "IdentificationCode")
            };
        }
    }
}
