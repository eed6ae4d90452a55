/*
 * Produces lists of signed ZATCA e-invoices through the library's EInvoice signer, taken either
 * from transactions stored in the database or from built-in sample transactions. Every public
 * method first copies VATObj and compony onto the shared _zInv, so both properties must be set
 * before any call. For each header the loading methods read its detail lines and fill
 * _zInv.CustInfo, from the customer table when Customer_ID is positive or else from an account.
 * Each method fetches the previous e-invoice record through _EInvDAL and hands all of it to
 * SignInvoice. Because _zInv lives as long as the Onboarding object, its CustInfo carries over
 * between invoices and between calls.
 */
using System;
using System.Collections.Generic;
using ZATCA.Zalverix.API;

namespace DBL.ZATCA
{
    public class Onboarding
    {
        /// <summary>
        /// Signer shared by all methods; CustInfo is only assigned in certain branches, so an
        /// invoice that matches none of them is signed with the buyer left from an earlier one.
        /// </summary>
        EInvoice _zInv = new EInvoice();     
        /// <summary>
        /// Supplies the previous e-invoice record passed to every SignInvoice call.
        /// </summary>
        DAL.ZATCA.EInvoice _EInvDAL = new DAL.ZATCA.EInvoice();
        /// <summary>
        /// Read directly for Company_No in Load_Invoice_Form_Complance, so a null value fails there
        /// before any invoice is built.
        /// </summary>
        public Entity.ComponyInfo compony
        {
            get;set;
        }
        public Entity.VAT VATObj
        {
            get;
            set;
        }
        /// <summary>
        /// For operations 3 and 4 and each type in InvType, takes the highest numbered transaction
        /// for book 1 and the company, and signs it; results come in operation order, then type
        /// order. An empty InvType gives an empty list.
        /// </summary>
        public List<global::ZATCA.Zalverix.Entity.Invoice> Load_Invoice_Form_Complance(int Year, string MCNO, List<char> InvType)
        {
            List<global::ZATCA.Zalverix.Entity.Invoice> lstinv = new List<global::ZATCA.Zalverix.Entity.Invoice>();
            _zInv.VATOBJ = this.VATObj;
            _zInv.CompInfo = this.compony;
            Entity.TransactionsHD hd;
            List<Entity.TransactionDT> dt;
            DAL.TransactionsHD hdal = new DAL.TransactionsHD();
            DAL.TransactionsDT dDAL = new DAL.TransactionsDT();
            int[] mvmnt = { 3, 4 };
            foreach (int m in mvmnt)
            {
                foreach (var invt in InvType)
                {
                    Entity.MaxMin ms = hdal.getMaxTrans(Year, m, 1, compony.Company_No, invt);
                    // A null result or a Max of 0 skips that operation and type pair without
                    // adding anything.
                    if (ms != null && ms.Max > 0)
                    {
                        // The header is fetched with the year, operation and MCNO returned in ms,
                        // not the loop value m or the MCNO argument.
                        hd = hdal.getByNumber(new Entity.TransactionsHD { issyear = Year, Operation_ID = ms.MOVMNT, MCNO = ms.MCNO.ToString(), Transaction_No = ms.Max });
                        // A null header makes the lifted comparison false, so the pair is skipped.
                        if (hd?.Transaction_ID > 0)
                        {
                            //============
                            // for sales invocie get custome information
                            //============
                            if (hd.Customer_ID > 0) // Config customer object
                                _zInv.CustInfo = new DAL.cCuostomer().Find(new Entity.Customer { Customer_ID = hd.Customer_ID });
                            else if (hd.Operation_ID == 7 || (hd.Operation_ID == 20))
                            {
                                Entity.Accounting.cAccounts acc = null;
                                switch (hd.Operation_ID)
                                {
                                    case 7: acc = new DAL.Accounting.Accounts().getAccount(hd.Cr_Account_ID); break;
                                    case 20: acc = new DAL.Accounting.Accounts().getAccount(hd.Dt_Account_ID); break;
                                }
                                if (acc != null && acc.Account_ID > 0)
                                {
                                    //===============
                                    // Provided Customer
                                    //================
                                    if (string.IsNullOrEmpty(acc.IdentificationCode)) acc.IdentificationCode = "TIN";
                                    _zInv.CustInfo = new Entity.Customer
                                    {
                                        Customer_Name = acc.Account_Name,
                                        VATNO = acc.VATNO,
                                        BuildingNumber = acc.BuildingNumber,
                                        CityName = acc.CityName,
                                        CitySubdivisionName = acc.CitySubdivisionName,
                                        IdentificationCode = acc.IdentificationCode,
                                        PlotIdentification = acc.PlotIdentification,
                                        PostalZone = acc.PostalZone,
                                        StreetName = acc.StreetName
                                    };
                                }
                            }

                            dt = dDAL.getTransactionDetails(hd.Transaction_ID);
                            // Unlike the header lookup, this uses the MCNO argument, the loop
                            // operation m and 0 as the second argument.
                            Entity.Zatca.EInvoice last_req = _EInvDAL.getPreviceInvoice(Year, 0, MCNO, m.ToString());
                            lstinv.Add(_zInv.SignInvoice(hd, dt, last_req, new Entity.Zatca.ZatcaCert()));
                            // The same header and lines are signed again as operation 35 after
                            // their Operation_ID is overwritten in place, both signings sharing
                            // last_req. With types S and T found under 3 and 4, and ms.MOVMNT
                            // equal to m, the list holds 2 + 4 = 6 invoices.
                            if (ms.MOVMNT == 4 || ms.MOVMNT == 20)
                            {
                                hd.Operation_ID = 35;
                                foreach (var d in dt) d.Operation_ID = 35;
                                lstinv.Add(_zInv.SignInvoice(hd, dt, last_req, new Entity.Zatca.ZatcaCert()));
                            }
                        }
                    }
                }
            }
            return lstinv;
        }
        /// <summary>
        /// Builds sample invoices without reading stored transactions. Numbers start at 1000001 and
        /// rise once per operation and type pair, so types S and T give 1000001 and 1000002 for
        /// operation 3 and 1000003 and 1000004 for operation 4. ISSDAT goes only to the lines; the
        /// header date is today's.
        /// </summary>
        public List<global::ZATCA.Zalverix.Entity.Invoice> CreateMockInvoice(List<char> InvType, int Year,int ISSDAT)
        {
            List<global::ZATCA.Zalverix.Entity.Invoice> lstinv = new List<global::ZATCA.Zalverix.Entity.Invoice>();
            _zInv.VATOBJ = this.VATObj;
            _zInv.CompInfo = this.compony;
            Entity.TransactionsHD hd;
            List<Entity.TransactionDT> dt;
            DAL.TransactionsHD hdal = new DAL.TransactionsHD();
            DAL.TransactionsDT dDAL = new DAL.TransactionsDT();
            int[] mvmnt = { 3, 4 };
            // Starts one below the first number because it is incremented before each use.
            int inv = 1000000;
            foreach (int m in mvmnt)
            {
                foreach (var invt in InvType)
                {
                    inv++;
                    // Totals agree with the two lines below: 2 × price 5 = 10, VATLIN 1.5 is 15%
                    // of 10, and Cash_Amount and PAID are 10 + 1.5 = 11.5.
                    hd = new Entity.TransactionsHD
                    {
                        Operation_ID = m,
                        Transaction_No = inv,
                        Transaction_Dates = int.Parse(DateTime.Now.ToString("yyyyMMdd")),
                        issyear = Year,
                        Transaction_Title = "",
                        Transaction_Total = 10,
                        Transaction_Discount = 0,
                        Transaction_Amount = 10,
                        User_ID = 1,
                        Book_ID = 1,
                        Br_ID = 1,
                        IsPosted = true,
                        Tim = System.DateTime.Now.ToString("HH:mm:ss"),
                        Customer_ID = 0,
                        Method_ID = 0,
                        Ref_ID = 0,
                        MCNO = "1",
                        Cash_Amount = (decimal)11.5,
                        Card_Amount = 0,
                        PAID = (decimal)11.5,
                        VATLIN = (decimal)1.5,
                        DISCTYPE = '=',
                        SALCODE = 0,
                        SALNAME = "",
                        shift = 0,
                        Company_No = 1,
                        UUID = System.Guid.NewGuid().ToString(),
                        ourref = "",
                        yorref = "",
                        shiftDAY = int.Parse(System.DateTime.Now.ToString("MMdd")),
                        VATAMT = 10,
                        TAX1 = 0,
                        TAX1AMT = 0,
                        CostCenterNo = 0,
                        InvType = invt
                    };
                    // For operation 4, ourref holds the number created just before in the loop:
                    // with types S and T, 1000003 refers to 1000002, the operation 3 'T' invoice.
                    if (m == 4) hd.ourref = (inv - 1).ToString();
                    dt = new List<Entity.TransactionDT>();
                    // Two lines, each quantity 1 at price 5 with VAT 15, matching the header total
                    // of 10.
                    dt.Add(new Entity.TransactionDT
                    {
                        Operation_ID = m,
                        INVNO = inv,
                        INVLN = 1,
                        Item_ID = 1,
                        Item_Code = "1001",
                        Unit_Qty = 1,
                        Item_qty = 1,
                        Item_Discount = 0,
                        Item_Price = 5,
                        Item_Cost = 0,
                        Item_Note = "",
                        isSent = 0,
                        VAT = 15,
                        bonus = 0,
                        Expired = 0,
                        ISSYEAR = Year,
                        ISSDAT = ISSDAT,
                        ItemDescription = "صنف عام رقم 1",
                        UnitName = "حبة",
                        Item_Min_Price = 0,
                        WH_NO = 1,
                        WH_DESC = "م افتراضي",
                        TAX1 = 0,
                        TAX1LIN = 0,
                        Item_SN = "",
                        Item_BN = "",
                        RegisterNO = "",
                    });
                    dt.Add(new Entity.TransactionDT
                    {
                        Operation_ID = m,
                        INVNO = inv,
                        INVLN = 2,
                        Item_ID = 2,
                        Item_Code = "1002",
                        Unit_Qty = 1,
                        Item_qty = 1,
                        Item_Discount = 0,
                        Item_Price = 5,
                        Item_Cost = 0,
                        Item_Note = "",
                        isSent = 0,
                        VAT = 15,
                        bonus = 0,
                        Expired = 0,
                        ISSYEAR = Year,
                        ISSDAT = ISSDAT,
                        ItemDescription = "صنف عام رقم 2",
                        UnitName = "حبة",
                        Item_Min_Price = 0,
                        WH_NO = 1,
                        WH_DESC = "م افتراضي",
                        TAX1 = 0,
                        TAX1LIN = 0,
                        Item_SN = "",
                        Item_BN = "",
                        RegisterNO = "",
                    });
                    // Only type 'T' sets the fixed sample buyer; once set, it stays on _zInv for
                    // later invoices of other types.
                    if (invt == 'T')
                    {
                        _zInv.CustInfo = new Entity.Customer
                        {
                            Customer_Name = "شركة نماذج فاتورة المحدودة",
                            VATNO = "399999999800003",
                            BuildingNumber = "1111",                           
                            CityName = "الرياض",
                            CitySubdivisionName = "حي العارضة",
                            IdentificationCode = "TIN",
                            PlotIdentification = "8118",
                            PostalZone = "12222",
                            StreetName = "صلاح الدين"
                        };

                    }                   
                    // Every sample invoice looks up its predecessor under the fixed MCNO "01" with
                    // 0 as the second argument.
                    Entity.Zatca.EInvoice last_req = _EInvDAL.getPreviceInvoice(Year, 0, "01", m.ToString());
                    lstinv.Add(_zInv.SignInvoice(hd, dt, last_req, new Entity.Zatca.ZatcaCert()));                    

                    // Operation 4 is signed a second time as operation 35, so n types always yield
                    // n + 2n = 3n invoices.
                    if(m == 4)
                    {
                        hd.Operation_ID = 35;
                        foreach (var dr in dt) dr.Operation_ID = 35;
                        lstinv.Add(_zInv.SignInvoice(hd, dt, last_req, new Entity.Zatca.ZatcaCert()));
                    }


                }
            }
            return lstinv;    
        }
        /// <summary>
        /// Signs each header that ListSalesInvoice returns for the date range, MCNO and MOVMNT, one
        /// entry per header in list order. MCNO must parse as an integer for the query, or
        /// int.Parse throws; its string form is used for the previous-invoice lookup.
        /// </summary>
        public List<global::ZATCA.Zalverix.Entity.Invoice> LoadInvoiceToCheck(int FDate, int TDate,string MCNO,string MOVMNT)
        {
            // ISystem is static on the library's cCookies, so this value holds for every later
            // call in the process.
            global::ZATCA.Zalverix.cCookies.ISystem = 'F';
            List<global::ZATCA.Zalverix.Entity.Invoice> lstinv = new List<global::ZATCA.Zalverix.Entity.Invoice>();
            _zInv.VATOBJ = this.VATObj;
            _zInv.CompInfo = this.compony;
            _zInv.CalTotalMethod = AppSetting.ZTCCALMTD;
            Entity.TransactionsHD hd;
            List<Entity.TransactionDT> dt;
            DAL.TransactionsHD hdal = new DAL.TransactionsHD();
            DAL.TransactionsDT dDAL = new DAL.TransactionsDT();

            List<Entity.TransactionsHD> lst = hdal.ListSalesInvoice(FDate, TDate, int.Parse(MCNO),MOVMNT);
            foreach (Entity.TransactionsHD inv in lst)
            {
                //============
                // for sales invocie get custome information
                //============
                if (inv.Customer_ID > 0) // Config customer object
                    _zInv.CustInfo = new DAL.cCuostomer().Find(new Entity.Customer { Customer_ID = inv.Customer_ID });
                else if (inv.InvType == 'T')
                {
                    // Starts from an empty account, so operations other than 7 and 20 give a buyer
                    // built from a fresh cAccounts. Fewer fields are copied than in
                    // Load_Invoice_Form_Complance, with no street or plot and no "TIN" default.
                    Entity.Accounting.cAccounts acc = new Entity.Accounting.cAccounts();
                    if(inv.Operation_ID == 7)
                        acc = new DAL.Accounting.Accounts().getAccount(inv.Cr_Account_ID);
                    if (inv.Operation_ID == 20)
                        acc = new DAL.Accounting.Accounts().getAccount(inv.Dt_Account_ID);
                    //===============
                    // Non provided Customer
                    //================
                    _zInv.CustInfo = new Entity.Customer
                    {
                        Customer_Name = acc.Account_Name,
                        BuildingNumber = acc.BuildingNumber,
                        CityName = acc.CityName,
                        CitySubdivisionName = acc.CitySubdivisionName,
                        IdentificationCode = acc.IdentificationCode,
                        PostalZone = acc.PostalZone,
                        VATNO = acc.VATNO
                    };
                }
                dt = dDAL.getTransactionDetails(inv.Transaction_ID);
                // A header with no type (char 0) is changed to 'S' on the header object itself
                // before signing.
                if (inv.InvType == 0) inv.InvType = 'S'; 
                // Looks up the predecessor by the header's own year and operation, with 0 as the
                // second argument.
                Entity.Zatca.EInvoice last_req = _EInvDAL.getPreviceInvoice(inv.issyear, 0, MCNO, inv.Operation_ID.ToString());
                lstinv.Add(_zInv.SignInvoice(inv, dt, last_req, new Entity.Zatca.ZatcaCert()));
               
            }
            return lstinv;
        }

