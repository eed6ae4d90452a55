/*
 * Lists the e-invoice records for a date range and invoice type, lets the user narrow them to
 * unsent or rejected items, and opens follow-up screens for the selected row. btnGenerate_Click
 * queries once into RepRes. Filter_Result then rebinds the grid through BingSr from that list
 * without querying again. getCounts totals sent and unsent over the whole list, not the filtered
 * view. The two filter check boxes clear each other, so at most one is checked. Reissued rows are
 * coloured and announced by a legend, and rebuilding is offered only for a sent row with errors
 * that has not been reissued; saving a reissue reruns the query.
 */
namespace ZalveRix.GUI.Zatca
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using DAL.ZATCA;
    using DBL;
    using Entity;
    using ZalveRix.DB;

    /// <summary>
    /// Fills the inherited rptParent members dtFrom, dtTo, _dgResult, ReportTitle and ReportPeriod
    /// from this form's own controls and values.
    /// </summary>
    public class frmReport : rptParent
    {
        private DataGridView dg;
        private GroupBox groupBox1;
        private Label label6;
        private TextBox txtNotSent;
        private Label label4;
        private TextBox txtSent;
        private Label label2;
        private ZalveRix.CustomControl.DateControl dtTo;
        private Button btnGenerate;
        private Label label1;
        private ZalveRix.CustomControl.DateControl dtFrom;
        private EInvoice zkDAL = new EInvoice();
        private BindingSource BingSr = new BindingSource();
        private ComboBox cmbInvType;
        private CheckBox ckUnSentOption;
        private Button button1;
        /// <summary>
        /// Stays null until the first generate; Filter_Result and dg_DoubleClick check for null
        /// before using it.
        /// </summary>
        private System.Collections.Generic.List<object> RepRes = null;
        /// <summary>
        /// Built in code rather than in InitializeComponent, and added to the form by the
        /// constructor.
        /// </summary>
        private readonly CheckBox rejectedOnly = new CheckBox();
        private readonly Label reissuedLegend = new Label();
        /// <summary>
        /// Shared by the legend and MarkReissuedRow, so the legend matches the coloured rows.
        /// </summary>
        private static readonly Color ReissuedBackground = Color.FromArgb(229, 244, 232);
        private static readonly Color ReissuedForeground = Color.FromArgb(27, 77, 49);
        private IContainer components = null;

        public frmReport()
        {
            this.InitializeComponent();
            // Hands the form's date controls to the base members of the same name;
            // btnGenerate_Click and PreparePrinting read them through base.
            base.dtFrom = this.dtFrom;
            base.dtTo = this.dtTo;
            rejectedOnly.Name = "rejectedOnly";
            rejectedOnly.Text = "الفواتير المرفوضة";
            rejectedOnly.AutoSize = true;
            // Placed on the same line as ckUnSentOption by reading its Top, which only works after
            // InitializeComponent has created it.
            rejectedOnly.Location = new Point(200, ckUnSentOption.Top);
            rejectedOnly.CheckedChanged += RejectedOnly_CheckedChanged;
            this.Controls.Add(rejectedOnly);

            reissuedLegend.Text = "أُعيد إصدارها";
            reissuedLegend.AutoSize = true;
            reissuedLegend.Location = new Point(510, ckUnSentOption.Top + 2);
            reissuedLegend.BackColor = ReissuedBackground;
            reissuedLegend.ForeColor = ReissuedForeground;
            reissuedLegend.Visible = false;
            this.Controls.Add(reissuedLegend);
            dg.CellFormatting += MarkReissuedRow;
            // Starts disabled; UpdateRebuildButton enables it when the selected row qualifies, and
            // selection changes re-evaluate it.
            button1.Enabled = false;
            dg.SelectionChanged += (sender, args) => UpdateRebuildButton();
        }

        private void btnGenerate_Click(object sender, EventArgs e)
        {
            // PreInvType fills the combo with ComboBoxItem entries whose Value is "S" or "T", so
            // char.Parse gets a single character.
            ComboBoxItem selectedItem = cmbInvType.SelectedItem as ComboBoxItem;

            RepRes = zkDAL.ListInvoice(
                            base.dtFrom.getDateAsInt(),
                            base.dtTo.getDateAsInt(),
                            char.Parse(selectedItem.Value)
                            );

            // Reuses the current check box states, so regenerating keeps whichever filter is
            // active.
            Filter_Result(ckUnSentOption.Checked);
            PreparePrinting();
            // Counts the full result, whatever filter the grid shows.
            getCounts();
        }

        private void PreparePrinting()
        {

            _dgResult = dg;
            ReportTitle = " تقرير الفواتير المرسلة للزكاه ";
            // The "####-##-##" mask splits an eight-digit value into 4-2-2 digits with dashes.
            ReportPeriod = " من : " + base.dtFrom.getDateAsInt().ToString("####-##-##") + " إلى : " + base.dtTo.getDateAsInt().ToString("####-##-##");
        }

        private void PreInvType()
        {
            // Removes the plain string items added in InitializeComponent, so every item is a
            // ComboBoxItem.
            cmbInvType.Items.Clear();
            cmbInvType.Items.Add(new ComboBoxItem() { Text = "مبسطة", Value = "S" });
            cmbInvType.Items.Add(new ComboBoxItem() { Text = "ضريبية", Value = "T" });
            cmbInvType.DisplayMember = "Text";
            cmbInvType.ValueMember = "Value";
            cmbInvType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbInvType.SelectedIndex = 0;
        }

        private void Format_DG()
        {
            // Skipped when nothing is bound, so the column lookups by name are only reached when
            // rows are present.
            if (BingSr != null && BingSr.Count > 0)
            {

                // These columns are hidden rather than removed, because the double-click, rebuild
                // and reissue code reads them by name.
                dg.Columns["MOVMNT"].Visible = false;
                dg.Columns["STATUS"].Visible = false;
                dg.Columns["ISSYEAR"].Visible = false;
                dg.Columns["UIID"].Visible = false;
                dg.Columns["REISSUED"].Visible = false;
                dg.Columns["MCNO"].Visible = false;

                dg.Columns["INVNO"].HeaderText = "الفاتورة";
                dg.Columns["INVNO"].Width = 85;
                dg.Columns["Operation_Name"].HeaderText = "العملية";
                dg.Columns["Operation_Name"].Width = 85;
                dg.Columns["ISSDAT"].HeaderText = "التاريخ";
                dg.Columns["ISSDAT"].Width = 85;
                // ISSDAT is numeric, so this mask inserts slashes between the digit groups.
                dg.Columns["ISSDAT"].DefaultCellStyle.Format = "####/##/##";
                dg.Columns["ERRS"].HeaderText = "الخطاء";
                dg.Columns["ERRS"].Width = 85;
                dg.Columns["WARNING"].HeaderText = "تنبيهات";
                dg.Columns["WARNING"].Width = 85;

            }
        }

        private void dg_DoubleClick(object sender, EventArgs e)
        {
            // Ignores double-clicks with no current cell or on the new-row placeholder.
            if (dg.CurrentCell == null || dg.CurrentRow.IsNewRow)
                return;

            // In the rejected view the invoice itself is opened; otherwise the authority's
            // messages for the row are shown.
            if (rejectedOnly.Checked)
            {
                OpenRejectedInvoice(dg.CurrentRow);
            }
            else if (RepRes != null && RepRes.Count > 0)
            {
                int MOVMT = 0, ISSDAT = 0, INVNO = 0, ISSYEAR = 0, MCNO = 0;

                // An unparsable cell leaves the matching variable at 0.
                int.TryParse(dg["MOVMNT", dg.CurrentCell.RowIndex].Value.ToString(), out MOVMT);
                int.TryParse(dg["ISSDAT", dg.CurrentCell.RowIndex].Value.ToString(), out ISSDAT);
                int.TryParse(dg["INVNO", dg.CurrentCell.RowIndex].Value.ToString(), out INVNO);
                int.TryParse(dg["ISSYEAR", dg.CurrentCell.RowIndex].Value.ToString(), out ISSYEAR);
                int.TryParse(dg["MCNO", dg.CurrentCell.RowIndex].Value.ToString(), out MCNO);

                // frmZatcaMessages reads these keys in its Load handler, so they are set before
                // Show.
                frmZatcaMessages frm = new frmZatcaMessages();
                frm.INVNO = INVNO;
                frm.MOVMNT = MOVMT;
                frm.ISSDAT = ISSDAT;
                frm.ISSYEAR = ISSYEAR;
                frm.MCNO = MCNO;
                frm.Show();
            }
        }

        /// <summary>
        /// Resolves a rejected row to a local invoice and opens it in frmInvoices; each failed step
        /// shows a message and opens nothing.
        /// </summary>
        private void OpenRejectedInvoice(DataGridViewRow row)
        {
            int movement = Convert.ToInt32(row.Cells["MOVMNT"].Value);
            int invoiceNo = Convert.ToInt32(row.Cells["INVNO"].Value);
            int issueYear = Convert.ToInt32(row.Cells["ISSYEAR"].Value);
            // The document identifier must parse as a Guid before any lookup is done.
            if (!Guid.TryParse(Convert.ToString(row.Cells["UIID"].Value), out Guid uiid))
            {
                MessageBox.Show(this, "معرّف المستند الإلكتروني غير صالح.");
                return;
            }
            // Only these five movement kinds continue; any other kind is refused with a message.
            switch (movement)
            {
                case (int)InvConst.CA:
                case (int)InvConst.CS:
                case (int)InvConst.DCSA:
                case (int)InvConst.DA:
                case (int)InvConst.DS:
                    break;
                default:
                    MessageBox.Show(this, "هذا النوع من المستندات لا يفتح من شاشة الفواتير.");
                    return;
            }

            try
            {
                // A null result means no single local invoice matched the number, movement, year
                // and identifier.
                int? localId = new cInvoices().FindInvoiceBook(invoiceNo, movement, issueYear, uiid);
                if (!localId.HasValue)
                {
                    MessageBox.Show(this, "تعذّر مطابقة المستند المرفوض مع فاتورة واحدة في الشركة الحالية.");
                    return;
                }
                var frm = new Transactions.frmInvoices(movement, invoiceNo, localId.Value)
                {
                    ISSYEAR = issueYear
                };
                frm.Show();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                ErrorLog.ErrLog(ex.ToString());
                MessageBox.Show(this, "تعذّر قراءة بيانات الفاتورة.");
            }
        }

        private void frmReport_Load(object sender, EventArgs e)
        {
            PreInvType();
        }

        private void getCounts()
        {
            int Sent = 0, NotSent = 0;

            // Any item whose STATUS is not true, a missing one included, counts as not sent.
            foreach (object item in RepRes)
            {
                dynamic x = ObjectTools.ToDynamic(item);
                if (x.STATUS is bool && x.STATUS)
                    Sent += 1;
                else
                    NotSent += 1;
            }

            txtSent.Text = Sent.ToString();
            txtNotSent.Text = NotSent.ToString();
        }

        private void ckUnSentOption_CheckedChanged(object sender, EventArgs e)
        {
            // Clearing the other box raises its CheckedChanged, which already filters; the call
            // below then repeats the same result.
            if (ckUnSentOption.Checked) rejectedOnly.Checked = false;
            Filter_Result(ckUnSentOption.Checked);
        }

        private void RejectedOnly_CheckedChanged(object sender, EventArgs e)
        {
            if (rejectedOnly.Checked) ckUnSentOption.Checked = false;
            // Passes false after clearing the unsent box, but the rejected branch of Filter_Result
            // takes precedence anyway.
            Filter_Result(ckUnSentOption.Checked);
        }

        private void Filter_Result(bool notSent)
        {
            if (RepRes == null) return;
            // Mono's grid moves to the list's old position when the list is replaced, which is out
            // of range for a shorter or empty list; the grid is unbound while the list changes.
            dg.DataSource = null;

            // Checked first, so the rejected filter wins over notSent.
            if (rejectedOnly.Checked)
            {
                // الفواتير المرفوضة فقط (ERRS > 0)
                BingSr.DataSource = RepRes.Where(x =>
                {
                    // Read by reflection on each item's runtime type, so every item needs an ERRS
                    // property.
                    var t = x.GetType();
                    object v = t.GetProperty("ERRS").GetValue(x);
                    // DBNull is tested before conversion, and such rows count as not rejected.
                    return v != DBNull.Value && Convert.ToInt32(v) > 0;
                }).ToList();
            }
            else if (notSent)
            {
                // STATUS converts to 0 for false, so this keeps the unsent items; a DBNull STATUS
                // is unsent too, as getCounts counts it.
                List<object> modified = RepRes.Where(x =>
                {
                    object v = x.GetType().GetProperty("STATUS").GetValue(x);
                    return v == DBNull.Value || Convert.ToInt32(v) == 0;
                }).ToList();
                BingSr.DataSource = modified;
            }
            else
            {
                // Binds RepRes itself rather than a filtered copy.
                BingSr.DataSource = RepRes; // full list
            }

            dg.DataSource = BingSr;
            dg.Refresh();
            // Runs after binding, because the named columns exist only once the grid has generated
            // them.
            Format_DG();
            // The legend shows only while at least one row in the current view is reissued.
            reissuedLegend.Visible = dg.Rows.Cast<DataGridViewRow>().Any(IsReissued);
            if (reissuedLegend.Visible)
            {
                reissuedLegend.BackColor = ReissuedBackground;
                reissuedLegend.ForeColor = ReissuedForeground;
            }
            // Rebinding can move the current row, so button1 is re-evaluated.
            UpdateRebuildButton();
        }


        /// <summary>
        /// True only for a bound row whose REISSUED cell holds the boolean true; DBNull or a
        /// missing column count as not reissued.
        /// </summary>
        private bool IsReissued(DataGridViewRow row)
        {
            return row != null && row.DataBoundItem != null &&
                   dg.Columns.Contains("REISSUED") &&
                   row.Cells["REISSUED"].Value is bool reissued && reissued;
        }

        private void MarkReissuedRow(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Header cells have a negative row index and are skipped.
            if (e.RowIndex < 0 || !IsReissued(dg.Rows[e.RowIndex])) return;
            e.CellStyle.BackColor = ReissuedBackground;
            e.CellStyle.ForeColor = ReissuedForeground;
            // Selected reissued rows use a darker green with white text, so they stay distinct
            // when selected.
            e.CellStyle.SelectionBackColor = Color.FromArgb(38, 100, 63);
            e.CellStyle.SelectionForeColor = Color.White;
        }

        private void UpdateRebuildButton()
        {
            // Enabled only for a bound, non-reissued row with STATUS true and ERRS above zero; for
            // example STATUS true with ERRS 2 enables it, while ERRS 0 or DBNull disables it.
            var row = dg.CurrentRow;
            // لا يمكن إعادة بناء المستند إذا أُعيد إصداره بالفعل
            button1.Enabled = row != null && row.DataBoundItem != null && !IsReissued(row) &&
                              dg.Columns.Contains("STATUS") && dg.Columns.Contains("ERRS") &&
                              row.Cells["STATUS"].Value != DBNull.Value &&
                              Convert.ToBoolean(row.Cells["STATUS"].Value) &&
                              row.Cells["ERRS"].Value != DBNull.Value &&
                              Convert.ToInt32(row.Cells["ERRS"].Value) > 0;
        }


        private void button1_Click(object sender, EventArgs e)
        {
            // Re-checks the rule at click time in case the current row changed without a selection
            // event.
            UpdateRebuildButton();
            if (!button1.Enabled || dg.CurrentCell == null) return;

            int MOVMNT = 0, ISSYEAR = 0, INVNO = 0;
            string UIID;

            int.TryParse(dg["MOVMNT", dg.CurrentCell.RowIndex].Value.ToString(), out MOVMNT);
            int.TryParse(dg["INVNO", dg.CurrentCell.RowIndex].Value.ToString(), out INVNO);
            int.TryParse(dg["ISSYEAR", dg.CurrentCell.RowIndex].Value.ToString(), out ISSYEAR);
            UIID = dg["UIID", dg.CurrentCell.RowIndex].Value.ToString();

            frmReCreateEInvoice frm = new frmReCreateEInvoice();
            frm.MOVMNT = MOVMNT;
            frm.INVNO = INVNO;
            frm.ISSYEAR = ISSYEAR;
            frm.UIID = UIID;
            // ReissueSaved triggers a fresh query. BeginInvoke needs a created handle and runs the
            // query after the event returns. IsDisposed is checked again when it runs, since the
            // report may close in between.
            frm.ReissueSaved += (reissueSender, args) =>
            {
                if (!IsDisposed && IsHandleCreated)
                    BeginInvoke(new Action(() => { if (!IsDisposed) btnGenerate_Click(this, EventArgs.Empty); }));
            };

            frm.Show();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// cmbInvType's string items set here are replaced by PreInvType on Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.dg = new DataGridView();
            this.groupBox1 = new GroupBox();
            this.label6 = new Label();
            this.txtNotSent = new TextBox();
            this.label4 = new Label();
            this.txtSent = new TextBox();
            this.label2 = new Label();
            this.dtTo = new ZalveRix.CustomControl.DateControl();
            this.btnGenerate = new Button();
            this.label1 = new Label();
            this.dtFrom = new ZalveRix.CustomControl.DateControl();
            this.cmbInvType = new ComboBox();
            this.ckUnSentOption = new CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.ptrInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dg)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            this.btnExport.Location = new System.Drawing.Point(516, 12);
            this.btnExit.Location = new System.Drawing.Point(519, 391);
            this.btnExit.Size = new System.Drawing.Size(92, 38);
            this.btnPrint.Location = new System.Drawing.Point(418, 12);
            this.ptrInfo.Location = new System.Drawing.Point(14, 410);
            this.dg.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dg.Location = new System.Drawing.Point(12, 99);
            this.dg.Name = "dg";
            this.dg.Size = new System.Drawing.Size(596, 205);
            this.dg.TabIndex = 152;
            this.dg.DoubleClick += new System.EventHandler(this.dg_DoubleClick);
            this.groupBox1.BackColor = System.Drawing.Color.FromArgb(226, 222, 209);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.txtNotSent);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.txtSent);
            this.groupBox1.Location = new System.Drawing.Point(14, 343);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(409, 49);
            this.groupBox1.TabIndex = 151;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "عدد الرسائل ";
            this.label6.AutoSize = true;
            this.label6.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.label6.Location = new System.Drawing.Point(311, 22);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(85, 19);
            this.label6.TabIndex = 145;
            this.label6.Text = "الغير مرسلة :";
            this.txtNotSent.BackColor = System.Drawing.Color.FromArgb(226, 222, 209);
            this.txtNotSent.Location = new System.Drawing.Point(223, 17);
            this.txtNotSent.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtNotSent.Name = "txtNotSent";
            this.txtNotSent.ReadOnly = true;
            this.txtNotSent.Size = new System.Drawing.Size(86, 25);
            this.txtNotSent.TabIndex = 141;
            this.txtNotSent.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.label4.AutoSize = true;
            this.label4.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.label4.Location = new System.Drawing.Point(111, 20);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(62, 19);
            this.label4.TabIndex = 139;
            this.label4.Text = "المرسلة :";
            this.txtSent.BackColor = System.Drawing.Color.FromArgb(226, 222, 209);
            this.txtSent.Location = new System.Drawing.Point(19, 17);
            this.txtSent.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtSent.Name = "txtSent";
            this.txtSent.ReadOnly = true;
            this.txtSent.Size = new System.Drawing.Size(86, 25);
            this.txtSent.TabIndex = 142;
            this.txtSent.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.label2.Location = new System.Drawing.Point(182, 63);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(37, 19);
            this.label2.TabIndex = 150;
            this.label2.Text = "إلى :";
            this.dtTo.BackColor = System.Drawing.Color.FromArgb(224, 231, 255);
            this.dtTo.CalenderType = '\0';
            this.dtTo.Date = new System.DateTime(0L);
            this.dtTo.Location = new System.Drawing.Point(219, 58);
            this.dtTo.Name = "dtTo";
            this.dtTo.Size = new System.Drawing.Size(111, 32);
            this.dtTo.TabIndex = 149;
            this.dtTo.ValidateStatus = false;
            this.btnGenerate.BackColor = System.Drawing.Color.FromArgb(116, 116, 112);
            this.btnGenerate.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.btnGenerate.ForeColor = System.Drawing.Color.Navy;
            this.btnGenerate.Image = global::ZalveRix.Properties.Resources.start16;
            this.btnGenerate.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnGenerate.Location = new System.Drawing.Point(522, 58);
            this.btnGenerate.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnGenerate.Name = "btnGenerate";
            this.btnGenerate.Size = new System.Drawing.Size(86, 33);
            this.btnGenerate.TabIndex = 148;
            this.btnGenerate.Text = "تنفيذ";
            this.btnGenerate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnGenerate.UseVisualStyleBackColor = false;
            this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.label1.Location = new System.Drawing.Point(17, 65);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(33, 19);
            this.label1.TabIndex = 147;
            this.label1.Text = "من :";
            this.dtFrom.BackColor = System.Drawing.Color.FromArgb(224, 231, 255);
            this.dtFrom.CalenderType = '\0';
            this.dtFrom.Date = new System.DateTime(0L);
            this.dtFrom.Location = new System.Drawing.Point(53, 58);
            this.dtFrom.Name = "dtFrom";
            this.dtFrom.Size = new System.Drawing.Size(111, 31);
            this.dtFrom.TabIndex = 146;
            this.dtFrom.ValidateStatus = false;
            this.cmbInvType.FormattingEnabled = true;
            this.cmbInvType.Items.AddRange(new object[] {
            "مبسطة ",
            "ضريبية"});
            this.cmbInvType.Location = new System.Drawing.Point(348, 62);
            this.cmbInvType.Name = "cmbInvType";
            this.cmbInvType.Size = new System.Drawing.Size(121, 25);
            this.cmbInvType.TabIndex = 153;
            this.ckUnSentOption.AutoSize = true;
            this.ckUnSentOption.Location = new System.Drawing.Point(12, 310);
            this.ckUnSentOption.Name = "ckUnSentOption";
            this.ckUnSentOption.Size = new System.Drawing.Size(164, 23);
            this.ckUnSentOption.TabIndex = 154;
            this.ckUnSentOption.Text = "إظهار فقط الغير مرسلة";
            this.ckUnSentOption.UseVisualStyleBackColor = true;
            this.ckUnSentOption.CheckedChanged += new System.EventHandler(this.ckUnSentOption_CheckedChanged);
            this.button1.BackColor = System.Drawing.Color.FromArgb(116, 116, 112);
            this.button1.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.button1.ForeColor = System.Drawing.Color.Navy;
            this.button1.Image = global::ZalveRix.Properties.Resources.start16;
            this.button1.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.button1.Location = new System.Drawing.Point(418, 357);
            this.button1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(86, 33);
            this.button1.TabIndex = 155;
            this.button1.Text = "إعادة بناء";
            this.button1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(617, 434);
            this.Controls.Add((this.button1));
            this.Controls.Add((this.ckUnSentOption));
            this.Controls.Add((this.cmbInvType));
            this.Controls.Add((this.dg));
            this.Controls.Add((this.groupBox1));
            this.Controls.Add((this.label2));
            this.Controls.Add((this.dtTo));
            this.Controls.Add((this.btnGenerate));
            this.Controls.Add((this.label1));
            this.Controls.Add((this.dtFrom));
            this.Name = "frmReport";
            this.Text = "تقرير الربط مع الزكاه";
            this.Load += new System.EventHandler(this.frmReport_Load);
            this.Controls.SetChildIndex(this.dtFrom, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.btnGenerate, 0);
            this.Controls.SetChildIndex(this.dtTo, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.dg, 0);
            this.Controls.SetChildIndex(this.cmbInvType, 0);
            this.Controls.SetChildIndex(this.ckUnSentOption, 0);
            this.Controls.SetChildIndex(this.btnPrint, 0);
            this.Controls.SetChildIndex(this.btnExit, 0);
            this.Controls.SetChildIndex(this.btnExport, 0);
            this.Controls.SetChildIndex(this.ptrInfo, 0);
            this.Controls.SetChildIndex(this.button1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.ptrInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dg)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
