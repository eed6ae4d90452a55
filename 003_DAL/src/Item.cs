using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DAL
{
    /// <summary>Item cards (ItemsTable) with their stock, VAT profile and last prices.</summary>
    public class Item
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        // Stock is the item's stock in base units over all warehouses (stsb).
        const string ItemSelect = "select i.*, ISNULL((select SUM(ISNULL(s.InQty, 0) - ISNULL(s.OutQty, 0)) from stsb s where s.ITMID = i.ID), 0) as Stock from ItemsTable i ";

        /// <summary>
        /// One row per item of the list that has a VAT profile: ItemID, VATProfileID, VATCategoryCode
        /// and VATRate. Never null; an empty list gives the columns and no rows.
        /// </summary>
        public DataTable GetItemVATProfileDetails(IEnumerable<int> ItemIDs)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            string ids = cRow.InList(ItemIDs ?? new int[0], "id", ps);
            return helper.executeQuery("select ip.ItemID, p.VATProfileID, p.VATCategoryCode, p.VATRate from ItemVATProfilesTable ip join VATProfilesTable p on p.VATProfileID = ip.VATProfileID where ip.ItemID in (" + ids + ")", ps.ToArray());
        }

        /// <summary>The items of a comma list of ids ("12,15,20"), with their minimum price and VAT flag.</summary>
        public List<Entity.item> getItemsMinSalesPrice(string ItemIDs)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            string ids = cRow.InList(cRow.Ints(ItemIDs), "id", ps);
            List<Entity.item> lst = new List<Entity.item>();
            foreach (DataRow dr in helper.executeQuery(ItemSelect + "where i.ID in (" + ids + ")", ps.ToArray()).Rows)
                lst.Add(getObject(dr));
            return lst;
        }

        /// <summary>
        /// Price per base unit of the item's latest posted purchase (operations 1 and 26): the line's
        /// price over its units per package. 0 when it was never bought.
        /// </summary>
        public decimal LastPrice(int ItemID)
        {
            DataTable dt = helper.executeQuery("select top (1) d.Item_Price, d.Unit_Qty from TransactionsDetailsTable d join TransactionsTable h on h.Transaction_ID = d.Transaction_ID where d.Item_ID = @ItemID and d.Operation_ID in (1, 26) and h.IsPosted = 1 order by h.Transaction_Dates desc, d.ID desc",
                new SqlParameter("@ItemID", ItemID));
            if (dt.Rows.Count == 0)
                return 0;
            decimal unitQty = cRow.Dec(dt.Rows[0], "Unit_Qty");
            return cRow.Dec(dt.Rows[0], "Item_Price") / (unitQty > 0 ? unitQty : 1);
        }

        /// <summary>The item with that id; an empty item (ID 0) when there is none.</summary>
        public Entity.item getByID(int ID)
        {
            DataTable dt = helper.executeQuery(ItemSelect + "where i.ID = @ID", new SqlParameter("@ID", ID));
            return dt.Rows.Count == 0 ? new Entity.item() : getObject(dt.Rows[0]);
        }

        /// <summary>Stock of the item in one warehouse, in base units (0 when it never moved there).</summary>
        public decimal getItemStock(int WH_NO, int ItemID)
        {
            DataTable dt = helper.executeQuery("select ISNULL(SUM(ISNULL(InQty, 0) - ISNULL(OutQty, 0)), 0) as Stock from stsb where ITMID = @ItemID and wh_no = @WH_NO",
                new SqlParameter("@ItemID", ItemID), new SqlParameter("@WH_NO", WH_NO));
            return dt.Rows.Count == 0 ? 0 : cRow.Dec(dt.Rows[0], "Stock");
        }

        /// <summary>The item with that code; null when there is none.</summary>
        public Entity.item ItemQuery(string ItemCode)
        {
            DataTable dt = helper.executeQuery(ItemSelect + "where i.ItemCode = @ItemCode", new SqlParameter("@ItemCode", (ItemCode ?? "").Trim()));
            return dt.Rows.Count == 0 ? null : getObject(dt.Rows[0]);
        }

        Entity.item getObject(DataRow x)
        {
            return new Entity.item
            {
                ID = cRow.Int(x, "ID"),
                ItemCode = cRow.Str(x, "ItemCode"),
                ISVAT = cRow.Bool(x, "ISVAT"),
                MinPrice = cRow.Dec(x, "MinPrice"),
                QtyinUnite = cRow.Dec(x, "QtyinUnite"),
                SalesPrice = cRow.Dec(x, "SalesPrice"),
                HSPrice = cRow.Dec(x, "HSPrice"),
                ItemBPrice = cRow.Dec(x, "ItemBPrice"),
                ItemLastCost = cRow.Dec(x, "ItemLastCost"),
                Stock = cRow.Dec(x, "Stock"),
                isService = cRow.Bool(x, "isService"),
                LK = cRow.Bool(x, "LK")
            };
        }
    }
}
