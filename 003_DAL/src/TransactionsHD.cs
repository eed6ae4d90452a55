using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DAL
{
    /// <summary>Invoice headers (TransactionsTable).</summary>
    public class TransactionsHD
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        /// <summary>
        /// The highest invoice number of a year, operation, book, company and invoice type, with the
        /// machine of that invoice; null when there is none.
        /// </summary>
        public Entity.MaxMin getMaxTrans(int ISSYEAR, int MOVMNT, int BOOK, int Company_No, char InvType)
        {
            DataTable dt = helper.executeQuery("select top (1) Transaction_No, Operation_ID, MCNO from TransactionsTable where issyear = @issyear and Operation_ID = @MOVMNT and Book_ID = @BOOK and Company_No = @Company_No and InvType = @InvType order by Transaction_No desc",
                new SqlParameter("@issyear", ISSYEAR), new SqlParameter("@MOVMNT", MOVMNT), new SqlParameter("@BOOK", BOOK),
                new SqlParameter("@Company_No", Company_No), new SqlParameter("@InvType", SqlDbType.Char, 1) { Value = InvType.ToString() });
            if (dt.Rows.Count == 0)
                return null;
            int mcno = 0;
            int.TryParse(dt.Rows[0]["MCNO"].ToString().Trim(), out mcno);
            return new Entity.MaxMin { Max = cRow.Int(dt.Rows[0], "Transaction_No"), MOVMNT = cRow.Int(dt.Rows[0], "Operation_ID"), MCNO = mcno };
        }

        /// <summary>
        /// The header with the key's year, operation, machine and number; null when there is none.
        /// The machine is compared as a number ("01" is machine 1).
        /// </summary>
        public Entity.TransactionsHD getByNumber(Entity.TransactionsHD key)
        {
            int mcno = 0;
            int.TryParse((key.MCNO ?? "").Trim(), out mcno);
            return First(helper.executeQuery("select * from TransactionsTable where issyear = @issyear and Operation_ID = @MOVMNT and TRY_CONVERT(int, MCNO) = @MCNO and Transaction_No = @INVNO",
                new SqlParameter("@issyear", key.issyear), new SqlParameter("@MOVMNT", key.Operation_ID),
                new SqlParameter("@MCNO", mcno), new SqlParameter("@INVNO", key.Transaction_No)));
        }

        /// <summary>
        /// Invoices of one machine between two dates (yyyymmdd) whose operation is in the comma list
        /// MOVMNTS ("7,3"), in date and number order. Never null.
        /// </summary>
        public List<Entity.TransactionsHD> ListSalesInvoice(int FDATE, int TDATE, int MCNO, string MOVMNTS)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            ps.Add(new SqlParameter("@FDATE", FDATE));
            ps.Add(new SqlParameter("@TDATE", TDATE));
            ps.Add(new SqlParameter("@MCNO", MCNO));
            string ops = cRow.InList(cRow.Ints(MOVMNTS), "op", ps);
            DataTable dt = helper.executeQuery("select * from TransactionsTable where Transaction_Dates between @FDATE and @TDATE and TRY_CONVERT(int, MCNO) = @MCNO and Operation_ID in (" + ops + ") order by Transaction_Dates, Operation_ID, Transaction_No", ps.ToArray());
            List<Entity.TransactionsHD> lst = new List<Entity.TransactionsHD>();
            foreach (DataRow dr in dt.Rows)
                lst.Add(getObject(dr));
            return lst;
        }

        /// <summary>The header of a year, operation, book and number; null when there is none.</summary>
        public Entity.TransactionsHD getHD(int ISSYEAR, int MOVMNT, int BOOK, int INVNO)
        {
            return First(helper.executeQuery("select * from TransactionsTable where issyear = @issyear and Operation_ID = @MOVMNT and Book_ID = @BOOK and Transaction_No = @INVNO",
                new SqlParameter("@issyear", ISSYEAR), new SqlParameter("@MOVMNT", MOVMNT),
                new SqlParameter("@BOOK", BOOK), new SqlParameter("@INVNO", INVNO)));
        }

        /// <summary>
        /// The header of a year, operation and number carrying the e-invoice UUID (any letter case);
        /// null when there is none or UUID is not a GUID.
        /// </summary>
        public Entity.TransactionsHD getHD(int ISSYEAR, int MOVMNT, string UUID, int INVNO)
        {
            Guid uuid;
            if (!Guid.TryParse(UUID, out uuid))
                return null;
            return First(helper.executeQuery("select * from TransactionsTable where issyear = @issyear and Operation_ID = @MOVMNT and Transaction_No = @INVNO and TRY_CONVERT(uniqueidentifier, UUID) = @UUID",
                new SqlParameter("@issyear", ISSYEAR), new SqlParameter("@MOVMNT", MOVMNT),
                new SqlParameter("@INVNO", INVNO), new SqlParameter("@UUID", uuid)));
        }

        Entity.TransactionsHD First(DataTable dt)
        {
            return dt.Rows.Count == 0 ? null : getObject(dt.Rows[0]);
        }

        /// <summary>NULL columns come back as 0, "" or false; MCNO is trimmed.</summary>
        Entity.TransactionsHD getObject(DataRow x)
        {
            return new Entity.TransactionsHD
            {
                Transaction_ID = cRow.Int(x, "Transaction_ID"),
                Operation_ID = cRow.Int(x, "Operation_ID"),
                Transaction_No = cRow.Int(x, "Transaction_No"),
                Transaction_Dates = cRow.Int(x, "Transaction_Dates"),
                issyear = cRow.Int(x, "issyear"),
                MCNO = cRow.Str(x, "MCNO").Trim(),
                Company_No = cRow.Int(x, "Company_No"),
                Book_ID = cRow.Int(x, "Book_ID"),
                Br_ID = cRow.Int(x, "Br_ID"),
                User_ID = cRow.Int(x, "User_ID"),
                Customer_ID = cRow.Int(x, "Customer_ID"),
                Dt_Account_ID = cRow.Int(x, "Dt_Account_ID"),
                Cr_Account_ID = cRow.Int(x, "Cr_Account_ID"),
                Transaction_Title = cRow.Str(x, "Transaction_Title"),
                Transaction_Total = cRow.Dec(x, "Transaction_Total"),
                Transaction_Discount = cRow.Dec(x, "Transaction_Discount"),
                Transaction_Amount = cRow.Dec(x, "Transaction_Amount"),
                VATLIN = cRow.Dec(x, "VATLIN"),
                VATAMT = cRow.Dec(x, "VATAMT"),
                TAX1 = cRow.Dec(x, "TAX1"),
                TAX1AMT = cRow.Dec(x, "TAX1AMT"),
                Cash_Amount = cRow.Dec(x, "Cash_Amount"),
                Card_Amount = cRow.Dec(x, "Card_Amount"),
                PAID = cRow.Dec(x, "PAID"),
                DISCTYPE = cRow.Chr(x, "DISCTYPE"),
                IsPosted = cRow.Bool(x, "IsPosted"),
                Tim = cRow.Str(x, "Tim"),
                Method_ID = cRow.Int(x, "Method_ID"),
                Ref_ID = cRow.Int(x, "Ref_ID"),
                SALCODE = cRow.Int(x, "SALCODE"),
                SALNAME = cRow.Str(x, "SALNAME"),
                shift = cRow.Int(x, "shift"),
                shiftDAY = cRow.Int(x, "shiftDAY"),
                CostCenterNo = cRow.Int(x, "CostCenterNo"),
                UUID = cRow.Str(x, "UUID"),
                ourref = cRow.Str(x, "ourref"),
                yorref = cRow.Str(x, "yorref"),
                InvType = cRow.Chr(x, "InvType")
            };
        }
    }
}
