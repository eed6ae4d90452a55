/*
 * Account card form for one account type, set by the constructor's Acc_Desc; type 2 is handled as
 * customers and type 1 as suppliers. On load it reads the type name for the title, the parent row
 * that new accounts are placed under, and the identification list, then shows a preset Acc_ID
 * locked. FNew, FEdit, FSave and FSearch override the base form's operations; FControl switches
 * editing on or off, and setObject and getObject copy data between the controls and AccObj. After
 * a successful save, Add_Card can create or update the customer or supplier card linked by
 * Account_ID, and btnLoad can prefill a new account from such a card.
 */
using DAL.Accounting;
using DBL;
using DBL.Tools;
using DBL.ToastV2;
using Entity;
using Entity.Accounting;
using ZalveRix.Customers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using static DBL.Tools.Validations;

namespace ZalveRix.GUI.Accounts
{
    public partial class frmSimpeAccount : frmParent
    {
        #region PROPERTY
        /// <summary>
        /// Set by the caller before the form loads to open an existing account; 0 or less opens the
        /// form empty and locked.
        /// </summary>
        public int Acc_ID { get; set; }
        /// <summary>
        /// Account type ID; it picks the title, the parent row, the number series, the search
        /// filter, and whether customer (2) or supplier (1) cards are touched.
        /// </summary>
        int Acc_Desc;
        /// <summary>
        /// AccObj holds the account being shown or edited, and setObject writes into it in place,
        /// so fields that setObject skips keep their loaded values.
        /// </summary>
        DAL.Accounting.Accounts AccDAL = new DAL.Accounting.Accounts();
        cAccounts AccObj = new cAccounts();
        List<Entity.Accounting.AccountsDesc> AccType = new List<Entity.Accounting.AccountsDesc>();
        /// <summary>
        /// Single row read on load with levelid, parentid, finalaccount and account_state, which
        /// setObject copies into every saved account of this type.
        /// </summary>
        DataTable ParentInfo;
        DAL.BuyerIdentification IdenDAL = new DAL.BuyerIdentification();
        List<Entity.BuyerIdentification> Identification = new List<Entity.BuyerIdentification>();
        #endregion
        cTools TooObj = new cTools();
        /// <summary>
        /// Customer or supplier card picked through btnLoad; Add_Card reuses its ID when no card is
        /// yet linked to the account.
        /// </summary>
        private Customer _CustObj;
        private Entity.Supplier _SuppObj;

