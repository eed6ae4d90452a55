/*
 * Lists the stock of each item in one warehouse from the stsb quantities joined to ItemsTable, and
 * values it at one of two item prices.
 */
using System.Data;
using System.Linq;

namespace DAL.Reports
{
    public class wherehouse
    {
        private readonly DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        public DataTable getItemsStock(int WherehouseNO, char Price)
        {
            string query = "";

            // Price 'B' values stock at ItemBPrice, and any other character uses ItemLastCost.
            // Null In or Out quantities count as 0, so In 10 with Out null gives Stock 10 and
            // Total 10 × Price.
            if (Price == 'B')
                query = string.Format(@"select ItemCode,ItemDescription,isnull(InQty,0) as InQty,isnull(OutQty,0) as OutQty,ItemBPrice As Price,isnull(InQty,0) - isnull(OutQty,0) As Stock,(isnull(InQty,0) - isnull(OutQty,0)) * ItemBPrice As Total   from ItemsTable i,stsb s where i.id = s.ITMID and s.wh_no = {0}", WherehouseNO);
            else
                query = string.Format(@"select ItemCode,ItemDescription,isnull(InQty,0) as InQty,isnull(OutQty,0) as OutQty,ItemLastCost As Price,isnull(InQty,0) - isnull(OutQty,0) As Stock,(isnull(InQty,0) - isnull(OutQty,0)) * ItemLastCost As Total  from ItemsTable i,stsb s where i.id = s.ITMID and s.wh_no = {0}", WherehouseNO);

            return helper.executeQuery(query);
        }

    }
}
