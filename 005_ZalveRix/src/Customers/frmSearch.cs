/*
 * Customer picker built on frmPick: the constructor declares four grid columns bound to customer
 * properties by name, List returns the rows of cCuostomer.ListCustomers, and Pick stores the
 * chosen row as Customer.
 */
using System.Collections;
using ZalveRix.GUI;

namespace ZalveRix.Customers
{
    /// <summary>
    /// Finds a customer card: Customer, null when nothing was picked.
    /// </summary>
    public class frmSearch : frmPick
    {
        public Entity.Customer Customer { get; set; }

        public frmSearch()
        {
            AddColumn("Customer_Name", "الإسم", 160);
            AddColumn("Customer_Mobile", "الجوال", 80);
            AddColumn("VATNO", "الرقم الضريبي", 100);
            AddColumn("CityName", "المدينة", 80);
            Name = "frmSearch";
            Text = "البحث عن عميل";
        }

        protected override IList List() { return new DAL.cCuostomer().ListCustomers(); }

        /// <summary>
        /// The cast expects every row from ListCustomers to be an Entity.Customer.
        /// </summary>
        protected override void Pick(object row) { Customer = (Entity.Customer)row; }
    }
}