        #region METHODS
        public frmSimpeAccount(int Acc_Desc)
        {
            InitializeComponent();
            this.Acc_Desc = Acc_Desc;
        }
        private void frmSimpeAccount_Load(object sender, EventArgs e)
        {
            // The type list must be loaded before the title line below, which looks up the entry
            // whose Acc_ID equals Acc_Desc.
            AccType = new DAL.Accounting.AccountsDesc().ListType();
            switch (Acc_Desc)
            {
                case 1:
                    {

                        break;
                    }
                case 2:
                    {
                        // Discount and credit-limit fields are shown only for type 2; for other
                        // types they stay hidden but still take part in validation and saving.
                        gbLIMIT.Visible = true;
                        break;
                    }
            }
            lblTitle.Text = " بطاقة حساب " + AccType.Find(x => x.Acc_ID == Acc_Desc).Acc_Desc.ToString();

            FControl(false);
            Verify_Permission();

            ParentInfo = AccDAL.getParentInfo(Acc_Desc);

            Identification = IdenDAL.List(false);
            cmbIdentificaiton.DataSource = Identification;
            cmbIdentificaiton.DisplayMember = "DescAr";
            cmbIdentificaiton.ValueMember = "CODE";
            // TIN is the default identification; getObject falls back to it as well when an
            // account has no code stored.
            cmbIdentificaiton.SelectedItem = Identification.Find(x => x.code == "TIN");

            // Users without credit-sales rights can see the credit flag but cannot change it, even
            // in edit mode.
            ckCR_ALLOW.Enabled = cUserCookie.UserObj.AllowCreditSales;

            if (Acc_ID > 0)
            {
                // The account is read again from the database rather than taken from the caller,
                // and it is shown read-only until FEdit.
                AccObj = AccDAL.getAccount(Acc_ID);
                getObject();
                FControl(false);
            }
        }
        public override void FSave()
        {
            if (FValidate())
            {
                setObject();
                // A positive returned ID counts as success. Add_Card must run after this because
                // cards are matched and linked by Account_ID. A failed save keeps the account's ID,
                // so saving again updates it rather than adding another.
                int savedID = AccDAL.FSave(AccObj);
                // FControl runs before Add_Card, so the fields are locked again even if card
                // syncing is switched off.
                if (savedID > 0)
                {
                    AccObj.Account_ID = savedID;
                    FControl(false);
                    Add_Card(AccObj);
                    User_Message.Show("تمت العملية بنجاح", null, ToastType.Success);

                }
                else
                    User_Message.Show("الرجاء التحقق من البيانات", null, ToastType.Error);
            }
        }
        public override void FSearch()
        {
            // The list dialog is filtered to the same account type; closing it with no selection,
            // or with an ID of 0, leaves the current account unchanged.
            frmListAccount frm = new frmListAccount();
            frm.Acc_Desc = Acc_Desc;
            frm.ShowDialog();
            if (frm.SelectedAccount != null && frm.SelectedAccount.Account_ID > 0)
            {
                AccObj = AccDAL.getAccount(frm.SelectedAccount.Account_ID);
                getObject();
                FControl(false);
            }
        }
        public override void FNew()
        {
            FClear();
            FControl(true);
            // FClear runs first so AccObj has no Account_ID, which makes the next save an insert;
            // the new number comes from the two app settings and the account type.
            txtAccount_Number.Text = AccDAL.getNewNO(AppSetting.ATOACCNO, AppSetting.ACCNOLEN, Acc_Desc).ToString();
            txtAccount_Name.Focus();
        }
        public override void FClose()
        {
            base.FClose();
        }
        public override void FEdit()
        {
            // Editing needs a loaded or saved account; on a blank form this does nothing.
            if (AccObj != null && AccObj.Account_ID > 0)
                FControl(true);
        }
        #region FUNCTIONS
        /// <summary>
        /// Every check adds its error count instead of stopping, so all faulty controls are marked
        /// in one pass; the form is valid only when the sum is 0.
        /// </summary>
        bool FValidate()
        {
            int Errors = 0;
            Errors += TooObj.Validate_Control(txtAccount_Number);
            Errors += TooObj.Validate_Control(txtAccount_Name);
            Errors += TooObj.Validate_Control_Decemal(txtCrLMT);
            Errors += TooObj.Validate_Control_Decemal(txtDISCPER);
            // The national address is required only for customers, only when the setting is on,
            // and only when the VAT box is ticked.
            if (AppSetting.ckNationAdd == true && Acc_Desc == 2)
            {
                if (ckISVAT.Checked)
                {
                    Errors += Check(txtStreetName);
                    Errors += Check(txtBuildingNumber);
                    Errors += Check(txtCitySubdivisionName);
                    Errors += Check(txtPlotIdentification);
                    Errors += Check(txtPostalZone);
                    Errors += Check(txtCityName);
                }
            }
            // A VAT number entered without ticking the box still requires an identification type,
            // for example TIN.
            if (ckISVAT.Checked || txtVATNO.Text.Trim() != "")
            {
                Errors += TooObj.Validate_Control(cmbIdentificaiton);
                // The buyer-identification format check runs only for customers and only when the
                // ZATCA setting is on.
                if (AppSetting.ZATCA && Acc_Desc == 2)
                    Errors += CheckBuyer_Identification(txtVATNO, cmbIdentificaiton);
            }

            if (Errors == 0)
                return true;
            else
                return false;
        }
        void FClear()
        {
            // Fresh objects also drop any card picked through btnLoad, so a cancelled prefill
            // cannot link the next save to that card.
            AccObj = new cAccounts();
            _CustObj = new Customer();
            _SuppObj = new Entity.Supplier();
            txtAccount_Name.Text = "";
            txtAccount_Name_En.Text = "";
            txtAccount_Number.Text = "";
            txtAddress.Text = "";            
            txtMobile_Number.Text = "";
            txtNote.Text = "";
            txtPhone_Number.Text = "";
            txtVATNO.Text = "";
            ckISVAT.Checked = false;
            txtCrLMT.Text = "0";
            // The default credit permission is the reverse of the CRBLC setting: when it is on,
            // new accounts start without credit.
            if (AppSetting.CRBLC)
            {
                ckCR_ALLOW.Checked = false;
            }
            else  ckCR_ALLOW.Checked = true;

            txtDISCPER.Text = "0";

            txtStreetName.Text = "";
            txtBuildingNumber.Text = "";
            txtCitySubdivisionName.Text = "";
            txtPlotIdentification.Text = "";            
            txtCityName.Text = "";
            txtPostalZone.Text = "";
            txtGLN.Text = "";
        }
        /// <summary>
        /// Only the data fields are switched; buttons stay enabled, and btnLoad reads
        /// txtAccount_Name.Enabled as the edit-mode flag.
        /// </summary>
        void FControl(bool Status)
        {
            txtAccount_Name.Enabled = Status;
            txtAccount_Name_En.Enabled = Status;
            txtAccount_Number.Enabled = Status;
            txtAddress.Enabled = Status;
            txtMobile_Number.Enabled = Status;
            txtNote.Enabled = Status;
            txtPhone_Number.Enabled = Status;
            gbVAT.Enabled = Status;
            gbLIMIT.Enabled = Status;
            gbNationalAddress.Enabled = Status;
            txtGLN.Enabled = Status;
        }
        public void setObject()
        {
            AccObj.Account_Name = txtAccount_Name.Text;
            AccObj.Account_Name_En = txtAccount_Name_En.Text;
            // int.Parse throws on text that is not a whole number; FValidate and the digit-only
            // key filter sit in front of this call.
            AccObj.Account_Number = int.Parse(txtAccount_Number.Text);
            AccObj.Acc_Desc = Acc_Desc;
            AccObj.Account_Note = txtNote.Text;
            AccObj.Address = txtAddress.Text;
            AccObj.Phone_Number = txtPhone_Number.Text;
            AccObj.Mobile_Number = txtMobile_Number.Text;
            AccObj.ISVAT = ckISVAT.Checked;
            AccObj.VATNO = txtVATNO.Text;
            AccObj.isMain = false;
            AccObj.CR_ALLOW = ckCR_ALLOW.Checked;
            decimal Temp = 0;
            // TryParse leaves 0 when the text does not parse, so "abc" is saved as a limit of 0;
            // the same Temp is then reused for the discount.
            decimal.TryParse(txtCrLMT.Text, out Temp);
            AccObj.CR_LMT = Temp;
            decimal.TryParse(txtDISCPER.Text, out Temp);
            AccObj.DISCPER = Temp;
            // National address fields and the identification code are written only when a parent
            // row exists; without one, AccObj keeps whatever values it already held.
            if (ParentInfo != null && ParentInfo.Rows.Count > 0)
            {
                int levelid = 0, parentid = 0, finalaccount = 0;
                int.TryParse(ParentInfo.Rows[0]["levelid"].ToString(), out levelid);
                int.TryParse(ParentInfo.Rows[0]["parentid"].ToString(), out parentid);
                int.TryParse(ParentInfo.Rows[0]["finalaccount"].ToString(), out finalaccount);
                AccObj.levelid = levelid;
                AccObj.parentid = parentid;
                AccObj.FinalAccount = finalaccount;
                AccObj.Account_State = ParentInfo.Rows[0]["account_state"].ToString();

                AccObj.StreetName = txtStreetName.Text.Trim();
                AccObj.BuildingNumber = txtBuildingNumber.Text.Trim();
                AccObj.CitySubdivisionName = txtCitySubdivisionName.Text.Trim();
                AccObj.PlotIdentification = txtPlotIdentification.Text.Trim();
                AccObj.CityName = txtCityName.Text.Trim();
                AccObj.PostalZone = txtPostalZone.Text.Trim();
                if (cmbIdentificaiton.SelectedValue != null)
                    AccObj.IdentificationCode = cmbIdentificaiton.SelectedValue.ToString();
                else AccObj.IdentificationCode = "";
                AccObj.isMain = false;
            }
            AccObj.GLN = txtGLN.Text;
        }
        public void getObject()
        {
            // Empty strings are trimmed here because some stored values may carry padding.
            txtAccount_Number.Text = AccObj.Account_Number.ToString().Trim();
            txtAccount_Name.Text = AccObj.Account_Name.Trim();
            txtAccount_Name_En.Text = AccObj.Account_Name_En.Trim();
            txtNote.Text = AccObj.Account_Note.Trim();
            txtAddress.Text = AccObj.Address.Trim();
            txtPhone_Number.Text = AccObj.Phone_Number.Trim();
            txtMobile_Number.Text = AccObj.Mobile_Number.Trim();
            try
            {
                // ISVAT is round-tripped through its text form; anything that does not parse as a
                // boolean counts as not VAT-registered.
                ckISVAT.Checked = bool.Parse(AccObj.ISVAT.ToString());
            }
            catch 
            {
                ckISVAT.Checked = false;
            }
            txtVATNO.Text = AccObj.VATNO.Trim();
            ckCR_ALLOW.Checked = AccObj.CR_ALLOW;
            txtCrLMT.Text = AccObj.CR_LMT.ToString();
            txtDISCPER.Text = AccObj.DISCPER.ToString();
            txtStreetName.Text = AccObj.StreetName;
            txtBuildingNumber.Text = AccObj.BuildingNumber;
            txtCitySubdivisionName.Text = AccObj.CitySubdivisionName;
            txtPlotIdentification.Text = AccObj.PlotIdentification;
            txtCityName.Text = AccObj.CityName;
            txtPostalZone.Text = AccObj.PostalZone;
            txtGLN.Text = AccObj.GLN;
            // An empty stored code selects TIN, matching the default set on load.
            if (AccObj.IdentificationCode != "")
                cmbIdentificaiton.SelectedValue = AccObj.IdentificationCode;
            else cmbIdentificaiton.SelectedValue = "TIN";
        }        
        #endregion
        #endregion

