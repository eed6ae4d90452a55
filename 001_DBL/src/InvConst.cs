namespace DBL
{
    /// <summary>
    /// Movements (Operation_ID) of the e-invoiced sales documents.
    /// </summary>
    public enum InvConst
    {
        /// <summary>cash sale</summary>
        CS = 3,
        /// <summary>cash sale return</summary>
        CA = 4,
        /// <summary>credit sale</summary>
        DS = 7,
        /// <summary>credit sale return</summary>
        DA = 20,
        /// <summary>debit note</summary>
        DCSA = 35
    }
}
