/*
 * Base of the pickers. Subclasses add bound columns with AddColumn and override List and Pick. On
 * Load the rows from List become the grid's data source and are also kept in _Rows, so a grid row
 * index leads straight back to its object.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace ZalveRix.GUI
{
    /// <summary>
    /// Base of the pickers: a grid of rows from List(). A double-click on a row, or اختيار, hands
    /// that row to Pick and closes; closing otherwise picks nothing.
    /// </summary>
    public class frmPick : BaseForm
    {
        private IList _Rows;

        private DataGridView dgResult;
        private Panel pnlButtons;
        private Button btnOK;
        private Button btnClose;

        public frmPick()
        {
            InitializeComponent();
        }

        /// <summary>The rows to pick from.</summary>
        protected virtual IList List() { return new ArrayList(); }

        /// <summary>Takes the picked row.</summary>
        protected virtual void Pick(object row) { }

        protected void AddColumn(string name, string header, int weight)
        {
            // FillWeight is relative, so the grid's width is split in proportion to the weights.
            // For example, 160 and 80 give a two-to-one split.
            dgResult.Columns.Add(new DataGridViewTextBoxColumn { Name = name, DataPropertyName = name, HeaderText = header, FillWeight = weight });
        }

        private void frmPick_Load(object sender, EventArgs e)
        {
            _Rows = List();
            dgResult.DataSource = _Rows;
        }

        private void Select_Object(object sender, EventArgs e)
        {
            if (dgResult.CurrentRow == null)
                return;
            // The current row's index is its position in _Rows, because the grid is bound directly
            // to that list.
            Pick(_Rows[dgResult.CurrentRow.Index]);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void dgResult_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double-click on the header row has RowIndex -1 and picks nothing.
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
            // frmPick
            // 
            AcceptButton = btnOK;
            CancelButton = btnClose;
            ClientSize = new System.Drawing.Size(520, 420);
            Controls.Add(dgResult);
            Controls.Add(pnlButtons);
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Load += new EventHandler(frmPick_Load);
            ((System.ComponentModel.ISupportInitialize)(dgResult)).EndInit();
            pnlButtons.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
