namespace DBL
{
    /// <summary>
    /// The extra tax (TAX1, tobacco tax) record.
    /// </summary>
    public static class TAX
    {
        /// <summary>
        /// Reads the record on each call, so a change shows at once; an empty record (tax off)
        /// when there is none.
        /// </summary>
        public static Entity.TAX get()
        {
            return new DAL.Settings().getTAX() ?? new Entity.TAX();
        }
    }
}
