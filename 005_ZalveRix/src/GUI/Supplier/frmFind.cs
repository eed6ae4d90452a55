/*
 * Supplier picker on frmPick: three columns bound to supplier properties by name, List returning
 * the rows of DAL.Supplier.ListSuppliers, and Pick casting the chosen row into Supllier.
 */
using System.Collections;

namespace ZalveRix.GUI.Supplier
{
    /// <summary>
    /// Finds a supplier card: Supllier, null when nothing was picked.
    /// </summary>
    public class frmFind : frmPick
    {
        public Entity.Supplier Supllier { get; set; }

        public frmFind()
        {
            // Each column name is also the property the column reads, because AddColumn uses it as
            // DataPropertyName.
            AddColumn("SupplierName", "الإسم", 160);
            AddColumn("SupplierMobile", "الجوال", 80);
            AddColumn("VATNO", "الرقم الضريبي", 100);
            Name = "frmFind";
            Text = "البحث عن مورد";
        }

        protected override IList List() { return new DAL.Supplier().ListSuppliers(); }

        protected override void Pick(object row) { Supllier = (Entity.Supplier)row; }
    }
}
