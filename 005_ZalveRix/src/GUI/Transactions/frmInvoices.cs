/*
 * Read-only view of one saved invoice. The constructor keeps the movement, number and book and
 * places a header panel, a lines grid and a status line. Load reads the header with ISSYEAR and
 * fills label and box pairs from its first row. It retitles the window with the operation name,
 * then loads the lines by the header's Transaction_ID and shows eight chosen columns. When no
 * header row comes back, only the status line reports it.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZalveRix.DB;

namespace ZalveRix.GUI.Transactions
{
    /// <summary>
    /// A saved sales invoice, read-only: its header (number, operation, date, customer, UUID,
    /// amounts) and its lines, read through cInvoices for the movement, number, book and ISSYEAR.
    /// </summary>
    public class frmInvoices : BaseForm
    {
        private readonly int movement;
        private readonly int invoiceNo;
        private readonly int bookId;
        private readonly cInvoices invDB = new cInvoices();
        /// <summary>
        /// With four columns and a label plus a box per field, the fields run two to a row.
        /// </summary>
        private readonly TableLayoutPanel pnlHeader = new TableLayoutPanel { Name = "pnlHeader", Dock = DockStyle.Top, AutoSize = true, ColumnCount = 4, Padding = new Padding(8) };
        private readonly DataGridView dgLines = new DataGridView { Name = "dgLines", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        private readonly Label lblStatus = new Label { Name = "lblStatus", Dock = DockStyle.Bottom, Height = 28, TextAlign = ContentAlignment.MiddleRight };

        /// <summary>The invoice's issue year; set before Show.</summary>
        public int ISSYEAR { get; set; }

        public frmInvoices(int movement, int invoiceNo, int bookId)
        {
            this.movement = movement;
            this.invoiceNo = invoiceNo;
            this.bookId = bookId;
            Name = "frmInvoices";
            Text = "فاتورة رقم " + invoiceNo;
            ClientSize = new Size(760, 480);
            // Docking is laid out from the last added control back to the first. The status line
            // and header take the bottom and top first, and the grid then fills what is left.
            Controls.Add(dgLines);
            Controls.Add(pnlHeader);
            Controls.Add(lblStatus);
            Load += frmInvoices_Load;
        }

        private void frmInvoices_Load(object sender, EventArgs e)
        {
            DataTable hd = invDB.GetTransactionInfo(invoiceNo, movement, bookId, ISSYEAR);
            // A missing invoice leaves the header and lines empty, and the title keeps the plain
            // invoice number.
            if (hd.Rows.Count == 0)
            {
                lblStatus.Text = "لم يتم العثور على الفاتورة.";
                return;
            }
            DataRow r = hd.Rows[0];
            AddField("الفاتورة", r["Transaction_No"]);
            AddField("العملية", r["Operation_Ar_Name"]);
            // Transaction_Dates is a yyyyMMdd number, and the custom numeric format puts slashes
            // between the digits. For example, 20240131 becomes 2024/01/31.
            AddField("التاريخ", Convert.ToInt32(r["Transaction_Dates"]).ToString("####/##/##"));
            AddField("الوقت", r["Tim"]);
            AddField("العميل", r["VATNAME"]);
            AddField("الرقم الضريبي", r["VATNO"]);
            AddField("الإجمالي", r["Transaction_Total"]);
            AddField("الخصم", r["Transaction_Discount"]);
            AddField("الضريبة", r["VATLIN"]);
            AddField("الصافي", r["Transaction_Amount"]);
            AddField("UUID", r["UUID"]);
            // The title switches from the number alone, set in the constructor, to the operation
            // name plus the number.
            Text = Convert.ToString(r["Operation_Ar_Name"]) + " رقم " + invoiceNo;

            // The lines are found by the internal Transaction_ID from the header row, not by the
            // invoice number.
            DataTable dt = invDB.GetTransactionDetails(Convert.ToInt32(r["Transaction_ID"]));
            // ToTable(false, ...) copies just these eight columns in this order, so the titles
            // below match them by position. It throws if the details table lacks any of the names.
            dgLines.DataSource = dt.DefaultView.ToTable(false, "INVLN", "Item_Code", "ITMNAME", "UNTNAME", "Item_qty", "Item_Price", "Item_Discount", "VAT");
            string[] titles = { "م", "الرمز", "الصنف", "الوحدة", "الكمية", "السعر", "الخصم", "الضريبة %" };
            for (int i = 0; i < titles.Length; i++)
                dgLines.Columns[i].HeaderText = titles[i];
            lblStatus.Text = "عدد الأسطر : " + dt.Rows.Count;
        }

        private void AddField(string title, object value)
        {
            pnlHeader.Controls.Add(new Label { Text = title + " :", AutoSize = true, Anchor = AnchorStyles.Right });
            // The name is built after the label is added, so the boxes are named txt1, txt3, txt5
            // and so on.
            pnlHeader.Controls.Add(new TextBox { Name = "txt" + pnlHeader.Controls.Count, Text = Convert.ToString(value), ReadOnly = true, Width = 220 });
        }
    }
}
