/*
 * Reads and maintains item groups in ItemsGroupsTable, where each group has an ItemGroupName and
 * an En_ItemGroupName. Where a Lang character is taken, 'A' selects ItemGroupName and 'E' selects
 * En_ItemGroupName. Every method calls the inherited Connect, builds its command in the shared cmd
 * field and calls disConnect in finally. A SqlException is written to ErrorLog and not rethrown,
 * so callers of the add, update and delete methods get no signal that the write failed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DBL;


namespace ZalveRix.DB
{
    class cItemGroup :cDB
    {
        
        /// <summary>
        /// Returns ID plus the name column for Lang. Any character other than 'A' or 'E' returns
        /// both name columns.
        /// </summary>
        public DataTable GetItemsGroups(char Lang)
        {
            Connect();
            string Sql = "";
            DataTable semester = new DataTable();

            switch (Lang)
            {
                case 'A':
                    Sql = @"Select ID,ItemGroupName from ItemsGroupsTable";
                    break;
                case 'E':
                    Sql = @"Select ID,En_ItemGroupName from ItemsGroupsTable";
                    break;
                default:
                    Sql = @"Select ID,ItemGroupName,En_ItemGroupName from ItemsGroupsTable";
                    break;
            }



            cmd = new SqlCommand(Sql, con);
            adapt = new SqlDataAdapter();
            adapt.SelectCommand = cmd;


            try
            {
                adapt.Fill(semester);
            }
            catch (SqlException ex)
            {

                ErrorLog.ErrLog(ex.ToString());
            }

            finally
            {

                disConnect();

            }
            return semester;


        }
        /// <summary>
        /// Returns one group's name in the chosen language. It returns an empty string when no row
        /// matches or the value is NULL, since DBNull converts to an empty string.
        /// </summary>
        public string getGroupName(int GroupID, char Lang)
        {
            Connect();
            string Sql = "";
            DataTable semester = new DataTable();

            // Any Lang other than 'A' or 'E' leaves Sql empty, so executing the command fails and
            // either catch leaves Group_Name as an empty string.
            switch (Lang)
            {
                case 'A':
                    Sql = @"Select ItemGroupName from ItemsGroupsTable where ID= " + GroupID.ToString();
                    break;
                case 'E':
                    Sql = @"Select En_ItemGroupName from ItemsGroupsTable where ID= " + GroupID.ToString();
                    break;
            }



            cmd = new SqlCommand(Sql, con);

            string Group_Name = "";
            try
            {
                // ExecuteScalar gives the first column of the first row, or null when there are no
                // rows.
                var GName = cmd.ExecuteScalar();
                if (GName != null)
                {
                    Group_Name = GName.ToString();
                }
                
            }
            catch (SqlException ex)
            {
                ErrorLog.ErrLog(ex.ToString());
            }
            catch (Exception)
            {
                Group_Name = "";
            }
            finally
            {

                disConnect();

            }
            return Group_Name;


        }

        /// <summary>
        /// Inserts a new group row; the database assigns the ID that the other methods use.
        /// </summary>
        public void AddNewGroup(string GroupName, string EnGroupName)
        {
            Connect();
            string Sql = "";
            DataTable semester = new DataTable();


            Sql = "insert into itemsGroupsTable (ItemGroupName,En_ItemGroupName) values (@GroupName,@EnGroupName)";




            cmd = new SqlCommand(Sql, con);
            // A null name is stored as an empty string, not as NULL.
            cmd.Parameters.AddWithValue("@GroupName", GroupName ?? "");
            cmd.Parameters.AddWithValue("@EnGroupName", EnGroupName ?? "");


            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {

                ErrorLog.ErrLog(ex.ToString());
            }

            finally
            {

                disConnect();

            }



        }

        /// <summary>
        /// Overwrites both names of the group with GroupID. Null names become empty strings, and an
        /// ID with no row updates nothing without error.
        /// </summary>
        public void UpdateGroup(int GroupID, string GroupName, string En_GroupName)
        {
            Connect();
            string Sql = "";
            DataTable semester = new DataTable();


            Sql = string.Format("update itemsGroupsTable set ItemGroupName = @GroupName ,  En_ItemGroupName = @EnGroupName  where ID={0}", GroupID);




            cmd = new SqlCommand(Sql, con);
            cmd.Parameters.AddWithValue("@GroupName", GroupName ?? "");
            cmd.Parameters.AddWithValue("@EnGroupName", En_GroupName ?? "");


            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {

                ErrorLog.ErrLog(ex.ToString());
            }

            finally
            {

                disConnect();

            }



        }
        /// <summary>
        /// Deletes the group row by ID; a failing delete is only logged.
        /// </summary>
        public void DeleteGroup(int GroupID)
        {
            Connect();
            string Sql = "";
            DataTable semester = new DataTable();


            Sql = string.Format("delete from itemsGroupsTable where  ID = {0}", GroupID);




            cmd = new SqlCommand(Sql, con);


            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {

                ErrorLog.ErrLog(ex.ToString());
            }

            finally
            {

                disConnect();

            }



        }
    }
}