        #region EVENTS
        private void txtAccount_Number_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Digits only are let through, which is what lets setObject call int.Parse on this
            // field.
            OnlyNumber(sender, e);
        }
        private void frmSimpeAccount_KeyDown(object sender, KeyEventArgs e)
        {
            this.Form_KeyDown(sender, e);
        }
        private void Do(object sender, EventArgs e)
        {
            Form_Operation(sender, e);
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            FClear();
            FControl(false);
        }
        /// <summary>
        /// Keeps a customer (type 2) or supplier (type 1) card in step with the saved account,
        /// matched by Account_ID; other types and a disabled AtCuSpCd setting do nothing. It needs
        /// the account's final ID, so it runs only after a successful save.
        /// </summary>
        public void Add_Card(cAccounts _AccObj)
        {
            if (AppSetting.AtCuSpCd == false)
                return;
            DAL.cCuostomer Cu = new DAL.cCuostomer();
            DAL.Supplier S = new DAL.Supplier();
            if (Acc_Desc == 2)
            {
                Customer Cust = Cu.Find(_AccObj.Account_ID);
                if (Cust == null || Cust.Customer_ID == 0)
                {
                    Cust = new Customer()
                    {
                        Customer_Name = _AccObj.Account_Name,
                        Customer_Address = _AccObj.Address,
                        Customer_Mobile = _AccObj.Mobile_Number,
                        GLN = _AccObj.GLN,
                        BuildingNumber = _AccObj.BuildingNumber,
                        CityName = _AccObj.CityName,
                        CitySubdivisionName = _AccObj.CitySubdivisionName,
                        IdentificationCode = _AccObj.IdentificationCode,
                        PlotIdentification = _AccObj.PlotIdentification,
                        PostalZone = _AccObj.PostalZone,
                        StreetName = _AccObj.StreetName,
                        VATNO = _AccObj.VATNO,
                        Account_ID = _AccObj.Account_ID
                    };

                    // If the user prefilled from an unlinked card through btnLoad, that card's ID
                    // is kept, so the record written below refers to the picked card.
                    if (_CustObj?.Customer_ID > 0)
                        Cust.Customer_ID = _CustObj.Customer_ID;
                }
                else
                {
                    // An existing card gets its name, mobile, VAT and address parts refreshed;
                    // Customer_Address is left as it was.
                    Cust.Customer_Name = _AccObj.Account_Name;
                    Cust.BuildingNumber = _AccObj.BuildingNumber;
                    Cust.Customer_Mobile = _AccObj.Mobile_Number;
                    Cust.CityName = _AccObj.CityName;
                    Cust.CitySubdivisionName = _AccObj.CitySubdivisionName;
                    Cust.GLN = _AccObj.GLN;
                    Cust.IdentificationCode = _AccObj.IdentificationCode;
                    Cust.PlotIdentification = _AccObj.PlotIdentification;
                    Cust.PostalZone = _AccObj.PostalZone;
                    Cust.StreetName = _AccObj.StreetName;
                    Cust.VATNO = _AccObj.VATNO;
                }
                Cu.PCustomer(Cust);
            }
            else if (Acc_Desc == 1)
            {
                Entity.Supplier S26 = S.FindSupplier(_AccObj.Account_ID);
                if (S26 == null || S26.ID == 0)
                {
                    // New supplier cards take the account's VAT flag and start with an empty
                    // address.
                    S26 = new Entity.Supplier()
                    {
                        SupplierName = _AccObj.Account_Name,
                        VATNO = _AccObj.VATNO,
                        GLN = _AccObj.GLN,
                        SupplierAddress = "",
                        SupplierMobile = _AccObj.Mobile_Number,
                        Account_ID = _AccObj.Account_ID,
                        SupplierVATRegistered = _AccObj.ISVAT
                    };
                    if (_SuppObj?.ID > 0)
                        S26.ID = _SuppObj.ID;
                }
                else
                {
                    // Only name, GLN, VAT number and link are refreshed on an existing supplier
                    // card; mobile and VAT flag stay as stored.
                    S26.SupplierName = _AccObj.Account_Name;
                    S26.GLN = _AccObj.GLN;
                    S26.VATNO = _AccObj.VATNO;
                    S26.Account_ID = _AccObj.Account_ID;
                }
                S.FSave(S26);
            }
        }
        #endregion

