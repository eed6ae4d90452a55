using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DBL;
using Entity;
using Xunit;
using static DBL.InvoiceTools;

namespace Tests.Dbl
{
    /// <summary>InvoiceTools rules that show a toast, a message box or a file dialog, run on a window thread of their own.</summary>
    [Collection(TestDb.Collection)]
    public class InvoiceToolsWindowsTests
    {
        /// <summary>Runs the body on a window (STA) thread of its own.</summary>
        internal static void Sta(Action body)
        {
            Exception error = null;
            var t = new Thread(() =>
            {
                try { body(); } catch (Exception e) { error = e; }
                // Nothing of this test stays open: a later test's toast would go to a window of this ended thread.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToList()) f.Dispose();
            }) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Assert.True(t.Join(60000));
            if (error != null) throw new Exception("on the window thread", error);
        }

        static IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));

        /// <summary>Runs act while a timer takes the texts of the modal window it opens, then handles (default: closes) it.</summary>
        static List<string> WithModal(Action act, Action<Form> handle = null)
        {
            var seen = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    timer.Stop();
                    // Mono's message box draws its text itself and keeps it in msgbox_text.
                    seen.Add(f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) as string);
                    (handle ?? (x => x.Close()))(f);
                }
            };
            timer.Start();
            act();
            timer.Stop();
            return seen;
        }

        /// <summary>Texts of the toasts that come up (on this thread or an open window's), which are then closed.</summary>
        internal static List<string> Toasts(int tries = 50)
        {
            var texts = new List<string>();
            for (int i = 0; i < tries && texts.Count == 0; i++)
            {
                Application.DoEvents();
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "frmToast").ToList())
                {
                    texts.AddRange(All(f).Select(c => c.Text));
                    if (f.InvokeRequired) f.BeginInvoke((Action)f.Close); else f.Close();
                }
                if (texts.Count == 0) Thread.Sleep(100);
            }
            return texts;
        }

        [Fact]
        public void MessageBoxes()
        {
            Sta(() =>
            {
                AppSetting.ZEROSTOCK = true;
                bool ok = true;
                Assert.Contains("عفوا لا يوجد رصيد كافي", WithModal(() => ok = CheckStock(3, new item { Stock = 0 })));
                Assert.False(ok);
                Assert.Contains("لا يمكن بيع هذا الصنف", WithModal(() => ok = CheckItemSaleStatus(new item { LK = true })));
                Assert.False(ok);
                Assert.True(CheckItemSaleStatus(new item()) && CheckStock(3, new item { Stock = 1 }));
            });
        }

        [Fact]
        public void ImportItemsFromFile()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "BARCODE\tQty\tPrice\tExpire", " 6281000 \t3\t12.5\t20261231", "", "6282000\tx\t4\t" });
            Sta(() =>
            {
                List<item> items = null;
                // Mono's file dialog: the file name box is the empty combo box, then Open. It checks that the folder it
                // shows exists (the remembered one, else ~/Desktop, may not), so the file's folder is opened first.
                WithModal(() => items = Import_Items_From_File(), f =>
                {
                    var name = All(f).OfType<ComboBox>().First(c => c.Text == "");
                    foreach (string s in new[] { Path.GetDirectoryName(file), file })
                    {
                        name.Text = s;
                        All(f).OfType<Button>().First(b => b.Text == "Open").PerformClick();
                    }
                });
                Assert.Equal(new[] { ("6281000", 3m, 12.5m, 20261231), ("6282000", 0m, 4m, 0) }, items.Select(i => (i.ItemCode, i.ITMQTY, i.ItemPrice, i.Expired)));
                WithModal(() => items = Import_Items_From_File());
                Assert.Empty(items);        // cancelled
            });
            File.Delete(file);
        }

        [Fact]
        public void ToastsAndGridLines()
        {
            Sta(() =>
            {
                AppSetting.ZEROSTOCK = true;
                Assert.False(CheckStock(7, new item { Stock = 4 }, 5));
                Assert.Contains("عفوا لا يوجد رصيد كافي", Toasts());
                AppSetting.POPCOST = true;
                ShowPopTotalCost(150, 100, true);
                Assert.Contains("إجمالي البيع : 150 \nإجمالي التكلفة : 100 \nإجمالي الربح       : 50", Toasts());
                ShowPopInfo("عنوان", "رسالة");
                Assert.Equal(new[] { "", "رسالة", "عنوان" }, Toasts());
                ShowPopTotalCost(150, 100, false);
                AppSetting.POPCOST = false;
                ShowPopTotalCost(150, 100, true);
                Assert.Empty(Toasts(5));

                var dg = new DataGridView();
                foreach (string c in "Tra_ID Item_ID NO Qty Price VATAMT Total VAT Units Item_Code Description UnitName Note RegisterNO".Split(' '))
                    dg.Columns.Add(c, c);
                dg.Rows.Add(5, 11, 1, "2", "10.5", "3.15", "24.15", "15", "12", " A1 ", "صنف", "حبة", null, " R1 ");
                dg.Rows.Add(6, " ", 2, "1", "1");
                dg.Rows.Add(null, 12, null, "x", null);
                var lines = getObjectList(dg);
                Assert.Equal(new[] { 11, 12 }, lines.Select(l => l.Item_ID));
                var a = lines[0];
                Assert.Equal((1, 2m, 10.5m, 3.15m, 24.15m, 15m, 12m, "A1", "صنف", "حبة", "", "R1"),
                    (a.INVLN, a.Item_qty, a.Item_Price, a.VATAMT, a.Item_Total, a.VAT, a.Unit_Qty, a.Item_Code, a.ItemDescription, a.UnitName, a.Item_Note, a.RegisterNO));
                Assert.Equal((0, 0m, 0m, "", ""), (lines[1].INVLN, lines[1].Item_qty, lines[1].Item_Price, lines[1].Item_Note, lines[1].RegisterNO));
            });
        }
    }
}
