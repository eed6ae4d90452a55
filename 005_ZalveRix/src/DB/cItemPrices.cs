/*
 * Computes and reads item cost prices. Stock quantities come from QQty and purchase history from
 * QTransactionDetails, and the results are stored in the ItemBPrice and ItemLastCost columns of
 * ItemsTable. The price-list queries read these back alongside SalesPrice. The
 * Update_Balance_Price overloads value the stock on hand by walking at most four of the newest
 * purchase rows until they cover that quantity, and they average the rows' unit prices weighted by
 * the units each contributes. Most methods open and close the connection themselves; the
 * three-argument overload does not, so OneConnect and OnedisConnect must bracket its calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DBL;

namespace ZalveRix.DB
{
    class CItemPrices :cDB
    {
        /// <summary>
        /// Returns the stock quantity for every row in QQty. Any exception is swallowed silently
        /// and yields an empty or partial table.
        /// </summary>
        public DataTable getItemsQty()
        {
            Connect();
            string Sql = @"Select Item_ID,ItemCode,Qty,ItemDescription from QQty";


            cmd = new SqlCommand(Sql, con);
            DataTable rec = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(rec);
            }
            catch
            {

            }

            finally
            {

                disConnect();

            }

            return rec;


        }
        /// <summary>
        /// Returns the same columns for one Item_ID, with the same silent error handling.
        /// </summary>
        public DataTable getItemsQty(int Item_ID,bool  State)
        {
            Connect();
            string Sql = @"Select Item_ID,ItemCode,Qty,ItemDescription from QQty where Item_ID=" + Item_ID.ToString();


            cmd = new SqlCommand(Sql, con);
            DataTable rec = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(rec);
            }
            catch
            {

            }

            finally
            {

                disConnect();

            }

            return rec;


        }


        /// <summary>
        /// Returns the quantities for every item in one group. Unlike the two overloads above, it
        /// logs a SqlException.
        /// </summary>
        public DataTable getItemsQty(int ItemGroup)
        {
            Connect();
            string Sql = @"Select Item_ID,ItemCode,Qty,ItemDescription from QQty where GroupID = " + ItemGroup.ToString();


            cmd = new SqlCommand(Sql, con);
            DataTable rec = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(rec);
            }
            catch (SqlException ex)
            {

                ErrorLog.ErrLog(ex.ToString());
            }

            finally
            {

                disConnect();

            }

            return rec;


        }
        /// <summary>
        /// Returns one item's history from operations 1, 8 and 10, newest Transaction_ID first.
        /// This is the same row set that the (DataTable, char) overload of Update_Balance_Price
        /// reads four rows from.
        /// </summary>
        public DataTable getItemPurchasePrices(int ItemID)
        {
            Connect();
            string Sql = string.Format("Select Item_Price,Item_Qty,QtyinUnite,Operation_ID  from QTransactionDetails where ( Operation_ID = 1 or Operation_ID = 8 or Operation_ID = 10) and  Item_ID = {0} order by Transaction_ID Desc ", ItemID);


            cmd = new SqlCommand(Sql, con);
            DataTable rec = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(rec);
            }
            catch (SqlException ex)
            {
                ErrorLog.ErrLog(ex.ToString());
            }

            finally
            {

                disConnect();

            }

            return rec;


        }
        /// <summary>
        /// Returns price and quantity rows for operations 1 and 8 across all items, newest
        /// Transaction_Dates first.
        /// </summary>
        public DataTable getItemPurchasePrices()
        {
            Connect();
            string Sql = string.Format("Select Item_Price,Item_Qty  from QTransactionDetails where ( Operation_ID = 1 or Operation_ID = 8) order by Transaction_Dates Desc "); 


            cmd = new SqlCommand(Sql, con);
            DataTable rec = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(rec);
            }
            catch (SqlException ex)
            {
                ErrorLog.ErrLog(ex.ToString());
            }

            finally
            {

                disConnect();

            }

            return rec;


        }
        /// <summary>
        /// For each row of Items (columns item_ID, Item_Unit, item_Price), it recomputes the item's
        /// balance price from stock on hand and its last cost from the row itself. One connection
        /// serves the whole loop. Any failure for one item is swallowed, leaving that item
        /// unchanged, and the loop moves on.
        /// </summary>
        public void Update_Balance_Price(DataTable Items,char Operation)
        {
            Connect();
            for (int sn = 0; sn < Items.Rows.Count; sn++)
            {
                int ItemID = int.Parse(Items.Rows[sn]["item_ID"].ToString());
                decimal Item_Qty = decimal.Parse(Items.Rows[sn]["Item_Unit"].ToString());
                decimal ItemQty = 0;

                // Only the four newest qualifying rows are read. If stock on hand exceeds what
                // they supply, the average covers only their units.
                string Sql = string.Format("Select Top 4 Item_Price,Item_Qty,QtyinUnite,Operation_ID,Transaction_ID  from QTransactionDetails where ( Operation_ID = 1 or Operation_ID = 8 or Operation_ID = 10) and  Item_ID = {0} order by Transaction_ID Desc ", ItemID);


                cmd = new SqlCommand(Sql, con);
                DataTable rec = new DataTable();
                adapt = new SqlDataAdapter(cmd);


                try
                {
                    adapt.Fill(rec);
                    Sql = "Select Qty from QQty where Item_ID=" + ItemID.ToString();
                    cmd = new SqlCommand(Sql, con);
                    try
                    {
                        // Stock on hand in base units. A missing QQty row makes ExecuteScalar
                        // return null, the ToString call then throws, and the inner catch skips
                        // this item.
                        ItemQty = decimal.Parse(cmd.ExecuteScalar().ToString());
                        decimal Qty = 0;
                        decimal x = 0;
                        for (int i = 0; i < rec.Rows.Count; i++)
                        {
                            // Base units supplied by this history row: packs bought (Item_Qty)
                            // times units per pack (QtyinUnite).
                            decimal QtyinUnite_ = decimal.Parse(rec.Rows[i]["Item_Qty"].ToString()) * decimal.Parse(rec.Rows[i]["QtyinUnite"].ToString());
                            decimal Item_Price = 0;
                            decimal QtyinUnite = 0;



                            decimal.TryParse(rec.Rows[i]["Item_Price"].ToString(), out Item_Price);
                            decimal.TryParse(rec.Rows[i]["QtyinUnite"].ToString(), out QtyinUnite);

                            // ItemQty is now the stock still to be valued. A positive value means
                            // this whole row is in stock and older rows are still needed.
                            ItemQty = ItemQty - QtyinUnite_;
                            if (ItemQty > 0)
                            {
                                // Item_Price / QtyinUnite is the price per base unit, multiplied
                                // by the units this row contributes.
                                x = x + (Item_Price / QtyinUnite * QtyinUnite_);
                                Qty = Qty + QtyinUnite_;
                                continue;
                            }
                            if (ItemQty == decimal.Zero)
                            {
                                x = x + (Item_Price / QtyinUnite * QtyinUnite_);
                                Qty = Qty + QtyinUnite_;
                                break;
                            }
                            if (ItemQty < 0)
                            {
                                // A negative remainder means only ItemQty + QtyinUnite_ units of
                                // this row are still in stock. Example: with 15 on hand, a newest
                                // row of 2 packs of 5 at 50 leaves 5, giving x=100 and Qty=10. The
                                // next row, 1 pack of 10 at 80, gives -5, so 5 units at 8 are
                                // added: x=140, Qty=15, average 9.33.
                                x = x + (Item_Price / QtyinUnite * (ItemQty + QtyinUnite_));
                                Qty = Qty + ItemQty + QtyinUnite_;
                                break;
                            }
                        }

                        // ItemBPrice is the weighted average x / Qty, and ItemLastCost is the
                        // input row's item_Price divided by its Item_Unit. With no history or zero
                        // stock, Qty stays 0, the decimal division throws, and the item keeps its
                        // old prices.
                        Sql = string.Format("update ItemsTable set ItemBPrice={0},ItemLastCost={1} where ID = {2}", Math.Round((x / Qty) ,2), Math.Round(decimal.Parse(Items.Rows[sn]["item_Price"].ToString()) / Item_Qty, 2), ItemID);


                        cmd = new SqlCommand(Sql, con);
                        cmd.ExecuteNonQuery();
                    }
                    catch
                    {

                    }
                }
                catch
                {

                }
            }
            // Closes the connection that was opened before the loop and shared by every item's
            // queries.
            disConnect();





        }
        /// <summary>
        /// Reads back the two values that the Update_Balance_Price overloads write for one item.
        /// </summary>
        public DataTable getItemBalanceePrices(int ItemID)
        {
            Connect();
            string Sql = string.Format("Select ItemBPrice,ItemLastCost from ItemsTable where ID = {0}", ItemID);


            cmd = new SqlCommand(Sql, con);
            DataTable rec = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(rec);
            }
            catch (SqlException ex)
            {
                ErrorLog.ErrLog(ex.ToString());
            }

            finally
            {

                disConnect();

            }

            return rec;


        }
        /// <summary>
        /// Returns the ID and units per pack of every item. Errors are swallowed and give an empty
        /// table.
        /// </summary>
        public DataTable lstItmeID()
        {
            Connect();
            string Sql = "Select ID,QtyinUnite from ItemsTable";


            cmd = new SqlCommand(Sql, con);
            DataTable dt = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(dt);
            }
            catch
            {

            }

            finally
            {

                disConnect();

            }

            return dt;


        }
        /// <summary>
        /// Returns the same columns, limited to items whose ItemBPrice is zero or negative.
        /// </summary>
        public DataTable lstZeroCostItmeID()
        {
            Connect();
            string Sql = "Select ID,QtyinUnite from ItemsTable where ItemBPrice <= 0";


            cmd = new SqlCommand(Sql, con);
            DataTable dt = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(dt);
            }
            catch
            {

            }

            finally
            {

                disConnect();

            }

            return dt;


        }
        /// <summary>
        /// Looks an item up by itemcode; a null Barcode is sent as an empty string.
        /// </summary>
        public DataTable lstItmeID(string Barcode)
        {
            Connect();
            string Sql = "Select ID,QtyinUnite from ItemsTable where itemcode = @Barcode";


            cmd = new SqlCommand(Sql, con);
            cmd.Parameters.AddWithValue("@Barcode", Barcode ?? "");
            DataTable dt = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(dt);
            }
            catch
            {

            }

            finally
            {

                disConnect();

            }

            return dt;


        }

        /// <summary>
        /// Returns the same columns for the items of one Sup_ID.
        /// </summary>
        public DataTable lstItmeID(int Sup_ID)
        {
            Connect();
            string Sql = string.Format("Select ID,QtyinUnite from ItemsTable where Sup_ID = '{0}'", Sup_ID);


            cmd = new SqlCommand(Sql, con);
            DataTable dt = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(dt);
            }
            catch
            {

            }

            finally
            {

                disConnect();

            }

            return dt;


        }

        /// <summary>
        /// Runs the same walk for rows carrying item_ID, QtyinUnite and item_Price, using only
        /// posted rows of operations 1 and 8. Every history row's Item_Price is divided by the
        /// input row's QtyinUnite (held in Item_Qty), not by that history row's own QtyinUnite, so
        /// all rows are priced with the input row's pack size.
        /// </summary>
        public void Update_Balance_Price(DataTable Items)
        {
            Connect();
            for (int sn = 0; sn < Items.Rows.Count; sn++)
            {
                int ItemID = int.Parse(Items.Rows[sn]["item_ID"].ToString());
                decimal Item_Qty = decimal.Parse(Items.Rows[sn]["QtyinUnite"].ToString());
                decimal ItemQty = 0;

                string Sql = string.Format("Select Top 4 Item_Price,Item_Qty,QtyinUnite,Operation_ID,Transaction_ID  from QTransactionDetails where ( Operation_ID = 1 or Operation_ID = 8 )  and  Item_ID = {0}  and IsPosted = 'true' order by Transaction_ID Desc ", ItemID);


                cmd = new SqlCommand(Sql, con);
                DataTable rec = new DataTable();
                adapt = new SqlDataAdapter(cmd);


                try
                {
                    adapt.Fill(rec);
                    Sql = "Select Qty from QQty where Item_ID=" + ItemID.ToString();
                    cmd = new SqlCommand(Sql, con);
                    try
                    {
                        ItemQty = decimal.Parse(cmd.ExecuteScalar().ToString());
                        decimal Qty = 0;
                        decimal x = 0;
                        for (int i = 0; i < rec.Rows.Count; i++)
                        {
                            // Despite its name, this holds base units: packs times units per pack.
                            decimal QtyinUnite = decimal.Parse(rec.Rows[i]["Item_Qty"].ToString()) * decimal.Parse(rec.Rows[i]["QtyinUnite"].ToString());

                            ItemQty = ItemQty - QtyinUnite;
                            if (ItemQty > 0)
                            {
                                x = x + (decimal.Parse(rec.Rows[i]["Item_Price"].ToString()) / Item_Qty * QtyinUnite);
                                Qty = Qty + QtyinUnite;
                                continue;
                            }
                            if (ItemQty == decimal.Zero)
                            {
                                x = x + (decimal.Parse(rec.Rows[i]["Item_Price"].ToString()) / Item_Qty * QtyinUnite);
                                Qty = Qty + QtyinUnite;
                                break;
                            }
                            if (ItemQty < 0)
                            {
                                // Only the part of this row still in stock, ItemQty + QtyinUnite,
                                // is added before stopping.
                                x = x + (decimal.Parse(rec.Rows[i]["Item_Price"].ToString()) / Item_Qty * (ItemQty + QtyinUnite));
                                Qty = Qty + ItemQty + QtyinUnite;
                                break;
                            }
                        }

                        // As in the other loop, a Qty of zero makes the division throw, and the
                        // item keeps its old prices.
                        Sql = string.Format("update ItemsTable set ItemBPrice={0},ItemLastCost={1} where ID = {2}", Math.Round((x / Qty), 2), Math.Round(decimal.Parse(Items.Rows[sn]["item_Price"].ToString()) / Item_Qty, 2), ItemID);


                        cmd = new SqlCommand(Sql, con);
                        cmd.ExecuteNonQuery();
                    }
                    catch
                    {

                    }
                }
                catch
                {

                }
            }
            disConnect();





        }
        /// <summary>
        /// Recomputes one item's prices from posted rows of operations 1 and 18, plus 8 unless
        /// WithOutFirstStock is true. The incoming QtyCnt is replaced by the newest row's
        /// QtyinUnite, and ItemPrice is that row's Item_Price, which gives ItemLastCost. It uses
        /// con and the shared cmd without connecting, so the caller opens and closes the
        /// connection.
        /// </summary>
        public void Update_Balance_Price(int Item_ID, decimal QtyCnt, bool WithOutFirstStock)
        {

            decimal ItemQty = 0;
            decimal ItemPrice = 0;
            string Operations = "";
            if (WithOutFirstStock)
                Operations = "(1,18)";
            else
                Operations = "(1,8,18)";
            string Sql = string.Format("Select Top 4 Item_Price,Item_Qty,QtyinUnite,Operation_ID,Transaction_ID  from QTransactionDetails where  Item_ID = {0} and isPosted = 'true' and Operation_ID in {1} order by Transaction_ID Desc ", Item_ID, Operations);


            cmd = new SqlCommand(Sql, con);
            DataTable rec = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(rec);
                // Rows[0] is the newest row. With no history this throws, and the outer catch
                // returns without updating anything.
                ItemPrice = decimal.Parse(rec.Rows[0]["Item_Price"].ToString());
                QtyCnt = decimal.Parse(rec.Rows[0]["QtyinUnite"].ToString());

                Sql = "Select Qty from QQty where Item_ID=" + Item_ID.ToString();
                cmd = new SqlCommand(Sql, con);
                try
                {
                    ItemQty = decimal.Parse(cmd.ExecuteScalar().ToString());
                    decimal Qty = 0;
                    decimal x = 0;
                    // Runs the same newest-first walk as the overloads above, stopping at the row
                    // that uses up the stock on hand.
                    for (int i = 0; i < rec.Rows.Count; i++)
                    {
                        decimal ItemQtyinUnite = decimal.Parse(rec.Rows[i]["Item_Qty"].ToString()) * decimal.Parse(rec.Rows[i]["QtyinUnite"].ToString());
                        decimal ItemPriceinUnite = QtyCnt * ItemQtyinUnite == 0 ? 0 : decimal.Parse(rec.Rows[i]["Item_Price"].ToString()) / (QtyCnt * ItemQtyinUnite);

                        decimal Item_Price = 0;
                        decimal QtyinUnite = 0;



                        decimal.TryParse(rec.Rows[i]["Item_Price"].ToString(), out Item_Price);
                        decimal.TryParse(rec.Rows[i]["QtyinUnite"].ToString(), out QtyinUnite);

                        ItemQty = ItemQty - ItemQtyinUnite;
                        if (ItemQty > 0)
                        {
                            x = x + (Item_Price / QtyinUnite * ItemQtyinUnite);
                            Qty = Qty + ItemQtyinUnite;
                            continue;
                        }
                        if (ItemQty == decimal.Zero)
                        {
                            x = x + (Item_Price / QtyinUnite * ItemQtyinUnite);
                            Qty = Qty + ItemQtyinUnite;
                            break;
                        }
                        if (ItemQty < 0)
                        {
                            x = x + (Item_Price / QtyinUnite * (ItemQty + ItemQtyinUnite));
                            Qty = Qty + ItemQty + ItemQtyinUnite;
                            break;
                        }
                    }
                    // When the walk produced no value or no units, both columns fall back to the
                    // newest row's unit price. Example: a newest row with Item_Price 60 and
                    // QtyinUnite 12, and nothing on hand, gives ItemBPrice = ItemLastCost = 5. A
                    // division error here is logged by the inner catch.
                    if (!(x == decimal.Zero || Qty == decimal.Zero))
                        Sql = string.Format("update ItemsTable set ItemBPrice={0},ItemLastCost={1} where ID = {2}", Math.Round((x / Qty), 2), Math.Round(ItemPrice / QtyCnt, 2), Item_ID);
                    else
                        Sql = string.Format("update ItemsTable set ItemBPrice={0},ItemLastCost={1} where ID = {2}", Math.Round(ItemPrice / QtyCnt, 2), Math.Round(ItemPrice / QtyCnt, 2), Item_ID);
                    cmd = new SqlCommand(Sql, con);
                    cmd.ExecuteNonQuery();
                }
                catch(Exception e)
                {
                    ErrorLog.ErrLog(e.ToString());
                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// Opens the shared connection for calls that do not connect themselves, such as the
        /// three-argument Update_Balance_Price; pair it with OnedisConnect.
        /// </summary>
        public void OneConnect()
        {
            Connect();
        }
        public void OnedisConnect()
        {
            disConnect();
        }


        #region Pricelist
        /// <summary>
        /// Returns the whole item price list. Profit is selected as a constant 0, and nothing here
        /// computes it.
        /// </summary>
        public DataTable ItemPriceList()
        {
            Connect();
            string Sql = string.Format("Select ID,ItemCode,ItemDescription,QtyinUnite,ItemBPrice,ItemLastCost,SalesPrice,0 as Profit from ItemsTable");


            cmd = new SqlCommand(Sql, con);
            DataTable rec = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(rec);
            }
            catch 
            {
                
            }

            finally
            {

                disConnect();

            }

            return rec;


        }
        /// <summary>
        /// The inner join with QQty on itemcode leaves out items that have no QQty row or a Qty of
        /// zero or less.
        /// </summary>
        public DataTable ItemPriceListWithQty()
        {
            Connect();
            string Sql = string.Format("Select ID,i.ItemCode,i.ItemDescription,i.QtyinUnite,i.ItemBPrice,i.ItemLastCost,i.SalesPrice,Qty,0 As Profit  from ItemsTable i, QQty Q where i.itemcode = q.itemcode and Qty > 0");


            cmd = new SqlCommand(Sql, con);
            DataTable rec = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(rec);
            }
            catch
            {

            }

            finally
            {

                disConnect();

            }

            return rec;


        }
        /// <summary>
        /// Returns the price list for one supplier, with the same columns as the parameterless
        /// version.
        /// </summary>
        public DataTable ItemPriceList(int Sup_ID)
        {
            Connect();
            string Sql = string.Format("Select ID,ItemCode,ItemDescription,QtyinUnite,ItemBPrice,ItemLastCost,SalesPrice,0 as Profit  from ItemsTable where Sup_ID = {0}", Sup_ID);


            cmd = new SqlCommand(Sql, con);
            DataTable rec = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(rec);
            }
            catch
            {

            }

            finally
            {

                disConnect();

            }

            return rec;


        }

        /// <summary>
        /// Returns the items that appear on the operation-1 transaction with the given year and
        /// number. The subquery is compared with =, so if several transactions match, SQL Server
        /// raises an error, which is logged and leaves an empty table.
        /// </summary>
        public DataTable InvPriceList(int year, int InvNo)
        {
            Connect();
            string Sql = string.Format("Select ID,ItemCode,ItemDescription,QtyinUnite,ItemBPrice,ItemLastCost,SalesPrice,0 As Profit  from ItemsTable where ID in (select Item_ID from TransactionsDetailsTable where Transaction_ID = (select Transaction_ID from TransactionsTable where Operation_ID = 1 and issyear = {0} and  Transaction_No = {1}))", year, InvNo);




            cmd = new SqlCommand(Sql, con);
            DataTable rec = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(rec);
            }
            catch (SqlException ex)
            {

                ErrorLog.ErrLog(ex.ToString());
            }

            finally
            {

                disConnect();

            }

            return rec;


        }
        /// <summary>
        /// Works like ItemPriceListWithQty, restricted to one Sup_ID.
        /// </summary>
        public DataTable ItemPriceListWithQty(int Sup_ID)
        {
            Connect();
            string Sql = string.Format("Select ID,i.ItemCode,i.ItemDescription,i.QtyinUnite,i.ItemBPrice,i.ItemLastCost,i.SalesPrice,Qty,0 As Profit  from ItemsTable i, QQty Q where i.itemcode = q.itemcode and Qty > 0 and i.Sup_ID = {0} ", Sup_ID);


            cmd = new SqlCommand(Sql, con);
            DataTable rec = new DataTable();
            adapt = new SqlDataAdapter(cmd);


            try
            {
                adapt.Fill(rec);
            }
            catch
            {

            }

            finally
            {

                disConnect();

            }

            return rec;


        }

        #endregion
    }
}
