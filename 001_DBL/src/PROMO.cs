namespace DBL
{
    /// <summary>
    /// Promotions on item prices.
    /// </summary>
    public static class PROMO
    {
        /// <summary>
        /// Applies the item's active promotion to its prices in place. The database keeps no
        /// promotions (schema.sql has no table for them), so every item keeps its own prices.
        /// </summary>
        public static void getPromo(Entity.item itm)
        {
        }
    }
}
