/*
 * Moves transaction detail lines (TransactionDT) between the entity and SQL Server, using a local
 * connection (cSingletone.db) and a remote one (cSingletone.RemoteDB). Writes go through the
 * stored procedure PTransactionsDetails, passing the line's fields as named parameters and reading
 * back an integer return value; deletes and isSent updates are SQL text with the values formatted
 * in. Reads are mapped by three row readers: getList for the CouldTransactionDetailsQ view,
 * getFullList for the TransactionDTQ view, and getObject for TransactionsDetailsTable rows. Each
 * reader finishes with ReadVATSnapshot. NotSentList and MarkAsSent work on the local isSent flag,
 * while NotLoadedList and MarkAsLoaded work on the remote one.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Entity;

namespace DAL
{
    public class TransactionsDT
    {
        /// <summary>
        /// Built when the instance is created and bound to the local database. Send, NotLoadedList,
        /// MarkAsLoaded and getRemoteByHeader declare a local variable with the same name that
        /// hides this field, so their calls go to RemoteDB instead.
        /// </summary>
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        public Int32 Save(Entity.TransactionDT dt)
        {
            // Sends the full field set, unlike Send and Load. The unnamed ReturnValue parameter
            // must stay last, because after the call the method reads param[param.Count - 1]; a
            // parameter added after it would be parsed instead. The five VAT snapshot parameters
            // have explicit SQL types and sizes, and a null value on the entity is sent as
            // DBNull.Value.
            List<SqlParameter> param = new List<SqlParameter>{
                new SqlParameter("ID",dt.ID),
				new SqlParameter("Transaction_ID",dt.Transaction_ID),
				new SqlParameter("Operation_ID",dt.Operation_ID),
				new SqlParameter("INVNO",dt.INVNO),
				new SqlParameter("INVLN",dt.INVLN),
				new SqlParameter("Item_ID",dt.Item_ID),
				new SqlParameter("Item_Code",dt.Item_Code),
				new SqlParameter("Unit_Qty",dt.Unit_Qty),
				new SqlParameter("Item_qty",dt.Item_qty),
				new SqlParameter("Item_Price",dt.Item_Price),
				new SqlParameter("Item_Cost",dt.Item_Cost),
				new SqlParameter("Item_Note",dt.Item_Note),
				new SqlParameter("VAT",dt.VAT),
				new SqlParameter("Item_Discount",dt.Item_Discount),
                new SqlParameter("bonus",dt.bonus),
                new SqlParameter("Expired",dt.Expired),
                new SqlParameter("ISSYEAR",dt.ISSYEAR),
                new SqlParameter("ISSDAT",dt.ISSDAT),
                new SqlParameter("ITMNAME",dt.ItemDescription),
                new SqlParameter("UNTNAME",dt.UnitName),
                new SqlParameter("MinSalesPrice",dt.Item_Min_Price),
                      new SqlParameter("WH_NO",dt.WH_NO)
                     , new SqlParameter("WH_DESC",dt.WH_DESC),
                       new SqlParameter("TAX1",dt.TAX1),
                       new SqlParameter("TAX1LIN",dt.TAX1LIN),
                         new SqlParameter("Item_SN",dt.Item_SN),
                       new SqlParameter("Item_BN",dt.Item_BN),
 new SqlParameter("RegisterNO",dt.RegisterNO),
                                new SqlParameter("S_Date",dt.S_Date),
                                  new SqlParameter("E_Date",dt.E_Date),
 new SqlParameter("item_Group",dt.Item_Group),
 new SqlParameter("VATCategoryCode", System.Data.SqlDbType.Char, 1){
     Value = (object)dt.VATCategoryCode ?? DBNull.Value },
 new SqlParameter("VATReasonCode", System.Data.SqlDbType.NVarChar, 30){
     Value = (object)dt.VATReasonCode ?? DBNull.Value },
 new SqlParameter("VATReasonAr", System.Data.SqlDbType.NVarChar, 500){
     Value = (object)dt.VATReasonAr ?? DBNull.Value },
 new SqlParameter("VATReasonEn", System.Data.SqlDbType.NVarChar, 500){
     Value = (object)dt.VATReasonEn ?? DBNull.Value },
 new SqlParameter("VATProfileID", System.Data.SqlDbType.Int){
     Value = (object)dt.VATProfileID ?? DBNull.Value},
                 new SqlParameter { Direction = System.Data.ParameterDirection.ReturnValue }};

            helper.executeProcedure("PTransactionsDetails", param);
            // A null or empty return value gives 0; otherwise the text is parsed, so a returned 57
            // yields 57. Int32.Parse throws if the text is not an integer.
            if (param[param.Count - 1].Value != null && param[param.Count - 1].Value.ToString() != "")
                return Int32.Parse(param[param.Count - 1].Value.ToString());
            else return 0;
        }

        /// <summary>Read the VAT-on-document snapshot columns off a data row
        /// onto a TransactionDT. Columns that do not exist (older query shapes)
        /// or are NULL leave the existing values untouched.</summary>
        private static void ReadVATSnapshot(System.Data.DataRow row, TransactionDT item)
        {
            // Returns without doing anything when either argument is null. Each column is checked
            // with Contains before the indexer is used, because the indexer throws on an unknown
            // column name.
            if (row == null || item == null) return;
            if (row.Table.Columns.Contains("VATProfileID") && row["VATProfileID"] != DBNull.Value)
                item.VATProfileID = Convert.ToInt32(row["VATProfileID"]);
            if (row.Table.Columns.Contains("VATCategoryCode") && row["VATCategoryCode"] != DBNull.Value)
                item.VATCategoryCode = row["VATCategoryCode"].ToString();
            if (row.Table.Columns.Contains("VATReasonCode") && row["VATReasonCode"] != DBNull.Value)
                item.VATReasonCode = row["VATReasonCode"].ToString();
            if (row.Table.Columns.Contains("VATReasonAr") && row["VATReasonAr"] != DBNull.Value)
                item.VATReasonAr = row["VATReasonAr"].ToString();
            if (row.Table.Columns.Contains("VATReasonEn") && row["VATReasonEn"] != DBNull.Value)
                item.VATReasonEn = row["VATReasonEn"].ToString();
        }
        public Int32 Delete(Entity.TransactionDT dt)
        {
            // The row is matched by ID alone, and the method returns whatever executeCommand
            // returns.
            return helper.executeCommand(string.Format("delete from TransactionsDetailsTable where ID = {0}", dt.ID));
        }

        public Int32 Send(Entity.TransactionDT dt)
        {
            // This local helper hides the field, so this call runs against RemoteDB.
            DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.RemoteDB);
            // The expression dt.ID=0 sets the caller's entity ID to 0 and sends 0 as the ID. Only
            // the fields from Transaction_ID through Item_Note are passed, so VAT, tax, warehouse,
            // date and name fields are not sent.
            List<SqlParameter> param = new List<SqlParameter>{
                 new SqlParameter("ID",dt.ID=0),
				new SqlParameter("Transaction_ID",dt.Transaction_ID),
				new SqlParameter("Operation_ID",dt.Operation_ID),
				new SqlParameter("INVNO",dt.INVNO),
				new SqlParameter("INVLN",dt.INVLN),
				new SqlParameter("Item_ID",dt.Item_ID),
				new SqlParameter("Item_Code",dt.Item_Code),
				new SqlParameter("Unit_Qty",dt.Unit_Qty),
				new SqlParameter("Item_qty",dt.Item_qty),
				new SqlParameter("Item_Price",dt.Item_Price),
				new SqlParameter("Item_Cost",dt.Item_Cost),
				new SqlParameter("Item_Note",dt.Item_Note),
                 new SqlParameter { Direction = System.Data.ParameterDirection.ReturnValue }};

            helper.executeProcedure("PTransactionsDetails", param);
            // Same return-value handling as in Save: null or empty gives 0, and anything else is
            // parsed as an integer.
            if (param[param.Count - 1].Value != null && param[param.Count - 1].Value.ToString() != "")
                return Int32.Parse(param[param.Count - 1].Value.ToString());
            else return 0;
        }
        /// <summary>
        /// Uses the same procedure and the same reduced parameter set as Send, but runs on the
        /// local connection held in the field.
        /// </summary>
        public Int32 Load(Entity.TransactionDT dt)
        {
            // As in Send, the caller's dt.ID is reset to 0 before it is sent.
            List<SqlParameter> param = new List<SqlParameter>{
               
                 new SqlParameter("ID",dt.ID=0),
				new SqlParameter("Transaction_ID",dt.Transaction_ID),
				new SqlParameter("Operation_ID",dt.Operation_ID),
				new SqlParameter("INVNO",dt.INVNO),
				new SqlParameter("INVLN",dt.INVLN),
				new SqlParameter("Item_ID",dt.Item_ID),
				new SqlParameter("Item_Code",dt.Item_Code),
				new SqlParameter("Unit_Qty",dt.Unit_Qty),
				new SqlParameter("Item_qty",dt.Item_qty),
				new SqlParameter("Item_Price",dt.Item_Price),
				new SqlParameter("Item_Cost",dt.Item_Cost),
				new SqlParameter("Item_Note",dt.Item_Note),
                 new SqlParameter { Direction = System.Data.ParameterDirection.ReturnValue }};
            helper.executeProcedure("PTransactionsDetails", param);
            if (param[param.Count - 1].Value != null && param[param.Count - 1].Value.ToString() != "")
                return Int32.Parse(param[param.Count - 1].Value.ToString());
            else return 0;
        }

        /// <summary>
        /// The line is identified by Operation_ID, INVNO and INVLN rather than by ID, so every
        /// local row with that triple gets the new isSent value. The result of executeScalar is
        /// discarded.
        /// </summary>
        public void MarkAsSent(Entity.TransactionDT dt)
        {
            string sql = string.Format(@"update TransactionsDetailsTable set isSent = {0} where Operation_ID = {1} and INVNO = {2} and INVLN = {3}"
                , dt.isSent, dt.Operation_ID, dt.INVNO, dt.INVLN);
            helper.executeScalar(sql);
        }
        /// <summary>
        /// Converts CouldTransactionDetailsQ rows into entities. The table must contain every
        /// column named below, including Item_Total, because the DataRow indexer throws on an
        /// unknown column name. An empty table gives an empty list.
        /// </summary>
        public List<Entity.TransactionDT> getList(System.Data.DataTable dt)
        {
            List<Entity.TransactionDT> _dt = new List<Entity.TransactionDT>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Entity.TransactionDT obj = new Entity.TransactionDT();

                // A NULL cell comes back as DBNull.Value, whose ToString() is "", so Int32.Parse
                // throws on it. These integer key columns must therefore be non-null.
                obj.ID = Int32.Parse(dt.Rows[i]["ID"].ToString());
                obj.Transaction_ID = Int32.Parse(dt.Rows[i]["Transaction_ID"].ToString());
                obj.Operation_ID = Int32.Parse(dt.Rows[i]["Operation_ID"].ToString());
                obj.INVNO = Int32.Parse(dt.Rows[i]["INVNO"].ToString());
                obj.INVLN = Int32.Parse(dt.Rows[i]["INVLN"].ToString());
                obj.Item_ID = Int32.Parse(dt.Rows[i]["Item_ID"].ToString());
                obj.Item_Code = dt.Rows[i]["Item_Code"].ToString();
                obj.Item_Note = dt.Rows[i]["Item_Note"].ToString();
                // The ?. only guards against a null reference; a NULL cell is DBNull and turns
                // into "", which takes the Decimal.Zero branch. A value of "12.5" is parsed to
                // 12.5.
                if(dt.Rows[i]["Item_Cost"]?.ToString() != "")
                    obj.Item_Cost =  Decimal.Parse(dt.Rows[i]["Item_Cost"].ToString());
                else
                    obj.Item_Cost = Decimal.Zero;
                if(dt.Rows[i]["Item_Discount"]?.ToString() != "")
                    obj.Item_Discount = Decimal.Parse(dt.Rows[i]["Item_Discount"].ToString());
                else
                    obj.Item_Discount = Decimal.Zero;
                if(dt.Rows[i]["Item_Price"]?.ToString() != "")
                    obj.Item_Price = Decimal.Parse(dt.Rows[i]["Item_Price"].ToString());
                else
                    obj.Item_Price = Decimal.Zero;
                if(dt.Rows[i]["Item_Total"]?.ToString() != "")
                    obj.Item_Total = Decimal.Parse(dt.Rows[i]["Item_Total"].ToString());
                else
                    obj.Item_Total = Decimal.Zero;
                // Item_qty and Unit_Qty have no empty check, so a NULL in either throws
                // FormatException and stops the whole list.
                obj.Item_qty = Decimal.Parse(dt.Rows[i]["Item_qty"].ToString());
                // Unit_Qty is a decimal, as getObject reads it, so a stored value such as 2.5 loads.
                obj.Unit_Qty = Decimal.Parse(dt.Rows[i]["Unit_Qty"].ToString());

                // A NULL isSent reads as 0, which matches the "isSent is null or isSent = 0"
                // filter used by NotSentList.
                if(dt.Rows[i]["isSent"]?.ToString() != "")
                    obj.isSent = Int32.Parse(dt.Rows[i]["isSent"].ToString());
                else
                    obj.isSent = 0;
                // The empty catch also absorbs a missing Cloud_ID column or a value that is not an
                // integer. In those cases Cloud_ID keeps the value the new entity started with.
                try
                {
                    if (dt.Rows[i]["Cloud_ID"] != null && dt.Rows[i]["Cloud_ID"].ToString() != "")
                    {
                        obj.Cloud_ID = Int32.Parse(dt.Rows[i]["Cloud_ID"].ToString());
                    }
                    else
                    {
                        obj.Cloud_ID = 0;
                    }
                }
                catch
                {
                }
                // Any failure here, including NULL (parsed from ""), results in a bonus of 0.
                try
                {
                    obj.bonus = Decimal.Parse(dt.Rows[i]["bonus"].ToString());
                }
                catch (Exception ex)
                {
                    obj.bonus = 0;
                }
                // Called last so that the VAT snapshot fields come from the row only when the
                // columns exist and are not NULL.
                ReadVATSnapshot(dt.Rows[i], obj);
   

                _dt.Add(obj);

            }
            return _dt;
        }

        /// <summary>
        /// Reads TransactionDTQ rows, which carry item and unit names in both languages, tax, VAT
        /// and date columns on top of the columns getList reads. Each of those columns must exist,
        /// or the indexer throws.
        /// </summary>
        public List<Entity.TransactionDT> getFullList(System.Data.DataTable dt)
        {
            List<Entity.TransactionDT> _dt = new List<Entity.TransactionDT>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Entity.TransactionDT obj = new Entity.TransactionDT();

                obj.ID = Int32.Parse(dt.Rows[i]["ID"].ToString());
                obj.Transaction_ID = Int32.Parse(dt.Rows[i]["Transaction_ID"].ToString());
                obj.Operation_ID = Int32.Parse(dt.Rows[i]["Operation_ID"].ToString());
                obj.INVNO = Int32.Parse(dt.Rows[i]["INVNO"].ToString());
                obj.INVLN = Int32.Parse(dt.Rows[i]["INVLN"].ToString());
                obj.Item_ID = Int32.Parse(dt.Rows[i]["Item_ID"].ToString());
                obj.Item_Code = dt.Rows[i]["Item_Code"].ToString();
                obj.Item_Note = dt.Rows[i]["Item_Note"].ToString();;
                // Name columns that are NULL become "" rather than null.
                obj.ItemDescription = dt.Rows[i]["ItemDescription"].ToString();
                obj.ItemDescription_En = dt.Rows[i]["ItemDescription_En"].ToString();
                obj.UnitName = dt.Rows[i]["UnitName"].ToString();
                obj.En_UnitName = dt.Rows[i]["En_UnitName"].ToString();
                if(dt.Rows[i]["Item_Cost"]?.ToString() != "")
                    obj.Item_Cost = Decimal.Parse(dt.Rows[i]["Item_Cost"].ToString());
                else
                    obj.Item_Cost = Decimal.Zero;
                if(dt.Rows[i]["Item_Discount"]?.ToString() != "")
                    obj.Item_Discount = Decimal.Parse(dt.Rows[i]["Item_Discount"].ToString());
                else
                    obj.Item_Discount = Decimal.Zero;
                if(dt.Rows[i]["Item_Price"]?.ToString() != "")
                    obj.Item_Price = Decimal.Parse(dt.Rows[i]["Item_Price"].ToString());
                else
                    obj.Item_Price = Decimal.Zero;
                if(dt.Rows[i]["Item_Total"]?.ToString() != "")
                    obj.Item_Total = Decimal.Parse(dt.Rows[i]["Item_Total"].ToString());
                else
                    obj.Item_Total = Decimal.Zero;
                obj.Item_qty = Decimal.Parse(dt.Rows[i]["Item_qty"].ToString());
                obj.Unit_Qty = Decimal.Parse(dt.Rows[i]["Unit_Qty"].ToString());
                if(dt.Rows[i]["isSent"]?.ToString() != "")
                    obj.isSent = Int32.Parse(dt.Rows[i]["isSent"].ToString());
                else
                    obj.isSent = 0;
                try
                {
                    if (dt.Rows[i]["Cloud_ID"] != null && dt.Rows[i]["Cloud_ID"].ToString() != "")
                    {
                        obj.Cloud_ID = Int32.Parse(dt.Rows[i]["Cloud_ID"].ToString());
                    }
                    else
                    {
                        obj.Cloud_ID = 0;
                    }
                }
                catch
                {
                }
                // TAX1 and TAX1LIN are parsed after price and discount because the VAT amount
                // below depends on all three.
                if (dt.Rows[i]["TAX1"]?.ToString() != "")
                    obj.TAX1 = Decimal.Parse(dt.Rows[i]["TAX1"].ToString());
                else
                    obj.TAX1 = Decimal.Zero;
                if (dt.Rows[i]["TAX1LIN"]?.ToString() != "")
                    obj.TAX1LIN = Decimal.Parse(dt.Rows[i]["TAX1LIN"].ToString());
                else
                    obj.TAX1LIN = Decimal.Zero;
                // VATAMT is computed from the unit price, not from Item_Total. For example, price
                // 100, discount 10, TAX1LIN 5 and VAT 15 give (90 + 5) * 15 / 100 = 14.25. If the
                // text does not parse, TryParse leaves _VAT at 0, so the amount is also 0.
                if (dt.Rows[i]["VAT"] != null && dt.Rows[i]["VAT"].ToString() != "")
                {
                    decimal _VAT = 0;
                    decimal.TryParse(dt.Rows[i]["VAT"].ToString(), out _VAT);
                    obj.VAT = _VAT;
                    obj.VATAMT = ((obj.Item_Price - obj.Item_Discount)+obj.TAX1LIN) * _VAT / 100;
                }
                else
                {
                    obj.VAT = 0;
                    obj.VATAMT = 0;
                }
                // Any failure here, including NULL, results in a bonus of 0.
                try
                {
                    obj.bonus = Decimal.Parse(dt.Rows[i]["bonus"].ToString());
                }
                catch (Exception ex)
                {
                    obj.bonus = 0;
                }
                // Called after the VAT amount is computed. It sets only the snapshot fields, so
                // VAT and VATAMT are left as computed here.
                ReadVATSnapshot(dt.Rows[i], obj);

                if (dt.Rows[i]["Item_Note"] != null && dt.Rows[i]["Item_Note"].ToString() != "")
                {
                    obj.Item_Note = dt.Rows[i]["Item_Note"].ToString();
                }

                // S_Date and E_Date share one try block, so a failing S_Date cast also skips
                // E_Date. The (DateTime) cast throws InvalidCastException if the column is not a
                // date type, and the catch swallows it. A NULL date leaves the field at its
                // initial value.
                try
                {
                    if (dt.Rows[i]["S_Date"] != null && dt.Rows[i]["S_Date"].ToString()!="")
                    {
                        object _d = dt.Rows[i]["S_Date"];
                        if (_d != null && !_d.Equals(DBNull.Value))
                            obj.S_Date = (DateTime) _d;
                        else
                            obj.S_Date = DateTime.Now;
                    }
                
                    if (dt.Rows[i]["E_Date"] != null && dt.Rows[i]["E_Date"].ToString() != "")
                    {
                        object _d = dt.Rows[i]["E_Date"];
                        if (_d != null && !_d.Equals(DBNull.Value))
                            obj.E_Date = (DateTime) _d;
                        else
                            obj.E_Date = DateTime.Now;
                    }
                
                }
                catch
                {
                }

                // TryParse turns a NULL or non-numeric group into 0. A missing item_Group column
                // still throws, because the indexer runs outside any try block.
                int _Item_Group = 0;
                int.TryParse(dt.Rows[i]["item_Group"].ToString(), out _Item_Group);
                obj.Item_Group = _Item_Group;
                

                _dt.Add(obj);

            }
            return _dt;
        }
        /// <summary>
        /// Returns local lines whose isSent is NULL or 0, mapped through getList, so the view must
        /// supply Item_Total and Cloud_ID-style columns.
        /// </summary>
        public List<Entity.TransactionDT> NotSentList()
        {
            string _Command = @"select * from CouldTransactionDetailsQ where  isSent is null or isSent = 0";
            return getList(helper.executeQuery(_Command));
        }
   
        /// <summary>
        /// Runs the same query as NotSentList, but against the remote database.
        /// </summary>
        public List<Entity.TransactionDT> NotLoadedList()
        {

            DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.RemoteDB);
            string _Command = @"select * from CouldTransactionDetailsQ where  isSent is null or isSent = 0";
            return getList(helper.executeQuery(_Command));
        }
        /// <summary>
        /// Same composite-key update as MarkAsSent, applied to the remote table.
        /// </summary>
        public void MarkAsLoaded(Entity.TransactionDT dt)
        {
            DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.RemoteDB);
            string sql = string.Format(@"update TransactionsDetailsTable set isSent = {0} where Operation_ID = {1} and INVNO = {2} and INVLN = {3}"
                , dt.isSent, dt.Operation_ID, dt.INVNO, dt.INVLN);
            helper.executeScalar(sql);
        }

        /// <summary>
        /// Returns every local TransactionDTQ line for the header's Transaction_ID, with names and
        /// VAT amounts filled in by getFullList.
        /// </summary>
        public List<Entity.TransactionDT> getByHeader(Entity.TransactionsHD hd)
        {

            string _Command = @"select * from TransactionDTQ where Transaction_ID = {0}";
            _Command = string.Format(_Command, hd.Transaction_ID);
            return getFullList(helper.executeQuery(_Command));
        }
        /// <summary>
        /// Same query and mapping as getByHeader, run on RemoteDB.
        /// </summary>
        public List<Entity.TransactionDT> getRemoteByHeader(Entity.TransactionsHD hd)
        {
            DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.RemoteDB);
            string _Command = @"select * from TransactionDTQ where Transaction_ID = {0}";
            _Command = string.Format(_Command, hd.Transaction_ID);
            return getFullList(helper.executeQuery(_Command));
        }
        /// <summary>
        /// Reads the base table directly and maps each row with getObject, so Item_Total is
        /// computed rather than read.
        /// </summary>
        public List<Entity.TransactionDT> getTransactionDetails(int Transaction_ID)
        {
            string _Command = @"select * from TransactionsDetailsTable where  Transaction_ID = {0}";
            System.Data.DataTable dt = helper.executeQuery(string.Format(_Command, Transaction_ID));
            List<Entity.TransactionDT> list = new List<TransactionDT>();
            foreach (System.Data.DataRow row in dt.Rows)
            {
                list.Add(getObject(row));
            }
            return list;
        }
        /// <summary>
        /// Adds Operation_ID (passed as movmnt) to the filter, so only that operation's lines for
        /// the transaction are returned.
        /// </summary>
        public List<Entity.TransactionDT> getTransactionDetails(int Transaction_ID, int movmnt)
        {
            string _Command = @"select * from TransactionsDetailsTable where  Transaction_ID = {0} and Operation_ID = {1}";
            System.Data.DataTable dt = helper.executeQuery(string.Format(_Command, Transaction_ID, movmnt));
            List<Entity.TransactionDT> list = new List<TransactionDT>();
            foreach (System.Data.DataRow row in dt.Rows)
            {
                list.Add(getObject(row));
            }
            return list;
        }
        /// <summary>
        /// Removes all lines for the Transaction_ID and Operation_ID pair, and ignores the result
        /// of executeCommand.
        /// </summary>
        public void delete(int Transaction_ID, int movmnt)
        {
            string _Command = @"delete from TransactionsDetailsTable where  Transaction_ID = {0} and Operation_ID = {1}";
            helper.executeCommand(string.Format(_Command, Transaction_ID, movmnt));
        }
        /// <summary>
        /// Finds lines by operation, invoice number and issue year instead of by Transaction_ID.
        /// </summary>
        public List<Entity.TransactionDT> getTransactionDetails(int Operation_ID, int INVNO, int ISSYEAR)
        {
            string _Command = @"select * from TransactionsDetailsTable where  Operation_ID = {0} and INVNO= {1} and ISSYEAR = {2}";
            System.Data.DataTable dt = helper.executeQuery(string.Format(_Command, Operation_ID, INVNO, ISSYEAR));
            List<Entity.TransactionDT> list = new List<TransactionDT>();
            foreach (System.Data.DataRow row in dt.Rows)
            {
                list.Add(getObject(row));
            }
            return list;
        }

        /// <summary>
        /// Maps a TransactionsDetailsTable row using the column names that Save sends (ITMNAME,
        /// UNTNAME, MinSalesPrice). It does not read isSent or Cloud_ID. Key and quantity columns
        /// use Parse and throw on NULL; most other numbers use TryParse and fall back to 0.
        /// </summary>
        Entity.TransactionDT getObject(System.Data.DataRow x)
        {
            Entity.TransactionDT obj = new Entity.TransactionDT();
            obj.ID = Int32.Parse(x["ID"].ToString());
            obj.Transaction_ID = Int32.Parse(x["Transaction_ID"].ToString());
            obj.Item_ID = Int32.Parse(x["Item_ID"].ToString());
            obj.Item_Code = x["Item_Code"].ToString();
            obj.Unit_Qty = Decimal.Parse(x["Unit_Qty"].ToString());
            obj.Item_qty = Decimal.Parse(x["Item_qty"].ToString());
            obj.Item_Price = Decimal.Parse(x["Item_Price"].ToString());
            // TryParse sets the out value to 0 on failure, so a NULL or unparseable minimum price
            // reads as 0.
            decimal minItmPrice = 0;
            Decimal.TryParse(x["MinSalesPrice"].ToString(), out minItmPrice);
            obj.Item_Min_Price = minItmPrice;
            obj.INVNO = Int32.Parse(x["INVNO"].ToString());
            obj.INVLN = Int32.Parse(x["INVLN"].ToString());
            obj.Item_Note = x["Item_Note"].ToString();
            obj.Operation_ID = Int32.Parse(x["Operation_ID"].ToString());
            // The table has a single name column, so ItemDescription and ItemDescription_En both
            // receive ITMNAME.
            obj.ItemDescription = x["ITMNAME"].ToString();
            obj.ItemDescription_En = x["ITMNAME"].ToString();
            obj.UnitName = x["UNTNAME"].ToString();
            decimal _Item_Cost = 0;
            Decimal.TryParse(x["Item_Cost"].ToString(), out _Item_Cost);
            obj.Item_Cost = _Item_Cost;
            
            // Item_Total is derived rather than read: quantity 3 at price 12.50 gives 37.50.
            // Discount and VAT are not included.
            obj.Item_Total = obj.Item_qty * obj.Item_Price;
            
            decimal _Item_Discount = 0;
            Decimal.TryParse(x["Item_Discount"].ToString(), out _Item_Discount);
            obj.Item_Discount = _Item_Discount;

            decimal _VAT  = 0;
            Decimal.TryParse(x["VAT"].ToString(), out _VAT);
            obj.VAT = _VAT;

            decimal _TAX1 = 0;
            Decimal.TryParse(x["TAX1"].ToString(), out _TAX1);
            obj.TAX1 = _TAX1;

            decimal _TAX1LIN = 0;
            Decimal.TryParse(x["TAX1LIN"].ToString(), out _TAX1LIN);
            obj.TAX1LIN = _TAX1LIN;

            // Uses the same formula as getFullList, but VATAMT is assigned only when VAT is
            // positive; otherwise it keeps the entity's initial value.
            if (_VAT > 0)
            {
                obj.VATAMT = ((obj.Item_Price - obj.Item_Discount)+obj.TAX1LIN) * _VAT / 100;
            }

            try
            {
                obj.bonus = Decimal.Parse(x["bonus"].ToString());
            }
            catch (Exception ex)
            {
                obj.bonus = 0;
            }

            // A NULL or non-integer Expired value reads as 0.
            try
            {
                obj.Expired = Int32.Parse(x["Expired"].ToString());
            }
            catch (Exception e)
            {
                obj.Expired = 0;
            }


            // int.TryParse sets its out value to 0 on failure, so both the issue date and the year
            // become 0 when they are NULL or not numeric.
            int _ISSDAT;
            int _ISSYEAR = 0;
            int.TryParse(x["ISSDAT"].ToString(), out _ISSDAT);
            int.TryParse(x["ISSYEAR"].ToString(), out _ISSYEAR);
            obj.ISSDAT = _ISSDAT;
            obj.ISSYEAR = _ISSYEAR;
            int WH_NO = 0;
            int.TryParse(x["WH_NO"].ToString(), out WH_NO);
            obj.WH_NO = WH_NO;
            obj.WH_DESC = x["WH_DESC"].ToString();
            // DateTime.TryParse sets the out value to DateTime.MinValue on failure, so a NULL date
            // reads as DateTime.MinValue rather than being left unset. The catch covers a missing
            // date column.
            try
            {
                DateTime _S_Date;
                DateTime _E_Date;
                DateTime.TryParse(x["S_Date"].ToString(), out _S_Date);
                DateTime.TryParse(x["E_Date"].ToString(), out _E_Date);
                obj.S_Date = _S_Date;
                obj.E_Date = _E_Date;
            }
            catch
            {
            }
            // Reads the column as Item_Group, where getFullList uses item_Group; a NULL or
            // non-numeric value becomes 0.
            int _Item_Group = 0;
            int.TryParse(x["Item_Group"].ToString(), out _Item_Group);
            obj.Item_Group = _Item_Group;
            // Called last, as in the other readers, so the VAT snapshot fields come from the row
            // only when present.
            ReadVATSnapshot(x, obj);
            return obj;
        }
    }
}
