/*
 * Checkout dialog that shows an invoice's totals, taxes and payable amount, and collects a
 * discount plus cash and card payments. On load it hands the caller's line items to one
 * InvoiceTools instance, recalculates with no discount and fills the read-only boxes. Every edit
 * to discount, cash or card reruns txtChange, which recalculates through that same instance and
 * refreshes the public properties the caller reads back. The caller must set InvDTs and Total
 * before showing the form. F10 or Save validates and closes with status true; Escape or Exit
 * closes with status false.
 */
using DBL;
using Entity;
using POS.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace POS
{
    public class frmTotals : ParentForm
    {
        /// <summary>
        /// Rounded to 2 places at load; it includes TAX1 and VAT only when SalesPriceIncVAT is set.
        /// </summary>
        public decimal OrignalTotal { get; set; }
        public decimal Net { get; set; }
        public decimal Total { get; set; }
        public decimal VATLIN { get; set; }
        public decimal TAX1AMT { get; set; }

        public decimal Discount { get; set; }
        public decimal CASH { get; set; }
        public decimal CARD { get; set; }
        public decimal PAID { get; set; }
        /// <summary>
        /// Paid minus payable, so a negative value means underpayment, which FValidate rejects.
        /// </summary>
        public decimal Riminig { get; set; }
        public decimal InvOrgTotal { get; set; }
        public decimal VATABLEAMT { get; set; }
        public List<TransactionDT> InvDTs { get; set; }
        /// <summary>
        /// True only after FValidate passed in FSave; the caller reads it once the form has closed.
        /// </summary>
        public bool status = false;
        private string strCheckTotal = "";
        private string strCheckCard = "";
        private InvoiceTools dbl = new InvoiceTools();

        /// <summary>
        /// These hold what getVALUES last parsed from the boxes. FValidate reads _Net, _CASH and
        /// _Card from here, so they reflect the last txtChange run, not the current text.
        /// </summary>
        private decimal _Disc = 0;
        private decimal _Card = 0;
        private decimal _Net = 0;
        private decimal _CASH = 0;

        public frmTotals()
        {
            InitializeComponent();

            // The designer texts are Arabic, so they are only replaced when the language is 'E'.
            if (cSingleTone.Lang == 'E') Change_Language();
        }

        private void Change_Language()
        {
            RightToLeft = RightToLeft.No;
            lblDiscount.Text = "Discount";
            lblTotal.Text = "Total";
            lblVAT.Text = "VAT";
            lblTAX1.Text = "TAX1:";
            lblBeforeDiscount.Text = "Org Total";
            lblCard.Text = "CARD";
            lblCash.Text = "CASH";
            lblRemining.Text = "Remining";
            lblRequired.Text = "Required";
            btnExit.Text = "Exit";
        }

        private void frmTotals_Load(object sender, EventArgs e)
        {
            dbl.invdt = InvDTs;

            // The TAX1 box and label are shown only when the tax setting says so.
            var status = DBL.TAX.get().ISTAX;
            lblTAX1.Visible = status;
            txtTAX1.Visible = status;
            // A zero discount gives the starting taxes and totals from the current line items.
            dbl.Recalcolate(0);
            TAX1AMT = dbl.TAX1AMT;
            VATLIN = dbl.VATLIN;
            VATABLEAMT = dbl.VATABLEAMT;
            txtTAX1.Text = TAX1AMT.ToString("n");
            // الإجمالي قبل الخصم
            InvOrgTotal = Total;
            txtTotal.Text = Math.Round(Total, 2, MidpointRounding.AwayFromZero).ToString();
            OrignalTotal = Math.Round(Total, 2, System.MidpointRounding.AwayFromZero);

            // عرض قيمة الضريبة في حقل الضريبة
            txtVAT.Text = Math.Round(VATLIN, 2, MidpointRounding.AwayFromZero).ToString();

            // إذا كان الإعداد يدعم تضمين الضريبة في السعر
            if (DBL.AppSetting.SalesPriceIncVAT) OrignalTotal = Math.Round((Total + TAX1AMT + VATLIN), 2, MidpointRounding.AwayFromZero);

            // المطلوب يساوي المبلغ مع الضريبة
            lblNet.Text = Math.Round((Total + TAX1AMT + VATLIN), 2, MidpointRounding.AwayFromZero).ToString();
            // Only txtNet is refreshed by later edits; lblNet keeps this load-time value.
            txtNet.Text = lblNet.Text;

            // إذا كان نوع الخصم نسبة مئوية نُظهر علامة %
            if (DBL.AppSetting.DISCTYPE == '%') lblDISCTYPE.Visible = true;
        }

        /// <summary>
        /// Down fills the focused payment box with the whole payable amount.
        /// </summary>
        private void txtKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                SendKeys.Send("{TAB}");
            else if (e.KeyCode == Keys.Down)
                Fill_Full_Payment((TextBox)sender);
        }

        private void Fill_Full_Payment(TextBox txt)
        {
            // Both payment boxes are cleared first so only one method carries the full amount;
            // each change raises txtChange.
            txtCard.Text = "";
            txtCASH.Text = "";
            txt.Text = txtNet.Text.Trim();
            txt.Focus();
        }

        private void txtActive(object sender, EventArgs e)
        {
            var v = (TextBox)sender;
            // Selecting all lets typed digits replace the old value.
            v.SelectAll();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            FSave();
        }

        private void FSave()
        {
            if (FValidate())
            {
                status = true;
                Close();
            }
        }

        private void FClose()
        {
            status = false;
            Close();
        }

        private void frmTotals_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so these keys work whichever box has focus.
            switch (e.KeyCode)
            {
                case Keys.F10:
                    {
                        FSave();
                        break;
                    }

                case Keys.Escape:
                    {
                        FClose();
                        break;
                    }

                default:
                    break;
            }
        }

        private void getVALUES()
        {
            _Disc = 0; _Card = 0; _Net = 0; _CASH = 0;
            // TryParse leaves 0 when the text is blank or invalid, so an empty box counts as zero.
            decimal.TryParse(txtDiscount.Text, out _Disc);
            decimal.TryParse(txtCASH.Text, out _CASH);
            decimal.TryParse(txtCard.Text, out _Card);
            decimal.TryParse(txtNet.Text, out _Net);
        }

        private void txtChange(object sender, EventArgs e)
        {
            getVALUES();
            // Turns the typed value into an amount according to DISCTYPE, using the pre-discount
            // total InvOrgTotal as the base.
            _Disc = InvoiceTools.getDiscAmount(DBL.AppSetting.DISCTYPE, InvOrgTotal, _Disc);
            // Check that if user input the valid discount value
            if (_Disc > dbl.GetMaxDiscountAmount(null))
            {
                // Default value is Zero
                txtDiscount.Text = "00.00";
                // Setting the text above raises TextChanged, so this handler has already rerun
                // with a zero discount and updated dbl; the code below reads those fresh values.
                _Disc = 0;
                txtDiscount.SelectAll();
            }
            else
            {
                // Taxes are recomputed after the discount, so VAT and TAX1 follow the discounted
                // total.
                dbl.Recalcolate(_Disc);
                txtTotal.Text = Math.Round(dbl.Total, 2, System.MidpointRounding.AwayFromZero).ToString();
                Total = dbl.Total;
                TAX1AMT = dbl.TAX1AMT;
                VATLIN = dbl.VATLIN;
                // Show VAT
                txtVAT.Text = Math.Round(dbl.VATLIN, 2, System.MidpointRounding.AwayFromZero).ToString();

                txtTAX1.Text = Math.Round(dbl.TAX1AMT, 2, System.MidpointRounding.AwayFromZero).ToString();
                txtNet.Text = Math.Round(dbl.Total + dbl.TAX1AMT + dbl.VATLIN, 2, System.MidpointRounding.AwayFromZero).ToString();
            }
            VATABLEAMT = dbl.VATABLEAMT;
            // Parses again to pick up the txtNet just written and any discount reset.
            getVALUES();
            // Example: cash 100, card 0, payable 86.25 gives 13.75 remaining.
            Riminig = (_CASH + _Card) - (dbl.Total + dbl.TAX1AMT + dbl.VATLIN);
            txtRemining.Text = Math.Round(Riminig, 2, MidpointRounding.AwayFromZero).ToString();
            PAID = _CASH + _Card;
            CARD = _Card;
            // CASH is payable minus card, not the typed cash. With payable 86.25 and card 50 it is
            // 36.25, even if 100 was typed.
            CASH = ((Total + TAX1AMT + VATLIN) - _Card);
            // _Disc was read again as typed, so a percentage is turned into its amount once more.
            Discount = InvoiceTools.getDiscAmount(DBL.AppSetting.DISCTYPE, InvOrgTotal, _Disc);
            // Kept unrounded; only the boxes show rounded values.
            Net = Total + TAX1AMT + VATLIN;
        }

        private void txtNet_KeyDown(object sender, KeyEventArgs e)
        {
            // txtNet has no TextChanged handler, so a typed payable takes effect only when Up is
            // pressed.
            if (e.KeyCode == Keys.Up)
                Cal_Discount();
            else if (e.KeyCode == Keys.Return)
                SendKeys.Send("{TAB}");
        }

        public void Recalcolate()
        {
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            FClose();
        }

        /// <summary>
        /// Uses its own InvoiceTools, so dbl changes only when the written discount text fires
        /// txtChange. On unparsable payable nothing changes.
        /// </summary>
        private void Cal_Discount()
        {
            // 1) Read payable (“المطلوب”)
            if (!decimal.TryParse(txtNet.Text, out var payable))
                return;

            // 2) Delegate the inverse‑calculation to DBL
            var tools = new InvoiceTools { invdt = InvDTs };

            if (!tools.TryGetDiscountForPayable(payable,
                    out var discAmount,
                    out var discPerc))
            {
                // When no discount yields the typed payable, the discount resets to zero, which
                // recalculates everything.
                txtDiscount.Text = "00.00";
                return;
            }

            // 3) Pick the format the Discount setting uses for display
            decimal toShow = AppSetting.DISCTYPE == '%' ? discPerc : discAmount;

            // The format drops trailing zeros, so 12.50 shows as 12.5.
            txtDiscount.Text = toShow
                .ToString("0.############################",
                          System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Runs every check and counts failures. lblMessage ends up showing the last failing check.
        /// Card, cash and discount are parsed from the text now, but NET and TOTAL come from the
        /// fields set by the last txtChange.
        /// </summary>
        private bool FValidate()
        {
            int tempErrVar = 0;
            decimal ccard = 0, Cash = 0, Disc = 0;
            Decimal.TryParse(txtCard.Text, out ccard);
            Decimal.TryParse(txtCASH.Text, out Cash);
            Decimal.TryParse(txtDiscount.Text, out Disc);

            // Math.Round with no mode uses banker's rounding to TotalRounding places.
            Decimal NET = Math.Round(_Net, (int)AppSetting.TotalRounding);
            Decimal TOTAL =  _CASH + _Card;
            // Before any edit both properties are still zero, so saving right after load fails
            // here.
            if (CARD == 0 && CASH == 0)
            {
                tempErrVar += 1;
                if (cSingleTone.Lang != 'E') lblMessage.Text = "الرجاء التحقق من المبلغ المدفوع"; else lblMessage.Text = "Please check Payment Amount ";
            }
            if ((Math.Round(Riminig, 2, MidpointRounding.AwayFromZero)) < 0)
            {
                tempErrVar += 1;
                if (cSingleTone.Lang != 'E') lblMessage.Text = "الرجاء التحقق من المبلغ المدفوع"; else lblMessage.Text = "Please check Payment Amount ";
            }

            if ((Math.Round(Disc, 2, MidpointRounding.AwayFromZero)) < 0)
            {
                tempErrVar += 1;
                if (cSingleTone.Lang != 'E') lblMessage.Text = "الخصم لا يمكن ان يكون قيمة سالبة"; else lblMessage.Text = "Discount value can not be Negative value ";
            }

            // With this setting the card may exceed the net by at most 0.9. With NET 86, a card of
            // 86.50 passes and 87 fails.
            if (DBL.AppSetting.CardFixAt)
            {
                if ((ccard - NET) > 0.9M)
                {
                    tempErrVar += 1;
                    if (cSingleTone.Lang != 'E') lblMessage.Text = "لا يمكن الدفع بالبطاقة بأعلى من قيمة الفاتورة"; else lblMessage.Text = "Card Amount should be less or equal to the invoice total";
                }
            }
            // Caps change given back. With NET 86, paid 100 and MaxRmd 10, the excess of 14 fails.
            if ((TOTAL - NET) > AppSetting.MaxRmd )
            {

                tempErrVar += 1;
                if (cSingleTone.Lang != 'E') lblMessage.Text = $"لا يمكن ان يكون المتبقي اعلى من {AppSetting.MaxRmd}"; else lblMessage.Text = $"The remaining should be less than {AppSetting.MaxRmd}";
            }
            if (tempErrVar > 0) return false; else return true;
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Releases designer components before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.Label lblNet;
        private System.Windows.Forms.Label lblDiscount;
        private System.Windows.Forms.TextBox txtDiscount;
        private System.Windows.Forms.Label lblCash;
        private System.Windows.Forms.TextBox txtCASH;
        private System.Windows.Forms.Label lblCard;
        private System.Windows.Forms.TextBox txtCard;
        private System.Windows.Forms.Label lblRemining;
        private System.Windows.Forms.TextBox txtRemining;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Label lblRequired;
        private System.Windows.Forms.TextBox txtVAT;
        private System.Windows.Forms.Label lblVAT;
        private System.Windows.Forms.TextBox txtTotal;
        private System.Windows.Forms.Label lblTotal;
        private System.Windows.Forms.Label lblBeforeDiscount;
        private System.Windows.Forms.TextBox txtTAX1;
        private System.Windows.Forms.Label lblTAX1;
        private System.Windows.Forms.TextBox lblDISCTYPE;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox txtNet;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel lblMessage;

        /// <summary>
        /// Discount, cash and card all share txtChange, txtActive and txtKeyDown. Tab order runs
        /// discount, payable, cash, card.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblBeforeDiscount = new System.Windows.Forms.Label();
            this.txtTAX1 = new System.Windows.Forms.TextBox();
            this.lblTAX1 = new System.Windows.Forms.Label();
            this.txtVAT = new System.Windows.Forms.TextBox();
            this.lblVAT = new System.Windows.Forms.Label();
            this.txtTotal = new System.Windows.Forms.TextBox();
            this.lblTotal = new System.Windows.Forms.Label();
            this.lblRequired = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.txtDiscount = new System.Windows.Forms.TextBox();
            this.lblDiscount = new System.Windows.Forms.Label();
            this.txtRemining = new System.Windows.Forms.TextBox();
            this.lblRemining = new System.Windows.Forms.Label();
            this.txtCard = new System.Windows.Forms.TextBox();
            this.lblCard = new System.Windows.Forms.Label();
            this.txtCASH = new System.Windows.Forms.TextBox();
            this.lblCash = new System.Windows.Forms.Label();
            this.lblNet = new System.Windows.Forms.Label();
            this.lblDISCTYPE = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.txtNet = new System.Windows.Forms.TextBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblMessage = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblBeforeDiscount
            // 
            this.lblBeforeDiscount.AutoSize = true;
            this.lblBeforeDiscount.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.lblBeforeDiscount.Location = new System.Drawing.Point(47, 66);
            this.lblBeforeDiscount.Name = "lblBeforeDiscount";
            this.lblBeforeDiscount.Size = new System.Drawing.Size(88, 21);
            this.lblBeforeDiscount.TabIndex = 42;
            this.lblBeforeDiscount.Text = "قبل الخصم :";
            // 
            // txtTAX1
            // 
            this.txtTAX1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(231)))), ((int)(((byte)(255)))));
            this.txtTAX1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtTAX1.Enabled = false;
            this.txtTAX1.Font = new System.Drawing.Font("Times New Roman", 16F, System.Drawing.FontStyle.Bold);
            this.txtTAX1.ForeColor = System.Drawing.Color.Red;
            this.txtTAX1.Location = new System.Drawing.Point(119, 106);
            this.txtTAX1.Name = "txtTAX1";
            this.txtTAX1.Size = new System.Drawing.Size(151, 32);
            this.txtTAX1.TabIndex = 47;
            this.txtTAX1.TabStop = false;
            this.txtTAX1.Text = "00.00";
            this.txtTAX1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblTAX1
            // 
            this.lblTAX1.AutoSize = true;
            this.lblTAX1.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.lblTAX1.Location = new System.Drawing.Point(25, 110);
            this.lblTAX1.Name = "lblTAX1";
            this.lblTAX1.Size = new System.Drawing.Size(86, 21);
            this.lblTAX1.TabIndex = 48;
            this.lblTAX1.Text = "ضريبة التبغ:";
            // 
            // txtVAT
            // 
            this.txtVAT.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(231)))), ((int)(((byte)(255)))));
            this.txtVAT.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtVAT.Enabled = false;
            this.txtVAT.Font = new System.Drawing.Font("Times New Roman", 16F, System.Drawing.FontStyle.Bold);
            this.txtVAT.ForeColor = System.Drawing.Color.Red;
            this.txtVAT.Location = new System.Drawing.Point(253, 15);
            this.txtVAT.Name = "txtVAT";
            this.txtVAT.Size = new System.Drawing.Size(82, 32);
            this.txtVAT.TabIndex = 41;
            this.txtVAT.TabStop = false;
            this.txtVAT.Text = "00.00";
            this.txtVAT.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblVAT
            // 
            this.lblVAT.AutoSize = true;
            this.lblVAT.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.lblVAT.Location = new System.Drawing.Point(188, 17);
            this.lblVAT.Name = "lblVAT";
            this.lblVAT.Size = new System.Drawing.Size(67, 21);
            this.lblVAT.TabIndex = 40;
            this.lblVAT.Text = "الضريبة :";
            // 
            // txtTotal
            // 
            this.txtTotal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(231)))), ((int)(((byte)(255)))));
            this.txtTotal.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtTotal.Enabled = false;
            this.txtTotal.Font = new System.Drawing.Font("Times New Roman", 16F, System.Drawing.FontStyle.Bold);
            this.txtTotal.ForeColor = System.Drawing.Color.Red;
            this.txtTotal.Location = new System.Drawing.Point(83, 13);
            this.txtTotal.Name = "txtTotal";
            this.txtTotal.Size = new System.Drawing.Size(82, 32);
            this.txtTotal.TabIndex = 39;
            this.txtTotal.TabStop = false;
            this.txtTotal.Text = "00.00";
            this.txtTotal.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblTotal
            // 
            this.lblTotal.AutoSize = true;
            this.lblTotal.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.lblTotal.Location = new System.Drawing.Point(6, 15);
            this.lblTotal.Name = "lblTotal";
            this.lblTotal.Size = new System.Drawing.Size(70, 21);
            this.lblTotal.TabIndex = 38;
            this.lblTotal.Text = "المجموع :";
            // 
            // lblRequired
            // 
            this.lblRequired.AutoSize = true;
            this.lblRequired.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.lblRequired.Location = new System.Drawing.Point(71, 196);
            this.lblRequired.Name = "lblRequired";
            this.lblRequired.Size = new System.Drawing.Size(76, 21);
            this.lblRequired.TabIndex = 32;
            this.lblRequired.Text = "المطلوب :";
            // 
            // btnSave
            // 
            this.btnSave.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(231)))), ((int)(((byte)(255)))));
            this.btnSave.ForeColor = System.Drawing.Color.Maroon;
            this.btnSave.Image = global::POS.Properties.Resources.save;
            this.btnSave.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnSave.Location = new System.Drawing.Point(152, 340);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(129, 30);
            this.btnSave.TabIndex = 31;
            this.btnSave.TabStop = false;
            this.btnSave.Text = "F10";
            this.btnSave.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnExit
            // 
            this.btnExit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(231)))), ((int)(((byte)(255)))));
            this.btnExit.ForeColor = System.Drawing.Color.Maroon;
            this.btnExit.Image = global::POS.Properties.Resources.exit;
            this.btnExit.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnExit.Location = new System.Drawing.Point(74, 340);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(72, 30);
            this.btnExit.TabIndex = 30;
            this.btnExit.TabStop = false;
            this.btnExit.Text = "خروج";
            this.btnExit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // txtDiscount
            // 
            this.txtDiscount.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(231)))), ((int)(((byte)(255)))));
            this.txtDiscount.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDiscount.Font = new System.Drawing.Font("Times New Roman", 16F, System.Drawing.FontStyle.Bold);
            this.txtDiscount.ForeColor = System.Drawing.Color.Red;
            this.txtDiscount.Location = new System.Drawing.Point(119, 147);
            this.txtDiscount.Name = "txtDiscount";
            this.txtDiscount.Size = new System.Drawing.Size(151, 32);
            this.txtDiscount.TabIndex = 0;
            this.txtDiscount.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtDiscount.TextChanged += new System.EventHandler(this.txtChange);
            this.txtDiscount.Enter += new System.EventHandler(this.txtActive);
            this.txtDiscount.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtKeyDown);
            // 
            // lblDiscount
            // 
            this.lblDiscount.AutoSize = true;
            this.lblDiscount.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.lblDiscount.Location = new System.Drawing.Point(50, 153);
            this.lblDiscount.Name = "lblDiscount";
            this.lblDiscount.Size = new System.Drawing.Size(60, 21);
            this.lblDiscount.TabIndex = 7;
            this.lblDiscount.Text = "الخصم :";
            // 
            // txtRemining
            // 
            this.txtRemining.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(231)))), ((int)(((byte)(255)))));
            this.txtRemining.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtRemining.Font = new System.Drawing.Font("Times New Roman", 16F, System.Drawing.FontStyle.Bold);
            this.txtRemining.Location = new System.Drawing.Point(149, 297);
            this.txtRemining.Name = "txtRemining";
            this.txtRemining.ReadOnly = true;
            this.txtRemining.Size = new System.Drawing.Size(82, 25);
            this.txtRemining.TabIndex = 6;
            this.txtRemining.TabStop = false;
            this.txtRemining.Text = "00.00";
            this.txtRemining.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtRemining.Enter += new System.EventHandler(this.txtActive);
            this.txtRemining.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtKeyDown);
            // 
            // lblRemining
            // 
            this.lblRemining.AutoSize = true;
            this.lblRemining.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.lblRemining.Location = new System.Drawing.Point(74, 298);
            this.lblRemining.Name = "lblRemining";
            this.lblRemining.Size = new System.Drawing.Size(66, 21);
            this.lblRemining.TabIndex = 5;
            this.lblRemining.Text = "المتبقي :";
            // 
            // txtCard
            // 
            this.txtCard.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(231)))), ((int)(((byte)(255)))));
            this.txtCard.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtCard.Font = new System.Drawing.Font("Times New Roman", 16F, System.Drawing.FontStyle.Bold);
            this.txtCard.ForeColor = System.Drawing.Color.Navy;
            this.txtCard.Location = new System.Drawing.Point(239, 238);
            this.txtCard.Name = "txtCard";
            this.txtCard.Size = new System.Drawing.Size(82, 32);
            this.txtCard.TabIndex = 3;
            this.txtCard.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtCard.TextChanged += new System.EventHandler(this.txtChange);
            this.txtCard.Enter += new System.EventHandler(this.txtActive);
            this.txtCard.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtKeyDown);
            // 
            // lblCard
            // 
            this.lblCard.AutoSize = true;
            this.lblCard.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.lblCard.Location = new System.Drawing.Point(183, 242);
            this.lblCard.Name = "lblCard";
            this.lblCard.Size = new System.Drawing.Size(55, 21);
            this.lblCard.TabIndex = 3;
            this.lblCard.Text = "بطاقة :";
            // 
            // txtCASH
            // 
            this.txtCASH.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(231)))), ((int)(((byte)(255)))));
            this.txtCASH.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtCASH.Font = new System.Drawing.Font("Times New Roman", 16F, System.Drawing.FontStyle.Bold);
            this.txtCASH.ForeColor = System.Drawing.Color.Navy;
            this.txtCASH.Location = new System.Drawing.Point(67, 238);
            this.txtCASH.Name = "txtCASH";
            this.txtCASH.Size = new System.Drawing.Size(82, 32);
            this.txtCASH.TabIndex = 2;
            this.txtCASH.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtCASH.TextChanged += new System.EventHandler(this.txtChange);
            this.txtCASH.Enter += new System.EventHandler(this.txtActive);
            this.txtCASH.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtKeyDown);
            // 
            // lblCash
            // 
            this.lblCash.AutoSize = true;
            this.lblCash.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.lblCash.Location = new System.Drawing.Point(24, 242);
            this.lblCash.Name = "lblCash";
            this.lblCash.Size = new System.Drawing.Size(38, 21);
            this.lblCash.TabIndex = 1;
            this.lblCash.Text = "نقد :";
            // 
            // lblNet
            // 
            this.lblNet.AutoSize = true;
            this.lblNet.Font = new System.Drawing.Font("Segoe UI", 24F, System.Drawing.FontStyle.Bold);
            this.lblNet.Location = new System.Drawing.Point(143, 56);
            this.lblNet.Name = "lblNet";
            this.lblNet.Size = new System.Drawing.Size(80, 45);
            this.lblNet.TabIndex = 0;
            this.lblNet.Text = "00.00";
            // 
            // lblDISCTYPE
            // 
            this.lblDISCTYPE.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(231)))), ((int)(((byte)(255)))));
            this.lblDISCTYPE.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblDISCTYPE.Font = new System.Drawing.Font("Tempus Sans ITC", 18F, System.Drawing.FontStyle.Bold);
            this.lblDISCTYPE.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
            this.lblDISCTYPE.Location = new System.Drawing.Point(276, 148);
            this.lblDISCTYPE.Name = "lblDISCTYPE";
            this.lblDISCTYPE.ReadOnly = true;
            this.lblDISCTYPE.Size = new System.Drawing.Size(30, 32);
            this.lblDISCTYPE.TabIndex = 43;
            this.lblDISCTYPE.TabStop = false;
            this.lblDISCTYPE.Text = "%";
            this.lblDISCTYPE.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.lblDISCTYPE.Visible = false;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.label9.Location = new System.Drawing.Point(7, 382);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(287, 13);
            this.label9.TabIndex = 44;
            this.label9.Text = "* إستخدام السهم الأسفل لإدخال إجمالي المبلغ المطلوب كاملا ";
            // 
            // txtNet
            // 
            this.txtNet.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(231)))), ((int)(((byte)(255)))));
            this.txtNet.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtNet.Font = new System.Drawing.Font("Times New Roman", 16F, System.Drawing.FontStyle.Bold);
            this.txtNet.ForeColor = System.Drawing.Color.Navy;
            this.txtNet.Location = new System.Drawing.Point(149, 191);
            this.txtNet.Name = "txtNet";
            this.txtNet.Size = new System.Drawing.Size(82, 32);
            this.txtNet.TabIndex = 1;
            this.txtNet.Text = "00.00";
            this.txtNet.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtNet.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtNet_KeyDown);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblMessage});
            this.statusStrip1.Location = new System.Drawing.Point(0, 405);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(339, 22);
            this.statusStrip1.TabIndex = 45;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // lblMessage
            // 
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(324, 17);
            this.lblMessage.Spring = true;
            this.lblMessage.Text = " ";
            // 
            // frmTotals
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(339, 427);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.txtNet);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.lblDISCTYPE);
            this.Controls.Add(this.lblBeforeDiscount);
            this.Controls.Add(this.txtTAX1);
            this.Controls.Add(this.lblTAX1);
            this.Controls.Add(this.txtVAT);
            this.Controls.Add(this.lblVAT);
            this.Controls.Add(this.txtTotal);
            this.Controls.Add(this.lblTotal);
            this.Controls.Add(this.lblRequired);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.txtDiscount);
            this.Controls.Add(this.lblDiscount);
            this.Controls.Add(this.txtRemining);
            this.Controls.Add(this.lblRemining);
            this.Controls.Add(this.txtCard);
            this.Controls.Add(this.lblCard);
            this.Controls.Add(this.txtCASH);
            this.Controls.Add(this.lblCash);
            this.Controls.Add(this.lblNet);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.KeyPreview = true;
            this.Name = "frmTotals";
            this.Text = "";
            this.Load += new System.EventHandler(this.frmTotals_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmTotals_KeyDown);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
