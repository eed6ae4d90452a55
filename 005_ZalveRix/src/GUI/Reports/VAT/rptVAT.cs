/*
 * Shows VAT transactions for a date range as a grid, filtered to purchase movements, sales
 * movements or both. Clicking Show joins the movement codes held in the two checkbox Tags and
 * fetches rows from the data layer. It binds them to dgVAT, formats and highlights the rows that
 * have a review amount, and totals the figures into the text boxes. It then hands the grid and
 * summary lines to the printing members inherited from rptParent. The exempt and review fields are
 * shared between the totalling and printing steps, so totals must be computed before printing is
 * prepared. A floating alert button opens a modal list of the flagged rows, rebuilt from the
 * grid's current rows.
 */
using DBL;
using DBL.Printing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace ZalveRix.GUI.Reports.VAT
{
    public class rptVAT : rptParent
    {
        /// <summary>
        /// Data-layer object kept for the form's lifetime and reused on every Show click.
        /// </summary>
        DAL.Reports.VAT dal = new DAL.Reports.VAT();
        /// <summary>
        /// Exempt and review totals per side, reset and filled by Calcolate_Net and read only by
        /// PreparePrinting for the printed summary lines.
        /// </summary>
        decimal _purchaseExempt = 0;
        decimal _salesExempt = 0;
        decimal _purchaseReview = 0;
        decimal _salesReview = 0;
        /// <summary>
        /// Created in code by SetupReviewAlertButton instead of InitializeComponent; its text and
        /// visibility are driven by FormatDG.
        /// </summary>
        Button _reviewAlertButton;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnShow;
        private System.Windows.Forms.Label label2;
        private ZalveRix.CustomControl.DateControl dtTo;
        private ZalveRix.CustomControl.DateControl dtFrom;
        private System.Windows.Forms.DataGridView dgVAT;
        private System.Windows.Forms.CheckBox ckPurchase;
        private System.Windows.Forms.CheckBox ckSales;
        private System.Windows.Forms.TextBox txtPurchaseNet;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtSalesNet;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtVATNet;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtNVPurchaseNet;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtNVSalesNet;
        private System.Windows.Forms.GroupBox gbPurchase;
        private System.Windows.Forms.GroupBox gbSales;
        private System.ComponentModel.IContainer components = null;
        public rptVAT()
        {
            InitializeComponent();
            // The button must exist before ConfigureResponsiveReportLayout runs, because that
            // method sets the button's Anchor.
            SetupReviewAlertButton();
            ConfigureResponsiveReportLayout();
            // Hands this form's date controls to the inherited members of the same name, which the
            // fields declared here hide.
            base.dtFrom = this.dtFrom;
            base.dtTo   = this.dtTo;
        }
        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void btnShow_Click(object sender, EventArgs e)
        {
            Generate_Report();
        }
        private void Generate_Report()
        {
            // With neither checkbox ticked nothing is fetched, and the grid, totals and print
            // settings keep their previous values.
            if (ckPurchase.Checked == false && ckSales.Checked == false) return;
            string operations = "";
            if (ckPurchase.Checked == true)
                operations = ckPurchase.Tag.ToString().Trim();
            if (ckSales.Checked == true)
            {
                // A comma is added only when purchase codes are already present, so ticking both
                // gives "1,2,26,27,25,30,3,4,7,20,31,32,33,34" and sales alone gives no leading
                // comma.
                if (operations.Trim() != "")
                    operations += ",";

                operations += ckSales.Tag.ToString().Trim();
            }

            // Hidden before rebinding because FormatDG only touches the button when rows come
            // back, so an empty result would otherwise leave an alert from the previous run.
            _reviewAlertButton.Visible = false;
            List<dynamic> lst = dal.getVATTransaction(dtFrom.getDateAsInt(), dtTo.getDateAsInt(),operations);
            dgVAT.DataSource = lst;
            FormatDG();
            // Calcolate_Net must run before PreparePrinting, which copies the text boxes and the
            // exempt and review fields it fills.
            Calcolate_Net(lst);
            PreparePrinting();
        }
        private void FormatDG()
        {
            // Every column name below must match a property of the returned rows. An unknown name
            // makes the column indexer return null, and the following property set then throws.
            if (dgVAT.Rows.Count > 0)
            {
                dgVAT.Columns["MOVMNT"].Visible = false;
                dgVAT.Columns["VATOPR"].Visible = false;
                dgVAT.Columns["NOTVATAMT"].Visible = false;

                dgVAT.Columns["TransName"].HeaderText = "الحركة";
                dgVAT.Columns["TransName"].Width = 120;

                dgVAT.Columns["INVNO"].HeaderText = "الرقم";
                dgVAT.Columns["INVNO"].Width = 85;
                dgVAT.Columns["ISSDAT"].HeaderText = "التاريخ";
                dgVAT.Columns["ISSDAT"].Width = 85;
                // A custom numeric format, so an integer such as 12345678 shows as "1234-56-78";
                // it has no effect if the value is not numeric.
                dgVAT.Columns["ISSDAT"].DefaultCellStyle.Format = "####-##-##";

                dgVAT.Columns["Transaction_Title"].HeaderText = "الوصف";
                dgVAT.Columns["Transaction_Title"].Width = 100;
                dgVAT.Columns["Transaction_Amount"].HeaderText = "الإجمالي";
                dgVAT.Columns["Transaction_Amount"].Width = 85;
                dgVAT.Columns["Transaction_Amount"].DefaultCellStyle.Format = "n";

                dgVAT.Columns["VATAMT"].HeaderText = "خاضع للضريبة";
                dgVAT.Columns["VATAMT"].Width = 85;
                dgVAT.Columns["VATAMT"].DefaultCellStyle.Format = "n";

                dgVAT.Columns["ZEROAMT"].HeaderText = "خاضع 0%";
                dgVAT.Columns["ZEROAMT"].DefaultCellStyle.Format = "n";

                dgVAT.Columns["EXEMPTAMT"].HeaderText = "معفى";
                dgVAT.Columns["EXEMPTAMT"].DefaultCellStyle.Format = "n";

                dgVAT.Columns["VATREVIEWAMT"].HeaderText = "مراجعة ضريبية";
                dgVAT.Columns["VATREVIEWAMT"].DefaultCellStyle.Format = "n";
                dgVAT.Columns["OUTSCOPEAMT"].Visible = false;

                // Counts and colours rows whose review amount is nonzero. Null or unparsable cells
                // leave TryParse at 0, so such rows are not flagged. The same test is repeated in
                // ShowVATReviewSummary.
                int reviewRows = 0;
                foreach (DataGridViewRow row in dgVAT.Rows)
                {
                    decimal reviewAmount = 0;
                    decimal.TryParse(Convert.ToString(row.Cells["VATREVIEWAMT"].Value), out reviewAmount);
                    if (reviewAmount != 0)
                    {
                        reviewRows++;
                        row.DefaultCellStyle.BackColor = Color.LemonChiffon;
                        row.DefaultCellStyle.ForeColor = Color.DarkRed;
                        row.DefaultCellStyle.SelectionBackColor = Color.Firebrick;
                        row.DefaultCellStyle.SelectionForeColor = Color.White;
                    }
                }
                _reviewAlertButton.Text = "⚠ مراجعة ضريبية (" + reviewRows + ")";
                _reviewAlertButton.Visible = reviewRows > 0;

                dgVAT.Columns["VATLIN"].HeaderText = "الضريبة";
                dgVAT.Columns["VATLIN"].Width = 85;
                dgVAT.Columns["VATLIN"].DefaultCellStyle.Format = "n";

                dgVAT.Columns["Ref"].HeaderText = "المرجع";
                dgVAT.Columns["Ref"].Width = 100;

                dgVAT.Columns["VATNO"].HeaderText = "الرقم الضريبي";
                dgVAT.Columns["VATNO"].Width = 120;
                dgVAT.Columns["VATNAME"].HeaderText = "الحســـــاب";
                dgVAT.Columns["VATNAME"].Width = 150;
            }
        }

        private void SetupReviewAlertButton()
        {
            // Placed at a fixed point near the bottom-right of the grid.
            // ConfigureResponsiveReportLayout later anchors it to the bottom and right so it
            // follows resizing.
            _reviewAlertButton = new Button()
            {
                Name = "btnVATReviewAlert",
                Text = "⚠ مراجعة ضريبية (0)",
                Location = new System.Drawing.Point(690, 355),
                Size = new System.Drawing.Size(190, 30),
                BackColor = Color.LemonChiffon,
                ForeColor = Color.DarkRed,
                Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                RightToLeft = RightToLeft.Yes,
                Visible = false,
                UseVisualStyleBackColor = false
            };
            _reviewAlertButton.Click += (sender, e) => ShowVATReviewSummary();
            this.Controls.Add(_reviewAlertButton);
            // Brought to front so the designer-added controls do not cover it.
            _reviewAlertButton.BringToFront();
        }

        private void ConfigureResponsiveReportLayout()
        {
            // Sizes the window to the screen's working area, clamped to 700–1000 by 400–580. For a
            // 1366 by 728 area that gives 1000 by 580. For an 800 by 600 area it gives 768 by 552.
            Rectangle workingArea = Screen.FromControl(this).WorkingArea;
            int targetWidth  = Math.Max(700, Math.Min(1000, workingArea.Width  - 32));
            int targetHeight = Math.Max(400, Math.Min(580,  workingArea.Height - 48));

            // Grid fills majority of window
            dgVAT.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            // Bottom controls anchor to the bottom edge so they stay at window edges
            gbPurchase.Anchor        = AnchorStyles.Bottom | AnchorStyles.Left;
            gbSales.Anchor           = AnchorStyles.Bottom | AnchorStyles.Left;
            label5.Anchor            = AnchorStyles.Bottom | AnchorStyles.Left;
            txtVATNet.Anchor         = AnchorStyles.Bottom | AnchorStyles.Left;
            _reviewAlertButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnExit.Anchor           = AnchorStyles.Bottom | AnchorStyles.Right;
            ptrInfo.Anchor           = AnchorStyles.Bottom | AnchorStyles.Left;

            // Top-toolbar overlays: top + right
            btnPrint.Anchor  = AnchorStyles.Top | AnchorStyles.Right;
            btnExport.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            // The size is applied after the anchors are set, so the anchored controls shift with
            // the new client size instead of staying at their designer positions.
            this.ClientSize = new Size(targetWidth, targetHeight);

            // Center the report title label now and after every resize
            label9.Left = Math.Max(10, (ClientSize.Width - label9.Width) / 2);
            this.SizeChanged += (s, ev) =>
                label9.Left = Math.Max(10, (ClientSize.Width - label9.Width) / 2);
        }

        /// <summary>
        /// Builds a modal dialog listing only the grid rows with a nonzero review amount. It reads
        /// the bound dgVAT cells rather than the fetched list, so it reflects the last Show. With
        /// no prior Show it opens with an empty grid.
        /// </summary>
        private void ShowVATReviewSummary()
        {
            Rectangle workingArea = Screen.FromControl(this).WorkingArea;
            int formWidth  = Math.Max(320, Math.Min(800, workingArea.Width  - 32));
            int formHeight = Math.Max(260, Math.Min(400, workingArea.Height - 48));

            Form form = new Form()
            {
                Text = "العمليات التي تحتاج مراجعة ضريبية",
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.Sizable,
                MinimizeBox = false,
                MaximizeBox = true,
                ShowInTaskbar = false,
                RightToLeft = RightToLeft.Yes,
                RightToLeftLayout = true,
                Font = this.Font,
                Size = new Size(formWidth, formHeight)
            };

            Label note = new Label()
            {
                Dock = DockStyle.Top,
                Height = 34,
                TextAlign = ContentAlignment.MiddleRight,
                Padding = new Padding(8, 0, 8, 0),
                Text = "هذه العمليات لم تُحتسب ضمن خاضع 0%؛ راجع فئة الضريبة وقيمة الضريبة المحفوظة في تفاصيل الفاتورة."
            };

            // Columns are added by hand with AutoGenerateColumns off, and rows are added as plain
            // values in column order.
            DataGridView grid = new DataGridView()
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = SystemColors.Window,
                AutoGenerateColumns = false,
                RowHeadersVisible = false
            };

            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "MovementColumn", HeaderText = "الحركة", FillWeight = 75 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "InvoiceColumn", HeaderText = "رقم الفاتورة", FillWeight = 60 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "DateColumn", HeaderText = "التاريخ", FillWeight = 75 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "AccountColumn", HeaderText = "الحساب / الوصف", FillWeight = 160 });
            DataGridViewTextBoxColumn totalColumn = new DataGridViewTextBoxColumn { Name = "TotalColumn", HeaderText = "الإجمالي", FillWeight = 75 };
            totalColumn.DefaultCellStyle.Format = "n2";
            grid.Columns.Add(totalColumn);
            DataGridViewTextBoxColumn reviewColumn = new DataGridViewTextBoxColumn { Name = "ReviewColumn", HeaderText = "المبلغ للمراجعة", FillWeight = 85 };
            reviewColumn.DefaultCellStyle.Format = "n2";
            grid.Columns.Add(reviewColumn);

            foreach (DataGridViewRow row in dgVAT.Rows)
            {
                decimal reviewAmount = 0;
                decimal.TryParse(Convert.ToString(row.Cells["VATREVIEWAMT"].Value), out reviewAmount);
                if (reviewAmount == 0) continue;

                int invoiceDate;
                // Integer dates get the same 4-2-2 digit grouping as the main grid. Any other
                // value is shown as its raw text.
                string formattedDate = int.TryParse(Convert.ToString(row.Cells["ISSDAT"].Value), out invoiceDate)
                    ? invoiceDate.ToString("####-##-##")
                    : Convert.ToString(row.Cells["ISSDAT"].Value);

                // Values must follow the six column order declared above. The account and
                // description are joined with " / ".
                grid.Rows.Add(
                    Convert.ToString(row.Cells["TransName"].Value),
                    Convert.ToString(row.Cells["INVNO"].Value),
                    formattedDate,
                    Convert.ToString(row.Cells["VATNAME"].Value) + " / " + Convert.ToString(row.Cells["Transaction_Title"].Value),
                    Convert.ToDecimal(row.Cells["Transaction_Amount"].Value),
                    reviewAmount);
            }

            Button close = new Button()
            {
                Text = "إغلاق",
                DialogResult = DialogResult.OK,
                Size = new Size(100, 30),
                Location = new Point(0, 6)
            };
            Panel footer = new Panel()
            {
                Dock = DockStyle.Bottom,
                Height = 42
            };
            // Keep the close button centred in the footer whenever it is resized or shown.
            close.Anchor = AnchorStyles.None;
            // Anchor None plus recentring on Resize and Shown keeps the button in the middle of
            // the footer. The first Resize can fire before the form has its final size.
            Action centerCloseButton = () => close.Location = new Point(
                (footer.ClientSize.Width - close.Width) / 2, 6);
            footer.Resize += (s, ev) => centerCloseButton();
            form.Shown    += (s, ev) => centerCloseButton();
            footer.Controls.Add(close);
            // Adding the Fill grid before the top note and bottom footer lets WinForms dock those
            // two first, so the grid takes only the space left between them.
            form.Controls.Add(grid);
            form.Controls.Add(note);
            form.Controls.Add(footer);
            // Both Enter and Escape close the dialog through the same button.
            form.AcceptButton = close;
            form.CancelButton = close;
            form.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when closed, so it is disposed here
            // once the modal call returns.
            form.Dispose();
        }
        /// <summary>
        /// Totals the fetched rows by movement code, using the same code lists as the checkbox
        /// Tags. For a purchase row with VATAMT 100, NOTVATAMT 20 and VATLIN 15, plus a sales row
        /// with VATAMT 200 and VATLIN 30, it shows purchases 100, purchase zero-rated 20, sales 200
        /// and tax 45.
        /// </summary>
        private void Calcolate_Net(List<dynamic> lst)
        {
            decimal PurchaseVATAmt = 0;
            decimal PurchaseNotVATAmt = 0;
            decimal SalesVATAmt = 0;
            decimal SalesNotVATAmt = 0;
            decimal VATLin = 0;
            // Reset on each run so repeated Show clicks do not accumulate the shared exempt and
            // review totals.
            _purchaseExempt = _salesExempt = _purchaseReview = _salesReview = 0;
            foreach (object line in lst)
            {
                var row = DBL.ObjectTools.ToDynamic(line);
                if (row.MOVMNT == 1 || row.MOVMNT == 2 || row.MOVMNT == 26 || row.MOVMNT == 27 || row.MOVMNT == 25 || row.MOVMNT == 30)
                {
                    PurchaseVATAmt += row.VATAMT;
                    PurchaseNotVATAmt += row.NOTVATAMT;
                    _purchaseExempt += row.EXEMPTAMT;
                    _purchaseReview += row.VATREVIEWAMT;
                }
                else if (row.MOVMNT == 3 || row.MOVMNT == 4 || row.MOVMNT == 7 || row.MOVMNT == 20 || row.MOVMNT == 31 || row.MOVMNT == 32 || row.MOVMNT == 33 || row.MOVMNT == 34)
                {
                    SalesVATAmt += row.VATAMT;
                    SalesNotVATAmt += row.NOTVATAMT;
                    _salesExempt += row.EXEMPTAMT;
                    _salesReview += row.VATREVIEWAMT;
                }
                // Tax is summed for every row, including rows whose code is in neither list, and
                // purchase and sales tax are added together, not subtracted.
                VATLin += row.VATLIN;
            }
            this.txtPurchaseNet.Text = PurchaseVATAmt.ToString("n");
            this.txtNVPurchaseNet.Text = PurchaseNotVATAmt.ToString("n");
            this.txtSalesNet.Text = SalesVATAmt.ToString("n");
            this.txtNVSalesNet.Text = SalesNotVATAmt.ToString("n");
            this.txtVATNet.Text = VATLin.ToString("n");
        }
        private void PreparePrinting()
        {
            // Sets the inherited printing properties; the grid itself is what gets printed.
            _dgResult = dgVAT;
            Landscap = true;
            ReportTitle = "تقرير العمليات الضريبية";
            ReportPeriod = "الفترة " + dtFrom.getDateAsInt().ToString("####/##/##") + " - " + dtTo.getDateAsInt().ToString("####/##/##");
            Font ft = new Font("Times New Roman", 12, FontStyle.Bold);
            SummLines = new List<TablePrinting.SummaryLine>();
            // The first two fields reuse text-box strings that are already "n" formatted, while
            // the exempt and review decimals are formatted here with {n:n}.
            SummLines.Add(new TablePrinting.SummaryLine() { Line = string.Format("مشتريات خاضعة للضريبة: {0} | خاضعة 0%: {1} | معفاة: {2:n} | تحتاج مراجعة: {3:n}", this.txtPurchaseNet.Text, this.txtNVPurchaseNet.Text, _purchaseExempt, _purchaseReview), fnt = ft });
            SummLines.Add(new TablePrinting.SummaryLine() { Line = string.Format("مبيعات خاضعة للضريبة: {0} | خاضعة 0%: {1} | معفاة: {2:n} | تحتاج مراجعة: {3:n}", this.txtSalesNet.Text, this.txtNVSalesNet.Text, _salesExempt, _salesReview), fnt = ft });
            SummLines.Add(new TablePrinting.SummaryLine() { Line = ("مبلغ الضريبة   : " + txtVATNet.Text) + " ", fnt = ft });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and positions the controls. The checkbox Tags hold the comma-separated movement
        /// codes that Generate_Report sends to the data layer. The designer sizes and points are
        /// later adjusted by ConfigureResponsiveReportLayout and the anchors it sets.
        /// </summary>
        private void InitializeComponent()
        {
            label9 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            dtTo = new ZalveRix.CustomControl.DateControl();
            dtFrom = new ZalveRix.CustomControl.DateControl();
            btnShow = new System.Windows.Forms.Button();
            dgVAT = new System.Windows.Forms.DataGridView();
            ckPurchase = new System.Windows.Forms.CheckBox();
            ckSales = new System.Windows.Forms.CheckBox();
            txtPurchaseNet = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            txtSalesNet = new System.Windows.Forms.TextBox();
            label5 = new System.Windows.Forms.Label();
            txtVATNet = new System.Windows.Forms.TextBox();
            label6 = new System.Windows.Forms.Label();
            txtNVPurchaseNet = new System.Windows.Forms.TextBox();
            label3 = new System.Windows.Forms.Label();
            label7 = new System.Windows.Forms.Label();
            txtNVSalesNet = new System.Windows.Forms.TextBox();
            gbPurchase = new System.Windows.Forms.GroupBox();
            gbSales = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(ptrInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(dgVAT)).BeginInit();
            gbPurchase.SuspendLayout();
            gbSales.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnExport
            // 
            btnExport.Location = new System.Drawing.Point(786, 55);
            // 
            // btnExit
            // 
            btnExit.Location = new System.Drawing.Point(790, 425);
            // 
            // btnPrint
            // 
            btnPrint.Location = new System.Drawing.Point(688, 55);
            // 
            // ptrInfo
            // 
            ptrInfo.Location = new System.Drawing.Point(10, 433);
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            label9.ForeColor = Color.FromArgb(0, 0, 0);
            label9.Location = new System.Drawing.Point(348, 12);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(166, 21);
            label9.TabIndex = 58;
            label9.Text = "تقرير العمليات الضريبية ";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.ForeColor = Color.FromArgb(0, 0, 0);
            label4.Location = new System.Drawing.Point(25, 50);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(26, 13);
            label4.TabIndex = 56;
            label4.Text = "من :";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.ForeColor = Color.FromArgb(0, 0, 0);
            label2.Location = new System.Drawing.Point(235, 50);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(29, 13);
            label2.TabIndex = 54;
            label2.Text = "إلى :";
            // 
            // dtTo
            // 
            dtTo.BackColor = System.Drawing.Color.FromArgb((int)(byte)226, (int)(byte)222, (int)(byte)208);
            dtTo.CalenderType = '\0';
            dtTo.Date = new System.DateTime(0L);
            dtTo.Location = new System.Drawing.Point(232, 46);
            dtTo.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            dtTo.Name = "dtTo";
            dtTo.Size = new System.Drawing.Size(149, 31);
            dtTo.TabIndex = 53;
            dtTo.ValidateStatus = false;
            // 
            // dtFrom
            // 
            dtFrom.BackColor = System.Drawing.Color.FromArgb((int)(byte)226, (int)(byte)222, (int)(byte)208);
            dtFrom.CalenderType = '\0';
            dtFrom.Date = new System.DateTime(0L);
            dtFrom.Location = new System.Drawing.Point(15, 46);
            dtFrom.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            dtFrom.Name = "dtFrom";
            dtFrom.Size = new System.Drawing.Size(152, 31);
            dtFrom.TabIndex = 52;
            dtFrom.ValidateStatus = false;
            // 
            // btnShow
            // 
            btnShow.BackColor = System.Drawing.Color.FromArgb((int)(byte)116, (int)(byte)116, (int)(byte)112);
            btnShow.ForeColor = Color.Maroon;
            btnShow.Image = global::ZalveRix.Properties.Resources.start16;
            btnShow.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            btnShow.Location = new System.Drawing.Point(387, 47);
            btnShow.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            btnShow.Name = "btnShow";
            btnShow.Size = new System.Drawing.Size(64, 30);
            btnShow.TabIndex = 55;
            btnShow.Text = "تنفيذ";
            btnShow.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btnShow.UseVisualStyleBackColor = false;
            btnShow.Click += new System.EventHandler(btnShow_Click);
            // 
            // dgVAT
            // 
            dgVAT.BackgroundColor = System.Drawing.Color.FromArgb((int)(byte)226, (int)(byte)222, (int)(byte)208);
            dgVAT.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgVAT.EnableHeadersVisualStyles = false;
            dgVAT.GridColor = System.Drawing.Color.Black;
            dgVAT.Location = new System.Drawing.Point(10, 104);
            dgVAT.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            dgVAT.Name = "dgVAT";
            dgVAT.ReadOnly = true;
            dgVAT.RowHeadersVisible = false;
            dgVAT.Size = new System.Drawing.Size(871, 242);
            dgVAT.TabIndex = 59;
            // 
            // ckPurchase
            // 
            ckPurchase.AutoSize = true;
            ckPurchase.Location = new System.Drawing.Point(15, 81);
            ckPurchase.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            ckPurchase.Name = "ckPurchase";
            ckPurchase.Size = new System.Drawing.Size(78, 17);
            ckPurchase.TabIndex = 61;
            ckPurchase.Tag = "1,2,26,27,25,30";
            ckPurchase.Text = "المشتريات ";
            ckPurchase.UseVisualStyleBackColor = true;
            // 
            // ckSales
            // 
            ckSales.AutoSize = true;
            ckSales.Location = new System.Drawing.Point(141, 81);
            ckSales.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            ckSales.Name = "ckSales";
            ckSales.Size = new System.Drawing.Size(66, 17);
            ckSales.TabIndex = 62;
            ckSales.Tag = "3,4,7,20,31,32,33,34";
            ckSales.Text = "المبيعات";
            ckSales.UseVisualStyleBackColor = true;
            // 
            // txtPurchaseNet
            // 
            txtPurchaseNet.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            txtPurchaseNet.Location = new System.Drawing.Point(23, 15);
            txtPurchaseNet.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            txtPurchaseNet.Name = "txtPurchaseNet";
            txtPurchaseNet.Size = new System.Drawing.Size(86, 22);
            txtPurchaseNet.TabIndex = 63;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(114, 18);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(86, 13);
            label1.TabIndex = 64;
            label1.Text = "خاضعة للضريبة :";
            // 
            // txtSalesNet
            // 
            txtSalesNet.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            txtSalesNet.Location = new System.Drawing.Point(17, 19);
            txtSalesNet.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            txtSalesNet.Name = "txtSalesNet";
            txtSalesNet.Size = new System.Drawing.Size(86, 22);
            txtSalesNet.TabIndex = 65;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(514, 395);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(73, 13);
            label5.TabIndex = 68;
            label5.Text = "مبلغ الضريبة :";
            // 
            // txtVATNet
            // 
            txtVATNet.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            txtVATNet.Location = new System.Drawing.Point(594, 392);
            txtVATNet.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            txtVATNet.Name = "txtVATNet";
            txtVATNet.Size = new System.Drawing.Size(86, 22);
            txtVATNet.TabIndex = 67;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(114, 49);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(92, 13);
            label6.TabIndex = 130;
            label6.Text = "خاضعة بنسبة 0 %:";
            // 
            // txtNVPurchaseNet
            // 
            txtNVPurchaseNet.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            txtNVPurchaseNet.Location = new System.Drawing.Point(23, 46);
            txtNVPurchaseNet.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            txtNVPurchaseNet.Name = "txtNVPurchaseNet";
            txtNVPurchaseNet.Size = new System.Drawing.Size(86, 22);
            txtNVPurchaseNet.TabIndex = 131;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(108, 46);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(95, 13);
            label3.TabIndex = 133;
            label3.Text = " خاضعة بنسبة 0% :";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(108, 21);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(86, 13);
            label7.TabIndex = 132;
            label7.Text = "خاضعة للضريبة :";
            // 
            // txtNVSalesNet
            // 
            txtNVSalesNet.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            txtNVSalesNet.Location = new System.Drawing.Point(17, 43);
            txtNVSalesNet.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            txtNVSalesNet.Name = "txtNVSalesNet";
            txtNVSalesNet.Size = new System.Drawing.Size(86, 22);
            txtNVSalesNet.TabIndex = 134;
            // 
            // gbPurchase
            // 
            gbPurchase.Controls.Add(label1);
            gbPurchase.Controls.Add(label6);
            gbPurchase.Controls.Add(txtPurchaseNet);
            gbPurchase.Controls.Add(txtNVPurchaseNet);
            gbPurchase.Location = new System.Drawing.Point(10, 349);
            gbPurchase.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            gbPurchase.Name = "gbPurchase";
            gbPurchase.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            gbPurchase.Size = new System.Drawing.Size(225, 77);
            gbPurchase.TabIndex = 135;
            gbPurchase.TabStop = false;
            gbPurchase.Text = "المشتريات";
            // 
            // gbSales
            // 
            gbSales.Controls.Add(label7);
            gbSales.Controls.Add(label3);
            gbSales.Controls.Add(txtNVSalesNet);
            gbSales.Controls.Add(txtSalesNet);
            gbSales.Location = new System.Drawing.Point(245, 349);
            gbSales.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            gbSales.Name = "gbSales";
            gbSales.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            gbSales.Size = new System.Drawing.Size(231, 77);
            gbSales.TabIndex = 136;
            gbSales.TabStop = false;
            gbSales.Text = "المبيعات";
            // 
            // rptVAT
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(894, 466);
            this.Controls.Add(gbSales);
            this.Controls.Add(gbPurchase);
            this.Controls.Add(label5);
            this.Controls.Add(txtVATNet);
            this.Controls.Add(ckSales);
            this.Controls.Add(ckPurchase);
            this.Controls.Add(dgVAT);
            this.Controls.Add(label9);
            this.Controls.Add(label4);
            this.Controls.Add(btnShow);
            this.Controls.Add(label2);
            this.Controls.Add(dtTo);
            this.Controls.Add(dtFrom);
            this.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "rptVAT";
            this.Text = "تقرير العمليات الضريبيه ";
            this.Controls.SetChildIndex(ptrInfo, 0);
            this.Controls.SetChildIndex(btnPrint, 0);
            this.Controls.SetChildIndex(btnExit, 0);
            this.Controls.SetChildIndex(btnExport, 0);
            this.Controls.SetChildIndex(dtFrom, 0);
            this.Controls.SetChildIndex(dtTo, 0);
            this.Controls.SetChildIndex(label2, 0);
            this.Controls.SetChildIndex(btnShow, 0);
            this.Controls.SetChildIndex(label4, 0);
            this.Controls.SetChildIndex(label9, 0);
            this.Controls.SetChildIndex(dgVAT, 0);
            this.Controls.SetChildIndex(ckPurchase, 0);
            this.Controls.SetChildIndex(ckSales, 0);
            this.Controls.SetChildIndex(txtVATNet, 0);
            this.Controls.SetChildIndex(label5, 0);
            this.Controls.SetChildIndex(gbPurchase, 0);
            this.Controls.SetChildIndex(gbSales, 0);
            ((System.ComponentModel.ISupportInitialize)(ptrInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(dgVAT)).EndInit();
            gbPurchase.ResumeLayout(false);
            gbPurchase.PerformLayout();
            gbSales.ResumeLayout(false);
            gbSales.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
