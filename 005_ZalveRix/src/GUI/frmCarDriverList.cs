/*
 * Shows either every car or every driver in a grid, chosen by the type code passed to the
 * constructor, and lets the user pick one by double-clicking a row. Loading happens in the form's
 * Load event, and the pick is handed back through SelectedCar or SelectedDriver, which the caller
 * reads after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalveRix.Theme;
using ZalveRix.Properties;

namespace ZalveRix.GUI
{
    public partial class frmCarDriverList : BaseForm
    {
        private DAL.Cars carDAL =  new DAL.Cars();
        private DAL.Drivers driverDAL =  new DAL.Drivers();

        /// <summary>
        /// 'C' selects cars and 'D' selects drivers; any other value leaves the grid empty, and
        /// double-clicks then do nothing.
        /// </summary>
        private char OType;
        private List<Entity.Cars> _Cars;
        private List<Entity.Drivers> _Drivers;
        /// <summary>
        /// Set only by a double-click on a row, so both stay null when the user leaves with Exit or
        /// Escape.
        /// </summary>
        public Entity.Cars SelectedCar { get; set; }
        public Entity.Drivers SelectedDriver { get; set; }

        public frmCarDriverList(char OType)
        {
            InitializeComponent();
            this.OType = OType;
        }

        private void List()
        {
            if(OType == 'C')
            {
                _Cars = carDAL.ListCars();
                dgResult.DataSource = _Cars;
                // Columns are generated from the entity's property names, so each name here must
                // match a property; a missing one makes the indexer return null and this line
                // throws.
                dgResult.Columns["CarID"].Visible = false;
                dgResult.Columns["Notes"].Visible = false;
                dgResult.Columns["CarNumber"].HeaderText = "الرقم";
                dgResult.Columns["CarType"].HeaderText = "النوع";
            }
            else if(OType == 'D')
            {
                _Drivers = driverDAL.ListDrivers();
                dgResult.DataSource = _Drivers;
                dgResult.Columns["DriverID"].Visible = false;
                dgResult.Columns["Notes"].Visible = false;
                dgResult.Columns["DriverName"].HeaderText = "الإسم";
                dgResult.Columns["Phone"].HeaderText = "الجوال";
            }
        }

        private void Select_Object(object sender, EventArgs e)
        {
            // With no rows there is no current cell, so a double-click on an empty grid is
            // ignored.
            if (dgResult.CurrentCell == null)
                return;

            // Closed once the grid has finished with the double-click: Mono's grid still uses its
            // handle after raising DoubleClick, which throws when a modeless window is already gone.
            if(OType == 'C'){
                // The grid is bound straight to _Cars, so the row index is also the list index.
                SelectedCar = _Cars[dgResult.CurrentCell.RowIndex];
                this.BeginInvoke(new Action(this.Close));
            }else if(OType == 'D'){
                SelectedDriver = _Drivers[dgResult.CurrentCell.RowIndex];
                this.BeginInvoke(new Action(this.Close));
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void frmCarDriverList_Load(object sender, EventArgs e)
        {
            List();
        }
    }
}
