/*
 * A supplier card with VAT data, contact details and its linked account. Strings start as "", and
 * SupplierVATRegistered is false until set.
 */
namespace Entity
{
    public class Supplier
    {
        public int ID { get; set; }
        public string SupplierName { get; set; } = "";
        public string VATNO { get; set; } = "";
        public string GLN { get; set; } = "";
        public string SupplierAddress { get; set; } = "";
        public string SupplierMobile { get; set; } = "";
        public int Account_ID { get; set; }
        public bool SupplierVATRegistered { get; set; }
    }
}
