namespace DBL
{
    /// <summary>
    /// The VAT record (on/off, rate, VAT number), loaded once at start.
    /// </summary>
    public static class VAT
    {
        public static Entity.VAT VATOBJ { get; set; }

        /// <summary>
        /// Reads the VAT record of the database (VAT off when there is none); the programs'
        /// starts call it once, before Cookies.Load_Zatca_Setting.
        /// </summary>
        public static void Load()
        {
            VATOBJ = new DAL.Settings().getVAT() ?? new Entity.VAT();
        }

        /// <summary>
        /// Takes VAT out of a VAT-inclusive price: 115 at 15% gives 100. Unchanged while VAT is off.
        /// </summary>
        public static decimal getPriceBeforeVAT(decimal price)
        {
            if (VATOBJ == null || !VATOBJ.ISVAT) return price;
            return price / (1 + VATOBJ.VATPER / 100);
        }

        /// <summary>
        /// Adds VAT to a price: 100 at 15% gives 115. Unchanged while VAT is off.
        /// </summary>
        public static decimal getVATPRIC(decimal price)
        {
            if (VATOBJ == null || !VATOBJ.ISVAT) return price;
            return price * (1 + VATOBJ.VATPER / 100);
        }
    }
}
