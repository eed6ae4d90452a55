using System.Collections;
using Entity.Accounting;

namespace ZalveRix.GUI.Accounts
{
    /// <summary>
    /// Picker of the accounts of one kind (Acc_Desc: 1 supplier, 2 customer): SelectedAccount, null
    /// when nothing was picked.
    /// </summary>
    public class frmListAccount : frmPick
    {
        public int Acc_Desc { get; set; }
        public cAccounts SelectedAccount { get; set; }

        public frmListAccount()
        {
            AddColumn("Account_Number", "الرقم", 60);
            AddColumn("Account_Name", "الإسم", 160);
            AddColumn("VATNO", "الرقم الضريبي", 100);
            AddColumn("Mobile_Number", "الجوال", 80);
            Name = "frmListAccount";
            Text = "قائمة الحسابات";
        }

        protected override IList List() { return new DAL.Accounting.Accounts().ListAccounts(Acc_Desc); }

        protected override void Pick(object row) { SelectedAccount = (cAccounts)row; }
    }
}