        private void btnLoad_Click(object sender, EventArgs e)
        {
            // Prefilling works only in edit mode on an account that has not been saved yet.
            if (!txtAccount_Name.Enabled || AccObj.Account_ID > 0) return;
            if (Acc_Desc == 2)
            {
                frmSearch frm = new frmSearch();
                frm.ShowDialog();
                if (frm.Customer?.Customer_ID > 0)
                {
                    _CustObj = frm.Customer;
                    // A card already linked to an account loads that account instead of creating a
                    // second one, and the form is locked as after a search.
                    if (_CustObj.Account_ID > 0)
                    {
                        AccObj = AccDAL.getAccount(_CustObj.Account_ID);
                        getObject();
                        FControl(false);
                    }
                    else
                    {
                        txtAccount_Name.Text = _CustObj.Customer_Name.Trim();
                        txtMobile_Number.Text = _CustObj.Customer_Mobile.Trim();
                        txtAddress.Text = _CustObj.Customer_Address.Trim();
                        txtStreetName.Text = _CustObj.StreetName.Trim();
                        txtBuildingNumber.Text = _CustObj.BuildingNumber.Trim();
                        txtCitySubdivisionName.Text = _CustObj.CitySubdivisionName.Trim();
                        txtPlotIdentification.Text = _CustObj.PlotIdentification.Trim();
                        txtPostalZone.Text = _CustObj.PostalZone.Trim();
                        txtCityName.Text = _CustObj.CityName;
                        cmbIdentificaiton.SelectedValue = _CustObj.IdentificationCode;
                        // The VAT box is ticked for the customer only when it has a VAT number and
                        // its identification type is TIN, e.g. a non-empty VATNO with code TIN.
                        if (_CustObj.VATNO.Trim() != "" && _CustObj.IdentificationCode == "TIN")
                            ckISVAT.Checked = true;
                        txtVATNO.Text = _CustObj.VATNO.Trim();
                    }
                }
            }
            else if (Acc_Desc == 1)
            {
                ZalveRix.GUI.Supplier.frmFind frm = new Supplier.frmFind();
                frm.ShowDialog();
                if (frm.Supllier?.ID > 0)
                {
                    if (frm.Supllier.Account_ID > 0)
                    {
                        _SuppObj = frm.Supllier;
                        AccObj = AccDAL.getAccount(_SuppObj.Account_ID);
                        getObject();
                        FControl(false);
                    }
                    else
                    {
                        _SuppObj = frm.Supllier;
                        txtAccount_Name.Text = _SuppObj.SupplierName;
                        txtVATNO.Text = _SuppObj.VATNO;
                        // Suppliers have no stored identification type here, so TIN is assumed for
                        // the copied VAT number.
                        cmbIdentificaiton.SelectedValue = "TIN";
                    }
                }
            }
        }
    }
}
