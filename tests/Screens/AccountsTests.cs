/*
 * Drives the account card `frmSimpeAccount` through the main window's menu for customers and
 * suppliers, and checks both the form's state and the rows it writes to `AccountsTable` and the
 * customer or supplier tables. Each test builds its own `TestDb` through `Start`, logs in and sets
 * three `AppSetting` flags. It then works on that database until the `using` ends. Invalid fields
 * are shown by a MistyRose back colour. Cards can be typed in, loaded from an existing customer or
 * supplier card, or found by search, and the tests check which of these leave the form editable.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DBL;
using Xunit;
using static Tests.Screens.Ui;

namespace Tests.Screens
{
    /// <summary>The account cards (frmSimpeAccount) opened from the main window's Accounts menu, each test on
    /// databases of its own.</summary>
    [Collection(TestDb.Collection)]
    public class AccountsTests
    {
        /// <summary>
        /// The six national-address boxes, all of which are flagged when a VAT customer's address
        /// is required and missing.
        /// </summary>
        static readonly string[] Address = { "txtStreetName", "txtBuildingNumber", "txtCitySubdivisionName", "txtPlotIdentification", "txtPostalZone", "txtCityName" };

        /// <summary>
        /// Runs SQL on the test's own database and returns the first value.
        /// </summary>
        static object Q(TestDb db, string sql) => TestDb.Scalar(db.Db, sql);

        /// <summary>
        /// Takes name, value pairs, so the arguments must come in even numbers.
        /// </summary>
        static void Fill(Form f, params string[] nameValue)
        {
            for (int i = 0; i < nameValue.Length; i += 2)
                Txt(f, nameValue[i]).Text = nameValue[i + 1];
        }

        /// <summary>
        /// Builds a database for this test alone, logs in, then sets the flags the form reads: the
        /// national-address requirement, ZATCA, and the `AtCuSpCd` flag.
        /// </summary>
        static TestDb Start(bool nationalAddress, bool zatca, bool cards)
        {
            var db = new TestDb();
            Login();
            AppSetting.ckNationAdd = nationalAddress;
            AppSetting.ZATCA = zatca;
            AppSetting.AtCuSpCd = cards;
            return db;
        }

        [Fact]
        public void NewCustomerAccount()
        {
            using (var db = Start(true, true, true))
            using (var main = Main())
            {
                Form f = Open(main, "الحسابات", "حسابات العملاء");
                Assert.Equal(" بطاقة حساب عميل", Get<Label>(f, "lblTitle").Text);
                Click(f, "btnNew");
                // The first customer account under the parent gets number 120101.
                Assert.Equal("120101", Txt(f, "txtAccount_Number").Text);

                // An empty name and a discount that is no number are flagged; nothing is stored.
                Txt(f, "txtDISCPER").Text = "5%";
                // The save stops at validation, so only the bad boxes turn MistyRose and the
                // generated number does not.
                Click(f, "btnSave");
                Assert.Equal(Color.MistyRose, Txt(f, "txtAccount_Name").BackColor);
                Assert.Equal(Color.MistyRose, Txt(f, "txtDISCPER").BackColor);
                Assert.NotEqual(Color.MistyRose, Txt(f, "txtAccount_Number").BackColor);

                // A VAT customer needs the national address, and (ZATCA on) a valid VAT number.
                Fill(f, "txtAccount_Name", "شركة الريان", "txtDISCPER", "5", "txtVATNO", "31000000000000");
                Get<CheckBox>(f, "ckISVAT").Checked = true;
                Click(f, "btnSave");
                Assert.All(Address, n => Assert.Equal(Color.MistyRose, Txt(f, n).BackColor));
                Assert.Equal(Color.MistyRose, Txt(f, "txtVATNO").BackColor);
                // A 14-digit VAT number and an empty address both fail, and no non-main account is
                // written.
                Assert.Equal(0, Q(db, "SELECT COUNT(*) FROM AccountsTable WHERE isMain = 0"));

                Fill(f, "txtVATNO", "310000000000003", "txtStreetName", "طريق الملك فهد", "txtBuildingNumber", "1234", "txtCitySubdivisionName", "العليا",
                     "txtPlotIdentification", "5678", "txtPostalZone", "12211", "txtCityName", "الرياض");
                Click(f, "btnSave");
                Assert.Contains("تمت العملية بنجاح", Toasts());
                Assert.False(Txt(f, "txtAccount_Name").Enabled);
                Assert.NotEqual(Color.MistyRose, Txt(f, "txtVATNO").BackColor);
                // `IdentificationCode` TIN was not typed; the save supplies it. `Acc_Desc` 2 and
                // `parentid` 2 mark the customer kind and parent, and `DISCPER` holds the 5.
                Assert.Equal("120101|شركة الريان|2|True|310000000000003|TIN|12211|5|2", Q(db,
                    "SELECT CONCAT(Account_Number, '|', Account_Name, '|', Acc_Desc, '|', IIF(ISVAT = 1, 'True', 'False'), '|', VATNO, '|', IdentificationCode, '|', PostalZone, '|', CAST(DISCPER AS int), '|', parentid) FROM AccountsTable WHERE isMain = 0"));
                // The customer card is made and linked.
                Assert.Equal("شركة الريان|310000000000003|العليا", Q(db,
                    "SELECT CONCAT(c.Customer_Name, '|', c.VATNO, '|', c.CitySubdivisionName) FROM CustomersTable c JOIN AccountsTable a ON a.Account_ID = c.Account_ID WHERE a.Account_Number = 120101"));
            }
        }

        /// <summary>The database as the screens reach it, which a test can take away for a while.</summary>
        sealed class Switch : ST.DAL.IDataBase.IDataBase
        {
            /// <summary>
            /// Connection string of the real test database, returned while `Down` is false.
            /// </summary>
            readonly string cs;
            public bool Down;
            public Switch(string cs) { this.cs = cs; }
            /// <summary>
            /// While `Down` is set, the screens get a connection to port 1 with a two-second
            /// timeout, so their next database call fails quickly.
            /// </summary>
            public string getConnectionString() => Down ? "Data Source=127.0.0.1,1;Initial Catalog=down;User ID=sa;Password=sa;Connect Timeout=2;" : cs;
        }

        [Fact]
        public void CustomerAccountFromCardEditCancelSearch()
        {
            using (var db = Start(false, false, true))
            using (var main = Main())
            {
                var link = new Switch(db.Db);
                // Installed as the DAL's database, so every screen call goes through the switch
                // from here on.
                DAL.cSingletone.db = link;
                // `Account_ID` 0 marks a card that has no account yet.
                Q(db, "INSERT INTO CustomersTable (Account_ID, Customer_Name, Customer_Mobile, VATNO, IdentificationCode, CityName) VALUES (0, N'شركة النور', '0500000001', '311111111111113', 'TIN', N'جدة')");
                // An account saved through the DAL, with a customer card linked to it below, to
                // test the already-linked path.
                int linked = new DAL.Accounting.Accounts().FSave(new Entity.Accounting.cAccounts { Account_Number = 120150, Account_Name = "مؤسسة البدر", Acc_Desc = 2, parentid = 2 });
                Q(db, "INSERT INTO CustomersTable (Account_ID, Customer_Name) VALUES (" + linked + ", N'مؤسسة البدر')");
                Form f = Open(main, "الحسابات", "حسابات العملاء");

                // New, then load the unlinked card: its fields are copied; Save links that same card.
                Click(f, "btnNew");
                // The next number follows the highest existing one: 120150 + 1.
                Assert.Equal("120151", Txt(f, "txtAccount_Number").Text);
                Modal(() => Click(f, "btnLoad"), d => { Assert.Equal(2, Get<DataGridView>(d, "dgResult").Rows.Count); Pick(d, 0); });
                Assert.Equal(("شركة النور", "0500000001", "311111111111113", "جدة", true),
                    (Txt(f, "txtAccount_Name").Text, Txt(f, "txtMobile_Number").Text, Txt(f, "txtVATNO").Text, Txt(f, "txtCityName").Text, Get<CheckBox>(f, "ckISVAT").Checked));
                Click(f, "btnSave");
                // Customer 1 is now linked to 120151 and there are still only two cards, so the
                // save linked the loaded card instead of making a new one.
                Assert.Equal("120151|2", Q(db, "SELECT CONCAT(a.Account_Number, '|', (SELECT COUNT(*) FROM CustomersTable)) FROM CustomersTable c JOIN AccountsTable a ON a.Account_ID = c.Account_ID WHERE c.Customer_ID = 1"));

                // Edit refreshes the card; Cancel clears and locks the form.
                Click(f, "btnEdit");
                Assert.True(Txt(f, "txtAccount_Name").Enabled);
                Txt(f, "txtAccount_Name").Text = "شركة النور الحديثة";
                // A save the database does not take keeps the account: saving again updates it, adding none.
                link.Down = true;
                // The save fails on the downed connection and reports an error, but the form keeps
                // the account it is editing.
                Click(f, "btnSave");
                Assert.Contains("الرجاء التحقق من البيانات", Toasts());
                link.Down = false;
                Click(f, "btnSave");
                // The retry renames both the account and its card, and the account count stays at
                // 4, so no second account was added.
                Assert.Equal("شركة النور الحديثة|شركة النور الحديثة|4", Q(db, "SELECT CONCAT(a.Account_Name, '|', c.Customer_Name, '|', (SELECT COUNT(*) FROM AccountsTable)) FROM CustomersTable c JOIN AccountsTable a ON a.Account_ID = c.Account_ID WHERE c.Customer_ID = 1"));
                Click(f, "btnCancel");
                Assert.Equal(("", "", false), (Txt(f, "txtAccount_Name").Text, Txt(f, "txtAccount_Number").Text, Txt(f, "txtAccount_Name").Enabled));

                // Search lists the customer accounts; the one picked is shown read-only.
                Modal(() => Click(f, "btnSearch"), d => { Assert.Equal(2, Get<DataGridView>(d, "dgResult").Rows.Count); Pick(d, 0); });
                // Search puts the earlier account 120150 first and shows it locked.
                Assert.Equal(("120150", "مؤسسة البدر", false), (Txt(f, "txtAccount_Number").Text, Txt(f, "txtAccount_Name").Text, Txt(f, "txtAccount_Name").Enabled));

                // Loading a card already linked to an account opens that account read-only.
                Click(f, "btnNew");
                // Row 1 is the card linked to 120150, so the form opens that account read-only
                // instead of a new one.
                Modal(() => Click(f, "btnLoad"), d => Pick(d, 1));
                Assert.Equal(("120150", false), (Txt(f, "txtAccount_Number").Text, Txt(f, "txtAccount_Name").Enabled));
                Click(f, "btnExit");
                Assert.True(f.IsDisposed);
            }
        }

        [Fact]
        public void SupplierAccountFromSupplierCard()
        {
            using (var db = Start(true, true, true))
            using (var main = Main())
            {
                // An unlinked supplier card for the load dialog to offer.
                Q(db, "INSERT INTO SuppliersTable (Account_ID, SupplierName, SupplierMobile, VATNO) VALUES (0, N'مصنع الأمل', '0500000002', '322222222222223')");
                Form f = Open(main, "الحسابات", "حسابات الموردين");
                Assert.Equal(" بطاقة حساب مورد", Get<Label>(f, "lblTitle").Text);
                // The group box `gbLIMIT` is hidden on supplier cards.
                Assert.False(Get<GroupBox>(f, "gbLIMIT").Visible);
                Click(f, "btnNew");
                // Supplier accounts are numbered under their own parent, starting at 210101.
                Assert.Equal("210101", Txt(f, "txtAccount_Number").Text);
                Modal(() => Click(f, "btnLoad"), d => Pick(d, 0));
                Assert.Equal(("مصنع الأمل", "322222222222223"), (Txt(f, "txtAccount_Name").Text, Txt(f, "txtVATNO").Text));
                // A VAT supplier needs no national address.
                Get<CheckBox>(f, "ckISVAT").Checked = true;
                // Even with the national-address check on, this VAT supplier saves with no address
                // filled.
                Click(f, "btnSave");
                Assert.Contains("تمت العملية بنجاح", Toasts());
                // `Acc_Desc` 1 marks the supplier kind, and one supplier card still exists, now
                // linked.
                Assert.Equal("210101|1|TIN|مصنع الأمل|1", Q(db, "SELECT CONCAT(a.Account_Number, '|', a.Acc_Desc, '|', a.IdentificationCode, '|', s.SupplierName, '|', (SELECT COUNT(*) FROM SuppliersTable)) FROM SuppliersTable s JOIN AccountsTable a ON a.Account_ID = s.Account_ID"));

                // The supplier card now linked opens its account read-only; Search finds it too.
                Click(f, "btnNew");
                Modal(() => Click(f, "btnLoad"), d => Pick(d, 0));
                Assert.Equal(("210101", false), (Txt(f, "txtAccount_Number").Text, Txt(f, "txtAccount_Name").Enabled));
                Click(f, "btnCancel");
                Modal(() => Click(f, "btnSearch"), d => Pick(d, 0));
                Assert.Equal("مصنع الأمل", Txt(f, "txtAccount_Name").Text);
            }
        }
    }
}
