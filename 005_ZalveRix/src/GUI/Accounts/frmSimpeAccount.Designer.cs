namespace ZalveRix.GUI.Accounts
{
    partial class frmSimpeAccount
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.btnNew = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnEdit = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSearch = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.txtAccount_Name = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtAccount_Name_En = new System.Windows.Forms.TextBox();
            this.txtAccount_Number = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.txtPhone_Number = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtMobile_Number = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtAddress = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.txtNote = new System.Windows.Forms.TextBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.gbLIMIT = new System.Windows.Forms.GroupBox();
            this.label10 = new System.Windows.Forms.Label();
            this.txtDISCPER = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.ckCR_ALLOW = new System.Windows.Forms.CheckBox();
            this.txtCrLMT = new System.Windows.Forms.TextBox();
            this.gbVAT = new System.Windows.Forms.GroupBox();
            this.cmbIdentificaiton = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtVATNO = new System.Windows.Forms.TextBox();
            this.ckISVAT = new System.Windows.Forms.CheckBox();
            this.gbNationalAddress = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.txtCityName = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.txtPostalZone = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.txtPlotIdentification = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.txtCitySubdivisionName = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.txtBuildingNumber = new System.Windows.Forms.TextBox();
            this.label18 = new System.Windows.Forms.Label();
            this.txtStreetName = new System.Windows.Forms.TextBox();
            this.label19 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.txtGLN = new System.Windows.Forms.TextBox();
            this.btnLoad = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.gbLIMIT.SuspendLayout();
            this.gbVAT.SuspendLayout();
            this.gbNationalAddress.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.btnNew);
            this.flowLayoutPanel1.Controls.Add(this.btnSave);
            this.flowLayoutPanel1.Controls.Add(this.btnEdit);
            this.flowLayoutPanel1.Controls.Add(this.btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.btnSearch);
            this.flowLayoutPanel1.Controls.Add(this.btnExit);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(16, 464);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(502, 51);
            this.flowLayoutPanel1.TabIndex = 131;
            // 
            // btnNew
            // 
            this.btnNew.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnNew.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnNew.Location = new System.Drawing.Point(427, 3);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(72, 44);
            this.btnNew.TabIndex = 0;
            this.btnNew.TabStop = false;
            this.btnNew.Tag = "New";
            this.btnNew.Text = "F1";
            this.btnNew.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnNew.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnNew.UseVisualStyleBackColor = false;
            this.btnNew.Click += new System.EventHandler(this.Do);
            // 
            // btnSave
            // 
            this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSave.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnSave.Location = new System.Drawing.Point(349, 3);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(72, 44);
            this.btnSave.TabIndex = 1;
            this.btnSave.TabStop = false;
            this.btnSave.Tag = "Save";
            this.btnSave.Text = "F2";
            this.btnSave.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.Do);
            // 
            // btnEdit
            // 
            this.btnEdit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnEdit.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnEdit.Location = new System.Drawing.Point(271, 3);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(72, 44);
            this.btnEdit.TabIndex = 2;
            this.btnEdit.TabStop = false;
            this.btnEdit.Tag = "Edit";
            this.btnEdit.Text = "F3";
            this.btnEdit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnEdit.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnEdit.UseVisualStyleBackColor = false;
            this.btnEdit.Click += new System.EventHandler(this.Do);
            // 
            // btnCancel
            // 
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Image = global::ZalveRix.Properties.Resources.stop16;
            this.btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnCancel.Location = new System.Drawing.Point(193, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(72, 44);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.TabStop = false;
            this.btnCancel.Tag = "";
            this.btnCancel.Text = "F4";
            this.btnCancel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSearch
            // 
            this.btnSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSearch.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnSearch.Location = new System.Drawing.Point(115, 3);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(72, 44);
            this.btnSearch.TabIndex = 4;
            this.btnSearch.TabStop = false;
            this.btnSearch.Tag = "Search";
            this.btnSearch.Text = "F7";
            this.btnSearch.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSearch.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnSearch.UseVisualStyleBackColor = false;
            this.btnSearch.Click += new System.EventHandler(this.Do);
            // 
            // btnExit
            // 
            this.btnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnExit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnExit.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnExit.Location = new System.Drawing.Point(26, 3);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(83, 44);
            this.btnExit.TabIndex = 65;
            this.btnExit.TabStop = false;
            this.btnExit.Tag = "Exit";
            this.btnExit.Text = "خروج";
            this.btnExit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnExit.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new System.EventHandler(this.Do);
            // 
            // txtAccount_Name
            // 
            this.txtAccount_Name.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAccount_Name.Location = new System.Drawing.Point(127, 63);
            this.txtAccount_Name.Name = "txtAccount_Name";
            this.txtAccount_Name.Size = new System.Drawing.Size(305, 22);
            this.txtAccount_Name.TabIndex = 1;
            this.txtAccount_Name.Tag = "S";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(38, 65);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 13);
            this.label1.TabIndex = 133;
            this.label1.Text = "الإسم عربي :";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(29, 92);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(74, 13);
            this.label2.TabIndex = 135;
            this.label2.Text = "الإسم إنجليزي :";
            // 
            // txtAccount_Name_En
            // 
            this.txtAccount_Name_En.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAccount_Name_En.Location = new System.Drawing.Point(127, 91);
            this.txtAccount_Name_En.Name = "txtAccount_Name_En";
            this.txtAccount_Name_En.Size = new System.Drawing.Size(358, 22);
            this.txtAccount_Name_En.TabIndex = 2;
            this.txtAccount_Name_En.Tag = "S";
            // 
            // txtAccount_Number
            // 
            this.txtAccount_Number.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAccount_Number.Location = new System.Drawing.Point(127, 35);
            this.txtAccount_Number.Name = "txtAccount_Number";
            this.txtAccount_Number.Size = new System.Drawing.Size(103, 22);
            this.txtAccount_Number.TabIndex = 0;
            this.txtAccount_Number.Tag = "S";
            this.txtAccount_Number.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtAccount_Number_KeyPress);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(34, 35);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(67, 13);
            this.label3.TabIndex = 137;
            this.label3.Text = "رقم الحساب :";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(40, 120);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(66, 13);
            this.label4.TabIndex = 139;
            this.label4.Text = "رقم التلفون :";
            // 
            // txtPhone_Number
            // 
            this.txtPhone_Number.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPhone_Number.Location = new System.Drawing.Point(127, 119);
            this.txtPhone_Number.Name = "txtPhone_Number";
            this.txtPhone_Number.Size = new System.Drawing.Size(121, 22);
            this.txtPhone_Number.TabIndex = 3;
            this.txtPhone_Number.Tag = "S";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(281, 123);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(61, 13);
            this.label5.TabIndex = 141;
            this.label5.Text = "رقم الجوال :";
            // 
            // txtMobile_Number
            // 
            this.txtMobile_Number.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtMobile_Number.Location = new System.Drawing.Point(364, 120);
            this.txtMobile_Number.Name = "txtMobile_Number";
            this.txtMobile_Number.Size = new System.Drawing.Size(121, 22);
            this.txtMobile_Number.TabIndex = 4;
            this.txtMobile_Number.Tag = "S";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(58, 155);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(46, 13);
            this.label6.TabIndex = 143;
            this.label6.Text = "العنوان :";
            // 
            // txtAddress
            // 
            this.txtAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAddress.Location = new System.Drawing.Point(127, 147);
            this.txtAddress.Multiline = true;
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new System.Drawing.Size(358, 34);
            this.txtAddress.TabIndex = 5;
            this.txtAddress.Tag = "S";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(47, 188);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(54, 13);
            this.label7.TabIndex = 145;
            this.label7.Text = "ملاحظات :";
            // 
            // txtNote
            // 
            this.txtNote.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtNote.Location = new System.Drawing.Point(127, 186);
            this.txtNote.Multiline = true;
            this.txtNote.Name = "txtNote";
            this.txtNote.Size = new System.Drawing.Size(358, 22);
            this.txtNote.TabIndex = 6;
            this.txtNote.Tag = "S";
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Bold);
            this.lblTitle.Location = new System.Drawing.Point(207, -3);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(146, 32);
            this.lblTitle.TabIndex = 147;
            this.lblTitle.Text = "رقم الحساب :";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.gbLIMIT);
            this.flowLayoutPanel2.Controls.Add(this.gbVAT);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(27, 358);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(476, 103);
            this.flowLayoutPanel2.TabIndex = 9;
            // 
            // gbLIMIT
            // 
            this.gbLIMIT.Controls.Add(this.label10);
            this.gbLIMIT.Controls.Add(this.txtDISCPER);
            this.gbLIMIT.Controls.Add(this.label9);
            this.gbLIMIT.Controls.Add(this.ckCR_ALLOW);
            this.gbLIMIT.Controls.Add(this.txtCrLMT);
            this.gbLIMIT.Location = new System.Drawing.Point(4, 2);
            this.gbLIMIT.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gbLIMIT.Name = "gbLIMIT";
            this.gbLIMIT.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gbLIMIT.Size = new System.Drawing.Size(469, 46);
            this.gbLIMIT.TabIndex = 0;
            this.gbLIMIT.TabStop = false;
            this.gbLIMIT.Visible = false;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(246, 16);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(62, 13);
            this.label10.TabIndex = 151;
            this.label10.Text = "نسبة خصم :";
            // 
            // txtDISCPER
            // 
            this.txtDISCPER.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDISCPER.Location = new System.Drawing.Point(198, 12);
            this.txtDISCPER.Name = "txtDISCPER";
            this.txtDISCPER.Size = new System.Drawing.Size(42, 22);
            this.txtDISCPER.TabIndex = 1;
            this.txtDISCPER.Tag = "S";
            this.txtDISCPER.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(89, 17);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(75, 13);
            this.label9.TabIndex = 149;
            this.label9.Text = "الحد الآئتماني :";
            // 
            // ckCR_ALLOW
            // 
            this.ckCR_ALLOW.AutoSize = true;
            this.ckCR_ALLOW.Location = new System.Drawing.Point(366, 17);
            this.ckCR_ALLOW.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ckCR_ALLOW.Name = "ckCR_ALLOW";
            this.ckCR_ALLOW.Size = new System.Drawing.Size(87, 17);
            this.ckCR_ALLOW.TabIndex = 0;
            this.ckCR_ALLOW.Text = "السماح بالآجل";
            this.ckCR_ALLOW.UseVisualStyleBackColor = true;
            // 
            // txtCrLMT
            // 
            this.txtCrLMT.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtCrLMT.Location = new System.Drawing.Point(6, 12);
            this.txtCrLMT.Name = "txtCrLMT";
            this.txtCrLMT.Size = new System.Drawing.Size(77, 22);
            this.txtCrLMT.TabIndex = 2;
            this.txtCrLMT.Tag = "S";
            this.txtCrLMT.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // gbVAT
            // 
            this.gbVAT.Controls.Add(this.cmbIdentificaiton);
            this.gbVAT.Controls.Add(this.label8);
            this.gbVAT.Controls.Add(this.txtVATNO);
            this.gbVAT.Controls.Add(this.ckISVAT);
            this.gbVAT.Location = new System.Drawing.Point(4, 52);
            this.gbVAT.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gbVAT.Name = "gbVAT";
            this.gbVAT.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gbVAT.Size = new System.Drawing.Size(469, 46);
            this.gbVAT.TabIndex = 9;
            this.gbVAT.TabStop = false;
            this.gbVAT.Text = "الضريبة ";
            // 
            // cmbIdentificaiton
            // 
            this.cmbIdentificaiton.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbIdentificaiton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmbIdentificaiton.FormattingEnabled = true;
            this.cmbIdentificaiton.Location = new System.Drawing.Point(209, 16);
            this.cmbIdentificaiton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmbIdentificaiton.Name = "cmbIdentificaiton";
            this.cmbIdentificaiton.Size = new System.Drawing.Size(138, 21);
            this.cmbIdentificaiton.TabIndex = 2;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(169, 20);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(30, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "الرقم";
            // 
            // txtVATNO
            // 
            this.txtVATNO.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtVATNO.Location = new System.Drawing.Point(7, 16);
            this.txtVATNO.MaxLength = 20;
            this.txtVATNO.Name = "txtVATNO";
            this.txtVATNO.Size = new System.Drawing.Size(152, 22);
            this.txtVATNO.TabIndex = 1;
            this.txtVATNO.Tag = "S";
            this.txtVATNO.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // ckISVAT
            // 
            this.ckISVAT.AutoSize = true;
            this.ckISVAT.Location = new System.Drawing.Point(359, 20);
            this.ckISVAT.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ckISVAT.Name = "ckISVAT";
            this.ckISVAT.Size = new System.Drawing.Size(96, 17);
            this.ckISVAT.TabIndex = 0;
            this.ckISVAT.Text = "خاضع للضريبة ";
            this.ckISVAT.UseVisualStyleBackColor = true;
            // 
            // gbNationalAddress
            // 
            this.gbNationalAddress.Controls.Add(this.panel1);
            this.gbNationalAddress.Location = new System.Drawing.Point(27, 243);
            this.gbNationalAddress.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gbNationalAddress.Name = "gbNationalAddress";
            this.gbNationalAddress.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gbNationalAddress.Size = new System.Drawing.Size(476, 114);
            this.gbNationalAddress.TabIndex = 8;
            this.gbNationalAddress.TabStop = false;
            this.gbNationalAddress.Text = "العنوان الوطني";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.txtCityName);
            this.panel1.Controls.Add(this.label11);
            this.panel1.Controls.Add(this.txtPostalZone);
            this.panel1.Controls.Add(this.label15);
            this.panel1.Controls.Add(this.txtPlotIdentification);
            this.panel1.Controls.Add(this.label16);
            this.panel1.Controls.Add(this.txtCitySubdivisionName);
            this.panel1.Controls.Add(this.label17);
            this.panel1.Controls.Add(this.txtBuildingNumber);
            this.panel1.Controls.Add(this.label18);
            this.panel1.Controls.Add(this.txtStreetName);
            this.panel1.Controls.Add(this.label19);
            this.panel1.Location = new System.Drawing.Point(13, 18);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(454, 88);
            this.panel1.TabIndex = 1;
            // 
            // txtCityName
            // 
            this.txtCityName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtCityName.Location = new System.Drawing.Point(120, 61);
            this.txtCityName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtCityName.MaxLength = 20;
            this.txtCityName.Name = "txtCityName";
            this.txtCityName.Size = new System.Drawing.Size(63, 22);
            this.txtCityName.TabIndex = 14;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(185, 65);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(46, 13);
            this.label11.TabIndex = 15;
            this.label11.Text = "المدينه :";
            // 
            // txtPostalZone
            // 
            this.txtPostalZone.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPostalZone.Location = new System.Drawing.Point(304, 61);
            this.txtPostalZone.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtPostalZone.MaxLength = 5;
            this.txtPostalZone.Name = "txtPostalZone";
            this.txtPostalZone.Size = new System.Drawing.Size(63, 22);
            this.txtPostalZone.TabIndex = 12;
            this.txtPostalZone.Tag = "V_Postal";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(370, 65);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(73, 13);
            this.label15.TabIndex = 13;
            this.label15.Text = "الرمز البريدي :";
            // 
            // txtPlotIdentification
            // 
            this.txtPlotIdentification.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPlotIdentification.Location = new System.Drawing.Point(17, 36);
            this.txtPlotIdentification.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtPlotIdentification.MaxLength = 4;
            this.txtPlotIdentification.Name = "txtPlotIdentification";
            this.txtPlotIdentification.Size = new System.Drawing.Size(63, 22);
            this.txtPlotIdentification.TabIndex = 10;
            this.txtPlotIdentification.Tag = "V_Plot";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(84, 38);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(52, 13);
            this.label16.TabIndex = 11;
            this.label16.Text = "الإضافي :";
            // 
            // txtCitySubdivisionName
            // 
            this.txtCitySubdivisionName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtCitySubdivisionName.Location = new System.Drawing.Point(225, 35);
            this.txtCitySubdivisionName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtCitySubdivisionName.Name = "txtCitySubdivisionName";
            this.txtCitySubdivisionName.Size = new System.Drawing.Size(142, 22);
            this.txtCitySubdivisionName.TabIndex = 8;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(370, 37);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(35, 13);
            this.label17.TabIndex = 9;
            this.label17.Text = "الحي :";
            // 
            // txtBuildingNumber
            // 
            this.txtBuildingNumber.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtBuildingNumber.Location = new System.Drawing.Point(17, 9);
            this.txtBuildingNumber.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtBuildingNumber.MaxLength = 4;
            this.txtBuildingNumber.Name = "txtBuildingNumber";
            this.txtBuildingNumber.Size = new System.Drawing.Size(63, 22);
            this.txtBuildingNumber.TabIndex = 6;
            this.txtBuildingNumber.Tag = "V_Building";
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(83, 13);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(43, 13);
            this.label18.TabIndex = 7;
            this.label18.Text = "المبنى :";
            // 
            // txtStreetName
            // 
            this.txtStreetName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtStreetName.Location = new System.Drawing.Point(176, 8);
            this.txtStreetName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtStreetName.Name = "txtStreetName";
            this.txtStreetName.Size = new System.Drawing.Size(191, 22);
            this.txtStreetName.TabIndex = 4;
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(370, 12);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(44, 13);
            this.label19.TabIndex = 5;
            this.label19.Text = "الشارع :";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(20, 215);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(81, 13);
            this.label12.TabIndex = 164;
            this.label12.Text = "رقم التتبع GLN :";
            // 
            // txtGLN
            // 
            this.txtGLN.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtGLN.Location = new System.Drawing.Point(127, 214);
            this.txtGLN.Multiline = true;
            this.txtGLN.Name = "txtGLN";
            this.txtGLN.Size = new System.Drawing.Size(358, 22);
            this.txtGLN.TabIndex = 7;
            this.txtGLN.Tag = "";
            // 
            // btnLoad
            // 
            this.btnLoad.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnLoad.Image = global::ZalveRix.Properties.Resources.sync25Blue;
            this.btnLoad.Location = new System.Drawing.Point(438, 62);
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(47, 23);
            this.btnLoad.TabIndex = 165;
            this.toolTip1.SetToolTip(this.btnLoad, "تحميل البيانات من البطاقات النقدية");
            this.btnLoad.UseVisualStyleBackColor = true;
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // frmSimpeAccount
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(526, 540);
            this.Controls.Add(this.btnLoad);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.txtGLN);
            this.Controls.Add(this.gbNationalAddress);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtNote);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtAddress);
            this.Controls.Add(this.flowLayoutPanel2);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtMobile_Number);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtPhone_Number);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtAccount_Number);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtAccount_Name_En);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtAccount_Name);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.lblTitle);
            this.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.MinimumSize = new System.Drawing.Size(526, 556);
            this.Name = "frmSimpeAccount";
            this.Text = "بطاقة حساب";
            this.Load += new System.EventHandler(this.frmSimpeAccount_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmSimpeAccount_KeyDown);
            this.Controls.SetChildIndex(this.lblTitle, 0);
            this.Controls.SetChildIndex(this.flowLayoutPanel1, 0);
            this.Controls.SetChildIndex(this.txtAccount_Name, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.txtAccount_Name_En, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.txtAccount_Number, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.txtPhone_Number, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.txtMobile_Number, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.flowLayoutPanel2, 0);
            this.Controls.SetChildIndex(this.txtAddress, 0);
            this.Controls.SetChildIndex(this.label6, 0);
            this.Controls.SetChildIndex(this.txtNote, 0);
            this.Controls.SetChildIndex(this.label7, 0);
            this.Controls.SetChildIndex(this.gbNationalAddress, 0);
            this.Controls.SetChildIndex(this.txtGLN, 0);
            this.Controls.SetChildIndex(this.label12, 0);
            this.Controls.SetChildIndex(this.btnLoad, 0);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.gbLIMIT.ResumeLayout(false);
            this.gbLIMIT.PerformLayout();
            this.gbVAT.ResumeLayout(false);
            this.gbVAT.PerformLayout();
            this.gbNationalAddress.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnEdit;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.TextBox txtAccount_Name;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtAccount_Name_En;
        private System.Windows.Forms.TextBox txtAccount_Number;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtPhone_Number;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtMobile_Number;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtAddress;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtNote;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.GroupBox gbLIMIT;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox ckCR_ALLOW;
        private System.Windows.Forms.TextBox txtCrLMT;
        private System.Windows.Forms.GroupBox gbVAT;
        private System.Windows.Forms.CheckBox ckISVAT;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txtVATNO;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox txtDISCPER;
        private System.Windows.Forms.GroupBox gbNationalAddress;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox txtCityName;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox txtPostalZone;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox txtPlotIdentification;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.TextBox txtCitySubdivisionName;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.TextBox txtBuildingNumber;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox txtStreetName;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox txtGLN;
        private System.Windows.Forms.ComboBox cmbIdentificaiton;
        private System.Windows.Forms.Button btnLoad;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
