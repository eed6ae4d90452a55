/*
 * Opens `frmCarDriverList` both from the main window's menu and directly as a picker, to test that
 * the grid lists rows and that a double-click picks one. The one constructor call shown takes 'D'
 * and lists drivers. A double-click stores the picked row in `SelectedCar` or `SelectedDriver` and
 * closes the form; closing without a pick leaves the selection null.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZalveRix.GUI;
using static Tests.Screens.Ui;

namespace Tests.Screens
{
    [Collection(TestDb.Collection)]
    public class CarDriverTests : IClassFixture<TestDb>
    {
        /// <summary>
        /// Shared database fixture; the tests insert their own rows into it.
        /// </summary>
        readonly TestDb db;

        public CarDriverTests(TestDb db) { this.db = db; db.Use(); }

        /// <summary>Double-clicks row `row` of the list's grid, as the user does.</summary>
        static void DoubleClick(Form f, int row)
        {
            // Puts the current cell on column 2 of the row, then raises the grid's protected
            // `OnDoubleClick` by reflection, and pumps messages so the form's handler runs and can
            // close the form.
            var dg = Get<DataGridView>(f, "dgResult");
            dg.CurrentCell = dg.Rows[row].Cells[2];
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dg, new object[] { EventArgs.Empty });
            Application.DoEvents();
        }

        [Fact]
        public void ListsShowRowsAndDoubleClickSelects()
        {
            // Two cars and two drivers, so that row 1 and row 0 name different entries.
            TestDb.Scalar(db.Db, "INSERT INTO CarsTable (CarNumber, CarType) VALUES (N'أ ب ج 1234', N'شاحنة'), (N'د هـ و 5678', N'فان')");
            TestDb.Scalar(db.Db, "INSERT INTO DriversTable (DriverName, Phone) VALUES (N'سعد', '0555'), (N'خالد', '0566')");
            Login();
            using (var main = Main())
            {
                var cars = (frmCarDriverList)Open(main, "الحسابات", "السيارات");
                var dg = Get<DataGridView>(cars, "dgResult");
                Assert.Equal(2, dg.Rows.Count);
                // Headers are set by the form, and the `CarID` column is hidden.
                Assert.Equal(("الرقم", "النوع", false), (dg.Columns["CarNumber"].HeaderText, dg.Columns["CarType"].HeaderText, dg.Columns["CarID"].Visible));
                DoubleClick(cars, 1);
                Assert.Equal("د هـ و 5678", cars.SelectedCar.CarNumber);
                // Picking a row also disposes the list.
                Assert.True(cars.IsDisposed);

                var drivers = (frmCarDriverList)Open(main, "الحسابات", "السائقون");
                Assert.Equal("الجوال", Get<DataGridView>(drivers, "dgResult").Columns["Phone"].HeaderText);
                Click(drivers, "btnClose");
                Assert.True(drivers.IsDisposed);
                // Closing through the button leaves no driver picked.
                Assert.Null(drivers.SelectedDriver);
            }

            // As a picker dialog: the caller reads the driver double-clicked.
            using (var picker = new frmCarDriverList('D'))
            {
                // Row 0 is the driver inserted second, so the list is not in insertion order.
                Modal(() => picker.ShowDialog(), d => DoubleClick(d, 0));
                Assert.Equal(("خالد", "0566"), (picker.SelectedDriver.DriverName, picker.SelectedDriver.Phone));
            }
        }
    }
}
