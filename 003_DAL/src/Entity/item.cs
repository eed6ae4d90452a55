/*
 * An item card as DAL.Item builds it. Its getObject fills ID through LK, including Stock summed
 * over every warehouse in stsb, and leaves ITMQTY, ItemPrice and Expired at 0.
 */
namespace Entity
{
    /// <summary>Item card as the invoice rules read it (ItemsTable).</summary>
    public class item
    {
        public int ID { get; set; }
        public string ItemCode { get; set; } = "";
        public bool ISVAT { get; set; }
        public decimal MinPrice { get; set; }
        public decimal QtyinUnite { get; set; }
        public decimal SalesPrice { get; set; }
        public decimal HSPrice { get; set; }
        public decimal ItemBPrice { get; set; }
        public decimal ItemLastCost { get; set; }
        public decimal Stock { get; set; }
        public bool isService { get; set; }
        public bool LK { get; set; }
        public decimal ITMQTY { get; set; }
        public decimal ItemPrice { get; set; }
        public int Expired { get; set; }
    }
}
