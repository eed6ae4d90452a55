/*
 * Reads and writes accounts in AccountsTable through one SQL helper per instance, passing every
 * value as a parameter. getAccount and ListAccounts map rows with getObject. getParentInfo and
 * getNewNO look up a kind's main account through AccountsDescTable, giving the level, parent,
 * final account, state and next number a new account takes before FSave stores it. FSave picks
 * insert or update by Account_ID and returns the stored id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DAL.Accounting
{
    /// <summary>Accounts (AccountsTable).</summary>
    public class Accounts
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        /// <summary>The account with that id; an empty account (Account_ID 0) when there is none.</summary>
        public Entity.Accounting.cAccounts getAccount(int Account_ID)
        {
            DataTable dt = helper.executeQuery("select * from AccountsTable where Account_ID = @Account_ID", new SqlParameter("@Account_ID", Account_ID));
            // Only the first row is used; the empty object for an unknown id would be inserted as
            // new by FSave, which keys on Account_ID 0.
            return dt.Rows.Count == 0 ? new Entity.Accounting.cAccounts() : getObject(dt.Rows[0]);
        }

        /// <summary>The accounts of a kind (1 supplier, 2 customer), by number; the kind's main account is left out.</summary>
        public List<Entity.Accounting.cAccounts> ListAccounts(int Acc_Desc)
        {
            List<Entity.Accounting.cAccounts> lst = new List<Entity.Accounting.cAccounts>();
            // isMain = 0 leaves out every row flagged main for the kind; an unknown kind gives an
            // empty list.
            foreach (DataRow dr in helper.executeQuery("select * from AccountsTable where Acc_Desc = @Acc_Desc and isMain = 0 order by Account_Number", new SqlParameter("@Acc_Desc", Acc_Desc)).Rows)
                lst.Add(getObject(dr));
            return lst;
        }

        /// <summary>
        /// Where new accounts of a kind go: levelid (one below the kind's main account), parentid
        /// (that main account), finalaccount and account_state (the main account's). No rows when
        /// the kind has no main account.
        /// </summary>
        public DataTable getParentInfo(int Acc_Desc)
        {
            // The kind's Parent_Account_ID leads to its main account, and levelid + 1 places the
            // new account one level below it; an id that matches no account also gives no rows,
            // because of the inner join.
            return helper.executeQuery("select p.levelid + 1 as levelid, p.Account_ID as parentid, p.FinalAccount as finalaccount, p.Account_State as account_state from AccountsDescTable d join AccountsTable p on p.Account_ID = d.Parent_Account_ID where d.Acc_ID = @Acc_Desc",
                new SqlParameter("@Acc_Desc", Acc_Desc));
        }

        /// <summary>
        /// The next account number for a kind when numbers are automatic (ATOACCNO): one above the
        /// highest number under the kind's main account, or for the first one the main account's
        /// number widened to ACCNOLEN digits followed by 1 (1201, 6 digits: 120101). 0 when numbers
        /// are typed by hand or the kind has no main account.
        /// </summary>
        public int getNewNO(bool ATOACCNO, int ACCNOLEN, int Acc_Desc)
        {
            if (!ATOACCNO)
                return 0;
            // MaxNo looks only at direct children of the main account through parentid, so numbers
            // at deeper levels are not counted.
            DataTable dt = helper.executeQuery("select p.Account_Number, (select MAX(a.Account_Number) from AccountsTable a where a.parentid = p.Account_ID) as MaxNo from AccountsDescTable d join AccountsTable p on p.Account_ID = d.Parent_Account_ID where d.Acc_ID = @Acc_Desc",
                new SqlParameter("@Acc_Desc", Acc_Desc));
            if (dt.Rows.Count == 0)
                return 0;
            // With children present, the next number follows the highest: 120109 gives 120110.
            int max = cRow.Int(dt.Rows[0], "MaxNo");
            if (max > 0)
                return max + 1;
            int parent = cRow.Int(dt.Rows[0], "Account_Number");
            // This is the count of digits to append, at least one: main 12 with ACCNOLEN 6 appends
            // 4 (12 * 10000 + 1 = 120001); main 1201 with ACCNOLEN 3 still appends 1, giving
            // 12011.
            int digits = Math.Max(ACCNOLEN - parent.ToString().Length, 1);
            return parent * (int)Math.Pow(10, digits) + 1;
        }

        /// <summary>
        /// Inserts the account when Account_ID is 0, otherwise updates it. Returns the Account_ID,
        /// or 0 when nothing was stored.
        /// </summary>
        public int FSave(Entity.Accounting.cAccounts Acc)
        {
            // Every parameter is sent for both statements; the insert does not use @Account_ID.
            List<SqlParameter> ps = new List<SqlParameter>();
            ps.Add(new SqlParameter("@Account_ID", Acc.Account_ID));
            ps.Add(new SqlParameter("@Account_Number", Acc.Account_Number));
            // A null Account_Name becomes empty text; the other fields are passed as they are.
            ps.Add(new SqlParameter("@Account_Name", Acc.Account_Name ?? ""));
            ps.Add(new SqlParameter("@Account_Name_En", Acc.Account_Name_En));
            ps.Add(new SqlParameter("@Account_Note", Acc.Account_Note));
            ps.Add(new SqlParameter("@Address", Acc.Address));
            ps.Add(new SqlParameter("@Phone_Number", Acc.Phone_Number));
            ps.Add(new SqlParameter("@Mobile_Number", Acc.Mobile_Number));
            ps.Add(new SqlParameter("@Acc_Desc", Acc.Acc_Desc));
            ps.Add(new SqlParameter("@ISVAT", Acc.ISVAT));
            ps.Add(new SqlParameter("@VATNO", Acc.VATNO));
            ps.Add(new SqlParameter("@isMain", Acc.isMain));
            ps.Add(new SqlParameter("@CR_ALLOW", Acc.CR_ALLOW));
            ps.Add(new SqlParameter("@CR_LMT", Acc.CR_LMT));
            ps.Add(new SqlParameter("@DISCPER", Acc.DISCPER));
            ps.Add(new SqlParameter("@levelid", Acc.levelid));
            ps.Add(new SqlParameter("@parentid", Acc.parentid));
            ps.Add(new SqlParameter("@FinalAccount", Acc.FinalAccount));
            ps.Add(new SqlParameter("@Account_State", Acc.Account_State));
            ps.Add(new SqlParameter("@StreetName", Acc.StreetName));
            ps.Add(new SqlParameter("@BuildingNumber", Acc.BuildingNumber));
            ps.Add(new SqlParameter("@CitySubdivisionName", Acc.CitySubdivisionName));
            ps.Add(new SqlParameter("@PlotIdentification", Acc.PlotIdentification));
            ps.Add(new SqlParameter("@CityName", Acc.CityName));
            ps.Add(new SqlParameter("@PostalZone", Acc.PostalZone));
            ps.Add(new SqlParameter("@IdentificationCode", Acc.IdentificationCode));
            ps.Add(new SqlParameter("@GLN", Acc.GLN));
            // Both batches end with a select of ID. The insert returns SCOPE_IDENTITY, the
            // identity made in this batch, cast to int. The update reselects Account_ID, so an id
            // with no row gives no rows and FSave returns 0.
            string sql = Acc.Account_ID == 0
                ? "insert into AccountsTable (Account_Number, Account_Name, Account_Name_En, Account_Note, Address, Phone_Number, Mobile_Number, Acc_Desc, ISVAT, VATNO, isMain, CR_ALLOW, CR_LMT, DISCPER, levelid, parentid, FinalAccount, Account_State, StreetName, BuildingNumber, CitySubdivisionName, PlotIdentification, CityName, PostalZone, IdentificationCode, GLN) values (@Account_Number, @Account_Name, @Account_Name_En, @Account_Note, @Address, @Phone_Number, @Mobile_Number, @Acc_Desc, @ISVAT, @VATNO, @isMain, @CR_ALLOW, @CR_LMT, @DISCPER, @levelid, @parentid, @FinalAccount, @Account_State, @StreetName, @BuildingNumber, @CitySubdivisionName, @PlotIdentification, @CityName, @PostalZone, @IdentificationCode, @GLN); select CAST(SCOPE_IDENTITY() AS int) as ID"
                : "update AccountsTable set Account_Number = @Account_Number, Account_Name = @Account_Name, Account_Name_En = @Account_Name_En, Account_Note = @Account_Note, Address = @Address, Phone_Number = @Phone_Number, Mobile_Number = @Mobile_Number, Acc_Desc = @Acc_Desc, ISVAT = @ISVAT, VATNO = @VATNO, isMain = @isMain, CR_ALLOW = @CR_ALLOW, CR_LMT = @CR_LMT, DISCPER = @DISCPER, levelid = @levelid, parentid = @parentid, FinalAccount = @FinalAccount, Account_State = @Account_State, StreetName = @StreetName, BuildingNumber = @BuildingNumber, CitySubdivisionName = @CitySubdivisionName, PlotIdentification = @PlotIdentification, CityName = @CityName, PostalZone = @PostalZone, IdentificationCode = @IdentificationCode, GLN = @GLN where Account_ID = @Account_ID; select Account_ID as ID from AccountsTable where Account_ID = @Account_ID";
            DataTable dt = helper.executeQuery(sql, ps.ToArray());
            return dt.Rows.Count == 0 ? 0 : cRow.Int(dt.Rows[0], "ID");
        }

        /// <summary>NULL text comes back as "" (the account card trims every field).</summary>
        Entity.Accounting.cAccounts getObject(DataRow x)
        {
            // The column names here match the parameters FSave writes, so an account read here and
            // saved goes back field for field.
            return new Entity.Accounting.cAccounts
            {
                Account_ID = cRow.Int(x, "Account_ID"),
                Account_Number = cRow.Int(x, "Account_Number"),
                Account_Name = cRow.Str(x, "Account_Name"),
                Account_Name_En = cRow.Str(x, "Account_Name_En"),
                Account_Note = cRow.Str(x, "Account_Note"),
                Address = cRow.Str(x, "Address"),
                Phone_Number = cRow.Str(x, "Phone_Number"),
                Mobile_Number = cRow.Str(x, "Mobile_Number"),
                Acc_Desc = cRow.Int(x, "Acc_Desc"),
                ISVAT = cRow.Bool(x, "ISVAT"),
                VATNO = cRow.Str(x, "VATNO"),
                isMain = cRow.Bool(x, "isMain"),
                CR_ALLOW = cRow.Bool(x, "CR_ALLOW"),
                CR_LMT = cRow.Dec(x, "CR_LMT"),
                DISCPER = cRow.Dec(x, "DISCPER"),
                levelid = cRow.Int(x, "levelid"),
                parentid = cRow.Int(x, "parentid"),
                FinalAccount = cRow.Int(x, "FinalAccount"),
                Account_State = cRow.Str(x, "Account_State"),
                StreetName = cRow.Str(x, "StreetName"),
                BuildingNumber = cRow.Str(x, "BuildingNumber"),
                CitySubdivisionName = cRow.Str(x, "CitySubdivisionName"),
                PlotIdentification = cRow.Str(x, "PlotIdentification"),
                CityName = cRow.Str(x, "CityName"),
                PostalZone = cRow.Str(x, "PostalZone"),
                IdentificationCode = cRow.Str(x, "IdentificationCode"),
                GLN = cRow.Str(x, "GLN")
            };
        }
    }
}
