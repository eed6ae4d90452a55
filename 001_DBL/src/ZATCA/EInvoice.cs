/*
 * Turns a transaction into a signed ZATCA e-invoice, sends tax invoices for clearance, and reads
 * stored e-invoices back. Create is the entry point and copies the company, VAT and certificate
 * state that Cookies.Load_Zatca_Setting published. It then resolves the buyer into CustInfo,
 * restores missing VAT codes from the stored lines, fetches the previous invoice's hash and
 * counter, and calls SignInvoice. SignInvoice's private helpers read those instance properties, so
 * it only works after they are set. Clearance takes the signed result and records either the
 * cleared XML or the validation errors, and getObject and getList convert a reservation into
 * transaction objects for the same path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DAL.ZATCA;
using Entity.Zatca;
using Entity;
using Entity.Accounting;
using ZATCA.Zalverix.Entity.Shared;
using ZATCA.Zalverix.Entity.API;
using System.Xml.Linq;
using System.Threading.Tasks;


namespace DBL.ZATCA
{
    /// <summary>
    /// Create overwrites CompInfo, VATOBJ, CustInfo, INVTYPE and CalTotalMethod on every call that
    /// passes its checks, so these properties describe the last invoice built.
    /// </summary>
    public class EInvoice
    {
        // Setting
        DAL.ZATCA.EInvoice EInvDAL = new DAL.ZATCA.EInvoice();
        

        public Entity.ComponyInfo CompInfo { get; set; }
        public Entity.VAT VATOBJ { get; set; }

        public Entity.Customer CustInfo { get; set; }


        public int CalTotalMethod { get; set; } = 1;
        public char INVTYPE { get; set; } = 'S';

        /// <summary>
        /// Maps the header and lines into the library's cUBL model and signs with the certificate
        /// and private key from CerData. PreInvice supplies the chain: its hash is passed as the
        /// previous-invoice hash and its ICV plus one as this invoice's counter, so a previous ICV
        /// of 41 gives 42. CustInfo, CompInfo and VATOBJ must already be set, as Create does.
        /// </summary>
        public global::ZATCA.Zalverix.Entity.Invoice SignInvoice(
                Entity.TransactionsHD hd,
                List<Entity.TransactionDT> lst,
                Entity.Zatca.EInvoice PreInvice,
                Entity.Zatca.ZatcaCert CerData
            )
        {
            var _UBL = new global::ZATCA.Zalverix.DBL.cUBL();
            //###### data ###//
            _UBL.hd = getHDObject(hd);
            _UBL.dt = getDetail(lst);
            // CompInfo
            _UBL.CompInfo = getCompanyObject();
            // ZATCA INFO
            global::ZATCA.Zalverix.Entity.CSR ICSR = new global::ZATCA.Zalverix.Entity.CSR();
            ICSR.Cer = CerData.CERTIFICATE;
            ICSR.pk = CerData.PRIVATEKEY;
            return _UBL.CreateEInvoice(hd.issyear, Convert.ToInt32(hd.Operation_ID), 1, hd.Transaction_No, PreInvice.INVHASH, PreInvice.ICV + 1, hd.InvType, ICSR);
        }

        /// <summary>
        /// Shortest overload; it discards both the previous hash and the counter outputs. With
        /// withSave true, the result is also stored through EInvDAL.Save.
        /// </summary>
        public global::ZATCA.Zalverix.Entity.Invoice Create(TransactionsHD hdObj, List<TransactionDT> TrDts, cAccounts CutomerAccount, Customer Cust, bool withSave = true)
        {

            return Create(hdObj, TrDts, CutomerAccount, Cust, out _, withSave);
        }

        public global::ZATCA.Zalverix.Entity.Invoice Create(TransactionsHD hdObj, List<TransactionDT> TrDts, cAccounts CutomerAccount, Customer Cust, out string previousInvoiceHash, bool withSave = true)
        { 
            return Create(hdObj, TrDts, CutomerAccount, Cust, out previousInvoiceHash, out _, withSave);
        }

        /// <summary>
        /// Returns null, with previousInvoiceHash null and invoiceCounter 0, when ZATCA is off,
        /// InvoiceTools.ISVATTRANSACTION rejects the operation, or Cookies.ZCertificate is not
        /// loaded. Otherwise the out values report the chain link used for signing.
        /// </summary>
        public global::ZATCA.Zalverix.Entity.Invoice Create(TransactionsHD hdObj, List<TransactionDT> TrDts, cAccounts CutomerAccount, Customer Cust, out string previousInvoiceHash, out int invoiceCounter, bool withSave = true)
        {     
            previousInvoiceHash = null;
            invoiceCounter = 0;
            global::ZATCA.Zalverix.Entity.Invoice einvobj = null;

            if (AppSetting.ZATCA && InvoiceTools.ISVATTRANSACTION(hdObj.Operation_ID) && Cookies.ZCertificate != null)
            {
                einvobj = new global::ZATCA.Zalverix.Entity.Invoice();
                CompInfo = DBL.ZATCA.Cookies.CompInfo;
                VATOBJ = DBL.ZATCA.Cookies.VATOBJ;
                INVTYPE = hdObj.InvType;
                CalTotalMethod = AppSetting.ZTCCALMTD;

                // Runs before SignInvoice so that getDetail copies the restored VAT category and
                // reason fields into the signed lines.
                CopyPersistedVATSnapshots(hdObj, TrDts);

                // Buyer resolution order: a customer record with a positive id wins. Otherwise the
                // ledger account's name, VAT number and address are copied into a new Customer.
                // With neither, a tax invoice ('T') throws, while other types get an empty buyer.
                if (Cust != null && Cust.Customer_ID > 0)
                    CustInfo = Cust;
                else if (CutomerAccount != null)
                {
                    // Account Found
                    Entity.Customer _Cust = new Entity.Customer()
                    {
                        Customer_Name = CutomerAccount.Account_Name,
                        VATNO = CutomerAccount.VATNO,
                        BuildingNumber = CutomerAccount.BuildingNumber,
                        StreetName = CutomerAccount.StreetName,
                        PlotIdentification = CutomerAccount.PlotIdentification,
                        CitySubdivisionName = CutomerAccount.CitySubdivisionName,
                        PostalZone = CutomerAccount.PostalZone,
                        CityName = CutomerAccount.CityName,
                        IdentificationCode = CutomerAccount.IdentificationCode
                    };
                    CustInfo = _Cust;
                }
                else
                {
                    if (hdObj.InvType == 'T')
                    {
                        throw new InvalidOperationException("تعذر إنشاء XML للفاتورة الضريبية: بيانات العميل أو الحساب غير متوفرة.");
                    }
                    CustInfo = new Entity.Customer() { IdentificationCode = "TIN" };
                }
                // Ensures a code is always present, which also keeps getHDObject from calling Trim
                // on a null value.
                if (CustInfo != null && string.IsNullOrEmpty(CustInfo.IdentificationCode)) CustInfo.IdentificationCode = "TIN";
                //##---- Get Previce Invoice
                Entity.Zatca.EInvoice _Prev = EInvDAL.getPreviceInvoice(hdObj.issyear, hdObj.Transaction_Dates, hdObj.MCNO, hdObj.Operation_ID.ToString());
                previousInvoiceHash = _Prev.INVHASH;
                invoiceCounter = _Prev.ICV + 1;

                einvobj = SignInvoice(hdObj, TrDts, _Prev, Cookies.ZCertificate);
                // SAVE IT
                                if (withSave) EInvDAL.Save(new Entity.Zatca.EInvoice()
                {
                    ISSYEAR = hdObj.issyear,
                    ISSDAT = hdObj.Transaction_Dates,
                    MOVMNT = hdObj.Operation_ID.ToString(),
                    INVNO = hdObj.Transaction_No,
                    MCNO = hdObj.MCNO,
                    UIID = hdObj.UUID,
                    INVHASH = einvobj.invoiceHash,
                    ICV = _Prev.ICV + 1,
                    QR = einvobj.QR,
                    INVOICE = einvobj.invoice,
                    INVTYPE = hdObj.InvType                     
                });
            }

            return einvobj;
        }

        /// <summary>
        /// Submits a signed invoice to ClearanceAsync2 and returns the same E_INV object, updated
        /// in place. A CLEARED status stores the cleared XML with its QR and hash and marks the
        /// invoice cleared. A rejection with error messages records each message and fills ErrMsg.
        /// Any other outcome returns null and leaves E_INV's CLEARED and ErrMsg unchanged.
        /// </summary>
        public async Task<global::ZATCA.Zalverix.Entity.Invoice> Clearance(TransactionsHD hdObj, global::ZATCA.Zalverix.Entity.Invoice E_INV)
        {
            ClearedInvoiceResultModel _Rest = await global::ZATCA.Zalverix.DBL.WebAPI.ClearanceAsync2(E_INV); // Null if Error
            DAL.ZATCA.ClearedInvoice ClEInvDAL = new DAL.ZATCA.ClearedInvoice();
            if (_Rest != null && _Rest.clearanceStatus == "CLEARED")
            {
                global::ZATCA.Zalverix.DBL.XInvoiceTool _to = new global::ZATCA.Zalverix.DBL.XInvoiceTool("");
                // QR and hash are read from the cleared XML the service returned, not taken from
                // E_INV.
                string QR = _to.getQR(_Rest.clearedInvoice);
                string InvHas = _to.getInvoiceHash(_Rest.clearedInvoice);
                string status = "";
                // Only the first info message's status is stored; when there is none, an empty
                // string is saved.
                if (_Rest.validationResults != null && _Rest.validationResults.infoMessages.Count > 0) status = _Rest.validationResults.infoMessages[0].status;
                // int.Parse throws FormatException when MCNO is not numeric.
                ClEInvDAL.Save(hdObj.issyear, hdObj.Operation_ID, int.Parse(hdObj.MCNO), hdObj.Transaction_Dates, hdObj.Transaction_No, InvHas, _Rest.clearedInvoice, status, QR);
                // Status '1' is recorded with zero error and zero warning counts; the rejection
                // branch uses the same status with the real counts.
                new DAL.ZATCA.EInvoice().Change_Status(hdObj.issyear, hdObj.Transaction_No, E_INV.uuid, '1', 0,0);
                E_INV.CLEARED = true;
                E_INV.ErrMsg = "";
                // The QR from signing stays in place unless the cleared XML yielded a non-empty
                // one.
                if (QR != "") E_INV.QR = QR;
            }
            else
            {
                // Failure details are read from the static WebAPI.ValidationResult rather than
                // from _Rest. Only a result with at least one error message is recorded.
                if (global::ZATCA.Zalverix.DBL.WebAPI.ValidationResult != null && global::ZATCA.Zalverix.DBL.WebAPI.ValidationResult.validationResults.errorMessages.Count > 0)
                {
                    string _Err = "";
                    new DAL.ZATCA.EInvoice().Change_Status(hdObj.issyear, hdObj.Transaction_No, E_INV.uuid, '1', global::ZATCA.Zalverix.DBL.WebAPI.ValidationResult.validationResults.errorMessages.Count,global::ZATCA.Zalverix.DBL.WebAPI.ValidationResult.validationResults.warningMessages.Count);
                    DAL.ZATCA.ZatacMessages _msgDAL = new DAL.ZATCA.ZatacMessages();
                    foreach (var x in global::ZATCA.Zalverix.DBL.WebAPI.ValidationResult.validationResults.errorMessages)
                    {
                        _msgDAL.Save(new Entity.Zatca.ZatacMessages()
                        {
                            INVNO = hdObj.Transaction_No,
                            MCNO = int.Parse(hdObj.MCNO),
                            ISSDAT = hdObj.Transaction_Dates,
                            ISSYEAR = hdObj.issyear,
                            MOVMNT = hdObj.Operation_ID,
                            category = x.category,
                            code = x.code,
                            message = x.message,
                            MType = 'E'                            
                        });
                        // Messages are joined with single spaces and leave a trailing space, so
                        // errors A and B give "A B ".
                        _Err += x.message+" ";
                    }
                    E_INV.ErrMsg = _Err;

                }
                else E_INV = null;

            }
            return E_INV; // Null if error
        }

        //###### Private Function #######

        private global::ZATCA.Zalverix.Entity.Shared.TrHD getHDObject(TransactionsHD _hd)
        {
            // The header carries the discount amount that InvoiceTools.getDiscAmount derives from
            // DISCTYPE, total and discount, not the raw Transaction_Discount.
            decimal _Disc = InvoiceTools.getDiscAmount(_hd.DISCTYPE, _hd.Transaction_Total, _hd.Transaction_Discount);
             TrHD _Inv =  new TrHD()
            {
                MOVMNT = _hd.Operation_ID,
                INVNO = _hd.Transaction_No,
                ISSDAT = _hd.Transaction_Dates,
                TOTAL = _hd.Transaction_Total,
                DISAMT = _Disc,
                VATLIN = _hd.VATLIN,
                TAX1AMT = _hd.TAX1AMT,
                CARDAMT = _hd.Card_Amount,
                CASHAMT = _hd.Cash_Amount,
                ourref = _hd.ourref,
                TIM = _hd.Tim,
                UUID = _hd.UUID,
                InvType = _hd.InvType,
                IdentificationCode = "TIN"
            };
            // Buyer name, VAT number and address are sent only for tax invoices ('T'); other types
            // keep just the TIN default. CustInfo must be set first, which Create does before
            // signing.
            if(_Inv.InvType=='T')
            {
                _Inv.Customer_Name = CustInfo.Customer_Name;
                if (CustInfo.IdentificationCode != "") _Inv.IdentificationCode = CustInfo.IdentificationCode.Trim(); else _Inv.IdentificationCode = "TIN";
                _Inv.Customer_VATNO = CustInfo.VATNO;
                _Inv.StreetName = CustInfo.StreetName;
                _Inv.BuildingNumber = CustInfo.BuildingNumber;
                _Inv.CitySubdivisionName = CustInfo.CitySubdivisionName;
                _Inv.PlotIdentification = CustInfo.PlotIdentification;
                _Inv.PostalZone = CustInfo.PostalZone;
                _Inv.CityName = CustInfo.CityName;
            }
            return _Inv;
        }

        /// <summary>
        /// Produces one library line per transaction line, in the same order. ITMCODE carries the
        /// numeric Item_ID as text and BARCODE carries Item_Code.
        /// </summary>
        private List<global::ZATCA.Zalverix.Entity.Shared.TrDT> getDetail(List<TransactionDT> _dts)
        {
            List<global::ZATCA.Zalverix.Entity.Shared.TrDT> _Dt = new List<global::ZATCA.Zalverix.Entity.Shared.TrDT>();
            foreach (var x in _dts)
            {
                _Dt.Add(new global::ZATCA.Zalverix.Entity.Shared.TrDT()
                {
                    INVLN = x.INVLN,
                    ITMCODE = x.Item_ID.ToString(),
                    BARCODE = x.Item_Code,
                    ITMNAME = x.ItemDescription,
                    ITMQTY = x.Item_qty,
                    PRIC = x.Item_Price,
                    VAT = x.VAT,
                    VATCategoryCode = x.VATCategoryCode,
                    VATReasonCode = x.VATReasonCode,
                    VATReasonAr = x.VATReasonAr,
                    VATReasonEn = x.VATReasonEn,
                    TAX1LIN = x.TAX1LIN,
                    DISAMT = x.Item_Discount
                });
            }

            return _Dt;
        }
        /// <summary>
        /// Fills VAT profile, category and reason fields on lines that arrived without them, using
        /// the copy of the transaction already stored in the database. It skips an unsaved header
        /// (Transaction_ID of zero or less), an empty list, or a list where every line already has
        /// a profile or category. So the database is read only when needed, and then only once.
        /// </summary>
        private static void CopyPersistedVATSnapshots(TransactionsHD header, List<TransactionDT> details)
        {
            if (header == null || header.Transaction_ID <= 0 || details == null || details.Count == 0)
                return;
            if (details.All(x => x.VATProfileID.HasValue || !string.IsNullOrWhiteSpace(x.VATCategoryCode)))
                return;
            List<TransactionDT> persisted = new DAL.TransactionsDT().getTransactionDetails(header.Transaction_ID);
            foreach (TransactionDT line in details)
            {
                if (line.VATProfileID.HasValue || !string.IsNullOrWhiteSpace(line.VATCategoryCode))
                    continue;
                // A stored line matches on both line number and item id, and the first match is
                // used. A line with no match keeps its empty VAT fields.
                TransactionDT old = persisted.FirstOrDefault(x => x.INVLN == line.INVLN && x.Item_ID == line.Item_ID);
                if (old == null)
                    continue;
                line.VATProfileID = old.VATProfileID;
                line.VATCategoryCode = old.VATCategoryCode;
                line.VATReasonCode = old.VATReasonCode;
                line.VATReasonAr = old.VATReasonAr;
                line.VATReasonEn = old.VATReasonEn;
            }
        }

        /// <summary>
        /// Seller block: the VAT number comes from VATOBJ and every other field comes from
        /// CompInfo, both copied from Cookies by Create.
        /// </summary>
        private global::ZATCA.Zalverix.Entity.Shared.CompanyInfo getCompanyObject()
        {
            global::ZATCA.Zalverix.Entity.Shared.CompanyInfo comp = new global::ZATCA.Zalverix.Entity.Shared.CompanyInfo()
            {
                VATNO = VATOBJ.VATNO,
                CityName = CompInfo.CityName,
                BuildingNumber = CompInfo.BuildingNumber,
                CitySubdivisionName = CompInfo.CitySubdivisionName,
                Compony_Name = CompInfo.Compony_Name,
                PlotIdentification = CompInfo.PlotIdentification,
                PostalZone = CompInfo.PostalZone,
                RegisterNo = CompInfo.RegisterNo,
                StreetName = CompInfo.StreetName
            };
            return comp;
        }

        /// <summary>
        /// Returns the stored e-invoice for the given key, or null for any type other than 'S' or
        /// 'T', or when nothing is stored. For 'S' the result is the signed record with CLEARED
        /// false.
        /// </summary>
        public global::ZATCA.Zalverix.Entity.Invoice getEInvoice(char InvType, int Year, int MOVMNT, int ISSDAT, int MCNO, int INVNO)
        {
            if (InvType != 'S' && InvType != 'T') return null;
            Entity.Zatca.EInvoice _Signed = EInvDAL.getEInvoice(Year, MOVMNT, ISSDAT, MCNO, INVNO);
            bool imported = false;
            if (InvType == 'T')
            {
                DAL.ZATCA.ClearedInvoice CleardDal = new DAL.ZATCA.ClearedInvoice();
                // With no signed record, the cleared copy is looked up by key alone. With a signed
                // record, it is looked up by key and the signed hash, and the lookup is skipped
                // when that hash is blank.
                Entity.Zatca.EInvoice _approved = _Signed == null
                    ? CleardDal.getEInvoice(Year, MOVMNT, ISSDAT, MCNO, INVNO)
                    : string.IsNullOrWhiteSpace(_Signed.INVHASH)
                        ? null
                        : CleardDal.getEInvoice(Year, MOVMNT, ISSDAT, MCNO, INVNO, _Signed.INVHASH);
                // The cleared copy replaces the signed record only when its XML holds a readable
                // UUID and, if a signed record exists, that UUID equals the signed UIID. A signed
                // UIID that is not a GUID therefore keeps the signed record. On replacement, UIID
                // is rewritten from the XML.
                if (_approved != null
                    && TryReadInvoiceUuid(_approved.INVOICE, out Guid approvedUuid)
                    && (_Signed == null || Guid.TryParse(_Signed.UIID, out Guid signedUuid) && signedUuid == approvedUuid))
                {
                    _approved.UIID = approvedUuid.ToString();
                    _Signed = _approved;
                    imported = true;
                }
            }
            global::ZATCA.Zalverix.Entity.Invoice _Res = _Signed == null ? null : new global::ZATCA.Zalverix.Entity.Invoice()
            {
                invoice = _Signed.INVOICE,
                QR = _Signed.QR,
                invoiceHash = _Signed.INVHASH,
                uuid = _Signed.UIID,
                CLEARED = imported
            };
            return _Res;
        }

        /// <summary>
        /// Decodes base64 UBL XML and reads the cbc:UUID under the Invoice root. Returns false when
        /// the root is not a UBL Invoice, or the UUID element is missing or not a GUID. It also
        /// returns false for text that is not base64 (FormatException) or not well-formed XML
        /// (XmlException); other exceptions are not caught. DTD processing is prohibited and no
        /// resolver is set, so external references are not fetched.
        /// </summary>
        private static bool TryReadInvoiceUuid(string invoiceBase64, out Guid uuid)
        {
            uuid = Guid.Empty;
            try
            {
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(invoiceBase64)))
                {
                    var settings = new XmlReaderSettings
                    {
                        DtdProcessing = DtdProcessing.Prohibit,
                        XmlResolver = null
                    };
                    using (XmlReader reader = XmlReader.Create(stream, settings))
                    {
                        XDocument xDocument = XDocument.Load(reader);
                        XNamespace invoiceNs = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
                        XNamespace commonNs = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
                        return xDocument.Root?.Name == invoiceNs + "Invoice"
                            && Guid.TryParse((string)xDocument.Root.Element(commonNs + "UUID"), out uuid);
                    }
                }
            }
            catch (FormatException)
            {
                return false;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads through EInvDAL.getEInvoice, the same store getEInvoice uses for signed records.
        /// There is no cleared-table lookup and CLEARED is never set; the method returns null when
        /// no record exists.
        /// </summary>
        public global::ZATCA.Zalverix.Entity.Invoice getCleardEInvoice( int Year, int MOVMNT, int ISSDAT, int MCNO, int INVNO)
        {
            Entity.Zatca.EInvoice _Signed = EInvDAL.getEInvoice(Year, MOVMNT, ISSDAT, MCNO, INVNO);
            if (_Signed != null) return new global::ZATCA.Zalverix.Entity.Invoice()
            {
                invoice = _Signed.INVOICE,
                QR = _Signed.QR,
                invoiceHash = _Signed.INVHASH,
                uuid = _Signed.UIID
            }; else return null;
        }  

        /// <summary>
        /// Recomputes the e-invoice header's TOTAL and DISAMT from the lines, spreading the header
        /// discount over each line in proportion to its gross amount. Example: a total of 200 with
        /// a derived discount of 20 gives a ratio of 0.1, so a line with price 50 and quantity 2
        /// adds 100 to the total and 10 to the discount.
        /// </summary>
        public void ReCalTotals(TransactionsHD hd, List<TransactionDT> dt, global::ZATCA.Zalverix.Entity.Shared.TrHD EInvHD)
        {
            // Get the ratio 
            decimal _Disc = InvoiceTools.getDiscAmount(hd.DISCTYPE, hd.Transaction_Total, hd.Transaction_Discount);
            // This is decimal division, so a Transaction_Total of zero throws
            // DivideByZeroException.
            decimal _Ratio = _Disc / hd.Transaction_Total;
            //###-----------------------------------------------
            decimal TotalWithoutVAT;  TotalWithoutVAT = 0;
            decimal DiscWithoutVAT;  DiscWithoutVAT = 0;
            decimal DiscWithVAT;  DiscWithVAT = 0;
            decimal TotalWithVAT;  TotalWithVAT = 0;
            ////---------------------------------------
            foreach (var x in dt)
            {
                // Lines with and without TAX1 are summed separately; the header then receives
                // their combined total and combined discount.
                if (x.TAX1 == 0)

                {
                    TotalWithoutVAT = TotalWithoutVAT + x.Item_Price * x.Item_qty; // Total
                    DiscWithoutVAT = DiscWithoutVAT + (x.Item_Price * _Ratio * x.Item_qty); // Total Disc Without Vat
                }
                else
                {
                    TotalWithVAT = TotalWithVAT + (x.Item_Price * x.Item_qty);
                    DiscWithVAT = DiscWithVAT + (x.Item_Price * _Ratio * x.Item_qty);
                }
            }
            EInvHD.TOTAL = TotalWithoutVAT + TotalWithVAT;
            EInvHD.DISAMT = DiscWithoutVAT + DiscWithVAT; // To EInvoice
        }

        /// <summary>
        /// Converts a reservation header into a simplified ('S') transaction with Operation_ID 7,
        /// the date as a yyyyMMdd integer and the time as HH:mm:ss. Each call generates a new UUID,
        /// so converting the same reservation twice yields two different invoice identities.
        /// </summary>
        public Entity.TransactionsHD getObject(Entity.Reservations.cReservationsHD Rhd)
        {
            Entity.TransactionsHD hd = new Entity.TransactionsHD()
            {
                Operation_ID = 7,
                Transaction_No = Rhd.Reservation_No,
                Transaction_Dates = Convert.ToInt32(Rhd.Reservation_Date.ToString("yyyyMMdd")),
                Transaction_Total = Rhd.Reservation_Total,
                Transaction_Discount = InvoiceTools.getDiscAmount(Rhd.DISC_TYPE,Rhd.Reservation_Total,Rhd.Reservation_Discount),
                VATLIN = Rhd.VATLIN,
                Cash_Amount = Rhd.Cash_Amount,
                Card_Amount = Rhd.Card_Amount,
                ourref = "",
                Tim = Rhd.Reservation_Date.ToString("HH:mm:ss"),
                UUID = Guid.NewGuid().ToString(),
                InvType = 'S'
            };
            return hd;
        }

        /// <summary>
        /// Maps reservation lines one to one and keeps their line numbers. Item_ID is not assigned
        /// here, and every line discount is zero.
        /// </summary>
        public List<Entity.TransactionDT> getList(List<Entity.Reservations.ReservationsDT> RDds)
        {
            List<Entity.TransactionDT> TrDT = new List<TransactionDT>();
                foreach(var x in RDds)
            {
                    TrDT.Add(new TransactionDT() {
                        INVLN = x.LNNO,
                        Item_Code = x.ItemCode.ToString(),
                        ItemDescription = x.ItemDesc,
                        Item_qty = x.ItemQty,
                        Item_Price = x.ItemPrice,
                        VAT = x.VAT,
                        Item_Discount = 0
                    });
            }
            return TrDT;
        }
    }
}
