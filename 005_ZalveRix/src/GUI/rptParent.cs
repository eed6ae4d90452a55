/*
 * Report windows share one print and export path through these fields. A subclass runs its query,
 * then fills _dgResult, ReportTitle, ReportPeriod, SummLines and Landscap, and the buttons read
 * those fields only when clicked. Both buttons first pass HasResult, which stops with a warning
 * toast while no grid is assigned or the grid has no rows. OnLoad sets the date inputs, so a
 * subclass must create dtFrom and dtTo before the form loads for them to be set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using DBL.Printing;
using ZalveRix.CustomControl;

namespace ZalveRix.GUI
{
    /// <summary>
    /// Base of the report windows: its own Print, Export and Exit buttons. A report hands over its
    /// result grid (_dgResult), title, period, summary lines and orientation; Print shows them in a
    /// print preview, Export writes the grid to a CSV file the user picks. The report's date
    /// inputs (dtFrom, dtTo, when it sets them) start at today in the user's calendar.
    /// </summary>
    public class rptParent : BaseForm
    {
        protected Button btnPrint;
        protected Button btnExport;
        protected Button btnExit;
        protected PictureBox ptrInfo;

        protected DataGridView _dgResult;
        protected bool Landscap;
        protected string ReportTitle = "";
        protected string ReportPeriod = "";
        protected List<TablePrinting.SummaryLine> SummLines = new List<TablePrinting.SummaryLine>();
        protected DateControl dtFrom;
        protected DateControl dtTo;

        public rptParent()
        {
            // RightToLeftLayout takes effect only together with RightToLeft = Yes.
            RightToLeftLayout = true;
            // A TabIndex of 100 or more puts these buttons after any subclass control with a lower
            // index in tab order.
            btnPrint = new Button { Name = "btnPrint", Text = "طباعة", Size = new Size(92, 38), Location = new Point(12, 12), TabIndex = 100 };
            btnExport = new Button { Name = "btnExport", Text = "تصدير", Size = new Size(92, 38), Location = new Point(110, 12), TabIndex = 101 };
            btnExit = new Button { Name = "btnExit", Text = "خروج", Size = new Size(92, 38), Location = new Point(12, 60), TabIndex = 102 };
            ptrInfo = new PictureBox { Name = "ptrInfo", Size = new Size(24, 24), Location = new Point(208, 19), SizeMode = PictureBoxSizeMode.Zoom, Image = SystemIcons.Information.ToBitmap() };
            btnPrint.Click += btnPrint_Click;
            btnExport.Click += btnExport_Click;
            btnExit.Click += (s, e) => Close();
            Controls.Add(btnPrint);
            Controls.Add(btnExport);
            Controls.Add(btnExit);
            Controls.Add(ptrInfo);
        }

        protected override void OnLoad(EventArgs e)
        {
            // If a subclass leaves either field null, there is no input of that kind to set.
            foreach (DateControl dt in new[] { dtFrom, dtTo })
            {
                if (dt == null)
                    continue;
                dt.Set_Calender(cUserCookie.DatType);
                dt.CurrentDate();
            }
            // The dates are set before the base OnLoad runs, which in a Form is where the Load
            // event is raised.
            base.OnLoad(e);
        }

        private bool HasResult()
        {
            if (_dgResult != null && _dgResult.Rows.Count > 0)
                return true;
            DBL.User_Message.Show("لا توجد نتيجة، الرجاء تنفيذ التقرير أولاً", null, DBL.ToastV2.ToastType.Warning, this);
            return false;
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            if (!HasResult())
                return;
            try
            {
                // A new TablePrinting is built on every click from the fields' current values, so
                // a report that was run again prints its latest title, period and summary.
                new TablePrinting(_dgResult, ReportTitle, ReportPeriod, SummLines, Landscap).Preview(this);
            }
            catch (InvalidPrinterException)
            {
                // Reached when printing raises InvalidPrinterException, the
                // System.Drawing.Printing error for a missing or invalid printer; other exceptions
                // from the preview still propagate.
                DBL.User_Message.Show("لا توجد طابعة معرفة على هذا الجهاز", null, DBL.ToastV2.ToastType.Error, this);
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            if (!HasResult())
                return;
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "CSV (*.csv)|*.csv";
                // A null or blank title gives "Report.csv". Characters not allowed in file names
                // become '_', so the title "Sales a/b" gives "Sales a_b.csv".
                string name = (ReportTitle ?? "").Trim();
                foreach (char c in Path.GetInvalidFileNameChars())
                    name = name.Replace(c, '_');
                dlg.FileName = (name == "" ? "Report" : name) + ".csv";
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                // The file is written only after the dialog returns OK, and SaveFileDialog asks
                // before overwriting an existing file by default. Errors from Export are not
                // caught here.
                TablePrinting.Export(_dgResult, dlg.FileName);
                DBL.User_Message.Show("تم التصدير إلى " + dlg.FileName, null, DBL.ToastV2.ToastType.Success, this);
            }
        }
    }
}
