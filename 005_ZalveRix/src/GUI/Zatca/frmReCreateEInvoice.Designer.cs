namespace ZalveRix.GUI.Zatca
{
    partial class frmReCreateEInvoice
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtUIID = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtISSYEAR = new System.Windows.Forms.TextBox();
            this.txtINVNO = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnRebuild = new System.Windows.Forms.Button();
            this.statusPanel = new System.Windows.Forms.GroupBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.stageLayout = new System.Windows.Forms.TableLayoutPanel();
            this.lblBuildStage = new System.Windows.Forms.Label();
            this.lblCheckStage = new System.Windows.Forms.Label();
            this.lblSaveStage = new System.Windows.Forms.Label();
            this.reissueProgress = new System.Windows.Forms.ProgressBar();
            this.lblDetails = new System.Windows.Forms.Label();
            this.txtDetails = new System.Windows.Forms.TextBox();
            this.btnExit = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.statusPanel.SuspendLayout();
            this.stageLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtUIID);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.txtISSYEAR);
            this.groupBox1.Controls.Add(this.txtINVNO);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(22, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(651, 100);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "بيانات الفاتورة";
            // 
            // txtUIID
            // 
            this.txtUIID.Location = new System.Drawing.Point(99, 59);
            this.txtUIID.Name = "txtUIID";
            this.txtUIID.ReadOnly = true;
            this.txtUIID.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.txtUIID.Size = new System.Drawing.Size(433, 25);
            this.txtUIID.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(538, 62);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(91, 19);
            this.label3.TabIndex = 4;
            this.label3.Text = "UUID الأصلي";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(205, 31);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 19);
            this.label2.TabIndex = 3;
            this.label2.Text = "السنة :";
            // 
            // txtISSYEAR
            // 
            this.txtISSYEAR.Location = new System.Drawing.Point(99, 28);
            this.txtISSYEAR.Name = "txtISSYEAR";
            this.txtISSYEAR.ReadOnly = true;
            this.txtISSYEAR.Size = new System.Drawing.Size(100, 25);
            this.txtISSYEAR.TabIndex = 2;
            // 
            // txtINVNO
            // 
            this.txtINVNO.Location = new System.Drawing.Point(432, 28);
            this.txtINVNO.Name = "txtINVNO";
            this.txtINVNO.ReadOnly = true;
            this.txtINVNO.Size = new System.Drawing.Size(100, 25);
            this.txtINVNO.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(538, 31);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(85, 19);
            this.label1.TabIndex = 1;
            this.label1.Text = "رقم الفاتورة :";
            // 
            // btnRebuild
            // 
            this.btnRebuild.Location = new System.Drawing.Point(271, 118);
            this.btnRebuild.Name = "btnRebuild";
            this.btnRebuild.Size = new System.Drawing.Size(145, 30);
            this.btnRebuild.TabIndex = 1;
            this.btnRebuild.Text = "إعادة البناء";
            this.btnRebuild.UseVisualStyleBackColor = true;
            this.btnRebuild.Click += new System.EventHandler(this.btnRebuild_Click);
            // 
            // statusPanel
            // 
            this.statusPanel.Controls.Add(this.lblStatus);
            this.statusPanel.Controls.Add(this.stageLayout);
            this.statusPanel.Controls.Add(this.reissueProgress);
            this.statusPanel.Location = new System.Drawing.Point(22, 161);
            this.statusPanel.Name = "statusPanel";
            this.statusPanel.Size = new System.Drawing.Size(651, 131);
            this.statusPanel.TabIndex = 2;
            this.statusPanel.TabStop = false;
            this.statusPanel.Text = "حالة إعادة البناء";
            // 
            // lblStatus
            // 
            this.lblStatus.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Bold);
            this.lblStatus.Location = new System.Drawing.Point(16, 22);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(617, 31);
            this.lblStatus.TabIndex = 0;
            this.lblStatus.Text = "جاهز لإعادة البناء";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // stageLayout
            // 
            this.stageLayout.ColumnCount = 3;
            this.stageLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.stageLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.stageLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.34F));
            this.stageLayout.Controls.Add(this.lblBuildStage, 0, 0);
            this.stageLayout.Controls.Add(this.lblCheckStage, 1, 0);
            this.stageLayout.Controls.Add(this.lblSaveStage, 2, 0);
            this.stageLayout.Location = new System.Drawing.Point(16, 58);
            this.stageLayout.Name = "stageLayout";
            this.stageLayout.RowCount = 1;
            this.stageLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.stageLayout.Size = new System.Drawing.Size(617, 36);
            this.stageLayout.TabIndex = 1;
            // 
            // lblBuildStage
            // 
            this.lblBuildStage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblBuildStage.Location = new System.Drawing.Point(415, 0);
            this.lblBuildStage.Name = "lblBuildStage";
            this.lblBuildStage.Size = new System.Drawing.Size(199, 36);
            this.lblBuildStage.TabIndex = 0;
            this.lblBuildStage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblCheckStage
            // 
            this.lblCheckStage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblCheckStage.Location = new System.Drawing.Point(210, 0);
            this.lblCheckStage.Name = "lblCheckStage";
            this.lblCheckStage.Size = new System.Drawing.Size(199, 36);
            this.lblCheckStage.TabIndex = 1;
            this.lblCheckStage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblSaveStage
            // 
            this.lblSaveStage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblSaveStage.Location = new System.Drawing.Point(3, 0);
            this.lblSaveStage.Name = "lblSaveStage";
            this.lblSaveStage.Size = new System.Drawing.Size(201, 36);
            this.lblSaveStage.TabIndex = 2;
            this.lblSaveStage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // reissueProgress
            // 
            this.reissueProgress.Location = new System.Drawing.Point(16, 106);
            this.reissueProgress.Name = "reissueProgress";
            this.reissueProgress.Size = new System.Drawing.Size(617, 10);
            this.reissueProgress.TabIndex = 2;
            this.reissueProgress.TabStop = false;
            // 
            // lblDetails
            // 
            this.lblDetails.AutoSize = true;
            this.lblDetails.Location = new System.Drawing.Point(22, 306);
            this.lblDetails.Name = "lblDetails";
            this.lblDetails.Size = new System.Drawing.Size(96, 19);
            this.lblDetails.TabIndex = 4;
            this.lblDetails.Text = "تفاصيل النتيجة";
            // 
            // txtDetails
            // 
            this.txtDetails.Location = new System.Drawing.Point(22, 333);
            this.txtDetails.Multiline = true;
            this.txtDetails.Name = "txtDetails";
            this.txtDetails.ReadOnly = true;
            this.txtDetails.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDetails.Size = new System.Drawing.Size(651, 144);
            this.txtDetails.TabIndex = 3;
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(574, 483);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(99, 34);
            this.btnExit.TabIndex = 5;
            this.btnExit.Tag = "Exit";
            this.btnExit.Text = "خروج";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // frmReCreateEInvoice
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(695, 543);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.txtDetails);
            this.Controls.Add(this.lblDetails);
            this.Controls.Add(this.statusPanel);
            this.Controls.Add(this.btnRebuild);
            this.Controls.Add(this.groupBox1);
            this.Name = "frmReCreateEInvoice";
            this.Text = "إعادة بناء الفاتورة الإلكترونية";
            this.Load += new System.EventHandler(this.frmReCreateEInvoice_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.statusPanel.ResumeLayout(false);
            this.stageLayout.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtUIID;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtISSYEAR;
        private System.Windows.Forms.TextBox txtINVNO;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnRebuild;
        private System.Windows.Forms.GroupBox statusPanel;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.TableLayoutPanel stageLayout;
        private System.Windows.Forms.Label lblBuildStage;
        private System.Windows.Forms.Label lblCheckStage;
        private System.Windows.Forms.Label lblSaveStage;
        private System.Windows.Forms.ProgressBar reissueProgress;
        private System.Windows.Forms.Label lblDetails;
        private System.Windows.Forms.TextBox txtDetails;
        private System.Windows.Forms.Button btnExit;
    }
}
