using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalveRix.GUI;

namespace ZalveRix.Customers
{
    /// <summary>
    /// Finds a customer card. A double-click on a row, or اختيار, sets Customer and closes;
    /// closing otherwise leaves it null.
    /// </summary>
    public class frmSearch : BaseForm
    {
        public Entity.Customer Customer { get; set; }
        private List<Entity.Customer> _Customers;

        private DataGridView dgResult;
        private Panel pnlButtons;
        private Button btnOK;
        private Button btnClose;

        public frmSearch()
        {
            InitializeComponent();
        }

        private void frmSearch_Load(object sender, EventArgs e)
        {
            _Customers = new DAL.cCuostomer().ListCustomers();
            dgResult.DataSource = _Customers;
        }

        /// <summary>The grid is bound straight to the list, so the row index is the list index.</summary>
        private void Select_Object(object sender, EventArgs e)
        {
            if (dgResult.CurrentRow == null)
                return;
            Customer = _Customers[dgResult.CurrentRow.Index];
            DialogResult = DialogResult.OK;
            Close();
        }

        private void dgResult_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
                Select_Object(sender, e);
        }

        private void InitializeComponent()
        {
            dgResult = new DataGridView();
            pnlButtons = new Panel();
            btnOK = new Button();
            btnClose = new Button();
            ((System.ComponentModel.ISupportInitialize)(dgResult)).BeginInit();
            pnlButtons.SuspendLayout();
            SuspendLayout();
            // 
            // dgResult
            // 
            dgResult.AllowUserToAddRows = false;
            dgResult.AllowUserToDeleteRows = false;
            dgResult.AutoGenerateColumns = false;
            dgResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgResult.Columns.Add(new DataGridViewTextBoxColumn { Name = "Customer_Name", DataPropertyName = "Customer_Name", HeaderText = "الإسم", FillWeight = 160 });
            dgResult.Columns.Add(new DataGridViewTextBoxColumn { Name = "Customer_Mobile", DataPropertyName = "Customer_Mobile", HeaderText = "الجوال", FillWeight = 80 });
            dgResult.Columns.Add(new DataGridViewTextBoxColumn { Name = "VATNO", DataPropertyName = "VATNO", HeaderText = "الرقم الضريبي", FillWeight = 100 });
            dgResult.Columns.Add(new DataGridViewTextBoxColumn { Name = "CityName", DataPropertyName = "CityName", HeaderText = "المدينة", FillWeight = 80 });
            dgResult.Dock = DockStyle.Fill;
            dgResult.MultiSelect = false;
            dgResult.Name = "dgResult";
            dgResult.ReadOnly = true;
            dgResult.RowHeadersVisible = false;
            dgResult.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgResult.TabIndex = 0;
            dgResult.CellDoubleClick += new DataGridViewCellEventHandler(dgResult_CellDoubleClick);
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOK.Location = new System.Drawing.Point(418, 8);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(90, 34);
            btnOK.TabIndex = 1;
            btnOK.Text = "اختيار";
            btnOK.Click += new EventHandler(Select_Object);
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.Location = new System.Drawing.Point(322, 8);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(90, 34);
            btnClose.TabIndex = 2;
            btnClose.Text = "إغلاق";
            // 
            // pnlButtons
            // 
            pnlButtons.Controls.Add(btnOK);
            pnlButtons.Controls.Add(btnClose);
            pnlButtons.Dock = DockStyle.Bottom;
            pnlButtons.Name = "pnlButtons";
            pnlButtons.Size = new System.Drawing.Size(520, 50);
            pnlButtons.TabIndex = 3;
            // 
            // frmSearch
            // 
            AcceptButton = btnOK;
            CancelButton = btnClose;
            ClientSize = new System.Drawing.Size(520, 420);
            Controls.Add(dgResult);
            Controls.Add(pnlButtons);
            MinimizeBox = false;
            Name = "frmSearch";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "البحث عن عميل";
            Load += new EventHandler(frmSearch_Load);
            ((System.ComponentModel.ISupportInitialize)(dgResult)).EndInit();
            pnlButtons.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
