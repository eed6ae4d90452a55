/*
 * Opens the POS payment dialog `frmTotals` through `Program`'s private static `PaymentDialog` for
 * one stored invoice, and drives it through its controls and private key handlers. The constructor
 * writes a header row and one detail line, giving a total of 200 and VAT of 30. Each test sets
 * `AppSetting` flags before opening the dialog, because those flags decide how the discount is
 * read and which payments pass. The tests then read both the text boxes and the dialog's public
 * result fields.
 */
using System.Reflection;
using System.Windows.Forms;
using DBL;
using POS;
using Xunit;
using static Tests.Dbl.InvoiceToolsWindowsTests;

namespace Tests.Pos
{
    /// <summary>The POS payment dialog, opened as POS.exe opens it for a stored invoice.</summary>
    [Collection(TestDb.Collection)]
    public class PaymentDialogTests : IClassFixture<TestDb>
    {
        /// <summary>
        /// Identity of the invoice header written below; `PaymentDialog` loads this invoice.
        /// </summary>
        readonly int id;

        public PaymentDialogTests(TestDb db)
        {
            db.Use();
            AppSetting.Load();
            // Settings and VAT are loaded first, because the dialog reads the VAT rate and the
            // discount settings when it opens.
            VAT.Load();
            // two of an item at 100, minimum 80, VAT 15 %: total 200, VAT 30, due 230, discount room 40
            id = System.Convert.ToInt32(TestDb.Scalar(TestDb.ConnectionString(db.Db),
                "INSERT INTO TransactionsTable (Operation_ID, Transaction_No, Transaction_Dates, issyear) VALUES (3, 1, 20260101, 2026); SELECT SCOPE_IDENTITY()"));
            // The line goes through the stored procedure rather than a plain INSERT.
            // `MinSalesPrice` 80 against price 100 on two items leaves 2 × 20 = 40 of discount
            // room.
            TestDb.Scalar(TestDb.ConnectionString(db.Db),
                "EXEC PTransactionsDetails @ID=0, @Transaction_ID=" + id + ", @Operation_ID=3, @INVNO=1, @INVLN=1, @Item_ID=1, @Item_Code='A1', @Unit_Qty=1, @Item_qty=2, @Item_Price=100, @Item_Cost=40, @Item_Note='', @VAT=15, @MinSalesPrice=80");
        }