        /// <summary>
        /// Signs one stored invoice, found by year, operation, book and number, with the
        /// certificate stored for its MCNO. Returns null when the header is missing or its
        /// Transaction_ID is not positive.
        /// </summary>
        public global::ZATCA.Zalverix.Entity.Invoice CreateEInvoice(int YEAR, int MOVMNT, int BOOK, int INVNO)
        {
            global::ZATCA.Zalverix.cCookies.ISystem = 'F';
            List<global::ZATCA.Zalverix.Entity.Invoice> lstinv = new List<global::ZATCA.Zalverix.Entity.Invoice>();
            _zInv.VATOBJ = this.VATObj;
            _zInv.CompInfo = this.compony;
            _zInv.CalTotalMethod = AppSetting.ZTCCALMTD;
            Entity.TransactionsHD hd;
            List<Entity.TransactionDT> dt;
            DAL.TransactionsHD hdal = new DAL.TransactionsHD();
            DAL.TransactionsDT dDAL = new DAL.TransactionsDT();
            hd = hdal.getHD(YEAR, MOVMNT, BOOK, INVNO);
            DAL.ZATCA.ZatcaCert cdal = new DAL.ZATCA.ZatcaCert();
            // The certificate is looked up only for an existing header, keyed by its MCNO and the
            // current API id.
            Entity.Zatca.ZatcaCert cert = hd != null ? cdal.LoadCerificate(hd.MCNO, Cookies.zatcaAPI.API_ID) : null;
            global::ZATCA.Zalverix.Entity.Invoice _fx = null;
            if(hd !=null && hd.Transaction_ID > 0)
            {

                if (hd.Customer_ID > 0) // Config customer object
                    _zInv.CustInfo = new DAL.cCuostomer().Find(new Entity.Customer { Customer_ID = hd.Customer_ID });
                else if (hd.InvType == 'T')
                {
                    Entity.Accounting.cAccounts acc = new Entity.Accounting.cAccounts();
                    if (hd.Operation_ID == 7)
                        acc = new DAL.Accounting.Accounts().getAccount(hd.Cr_Account_ID);
                    if (hd.Operation_ID == 20)
                        acc = new DAL.Accounting.Accounts().getAccount(hd.Dt_Account_ID);
                    //===============
                    // Non provided Customer
                    //================
                    _zInv.CustInfo = new Entity.Customer
                    {
                        Customer_Name = acc.Account_Name,
                        BuildingNumber = acc.BuildingNumber,
                        CityName = acc.CityName,
                        CitySubdivisionName = acc.CitySubdivisionName,
                        IdentificationCode = acc.IdentificationCode,
                        PostalZone = acc.PostalZone,
                        VATNO = acc.VATNO,
                        StreetName = acc.StreetName
                    };
                }
                dt = dDAL.getTransactionDetails(hd.Transaction_ID);
                if (hd.InvType == 0) hd.InvType = 'S';
                // Unlike the other methods, passes the header's date as the second argument and
                // the header's own MCNO.
                Entity.Zatca.EInvoice last_req = _EInvDAL.getPreviceInvoice(hd.issyear,hd.Transaction_Dates, hd.MCNO, hd.Operation_ID.ToString());
                // Signed with the loaded certificate rather than a new empty ZatcaCert.
                _fx = _zInv.SignInvoice(hd, dt, last_req, cert);

            }

            return _fx;
        }
    }
}
