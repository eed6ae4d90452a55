using System.Collections.Generic;

namespace ZalveRix
{
    /// <summary>
    /// The logged-in session: this machine's registration, the user, the user's rights and the
    /// company. Filled once at start.
    /// </summary>
    public static class cUserCookie
    {
        /// <summary>This computer's registration number (PC_NO).</summary>
        public static string PCID { get; set; } = "";
        /// <summary>The program copy's number with the program maker's web service.</summary>
        public static int AppNO { get; set; }
        /// <summary>The program maker's web service: base address, client id and key.</summary>
        public static string APIURL { get; set; } = "";
        public static string APIID { get; set; } = "";
        public static string APIKey { get; set; } = "";
        /// <summary>Calendar of the date inputs: 'G' Gregorian, 'H' Hijri.</summary>
        public static char DatType { get; set; } = 'G';
        public static Entity.ComponyInfo componyInfo { get; set; }
        public static Entity.Users UserObj { get; set; }
        /// <summary>The user's rights, one row per form (FormName is the form's Name).</summary>
        public static List<Entity.UserRights> UserRights { get; set; } = new List<Entity.UserRights>();
    }
}
