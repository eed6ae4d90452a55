/*
 * Shows one e-invoice check result without editing anything. Load merges the error list and then
 * the warning list into one grid source, gives the columns Arabic headers and colours the error
 * rows. It then fills the text boxes from EInvoice and decodes its base64 invoice into readable
 * XML. The close button is also the Cancel button, so Escape closes the window too.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using ZATCA.Zalverix.API;

namespace ZalveRix.GUI.Settings.General
{
    /// <summary>
    /// One checked e-invoice: the authority's errors (red) and warnings for it, then its UUID, hash,
    /// QR and signed XML. Results and EInvoice must be set before Show, because Load reads them.
    /// </summary>
    public class frmEInvoice : BaseForm
    {
        private Label label1;
        private TextBox txtUUID;
        private Label label2;
        private TextBox txtHash;
        private Label label3;
        private TextBox txtQR;
        private DataGridView dgMsg;
        private TextBox txtXML;
        private Button btnClose;
        private System.ComponentModel.IContainer components = null;

        /// <summary>The check result of this invoice (one row of frmCheckEInvoice).</summary>
        public ReObj Results { get; set; }
        public ZATCA.Zalverix.Entity.Invoice EInvoice { get; set; }

        public frmEInvoice()
        {
            InitializeComponent();
        }

        private void frmEInvoice_Load(object sender, EventArgs e)
        {
            var msgs = new List<MessageModel>();
            // Either list may be null, and a null Results leaves the grid with no rows.
            if (Results?.ErrMsg != null) msgs.AddRange(Results.ErrMsg);
            if (Results?.WarrMsg != null) msgs.AddRange(Results.WarrMsg);
            dgMsg.DataSource = msgs;
            // Headers and colours are touched only when at least one message exists.
            if (msgs.Count > 0)
            {
                // The columns are generated from the MessageModel properties, so these names must
                // match those property names.
                dgMsg.Columns["type"].HeaderText = "النوع";
                dgMsg.Columns["code"].HeaderText = "الكود";
                dgMsg.Columns["category"].HeaderText = "الفئة";
                dgMsg.Columns["message"].HeaderText = "المحتوى";
                dgMsg.Columns["message"].Width = 330;
                dgMsg.Columns["status"].HeaderText = "الحالة";
                // Errors come first in the list, warnings after them.
                for (int i = 0; i < (Results.ErrMsg?.Count ?? 0); i++)
                    dgMsg.Rows[i].DefaultCellStyle.ForeColor = System.Drawing.Color.DarkRed;
            }
            // Without EInvoice the four boxes stay empty. An empty invoice string shows as empty
            // XML instead of being decoded. The byte order mark that GetString keeps is trimmed
            // off.
            if (EInvoice != null)
            {
                txtUUID.Text = EInvoice.uuid;
                txtHash.Text = EInvoice.invoiceHash;
                txtQR.Text = EInvoice.QR;
                // The invoice travels as base64 of its UTF-8 XML.
                txtXML.Text = string.IsNullOrEmpty(EInvoice.invoice) ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(EInvoice.invoice)).TrimStart('\uFEFF');
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fixed layout at unscaled size (AutoScaleMode None): the message grid on top, three
        /// read-only fields with labels at x=600, and the XML box left-to-right with both scroll
        /// bars and no wrapping.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtUUID = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtHash = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtQR = new System.Windows.Forms.TextBox();
            this.dgMsg = new System.Windows.Forms.DataGridView();
            this.txtXML = new System.Windows.Forms.TextBox();
            this.btnClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgMsg)).BeginInit();
            this.SuspendLayout();
            // 
            // dgMsg
            // 
            this.dgMsg.AllowUserToAddRows = false;
            this.dgMsg.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgMsg.Location = new System.Drawing.Point(12, 12);
            this.dgMsg.Name = "dgMsg";
            this.dgMsg.ReadOnly = true;
            this.dgMsg.RowHeadersVisible = false;
            this.dgMsg.Size = new System.Drawing.Size(660, 150);
            this.dgMsg.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(600, 174);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "UUID :";
            // 
            // txtUUID
            // 
            this.txtUUID.Location = new System.Drawing.Point(12, 171);
            this.txtUUID.Name = "txtUUID";
            this.txtUUID.ReadOnly = true;
            this.txtUUID.Size = new System.Drawing.Size(570, 24);
            this.txtUUID.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(600, 204);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(45, 17);
            this.label2.TabIndex = 3;
            this.label2.Text = "الهاش :";
            // 
            // txtHash
            // 
            this.txtHash.Location = new System.Drawing.Point(12, 201);
            this.txtHash.Name = "txtHash";
            this.txtHash.ReadOnly = true;
            this.txtHash.Size = new System.Drawing.Size(570, 24);
            this.txtHash.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(600, 234);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(40, 17);
            this.label3.TabIndex = 5;
            this.label3.Text = "QR :";
            // 
            // txtQR
            // 
            this.txtQR.Location = new System.Drawing.Point(12, 231);
            this.txtQR.Multiline = true;
            this.txtQR.Name = "txtQR";
            this.txtQR.ReadOnly = true;
            this.txtQR.Size = new System.Drawing.Size(570, 48);
            this.txtQR.TabIndex = 6;
            // 
            // txtXML
            // 
            this.txtXML.Location = new System.Drawing.Point(12, 288);
            this.txtXML.Multiline = true;
            this.txtXML.Name = "txtXML";
            this.txtXML.ReadOnly = true;
            this.txtXML.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.txtXML.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtXML.Size = new System.Drawing.Size(660, 230);
            this.txtXML.TabIndex = 7;
            this.txtXML.WordWrap = false;
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(587, 527);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(85, 34);
            this.btnClose.TabIndex = 8;
            this.btnClose.Text = "خروج";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // frmEInvoice
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(684, 571);
            this.Controls.Add(this.dgMsg);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtUUID);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtHash);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtQR);
            this.Controls.Add(this.txtXML);
            this.Controls.Add(this.btnClose);
            this.Name = "frmEInvoice";
            this.Text = "الفاتورة الإلكترونية";
            this.Load += new System.EventHandler(this.frmEInvoice_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgMsg)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
