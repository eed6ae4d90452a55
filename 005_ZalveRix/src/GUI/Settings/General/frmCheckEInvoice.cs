/*
 * Lets the user pick a date range, a machine and the tax operation types, loads the matching
 * invoices and, after confirmation, checks them one by one against the e-invoice web API on a
 * background worker. The worker first obtains a security token through CreateCSR, then records
 * each invoice's error and warning counts in Results. The completion handler binds the grid to
 * Results and formats it, and double-clicking a row opens that invoice's detail form. ComInvList
 * and Results are shared by Start, the worker and the grid handlers, and the global API setting is
 * cleared for a run and restored afterwards from _OAPI.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZATCA.Zalverix.API;

namespace ZalveRix.GUI.Settings.General
{
    public class frmCheckEInvoice : frmParent
    {
        /// <summary>
        /// Invoices found by Start, read by the worker and by the double-click handler; null until
        /// Start has run once.
        /// </summary>
        List<ZATCA.Zalverix.Entity.Invoice> ComInvList;
        private CustomControl.DateControl dtFrom;
        private System.Windows.Forms.Label label1;
        private CustomControl.DateControl dtTo;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnShow;
        private System.Windows.Forms.FlowLayoutPanel pnlZATCASetting;
        private System.Windows.Forms.DataGridView dgResult;
        private System.Windows.Forms.Button btnClose;
        private ComboBox cmbMCs;
        private Label label3;
        private System.Windows.Forms.GroupBox gbOperations;
        private System.Windows.Forms.CheckBox checkBox4;
        private System.Windows.Forms.CheckBox checkBox3;
        private System.Windows.Forms.CheckBox checkBox2;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.ComponentModel.BackgroundWorker bgP;
        private ProgressBar progressBar1;
        private System.Windows.Forms.Button btnManulUpdate;
        private BindingSource BgSr = new BindingSource();
        /// <summary>
        /// Global API setting captured at load if it was positive; Start sets the global to 0 for a
        /// run and completion puts this value back.
        /// </summary>
        int _OAPI = 0;
        /// <summary>
        /// One row per checked invoice. Start replaces the list, so the binding source must be
        /// re-pointed after each run.
        /// </summary>
        List<ReObj> Results = new List<ReObj>();
        private System.ComponentModel.IContainer components = null;

        public frmCheckEInvoice()
        {
            InitializeComponent();
        }

        private void frmCheckEInvoice_Load(object sender, EventArgs e)
        {
            dtFrom.Set_Calender(cUserCookie.DatType);
            dtFrom.CurrentDate();
            dtTo.Set_Calender(cUserCookie.DatType);
            dtTo.CurrentDate();
            // ValueMember MCNO is the value Start passes, as a string, to filter invoices by
            // machine.
            cmbMCs.DataSource = new DAL.Machines().List();
            cmbMCs.DisplayMember = "MC_Name";
            cmbMCs.ValueMember = "MCNO";
            BgSr.DataSource = Results;
            dgResult.DataSource = BgSr;
            if (ZATCA.Zalverix.cCookies.ZatcaAPI > 0) _OAPI = ZATCA.Zalverix.cCookies.ZatcaAPI;
        }

        private void btnShow_Click(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Returns true only when the shared CCSID holds a non-empty binarySecurityToken after the
        /// request. It blocks on the async call with Wait, so a failed request throws an
        /// AggregateException out of DoWork, and the completion handler sees it as e.Error.
        /// </summary>
        private bool CreateCSR()
        {
            string str = "Demo";
            ZATCA.Zalverix.Entity.CSR csr = new ZATCA.Zalverix.DBL.CSR().Create(cUserCookie.PCID, str, str, cUserCookie.componyInfo.CityName, DBL.VAT.VATOBJ.VATNO, cUserCookie.componyInfo.Compony_Name, 1);
            if (csr != null && csr.csr != "")
            {
                csr.mcid = "99";
                ZATCA.Zalverix.DBL.WebAPI.CCSIDAsync(csr.csr, "123456").Wait();
                if (!string.IsNullOrEmpty(ZATCA.Zalverix.cCookies.CCSID.binarySecurityToken))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs on a worker thread. Each invoice is checked with a blocking call, and the result is
        /// read from the shared WebAPI.Msg. When Msg is null the invoice gets no row and no
        /// progress report.
        /// </summary>
        private void bgP_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (CreateCSR())
            {
                foreach (ZATCA.Zalverix.Entity.Invoice iv in ComInvList)
                {
                    var isSuccess = ZATCA.Zalverix.DBL.WebAPI.CheckAsync(iv).Result;
                    if (ZATCA.Zalverix.DBL.WebAPI.Msg != null)
                    {
                        Results.Add(new ReObj() { UUID = iv.uuid, Errs = ZATCA.Zalverix.DBL.WebAPI.Msg.validationResults.errorMessages.Count, Warrning = ZATCA.Zalverix.DBL.WebAPI.Msg.validationResults.warningMessages.Count, ErrMsg = ZATCA.Zalverix.DBL.WebAPI.Msg.validationResults.errorMessages, WarrMsg = ZATCA.Zalverix.DBL.WebAPI.Msg.validationResults.warningMessages });
                        // Reports a count, not a percent; Start set the bar's Maximum to the
                        // invoice count, so the third of ten invoices moves the bar to 3 of 10.
                        bgP.ReportProgress(ComInvList.IndexOf(iv) + 1);
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            else
                DBL.User_Message.Show("الرجاء التأكد من الاتصال أو الإعدادات", null, DBL.ToastV2.ToastType.Error);
        }

        private void bgP_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Stays within range because index + 1 never exceeds ComInvList.Count, the bar's
            // Maximum.
            progressBar1.Value = e.ProgressPercentage;
        }
        private void Start()
        {
            // When the settings fail the check, its Errs list is shown in the panel instead of
            // running.
            if (DBL.ZATCA.ZatcaSetting.Check())
            {
                ZATCA.Zalverix.cCookies.UnLookChilkat();
                Results = new List<ReObj>();
                var OPMS = "";
                foreach (var item in gbOperations.Controls)
                {
                    // Assumes gbOperations holds only check boxes; any other control would make
                    // this cast throw.
                    var cnt = (CheckBox)item;
                    if (cnt.Checked)
                        OPMS += cnt.Tag.ToString() + ",";
                }
                // Drops the trailing comma. Checkboxes are read in the order they were added
                // (checkBox4 first), so ticking checkBox1 and checkBox2 gives "7,3"; none ticked
                // gives "", which lists no invoice.
                if (OPMS.Length > 0) OPMS = OPMS.Remove(OPMS.Length - 1, 1);
                btnShow.Enabled = false;
                var OB = new DBL.ZATCA.Onboarding();
                OB.VATObj = DBL.VAT.VATOBJ;
                OB.compony = cUserCookie.componyInfo;
                ComInvList = OB.LoadInvoiceToCheck(dtFrom.getDateAsInt(), dtTo.getDateAsInt(), cmbMCs.SelectedValue.ToString(), OPMS);
                // Shows the invoice count and asks whether to continue; answering No empties
                // ComInvList and resets the bar.
                if (MessageBox.Show($"يوجد عدد {ComInvList.Count}", "هل تريد المتابعة", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    progressBar1.Maximum = ComInvList.Count;
                    progressBar1.Value = 0;
                    ZATCA.Zalverix.cCookies.ZatcaAPI = 0;
                    bgP.RunWorkerAsync();
                }
                else
                {
                    ComInvList = new List<ZATCA.Zalverix.Entity.Invoice>();
                    progressBar1.Value = 0;
                }

            }
            else
            {
                pnlZATCASetting.Controls.Clear();
                foreach (var item in DBL.ZATCA.ZatcaSetting.Errs)
                {
                    var lbl = new Label();
                    lbl.Text = item;
                    // Sizes each error label to half the panel width minus 15 (249 for the
                    // 529-wide panel), so two labels fit on a row.
                    lbl.Width = pnlZATCASetting.Width / 2 - 15;
                    // Added first: the theme recolours a label when it is added to the panel.
                    pnlZATCASetting.Controls.Add(lbl);
                    lbl.ForeColor = System.Drawing.Color.DarkRed;
                }
            }
            // Also reached immediately after RunWorkerAsync returns: the button stays off until the
            // worker has finished, so a second run cannot start over the lists it reads.
            btnShow.Enabled = !bgP.IsBusy;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends, whether it finished or threw.
        /// </summary>
        private void bgP_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                btnShow.Enabled = true;
                // A failed call stops the check: the results so far are shown, with the error.
                if (e.Error != null)
                    DBL.User_Message.Show(e.Error.Message, null, DBL.ToastV2.ToastType.Error);
                btnManulUpdate.Visible = true;
                dgResult.DataSource = Results;
                // Start made a new Results list, so the binding source is pointed at it.
                BgSr.DataSource = Results;
                dgResult.DataSource = BgSr;
                dgResult.Refresh();
                DG_Format();
                // Restores the global setting only if a positive value was captured at load;
                // otherwise it stays 0 as Start set it.
                if (_OAPI > 0)
                    ZATCA.Zalverix.cCookies.ZatcaAPI = _OAPI;
            }
            catch (Exception ex)
            {
                DBL.User_Message.Show(ex.ToString(), null, DBL.ToastV2.ToastType.Error);
            }
        }
        /// <summary>
        /// Column names come from the ReObj properties; formatting is skipped when there are no
        /// rows, since the columns may not exist then.
        /// </summary>
        private void DG_Format()
        {
            if (dgResult.DataSource != null && Results.Count > 0)
            {
                dgResult.Columns["UUID"].HeaderText = "UUID";
                dgResult.Columns["UUID"].Width = 150;
                dgResult.Columns["Errs"].HeaderText = "الأغطاء";
                dgResult.Columns["Errs"].Width = 55;
                dgResult.Columns["Errs"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                dgResult.Columns["Warrning"].HeaderText = "تنبيهات";
                dgResult.Columns["Warrning"].Width = 55;
                dgResult.Columns["Warrning"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }

        }

        /// <summary>
        /// Takes the UUID of the current row, finds its ReObj and its source invoice, and opens the
        /// detail form with both. If UUIDs repeat, the first match is used. Any exception, such as
        /// having no current cell, is caught and ignored.
        /// </summary>
        private void dgResult_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                string UUID = dgResult["UUID", dgResult.CurrentCell.RowIndex].Value.ToString();
                var lstB = Results.Find(x => x.UUID == UUID);
                if (lstB != null && lstB.UUID != "")
                {
                    var inv = ComInvList.Find(x => x.uuid == UUID);
                    if (inv != null)
                    {
                        var frm = new ZalveRix.GUI.Settings.General.frmEInvoice();
                        frm.Results = lstB;
                        frm.EInvoice = inv;
                        frm.Show();
                    }
                }
            }
            catch (Exception s)
            {
                var X = s.ToString();
            }
        }
        private void Check_Setting()
        {
            // Runs the settings check and discards its result.
            DBL.ZATCA.ZatcaSetting.Check();
        }

        /// <summary>
        /// Repeats the completion handler's rebinding to the current Results list and reapplies the
        /// column formatting.
        /// </summary>
        private void btnManulUpdate_Click(object sender, EventArgs e)
        {
            BgSr.DataSource = Results;
            dgResult.DataSource = BgSr;
            dgResult.DataSource = Results;
            DG_Format();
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
        /// The order in which the check boxes are added to gbOperations is the order Start reads
        /// their Tags (20, 4, 7, 3).
        /// </summary>
        private void InitializeComponent()
        {
            this.dtFrom = new ZalveRix.CustomControl.DateControl();
            this.label1 = new System.Windows.Forms.Label();
            this.dtTo = new ZalveRix.CustomControl.DateControl();
            this.label2 = new System.Windows.Forms.Label();
            this.btnShow = new System.Windows.Forms.Button();
            this.pnlZATCASetting = new System.Windows.Forms.FlowLayoutPanel();
            this.dgResult = new System.Windows.Forms.DataGridView();
            this.btnClose = new System.Windows.Forms.Button();
            this.cmbMCs = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.gbOperations = new System.Windows.Forms.GroupBox();
            this.checkBox4 = new System.Windows.Forms.CheckBox();
            this.checkBox3 = new System.Windows.Forms.CheckBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.bgP = new System.ComponentModel.BackgroundWorker();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btnManulUpdate = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgResult)).BeginInit();
            this.gbOperations.SuspendLayout();
            this.SuspendLayout();
            // 
            // dtFrom
            // 
            this.dtFrom.BackColor = System.Drawing.Color.FromArgb(226, 222, 208);
            this.dtFrom.CalenderType = '\0';
            this.dtFrom.Date = new System.DateTime(0L);
            this.dtFrom.Location = new System.Drawing.Point(57, 10);
            this.dtFrom.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.dtFrom.Name = "dtFrom";
            this.dtFrom.Size = new System.Drawing.Size(131, 28);
            this.dtFrom.TabIndex = 8;
            this.dtFrom.ValidateStatus = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.label1.Location = new System.Drawing.Point(16, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 17);
            this.label1.TabIndex = 21;
            this.label1.Text = "من :";
            // 
            // dtTo
            // 
            this.dtTo.BackColor = System.Drawing.Color.FromArgb(226, 222, 208);
            this.dtTo.CalenderType = '\0';
            this.dtTo.Date = new System.DateTime(0L);
            this.dtTo.Location = new System.Drawing.Point(281, 10);
            this.dtTo.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.dtTo.Name = "dtTo";
            this.dtTo.Size = new System.Drawing.Size(131, 28);
            this.dtTo.TabIndex = 22;
            this.dtTo.ValidateStatus = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.label2.Location = new System.Drawing.Point(240, 15);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 17);
            this.label2.TabIndex = 23;
            this.label2.Text = "إلى :";
            // 
            // btnShow
            // 
            this.btnShow.BackColor = System.Drawing.Color.FromArgb(116, 116, 112);
            this.btnShow.ForeColor = System.Drawing.Color.Maroon;
            this.btnShow.Image = global::ZalveRix.Properties.Resources.start16;
            this.btnShow.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnShow.Location = new System.Drawing.Point(202, 99);
            this.btnShow.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnShow.Name = "btnShow";
            this.btnShow.Size = new System.Drawing.Size(95, 31);
            this.btnShow.TabIndex = 24;
            this.btnShow.Text = "تنفيذ";
            this.btnShow.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnShow.UseVisualStyleBackColor = false;
            this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
            // 
            // pnlZATCASetting
            // 
            this.pnlZATCASetting.BackColor = System.Drawing.Color.FromArgb(226, 222, 209);
            this.pnlZATCASetting.Location = new System.Drawing.Point(12, 349);
            this.pnlZATCASetting.Name = "pnlZATCASetting";
            this.pnlZATCASetting.Size = new System.Drawing.Size(529, 60);
            this.pnlZATCASetting.TabIndex = 26;
            // 
            // dgResult
            // 
            this.dgResult.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgResult.Location = new System.Drawing.Point(12, 171);
            this.dgResult.Name = "dgResult";
            this.dgResult.Size = new System.Drawing.Size(529, 172);
            this.dgResult.TabIndex = 27;
            this.dgResult.DoubleClick += new System.EventHandler(this.dgResult_DoubleClick);
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.FromArgb(116, 116, 112);
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Image = global::ZalveRix.Properties.Resources.Exit24;
            this.btnClose.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnClose.Location = new System.Drawing.Point(458, 415);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(85, 34);
            this.btnClose.TabIndex = 36;
            this.btnClose.Text = "خروج";
            this.btnClose.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // cmbMCs
            // 
            this.cmbMCs.BackColor = System.Drawing.Color.FromArgb(226, 222, 209);
            this.cmbMCs.FormattingEnabled = true;
            this.cmbMCs.Location = new System.Drawing.Point(97, 103);
            this.cmbMCs.Name = "cmbMCs";
            this.cmbMCs.Size = new System.Drawing.Size(99, 24);
            this.cmbMCs.TabIndex = 37;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.label3.Location = new System.Drawing.Point(15, 107);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(76, 17);
            this.label3.TabIndex = 38;
            this.label3.Text = "رقم الجهاز :";
            // 
            // gbOperations
            // 
            this.gbOperations.BackColor = System.Drawing.Color.FromArgb(226, 222, 209);
            this.gbOperations.Controls.Add(this.checkBox4);
            this.gbOperations.Controls.Add(this.checkBox3);
            this.gbOperations.Controls.Add(this.checkBox2);
            this.gbOperations.Controls.Add(this.checkBox1);
            this.gbOperations.Location = new System.Drawing.Point(44, 45);
            this.gbOperations.Name = "gbOperations";
            this.gbOperations.Size = new System.Drawing.Size(497, 41);
            this.gbOperations.TabIndex = 39;
            this.gbOperations.TabStop = false;
            this.gbOperations.Text = "العمليات الضريبية";
            // 
            // checkBox4
            // 
            this.checkBox4.AutoSize = true;
            this.checkBox4.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
            this.checkBox4.Location = new System.Drawing.Point(18, 16);
            this.checkBox4.Name = "checkBox4";
            this.checkBox4.Size = new System.Drawing.Size(88, 21);
            this.checkBox4.TabIndex = 3;
            this.checkBox4.Tag = "20";
            this.checkBox4.Text = "مرتجع آجل";
            this.checkBox4.UseVisualStyleBackColor = true;
            // 
            // checkBox3
            // 
            this.checkBox3.AutoSize = true;
            this.checkBox3.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
            this.checkBox3.Location = new System.Drawing.Point(132, 16);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new System.Drawing.Size(97, 21);
            this.checkBox3.TabIndex = 2;
            this.checkBox3.Tag = "4";
            this.checkBox3.Text = "مرتجع نقدي";
            this.checkBox3.UseVisualStyleBackColor = true;
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
            this.checkBox2.Location = new System.Drawing.Point(273, 16);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(78, 21);
            this.checkBox2.TabIndex = 1;
            this.checkBox2.Tag = "7";
            this.checkBox2.Text = "مبيع آجل";
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
            this.checkBox1.Location = new System.Drawing.Point(377, 16);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(91, 21);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Tag = "3";
            this.checkBox1.Text = "مبيع نقدي ";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // bgP
            // 
            this.bgP.WorkerReportsProgress = true;
            this.bgP.WorkerSupportsCancellation = true;
            this.bgP.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgP_DoWork);
            this.bgP.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgP_ProgressChanged);
            this.bgP.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgP_RunWorkerCompleted);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 142);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(529, 23);
            this.progressBar1.TabIndex = 40;
            // 
            // btnManulUpdate
            // 
            this.btnManulUpdate.BackColor = System.Drawing.Color.FromArgb(116, 116, 112);
            this.btnManulUpdate.ForeColor = System.Drawing.Color.Maroon;
            this.btnManulUpdate.Image = global::ZalveRix.Properties.Resources.start16;
            this.btnManulUpdate.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnManulUpdate.Location = new System.Drawing.Point(12, 414);
            this.btnManulUpdate.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnManulUpdate.Name = "btnManulUpdate";
            this.btnManulUpdate.Size = new System.Drawing.Size(112, 25);
            this.btnManulUpdate.TabIndex = 41;
            this.btnManulUpdate.Text = "تحديث يدوي";
            this.btnManulUpdate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnManulUpdate.UseVisualStyleBackColor = false;
            this.btnManulUpdate.Visible = false;
            this.btnManulUpdate.Click += new System.EventHandler(this.btnManulUpdate_Click);
            // 
            // frmCheckEInvoice
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(555, 474);
            this.Controls.Add(this.btnManulUpdate);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.gbOperations);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmbMCs);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.dgResult);
            this.Controls.Add(this.pnlZATCASetting);
            this.Controls.Add(this.btnShow);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.dtTo);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dtFrom);
            this.Name = "frmCheckEInvoice";
            this.Text = "التحقق من النظام للربط مع الزكاه";
            this.Load += new System.EventHandler(this.frmCheckEInvoice_Load);
            this.Controls.SetChildIndex(this.dtFrom, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.dtTo, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.btnShow, 0);
            this.Controls.SetChildIndex(this.pnlZATCASetting, 0);
            this.Controls.SetChildIndex(this.dgResult, 0);
            this.Controls.SetChildIndex(this.btnClose, 0);
            this.Controls.SetChildIndex(this.cmbMCs, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.gbOperations, 0);
            this.Controls.SetChildIndex(this.progressBar1, 0);
            this.Controls.SetChildIndex(this.btnManulUpdate, 0);
            ((System.ComponentModel.ISupportInitialize)(this.dgResult)).EndInit();
            this.gbOperations.ResumeLayout(false);
            this.gbOperations.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// One grid row per checked invoice. Errs and Warrning are the lengths of ErrMsg and WarrMsg,
    /// and the property names double as the grid column names used by DG_Format and the
    /// double-click handler.
    /// </summary>
    public class ReObj
    {
        public string UUID { get; set; }
        public int Errs { get; set; }
        public int Warrning { get; set; }
        public List<MessageModel> ErrMsg { get; set; }
        public List<MessageModel> WarrMsg { get; set; }
    }
}
