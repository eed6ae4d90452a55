/*
 * Company, VAT, tax, user, right and machine records with no logic of their own. Strings start as
 * "" and flags as false, so an object left unfilled denies every right and has VAT and tax off.
 */
namespace Entity
{
    public class ComponyInfo
    {
        public int Company_No { get; set; }
        public string Compony_Name { get; set; } = "";
        public string RegisterNo { get; set; } = "";
        public string StreetName { get; set; } = "";
        public string BuildingNumber { get; set; } = "";
        public string PlotIdentification { get; set; } = "";
        public string CitySubdivisionName { get; set; } = "";
        public string CityName { get; set; } = "";
        public string PostalZone { get; set; } = "";
    }

    public class VAT
    {
        public bool ISVAT { get; set; }
        public decimal VATPER { get; set; }
        public string VATNO { get; set; } = "";
    }

    public class TAX
    {
        public bool ISTAX { get; set; }
        public decimal Percentage { get; set; }
    }

    public class Users
    {
        public int User_ID { get; set; }
        public string User_Name { get; set; } = "";
        public bool AllowCreditSales { get; set; }
    }

    public class UserRights
    {
        public int User_ID { get; set; }
        public string FormName { get; set; } = "";
        public bool AllowNew { get; set; }
        public bool AllowSave { get; set; }
        public bool AllowEdit { get; set; }
    }

    public class Machines
    {
        /// <summary>
        /// MCNO is text here, but DAL.Machines.getMachine looks it up as an int, so "01" and "1"
        /// name the same machine. DAL.Machines.getObject trims all three strings it fills.
        /// </summary>
        public string MCNO { get; set; } = "";
        public string PC_NO { get; set; } = "";
        public string MC_Name { get; set; } = "";
        public int Company_NO { get; set; }
    }
}
