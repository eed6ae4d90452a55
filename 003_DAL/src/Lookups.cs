/*
 * Reads lookup lists into entity objects: identification schemes, machines, cars, drivers and this
 * computer's registration. Each class builds its own cSQLHelper on cSingletone.db, and every call
 * opens and closes its own connection. The helper swallows errors, so a failed query looks the
 * same as an empty one: an empty list or null.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DAL
{
    /// <summary>ZATCA party identification schemes (BuyerIdentificationTable).</summary>
    public class BuyerIdentification
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        /// <summary>ForSeller true: only the schemes a seller may use; false: all of them (the buyer's list).</summary>
        public List<Entity.BuyerIdentification> List(bool ForSeller)
        {
            List<Entity.BuyerIdentification> lst = new List<Entity.BuyerIdentification>();
            // @ForSeller goes as a bit. With false, "@ForSeller = 0" holds for every row, so all
            // schemes come back; with true, only rows with ForSeller = 1 are left. The code is
            // trimmed so the list's ValueMember matches without padding.
            foreach (DataRow dr in helper.executeQuery("select code, DescAr from BuyerIdentificationTable where @ForSeller = 0 or ForSeller = 1 order by code", new SqlParameter("@ForSeller", ForSeller)).Rows)
                lst.Add(new Entity.BuyerIdentification { code = cRow.Str(dr, "code").Trim(), DescAr = cRow.Str(dr, "DescAr") });
            return lst;
        }
    }

    /// <summary>Machines (MachinesTable) and the company each belongs to.</summary>
    public class Machines
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        public List<Entity.Machines> List()
        {
            List<Entity.Machines> lst = new List<Entity.Machines>();
            foreach (DataRow dr in helper.executeQuery("select * from MachinesTable order by MCNO").Rows)
                lst.Add(getObject(dr));
            return lst;
        }

        /// <summary>The machine with that number ("01" is machine 1); null when there is none.</summary>
        public Entity.Machines getMachine(string MCNO)
        {
            int mcno;
            // A null, blank or non-numeric number returns null without a query. " 01 " trims and
            // parses to 1, so it finds the same row as "1".
            if (!int.TryParse((MCNO ?? "").Trim(), out mcno))
                return null;
            // The parameter is the parsed int, not the text, so leading zeros do not affect the
            // match.
            DataTable dt = helper.executeQuery("select * from MachinesTable where MCNO = @MCNO", new SqlParameter("@MCNO", mcno));
            // Only the first row is used if several match.
            return dt.Rows.Count == 0 ? null : getObject(dt.Rows[0]);
        }

        Entity.Machines getObject(DataRow x)
        {
            // Text columns are trimmed so trailing spaces do not reach callers or string
            // comparisons.
            return new Entity.Machines
            {
                MCNO = cRow.Str(x, "MCNO").Trim(),
                PC_NO = cRow.Str(x, "PC_NO").Trim(),
                MC_Name = cRow.Str(x, "MC_Name").Trim(),
                Company_NO = cRow.Int(x, "Company_NO")
            };
        }
    }

    public class Cars
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        public List<Entity.Cars> ListCars()
        {
            List<Entity.Cars> lst = new List<Entity.Cars>();
            // Values are copied untrimmed, unlike in Machines.
            foreach (DataRow dr in helper.executeQuery("select * from CarsTable order by CarNumber").Rows)
                lst.Add(new Entity.Cars { CarID = cRow.Int(dr, "CarID"), CarNumber = cRow.Str(dr, "CarNumber"), CarType = cRow.Str(dr, "CarType"), Notes = cRow.Str(dr, "Notes") });
            return lst;
        }
    }

    public class Drivers
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        public List<Entity.Drivers> ListDrivers()
        {
            List<Entity.Drivers> lst = new List<Entity.Drivers>();
            foreach (DataRow dr in helper.executeQuery("select * from DriversTable order by DriverName").Rows)
                lst.Add(new Entity.Drivers { DriverID = cRow.Int(dr, "DriverID"), DriverName = cRow.Str(dr, "DriverName"), Phone = cRow.Str(dr, "Phone"), Notes = cRow.Str(dr, "Notes") });
            return lst;
        }
    }

    /// <summary>This computer's registration with the program's web service (CertificatesTable).</summary>
    public class Certificates
    {
        DALHelper.cSQLHelper helper = new DALHelper.cSQLHelper(cSingletone.db);

        /// <summary>The registration of the computer PC_NO; null when it is not registered.</summary>
        public Entity.Monitoring.DeviceRegistration Load(string PC_NO)
        {
            // PC_NO is trimmed and null becomes "", so a null name searches for an empty one
            // instead of failing.
            DataTable dt = helper.executeQuery("select * from CertificatesTable where PC_NO = @PC_NO", new SqlParameter("@PC_NO", (PC_NO ?? "").Trim()));
            if (dt.Rows.Count == 0)
                return null;
            // Only the first matching row is read, and the stored PC_NO is trimmed again before it
            // is returned.
            return new Entity.Monitoring.DeviceRegistration { PC_NO = cRow.Str(dt.Rows[0], "PC_NO").Trim(), CustID = cRow.Int(dt.Rows[0], "CustID"), AppNO = cRow.Int(dt.Rows[0], "AppNO") };
        }
    }
}
