/*
 * Shows the authority's messages for one invoice in a grid. The caller sets the five key
 * properties before Show. Load passes them to ZatacMessages.List, binds the result and formats the
 * columns, then sets rptParent's _dgResult to the grid and ReportTitle to the window title.
 */
namespace ZalveRix.GUI.Zatca
{
    using DAL.ZATCA;
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class frmZatcaMessages : rptParent
    {
        private DataGridView dg;
        /// <summary>
        /// Read once in the Load handler, so they must be set before the form is shown.
        /// </summary>
        public int ISSYEAR { get; set; }
        public int ISSDAT { get; set; }
        public int INVNO { get; set; }
        public int MCNO { get; set; }

        public int MOVMNT { get; set; }

        private ZatacMessages msgDAL = new ZatacMessages();
        private IContainer components = null;

        public frmZatcaMessages()
        {
            this.InitializeComponent();
        }

        private void frmZatcaMessages_Load(object sender, EventArgs e)
        {
            // The issue date, movement, invoice number, year and machine select the messages.
            dg.DataSource = msgDAL.List(ISSDAT, MOVMNT, INVNO, ISSYEAR, MCNO);
            FFormat();
            _dgResult = dg;
            ReportTitle = Text;
        }

        private void FFormat()
        {
            // Skipped when the query returns no rows, where the named columns may not exist.
            if ((dg.DataSource != null) && (dg.Rows.Count > 0))
            {
                // These columns only repeat the keys the caller supplied, so they are hidden.
                dg.Columns["INVNO"].Visible = false;
                dg.Columns["MOVMNT"].Visible = false;
                dg.Columns["ISSYEAR"].Visible = false;
                dg.Columns["MCNO"].Visible = false;
                dg.Columns["ISSDAT"].Visible = false;
                dg.Columns["category"].HeaderText = "الفئة";
                dg.Columns["category"].Width = 85;
                dg.Columns["code"].HeaderText = "الكود";
                dg.Columns["code"].Width = 85;
                dg.Columns["message"].HeaderText = "المحتوى";
                dg.Columns["message"].Width = 350;
                dg.Columns["MType"].HeaderText = "النوع";
                dg.Columns["MType"].Width = 50;

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.dg = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.ptrInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dg)).BeginInit();
            this.SuspendLayout();
            this.btnExport.Location = new System.Drawing.Point(490, 34);
            this.btnExit.Location = new System.Drawing.Point(493, 374);
            this.btnPrint.Location = new System.Drawing.Point(392, 34);
            this.dg.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dg.Location = new System.Drawing.Point(12, 79);
            this.dg.Name = "dg";
            this.dg.RowHeadersVisible = false;
            this.dg.Size = new System.Drawing.Size(573, 289);
            this.dg.TabIndex = 146;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(597, 425);
            this.Controls.Add(this.dg);
            this.Name = "frmZatcaMessages";
            this.Text = "رسائل هيئة الزكاة للفاتورة";
            this.Load += new System.EventHandler(this.frmZatcaMessages_Load);
            this.Controls.SetChildIndex(this.btnPrint, 0);
            this.Controls.SetChildIndex(this.btnExit, 0);
            this.Controls.SetChildIndex(this.btnExport, 0);
            this.Controls.SetChildIndex(this.ptrInfo, 0);
            this.Controls.SetChildIndex(this.dg, 0);
            ((System.ComponentModel.ISupportInitialize)(this.ptrInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dg)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