        static string T(Form f, string name) => f.Controls.Find(name, true)[0].Text;
        /// <summary>
        /// The message label is a private field of `frmTotals`, so it is read by reflection.
        /// </summary>
        static string Message(Form f) => ((ToolStripStatusLabel)typeof(frmTotals).GetField("lblMessage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)).Text;
        static void Set(Form f, string name, string text) => f.Controls.Find(name, true)[0].Text = text;
        static decimal D(Form f, string name) => decimal.Parse(T(f, name));
        /// <summary>
        /// Calls a private key handler directly, passing the named box as sender, as if that key
        /// were pressed in it.
        /// </summary>
        static void Key(Form f, string handler, string box, Keys key) =>
            typeof(frmTotals).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(f, new object[] { f.Controls.Find(box, true)[0], new KeyEventArgs(key) });

        /// <summary>
        /// Runs on an STA thread and shows the form, then pumps messages so its load handlers fill
        /// the totals before `use` runs.
        /// </summary>
        void Dialog(System.Action<frmTotals> use) => Sta(() =>
        {
            using (var f = (frmTotals)typeof(Program).GetMethod("PaymentDialog", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { id }))
            {
                f.Show();
                Application.DoEvents();
                use(f);
            }
        });

        [Fact]
        public void OpensWithTotalsAndRecalculatesTheDiscount()
        {
            // '=' reads the discount as an amount.
            AppSetting.DISCTYPE = '=';
            Dialog(f =>
            {
                Assert.Equal(new[] { 200m, 30m, 230m }, new[] { D(f, "txtTotal"), D(f, "txtVAT"), D(f, "txtNet") });
                Assert.False(f.Controls.Find("txtTAX1", true)[0].Visible);
                Set(f, "txtDiscount", "20");
                // A discount of 20 gives 200 − 20 = 180, VAT 180 × 15 % = 27, and 180 + 27 = 207.
                Assert.Equal(new[] { 180m, 27m, 207m }, new[] { D(f, "txtTotal"), D(f, "txtVAT"), D(f, "txtNet") });
                Set(f, "txtDiscount", "50");       // above the 40 the minimum prices allow
                Assert.Equal("00.00", T(f, "txtDiscount"));
                Assert.Equal(230m, D(f, "txtNet"));
            });
            // '%' reads the same box as a percent of the total.
            AppSetting.DISCTYPE = '%';
            Dialog(f =>
            {
                Set(f, "txtDiscount", "10");
                Assert.Equal(180m, D(f, "txtTotal"));
                Assert.Equal(207m, D(f, "txtNet"));
                Assert.Equal(20m, f.Discount);             // 10 % of 200, as an amount
            });
        }

        [Fact]
        public void PaymentChecksThenSaveOrExit()
        {
            AppSetting.DISCTYPE = '=';
            AppSetting.CardFixAt = true;
            // `MaxRmd` 20 caps the change that may be left over.
            AppSetting.MaxRmd = 20;
            Dialog(f =>
            {
                Key(f, "frmTotals_KeyDown", "txtCASH", Keys.F10);          // nothing paid
                Assert.False(f.status);
                Assert.Equal("الرجاء التحقق من المبلغ المدفوع", Message(f));
                Set(f, "txtCASH", "100");
                // Remaining is paid minus due: 100 − 230 = −130.
                Assert.Equal(-130m, D(f, "txtRemining"));
                Key(f, "frmTotals_KeyDown", "txtCASH", Keys.F10);          // underpaid
                Assert.False(f.status);
                Set(f, "txtCASH", "");
                Set(f, "txtCard", "240");
                Key(f, "frmTotals_KeyDown", "txtCard", Keys.F10);
                // Card payment above the net due of 230 is refused; with `CardFixAt` set, this is
                // the case being tested.
                Assert.Equal("لا يمكن الدفع بالبطاقة بأعلى من قيمة الفاتورة", Message(f));
                Set(f, "txtCard", "");
                Set(f, "txtCASH", "300");
                Key(f, "frmTotals_KeyDown", "txtCASH", Keys.F10);
                // Cash 300 leaves 70 over, which is above `MaxRmd` 20, so the payment is refused.
                Assert.Equal("لا يمكن ان يكون المتبقي اعلى من 20", Message(f));
                // Down in the cash box fills in the full net due.
                Key(f, "txtKeyDown", "txtCASH", Keys.Down);                // full payment
                Assert.Equal(230m, D(f, "txtCASH"));
                Assert.Equal(0m, D(f, "txtRemining"));
                Key(f, "frmTotals_KeyDown", "txtCASH", Keys.F10);
                Assert.True(f.status);
                Assert.Equal(new[] { 230m, 0m, 230m, 230m }, new[] { f.CASH, f.CARD, f.PAID, f.Net });
            });
            Dialog(f =>
            {
                Set(f, "txtCASH", "230");
                // Escape closes without accepting, even with full cash entered.
                Key(f, "frmTotals_KeyDown", "txtCASH", Keys.Escape);
                Assert.False(f.status);
            });
        }

        [Fact]
        public void UpInRequiredFindsTheDiscount()
        {
            AppSetting.DISCTYPE = '=';
            Dialog(f =>
            {
                Set(f, "txtNet", "207");
                // Up in the net box works the discount back from a wanted net: 230 − 207 = 23
                // including VAT, and 23 / 1.15 = 20.
                Key(f, "txtNet_KeyDown", "txtNet", Keys.Up);
                Assert.Equal(20m, D(f, "txtDiscount"));
                Assert.Equal(207m, D(f, "txtNet"));
                Set(f, "txtNet", "300");                                   // above the undiscounted 230
                Key(f, "txtNet_KeyDown", "txtNet", Keys.Up);
                // A wanted net above the undiscounted 230 would need a negative discount, so the
                // discount is reset.
                Assert.Equal("00.00", T(f, "txtDiscount"));
            });
        }
    }
}
