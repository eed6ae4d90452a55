/*
 * Loads and stores supplier cards in SuppliersTable. FindSupplier and ListSuppliers both turn rows
 * into entities through getObject, and FSave writes a card and reads its ID back in the same
 * query. FSave picks insert or update from the card's ID, so a card read from the database and
 * saved again updates its own row.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DAL
{
    /// <summary>Supplier cards (SuppliersTable), each linked to an account.</summary>
    public class Supplier
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        /// <summary>The supplier card linked to the account; null when there is none.</summary>
        public Entity.Supplier FindSupplier(int Account_ID)
        {
            // When several cards share the account, the lowest ID wins: cards 9 and 5 on account
            // 12 give card 5.
            DataTable dt = helper.executeQuery("select top (1) * from SuppliersTable where Account_ID = @Account_ID order by ID", new SqlParameter("@Account_ID", Account_ID));
            return dt.Rows.Count == 0 ? null : getObject(dt.Rows[0]);
        }

        /// <summary>All supplier cards, by name.</summary>
        public List<Entity.Supplier> ListSuppliers()
        {
            List<Entity.Supplier> lst = new List<Entity.Supplier>();
            foreach (DataRow dr in helper.executeQuery("select * from SuppliersTable order by SupplierName").Rows)
                lst.Add(getObject(dr));
            return lst;
        }

        /// <summary>
        /// NULL or missing columns become 0, "" or false through cRow.
        /// </summary>
        Entity.Supplier getObject(DataRow x)
        {
            return new Entity.Supplier
            {
                ID = cRow.Int(x, "ID"),
                Account_ID = cRow.Int(x, "Account_ID"),
                SupplierName = cRow.Str(x, "SupplierName"),
                SupplierAddress = cRow.Str(x, "SupplierAddress"),
                SupplierMobile = cRow.Str(x, "SupplierMobile"),
                VATNO = cRow.Str(x, "VATNO"),
                GLN = cRow.Str(x, "GLN"),
                SupplierVATRegistered = cRow.Bool(x, "SupplierVATRegistered")
            };
        }

        /// <summary>
        /// Inserts the card when ID is 0, otherwise updates that card. Returns the ID, or 0 when
        /// nothing was stored.
        /// </summary>
        public int FSave(Entity.Supplier S)
        {
            // @ID is added in both cases, though only the update text reads it.
            List<SqlParameter> ps = new List<SqlParameter>();
            ps.Add(new SqlParameter("@ID", S.ID));
            ps.Add(new SqlParameter("@Account_ID", S.Account_ID));
            // Only the name is replaced by "" when null; the other fields are passed as they are.
            ps.Add(new SqlParameter("@SupplierName", S.SupplierName ?? ""));
            ps.Add(new SqlParameter("@SupplierAddress", S.SupplierAddress));
            ps.Add(new SqlParameter("@SupplierMobile", S.SupplierMobile));
            ps.Add(new SqlParameter("@VATNO", S.VATNO));
            ps.Add(new SqlParameter("@GLN", S.GLN));
            ps.Add(new SqlParameter("@SupplierVATRegistered", S.SupplierVATRegistered));
            // ID 0 means a new card, and the insert is followed in the same batch by
            // SCOPE_IDENTITY, cast to int and named ID. Otherwise the update is followed by a
            // select of that ID, which returns no row when no card has it.
            string sql = S.ID == 0
                ? "insert into SuppliersTable (Account_ID, SupplierName, SupplierAddress, SupplierMobile, VATNO, GLN, SupplierVATRegistered) values (@Account_ID, @SupplierName, @SupplierAddress, @SupplierMobile, @VATNO, @GLN, @SupplierVATRegistered); select CAST(SCOPE_IDENTITY() AS int) as ID"
                : "update SuppliersTable set Account_ID = @Account_ID, SupplierName = @SupplierName, SupplierAddress = @SupplierAddress, SupplierMobile = @SupplierMobile, VATNO = @VATNO, GLN = @GLN, SupplierVATRegistered = @SupplierVATRegistered where ID = @ID; select ID from SuppliersTable where ID = @ID";
            DataTable dt = helper.executeQuery(sql, ps.ToArray());
            // For example, saving ID 42 returns 42 when row 42 exists. When it does not, the
            // select is empty and 0 comes back.
            return dt.Rows.Count == 0 ? 0 : cRow.Int(dt.Rows[0], "ID");
        }
    }
}
