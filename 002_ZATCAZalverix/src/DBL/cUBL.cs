/*
 * Builds a UBL invoice from the header `hd`, the detail lines `dt` and the seller data in
 * `CompInfo`, and writes it to an XML file. It then rewrites the issue time, signs the file and
 * adds a QR code. Finally it reads back the UUID, hash and Base64 body and either submits them
 * through `WebAPI` or returns them. `Create` assembles the document tree. It calls
 * `InvTool.Fill_Invoice_Totals` first and then reads invoice totals from `InvTool`. `getInvDt` and
 * `getVATBreak` each recompute line and category tax from the same rounded line amounts, and each
 * checks its result against `InvTool.TaxAmount`. `hd`, `dt` and `CompInfo` must be set before
 * `CreateXML` or `CreateEInvoice` is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UblSharp;
using UblSharp.CoreComponentTypes;
using UblSharp.UnqualifiedDataTypes;
using UblSharp.CommonAggregateComponents;
using UblSharp.CommonExtensionComponents;
using ZATCA.Zalverix.Entity;
using ZATCA.Zalverix.API;
using ZATCA.Zalverix.Entity.Shared;
using System.Globalization;
using System.Xml;
using System.Xml;


namespace ZATCA.Zalverix.DBL
{
    /// <summary>
    /// Holds the data for one invoice in properties and turns it into signed XML. Callers fill
    /// `hd`, `dt` and `CompInfo` and then call one of the two `Create...` entry methods.
    /// </summary>
    public class cUBL
    {
         

        public validationModel Msg;
        /// <summary>
        /// Keeps each line's rounded amounts between the first pass of `getInvDt` and the tax
        /// adjustment pass. Only `Tax` is changed after the row is built; `RawTax` keeps the
        /// unrounded value that decides which rows are adjusted.
        /// </summary>
        private sealed class InvoiceLineAmounts
        {
            public TrDT Source { get; set; }
            public VAT VATCategory { get; set; }
            public decimal Discount { get; set; }
            public decimal TAX1 { get; set; }
            public decimal Net { get; set; }
            public decimal RawTax { get; set; }
            public decimal Tax { get; set; }
        }
        /// <summary>
        /// Read by `CreateXML`, `CreateEInvoice`, `getCustomerParty` and `getTaxCategoryType`, so
        /// it must be assigned before any of them runs.
        /// </summary>
        public TrHD hd { get; set; }
        public List<TrDT> dt { get; set; }
        public CompanyInfo CompInfo { get; set; }
        public string XMLPATH { get; set; }
        /// <summary>
        /// Builds, saves, signs and submits one invoice, then returns `WebAPI.Msg` as it stands
        /// once the blocking submission call has finished. `OnBoarding` picks both the output
        /// folder and the endpoint. `INVTYPE` 'S' also adds a QR code and is sent by `ReportAsync`;
        /// any other type goes to `ClearanceAsync2`.
        /// </summary>
        public validationModel CreateXML(int ISSYEAR, int MOVMNT, int BOOKNO, int INVNO, char INVTYPE, string PIH, int ICV, bool Check, bool OnBoarding, Entity.CSR CerData)
        {
           
            string path = "";
            // The file name joins year, movement, book and number with dashes, e.g. ISSYEAR 7,
            // MOVMNT 3, BOOKNO 1, INVNO 15 gives "7-3-1-15.xml", so no two invoices share a name.
            if(!OnBoarding)
            path = cCookies.AppPath + @"\EINV\" + $"{ISSYEAR}-{MOVMNT}-{BOOKNO}-{INVNO}" + ".xml";
            else
                path = cCookies.AppPath + @"\ONBOARDING\" + $"{ISSYEAR}-{MOVMNT}-{BOOKNO}-{INVNO}" + ".xml";

            // The issue time is rewritten before `SignXML` runs, so the signed file already
            // carries the checked and normalised time.
            Create(hd, dt, PIH, ICV, INVTYPE).Save(path);
            SetKsaIssueTime(path, hd.TIM);
            XDgSn X = new XDgSn();
            X.OnBoarding = OnBoarding;
            X.XMLFILE = path;
            X.SignXML(path, CerData);
            if (INVTYPE == 'S')
            {
                QR.Create(CompInfo, hd, path);
            }
            // The values sent are read back from the signed file on disk rather than from the
            // in-memory object, so they match exactly what was signed and given a QR code.
            Invoice ee = new Invoice();
            XInvoiceTool xXInvoiceTool = new XInvoiceTool(path);
            ee.uuid = xXInvoiceTool.getUUID();
            ee.invoiceHash = xXInvoiceTool.getInvoiceHash();
            ee.invoice = xXInvoiceTool.getBase64();
            ee.QR = xXInvoiceTool.getQR();
            // `Wait()` blocks the calling thread until the request finishes, so `WebAPI.Msg` is
            // read only after the response has been handled.
            if (OnBoarding)
                WebAPI.CheckAsync(ee).Wait();
            else
            {
                if(INVTYPE == 'S')
                WebAPI.ReportAsync(ee).Wait();
                else
                WebAPI.ClearanceAsync2(ee).Wait();
            }    
            return WebAPI.Msg;
           
        }
        /// <summary>
        /// Does the same save, time rewrite and signing as `CreateXML`, but always writes to the
        /// EINV folder and always creates the QR code for any `INVTYPE`. It submits nothing;
        /// instead it returns the extracted UUID, hash, Base64 text and QR for the caller to use.
        /// </summary>
        public Invoice  CreateEInvoice(int ISSYEAR, int MOVMNT, int BOOKNO, int INVNO, string PIH, int ICV,  char INVTYPE, Entity.CSR CerData)
        {

            string path = "";
            path = cCookies.AppPath + @"\EINV\" + $"{ISSYEAR}-{MOVMNT}-{BOOKNO}-{INVNO}" + ".xml";
            Create(hd, dt, PIH, ICV, INVTYPE).Save(path);
            SetKsaIssueTime(path, hd.TIM);
            Invoice ee = new Invoice();
            XDgSn X = new XDgSn();
            X.XMLFILE = path;
            X.SignXML(path, CerData);
            ee.QR = QR.Create(CompInfo, hd, path);
            XInvoiceTool xXInvoiceTool = new XInvoiceTool(path);
            ee.uuid = xXInvoiceTool.getUUID();
            ee.invoiceHash = xXInvoiceTool.getInvoiceHash();
            ee.invoice = xXInvoiceTool.getBase64();
            return ee;

        }

        /// <summary>
        /// Checks the local time text strictly and writes it back into the saved file's
        /// `cbc:IssueTime`. Blank text, text that is not in `hh:mm:ss` form, or a missing element
        /// each throw, so a bad time stops the invoice before signing. For example, " 14:05:30 " is
        /// trimmed, parsed and written as "14:05:30".
        /// </summary>
        private static void SetKsaIssueTime(string fileName, string localTime)
                {
                    if (string.IsNullOrWhiteSpace(localTime))
                        throw new ArgumentException("Invoice issue time is required.", nameof(localTime));

                    var normalized = localTime.Trim();
                    TimeSpan parsed;
                    if (!TimeSpan.TryParseExact(
                            normalized,
                            @"hh\:mm\:ss",
                            CultureInfo.InvariantCulture,
                            out parsed))
                    {
                        throw new FormatException("Invoice issue time must be in HH:mm:ss format.");
                    }

                    // A parsed `hh:mm:ss` value already lies inside one day; this check keeps that
                    // range explicit for the error message.
                    if (parsed < TimeSpan.Zero || parsed >= TimeSpan.FromDays(1))
                    {
                        throw new FormatException("Invoice issue time must be between 00:00:00 and 23:59:59.");
                    }

                    // `PreserveWhitespace` keeps the serialised layout unchanged, so only the text
                    // of the time element differs after the save.
                    var doc = new XmlDocument { PreserveWhitespace = true };
                    doc.Load(fileName);

                    // XPath cannot match namespaced elements without prefixes; the `ubl` and `cbc`
                    // prefixes are mapped to the Invoice and basic-component namespaces used by
                    // the serialised invoice.
                    var ns = new XmlNamespaceManager(doc.NameTable);
                    ns.AddNamespace("ubl", "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2");
                    ns.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");

                    var issueTime = doc.SelectSingleNode("/ubl:Invoice/cbc:IssueTime", ns);
                    if (issueTime == null)
                    {
                        throw new InvalidOperationException("Could not find cbc:IssueTime in the generated invoice XML.");
                    }

                    issueTime.InnerText = parsed.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
                    doc.Save(fileName);
                }
        /// <summary>
        /// Builds the whole `InvoiceType` tree in memory; the caller serialises it. The totals step
        /// runs first because the tax totals and monetary totals below read `InvTool`'s values. It
        /// throws if a required note reference or reason is blank, if `PIH` is not valid Base64, or
        /// if the line or category tax does not reconcile with the invoice tax.
        /// </summary>
        public InvoiceType Create(TrHD hd, List<TrDT> dt, string PIH, int ICV, char INVTYPE)
        {
            InvTool.Fill_Invoice_Totals(hd, dt);
            InvoiceType invoice = new InvoiceType();
            // Adds one extension whose content is the signature-information placeholder from
            // `CreateExt`, which the later signing step works with.
            invoice.UBLExtensions = new List<UBLExtensionType>()
            {
                new UBLExtensionType
                {
                    ExtensionURI = "urn:oasis:names:specification:ubl:dsig:enveloped:xades",
                    ExtensionContent = CreateExt()
                }
            };
            invoice.ProfileID ="reporting:1.0";
            invoice.ID = new IdentifierType() { Value = hd.INVNO.ToString() };
            invoice.UUID = new IdentifierType() { Value = hd.UUID };
            // The custom numeric format places dashes after the fourth and sixth digits of an
            // eight-digit value, giving a 4-2-2 digit pattern.
            invoice.IssueDate = new DateType() {  ValueString = hd.ISSDAT.ToString("####-##-##") };
            invoice.IssueTime = new TimeType() {  ValueString = hd.TIM.Trim() };
            // The type code comes from the movement and `INVTYPE`; any code other than "388" is
            // treated below as a note that must reference an earlier invoice.
            invoice.InvoiceTypeCode = UBLTool.getCODE(hd.MOVMNT,INVTYPE);
            invoice.DocumentCurrencyCode = new CodeType() { Value = "SAR" };
            invoice.TaxCurrencyCode = new CodeType() { Value = "SAR" };
            invoice.OrderReference = null;
            invoice.ContractDocumentReference = null;
            if (string.IsNullOrWhiteSpace(hd.REMARK))
                invoice.Note = null;
            else
                invoice.Note = new List<TextType>
                {
                    new TextType { Value = hd.REMARK.Trim() }
                };

            // For such notes, `hd.ourref` is required and becomes the billing reference. A blank
            // value throws with an Arabic message instead of producing a note with no reference.
            if (invoice.InvoiceTypeCode.Value != "388")
            {
                if (string.IsNullOrWhiteSpace(hd.ourref))
                    throw new InvalidOperationException("رقم الفاتورة الأصلية مطلوب للإشعار الدائن أو المدين.");

                invoice.BillingReference = new List<BillingReferenceType>
                {
                    new BillingReferenceType
                    {
                        InvoiceDocumentReference = new DocumentReferenceType
                        {
                            ID = hd.ourref
                        }
                    }
                };
            }
            // Two additional references are added: ICV carries the counter as text, and PIH
            // carries the given Base64 text decoded to bytes. A null or malformed `PIH` makes
            // `Convert.FromBase64String` throw.
            invoice.AdditionalDocumentReference =
             new List<DocumentReferenceType>()
             {
                new DocumentReferenceType {ID = "ICV", UUID = new IdentifierType(){Value = ICV.ToString() } },
                new DocumentReferenceType {ID = "PIH", Attachment = new AttachmentType()
                {
                    EmbeddedDocumentBinaryObject = new BinaryObjectType() {mimeCode="text/plain",Value = Convert.FromBase64String(PIH) }
                } }
             };
            invoice.Signature = new List<SignatureType>()
            {
                new SignatureType()
                {
                    ID ="urn:oasis:names:specification:ubl:signature:Invoice",
                    SignatureMethod = new TextType {Value = "urn:oasis:names:specification:ubl:dsig:enveloped:xades" }

                }
            };
            
           
            // Seller party data is copied unchanged from `CompInfo`, with the country fixed to
            // "SA" and the registration number tagged with scheme "CRN".
            invoice.AccountingSupplierParty = new SupplierPartyType()
            {
                Party = new PartyType()
                {
                    PartyIdentification = new List<PartyIdentificationType>()
                    {
                        new PartyIdentificationType()
                        {
                            ID = new IdentifierType () {  schemeID = "CRN", Value = CompInfo.RegisterNo
                        }
                        }
                    },
                    PostalAddress = new AddressType()
                    {
                        StreetName = CompInfo.StreetName,
                        AdditionalStreetName = null,
                        BuildingNumber = CompInfo.BuildingNumber,
                        PlotIdentification = CompInfo.PlotIdentification,
                        CitySubdivisionName = CompInfo.CitySubdivisionName,
                        CityName = CompInfo.CityName,
                        PostalZone = CompInfo.PostalZone,
                        CountrySubentity = null,
                        Country = new CountryType
                        {
                            IdentificationCode = "SA"
                        }
                    },
                    PartyTaxScheme = new List<PartyTaxSchemeType>()
                    {
                        new PartyTaxSchemeType()
                        {
                               CompanyID = CompInfo.VATNO,
                               TaxScheme = new TaxSchemeType() { ID = "VAT" }
                        }
                    },
                    PartyLegalEntity = new List<PartyLegalEntityType>()
                    {
                        new PartyLegalEntityType()
                        {
                            RegistrationName = CompInfo.Compony_Name
                        }
                    }
                }
            };

            invoice.AccountingCustomerParty = getCustomerParty();
            // The delivery date reuses the issue date with the same format.
            invoice.Delivery = new List<DeliveryType>()
            {
                 new DeliveryType()
                 {
                     ActualDeliveryDate = hd.ISSDAT.ToString("####-##-##")
                 }
            };

            var paymentMean = new PaymentMeansType()
            {
                PaymentMeansCode = UBLTool.getPayment(hd)
            };

            // When the movement needs a credit or debit reason, the reason text becomes the
            // payment instruction note; a blank reason throws.
            if (UBLTool.RequiresCreditDebitNoteReason(hd.MOVMNT))
            {
                string getReason = InvTool.GetActualCreditDebitReason(hd);
                if (string.IsNullOrWhiteSpace(getReason))
                    throw new InvalidOperationException("سبب الإشعار الدائن أو المدين مطلوب.");
                paymentMean.InstructionNote = new List<TextType>
                {
                    new TextType { Value = getReason.Trim() }
                };
            }
            invoice.PaymentMeans = new List<PaymentMeansType>()
            {
                 paymentMean
            };



            // Two tax totals carry the same `InvTool.TaxAmount`. Only the second one has the
            // per-category breakdown from `getVATBreak`, and that method throws if its sum differs
            // from this amount.
            invoice.TaxTotal = new List<TaxTotalType>()  {
                new TaxTotalType()
                {
                    TaxAmount = new AmountType() { Value = InvTool.TaxAmount, currencyID = "SAR" }
                },
                new TaxTotalType()
                {
                    TaxAmount = new AmountType() { Value = InvTool.TaxAmount, currencyID ="SAR" },
                    TaxSubtotal= getVATBreak(hd,dt)
                }
            };

            // `AllowanceTotalAmount` is fixed at 0 because discounts are given per line in
            // `getInvDt`. `PayableRoundingAmount` is set to null when it is zero, so no zero
            // rounding amount is added.
            invoice.LegalMonetaryTotal = new MonetaryTotalType()
            {
                LineExtensionAmount = new AmountType() { Value = InvTool.LineExtensionAmount, currencyID = "SAR" },
                TaxExclusiveAmount = new AmountType() { Value = InvTool.TaxExclusiveAmount, currencyID = "SAR" },
                TaxInclusiveAmount = new AmountType() { Value = InvTool.TaxInclusiveAmount, currencyID ="SAR" },
                AllowanceTotalAmount = new AmountType() { Value = 0, currencyID = "SAR" },
                PayableRoundingAmount =  InvTool.PayableRoundingAmount == 0 ? null : new AmountType() { Value = InvTool.PayableRoundingAmount, currencyID ="SAR" },
                
                PayableAmount = new AmountType() { Value = InvTool.PayableAmount, currencyID = "SAR" },
            };

            // Builds the invoice lines. This step also rounds `PRIC` on the caller's `TrDT`
            // objects.
            invoice.InvoiceLine = getInvDt(dt);
            // These prefixes control how the serialised XML names the aggregate, basic and
            // extension namespaces.
            invoice.Xmlns = new XmlSerializerNamespaces(new[]
            {
                new XmlQualifiedName("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2"),
                new XmlQualifiedName("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2"),
                new XmlQualifiedName("ext", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2")
            });
            return invoice;

        }

        /// <summary>
        /// Builds the `sig:UBLDocumentSignatures` element with one `SignatureInformation` block. It
        /// declares the `sig`, `sac`, `sbc` and `cbc` prefixes on the root so that its children use
        /// them. Its `ReferencedSignatureID` holds the same URN as the invoice's own `Signature` ID
        /// set in `Create`.
        /// </summary>
        private XmlElement CreateExt()
        {
            XmlDocument xmlDoc = new XmlDocument();
            var root = xmlDoc.CreateElement("sig", "UBLDocumentSignatures", "urn:oasis:names:specification:ubl:schema:xsd:CommonSignatureComponents-2");
            root.SetAttribute("xmlns:sig", "urn:oasis:names:specification:ubl:schema:xsd:CommonSignatureComponents-2");
            root.SetAttribute("xmlns:sac", "urn:oasis:names:specification:ubl:schema:xsd:SignatureAggregateComponents-2");
            root.SetAttribute("xmlns:sbc", "urn:oasis:names:specification:ubl:schema:xsd:SignatureBasicComponents-2");
            root.SetAttribute("xmlns:cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");

            xmlDoc.AppendChild(root);
            var signatureInformation = xmlDoc.CreateElement("sac", "SignatureInformation", "urn:oasis:names:specification:ubl:schema:xsd:SignatureAggregateComponents-2");
            root.AppendChild(signatureInformation);
            var id = xmlDoc.CreateElement("cbc", "ID", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            id.InnerText = "urn:oasis:names:specification:ubl:signature:1";
            signatureInformation.AppendChild(id);
            var ReferencedSignatureID = xmlDoc.CreateElement("sbc", "ReferencedSignatureID", "urn:oasis:names:specification:ubl:schema:xsd:SignatureBasicComponents-2");
            ReferencedSignatureID.InnerText = "urn:oasis:names:specification:ubl:signature:Invoice";
            signatureInformation.AppendChild(ReferencedSignatureID);         
            return root;
        }
        /// <summary>
        /// Turns detail lines into UBL invoice lines. Each line's tax is rounded to
        /// `cCookies.rounding` places. Within each VAT rate, rounded line tax is then nudged by one
        /// smallest unit at a time until its sum equals the tax of the rate's summed net. The grand
        /// total must finally equal `InvTool.TaxAmount`.
        /// </summary>
        public List<InvoiceLineType> getInvDt(List<TrDT> dt)
        {
            int d = cCookies.rounding;
            List<InvoiceLineAmounts> rows = new List<InvoiceLineAmounts>();
            foreach (var line in dt)
            {
                // The unit price is rounded in place on the source line, so the printed price
                // matches the rounded amounts.
                line.PRIC = Math.Round(line.PRIC, d, MidpointRounding.AwayFromZero);

                // Each amount is the per-unit value times quantity, rounded half away from zero.
                // Net adds the TAX1 charge to gross minus discount, so tax below is computed on
                // that charge as well.
                decimal gross = Math.Round(line.PRIC * line.ITMQTY, d, MidpointRounding.AwayFromZero);
                decimal disc = Math.Round(line.DISAMT * line.ITMQTY, d, MidpointRounding.AwayFromZero);
                decimal tax1 = Math.Round(line.TAX1LIN * line.ITMQTY, d, MidpointRounding.AwayFromZero);
                decimal net = Math.Round(gross - disc + tax1, d, MidpointRounding.AwayFromZero);

                // A negative discount, or a discount larger than gross plus TAX1, throws with the
                // line number in the message.
                if (disc < 0 || net < 0)
                    throw new InvalidOperationException("خصم السطر أكبر من قيمة السطر أو غير صالح. رقم السطر: " + line.INVLN);

                Entity.VAT vatCategory = UBLTool.getLineVATCat(line);
                // Categories with a zero or negative percentage get zero tax.
                decimal rawTax = vatCategory.Percentage > 0 ? net * vatCategory.Percentage / 100m : 0m;
                rows.Add(new InvoiceLineAmounts
                {
                    Source = line,
                    VATCategory = vatCategory,
                    Discount = disc,
                    TAX1 = tax1,
                    Net = net,
                    RawTax = rawTax,
                    Tax = Math.Round(rawTax, d, MidpointRounding.AwayFromZero)
                });
            }

            // With `d` = 2, `step` becomes 0.01 (one smallest unit) and `scale` becomes 100 (units
            // per whole amount).
            decimal step = 1m;
            decimal scale = 1m;
            for (int i = 0; i < d; i++)
            {
                step /= 10m;
                scale *= 10m;
            }

            // Groups by percentage only, unlike `getVATBreak`, which also splits by type code and
            // exemption fields.
            foreach (var grp in rows.GroupBy(x => x.VATCategory.Percentage))
            {
                decimal net = Math.Round(grp.Sum(x => x.Net), d, MidpointRounding.AwayFromZero);
                // Worked case with `d` = 2 at 15%: three lines, each with net 0.10, round 0.015 up
                // to 0.02, giving 0.06 in total. The group net 0.30 yields expected tax 0.05, so
                // the difference is -0.01.
                decimal expected = grp.Key > 0 ? Math.Round(net * grp.Key / 100m, d, MidpointRounding.AwayFromZero) : 0m;
                decimal difference = expected - grp.Sum(x => x.Tax);
                // The difference in smallest units; in the worked case this is -1.
                int steps = decimal.ToInt32(Math.Round(difference * scale, 0, MidpointRounding.AwayFromZero));
                if (steps == 0) continue;

                // When tax must rise, lines whose rounding fell furthest below the raw tax go
                // first. When it must fall, the lines rounded furthest above go first. In the
                // worked case the first line drops from 0.02 to 0.01 and the group total becomes
                // 0.05.
                List<InvoiceLineAmounts> adjust = steps > 0
                    ? grp.OrderByDescending(x => x.RawTax - x.Tax).ToList()
                    : grp.OrderBy(x => x.RawTax - x.Tax).ToList();
                int direction = steps > 0 ? 1 : -1;
                int remaining = Math.Abs(steps);
                // Each line moves by at most one unit.
                for (int i = 0; i < adjust.Count && remaining > 0; i++)
                {
                    adjust[i].Tax += direction * step;
                    remaining--;
                }

                // If more units are needed than the group has lines, units are left over and this
                // throws.
                if (remaining != 0 || grp.Sum(x => x.Tax) != expected)
                    throw new InvalidOperationException("تعذر مطابقة ضريبة السطور مع ملخص الفئة الضريبية.");
            }

            // After per-rate matching, the sum of all line tax must equal the invoice tax computed
            // by `InvTool`; otherwise this throws.
            if (rows.Sum(x => x.Tax) != InvTool.TaxAmount)
                throw new InvalidOperationException("مجموع ضريبة السطور لا يطابق ضريبة الفاتورة.");

            var lines = new List<InvoiceLineType>();
            foreach (var row in rows)
            {
                var line = row.Source;
                var vatCategory = row.VATCategory;
                // The line's `RoundingAmount` is net plus the adjusted tax, rounded again to `d`
                // places.
                var invLine = new InvoiceLineType()
                {
                    ID = line.INVLN.ToString(),
                    InvoicedQuantity = new QuantityType() { Value = line.ITMQTY, unitCode = "pc" },
                    LineExtensionAmount = new AmountType() { Value = row.Net, currencyID = "SAR" },
                    TaxTotal = new List<TaxTotalType>()
                    {
                        new TaxTotalType()
                        {
                            TaxAmount = new AmountType() { Value = row.Tax, currencyID = "SAR" },
                            RoundingAmount = new AmountType() { Value = Math.Round(row.Net + row.Tax, d, MidpointRounding.AwayFromZero), currencyID = "SAR" }
                        }
                    },
                    Item = new ItemType()
                    {
                        Name = line.ITMNAME,
                        ClassifiedTaxCategory = new List<TaxCategoryType>()
                        {
                        CreateTaxCategory(vatCategory)
                        }
                    },
                    Price = new PriceType()
                    {
                        PriceAmount = new AmountType() { Value = line.PRIC, currencyID = "SAR" }
                    },
                };
                var invLineType = invLine;
                // The allowance and charge list is created only when a line has a discount or
                // TAX1, and both entries reuse the line's tax category.
                if (row.Discount > 0 || row.TAX1 > 0)
                {
                    TaxCategoryType taxCategory = CreateTaxCategory(vatCategory);
                    invLineType.AllowanceCharge = new List<AllowanceChargeType>();
                    if (row.Discount > 0)
                    {
                        invLineType.AllowanceCharge.Add(new AllowanceChargeType
                        {
                            AllowanceChargeReason = new List<TextType>{new TextType { Value = "discount" }},
                            Amount = new AmountType() { Value = row.Discount, currencyID = "SAR" },
                            ChargeIndicator = new IndicatorType { Value = false },
                            TaxCategory = new List<TaxCategoryType> { taxCategory }
                        });
                    }
                    // TAX1 is sent as a charge with reason code "ZZZ" and a fixed Arabic reason
                    // text; it is already included in the line net.
                    if (row.TAX1 > 0)
                    {
                        invLineType.AllowanceCharge.Add(new AllowanceChargeType
                        {
                            AllowanceChargeReasonCode = new CodeType { Value = "ZZZ" },
                            AllowanceChargeReason = new List<TextType>{new TextType { Value = "رسوم تقديم منتجات التبغ" }},
                            Amount = new AmountType() { Value = row.TAX1, currencyID = "SAR" },
                            ChargeIndicator = new IndicatorType { Value = true },
                            TaxCategory = new List<TaxCategoryType> { taxCategory }
                        });
                    }
                }
                lines.Add(invLineType);
            }
            return lines;

        }
       
        /// <summary>
        /// Builds one tax subtotal per distinct combination of type code, percentage, exemption
        /// code and exemption reason. Each subtotal's tax is calculated from its summed, rounded
        /// taxable amount rather than from line tax. The rounded sum of all subtotals must equal
        /// `InvTool.TaxAmount`, or the method throws.
        /// </summary>
        public List<TaxSubtotalType> getVATBreak(TrHD hd, List<TrDT> dt)
        {
            // Amounts are rounded with the same `cCookies.rounding` places and rounding rule as
            // `getInvDt`, so the taxable amounts agree with the line nets.
            int decimals = cCookies.rounding;
            var list = new List<TaxSubtotalType>();
            var lines = dt.Select(line => new
            {
                Line = line,
                VAT = UBLTool.getLineVATCat(line),
                Gross = Math.Round(line.PRIC * line.ITMQTY, decimals, MidpointRounding.AwayFromZero),
                Discount = Math.Round(line.DISAMT * line.ITMQTY, decimals, MidpointRounding.AwayFromZero),
                TAX1 = Math.Round(line.TAX1LIN * line.ITMQTY, decimals, MidpointRounding.AwayFromZero)
            }).ToList();

            foreach (var vatLines in lines.GroupBy(x => new { x.VAT.TypeCode, x.VAT.Percentage, x.VAT.ExemptionReasonCode, x.VAT.ExemptionReason }))
            {
                // The taxable amount is gross minus discount plus TAX1, summed across the group's
                // lines. The 15% worked case from `getInvDt` gives 0.30 taxable and 0.05 tax.
                decimal taxableAmount = Math.Round(vatLines.Sum(x => x.Gross - x.Discount + x.TAX1), decimals, MidpointRounding.AwayFromZero);
                decimal taxAmount = vatLines.Key.Percentage > 0
                    ? Math.Round(taxableAmount * vatLines.Key.Percentage / 100m, decimals, MidpointRounding.AwayFromZero)
                    : 0m;
                list.Add(new TaxSubtotalType()
                {
                    TaxableAmount = new AmountType() { Value = taxableAmount, currencyID = "SAR" },
                    TaxAmount = new AmountType() { Value = taxAmount, currencyID = "SAR" },
                    TaxCategory = CreateTaxCategory(new VAT
                    {
                        TypeCode = vatLines.Key.TypeCode,
                        Percentage = vatLines.Key.Percentage,
                        ExemptionReasonCode = vatLines.Key.ExemptionReasonCode,
                        ExemptionReason = vatLines.Key.ExemptionReason
                    })
                });
            }
            decimal subtotalSum = Math.Round(list.Sum(x => x.TaxAmount.Value), decimals, MidpointRounding.AwayFromZero);
            if (subtotalSum != InvTool.TaxAmount)
                throw new InvalidOperationException("مجموع ملخصات فئات VAT لا يطابق ضريبة الفاتورة.");

            return list;
        }

        /// <summary>
        /// Builds a tax category from a VAT entry, with the percentage rounded to two places.
        /// Exemption code and reason are added for every type code except "S".
        /// </summary>
        private static TaxCategoryType CreateTaxCategory(VAT vat)
        {
            var category = new TaxCategoryType()
            {
                ID = vat.TypeCode,
                Percent = Math.Round(vat.Percentage, 2, MidpointRounding.AwayFromZero),
                TaxScheme = new TaxSchemeType() { ID = "VAT" }
            };
            if (vat.TypeCode != "S")
            {
                category.TaxExemptionReasonCode = vat.ExemptionReasonCode;
                category.TaxExemptionReason = new List<TextType> { new TextType { Value = vat.ExemptionReason } };
            }
            return category;
        }
        /// <summary>
        /// Returns the "S" 15% category when `InvTool.VATAMT` is positive and the "Z" 0% category
        /// when `UBLTool.getZeroVAT` reports a positive amount. It can return both, one or neither.
        /// It reads the instance `hd` and `dt`.
        /// </summary>
        public List<TaxCategoryType> getTaxCategoryType()
        {
            List<TaxCategoryType> myCat = new List<TaxCategoryType>();
            var Cat1 = new TaxCategoryType()
            {
                ID = "S",
                Percent = 15,
                TaxScheme = new TaxSchemeType() { ID = "VAT" }
            };
            var Cat2 = new TaxCategoryType()
            {
                ID = "Z",
                Percent = 0,
                TaxScheme = new TaxSchemeType() { ID = "VAT" }
            };

            if(InvTool.VATAMT >0)
                myCat.Add(Cat1);
            if(UBLTool.getZeroVAT(dt,hd)>0)
                myCat.Add(Cat2);
            return myCat;
        }

        /// <summary>
        /// Builds the buyer party from `hd`; blank fields become null through `OptionalText`. The
        /// customer VAT number goes to one of two places: a `PartyTaxScheme` when the
        /// identification code is "TIN", or a `PartyIdentification` with that code as `schemeID`
        /// when the code is any other non-blank value. For example, code "CRN" with VAT text " 123
        /// " gives `schemeID` "CRN" and value "123".
        /// </summary>
        public CustomerPartyType getCustomerParty()
        {
            PartyType party = new PartyType();

            string identificationCode = (hd.IdentificationCode ?? string.Empty).Trim();
            string customerVat = OptionalText(hd.Customer_VATNO);
            // A blank identification code or a missing VAT value leaves the party without any
            // identification entry.
            if (identificationCode != "TIN" && customerVat != null && !string.IsNullOrWhiteSpace(identificationCode))
            {
                party.PartyIdentification = new List<PartyIdentificationType>()
                {
                    new PartyIdentificationType()
                    {
                        ID = new IdentifierType
                        {
                            schemeID = identificationCode,
                            Value = customerVat
                        }
                    }
                };
            }

            party.PostalAddress = new AddressType()
            {
                StreetName = OptionalText(hd.StreetName),
                BuildingNumber = OptionalText(hd.BuildingNumber),
                PlotIdentification = OptionalText(hd.PlotIdentification),
                CitySubdivisionName = OptionalText(hd.CitySubdivisionName),
                CityName = OptionalText(hd.CityName),
                PostalZone = OptionalText(hd.PostalZone),
                Country = new CountryType
                {
                    IdentificationCode = "SA"
                }
            };

            if (identificationCode == "TIN" && customerVat != null)
            {
                party.PartyTaxScheme = new List<PartyTaxSchemeType>
                {
                    new PartyTaxSchemeType
                    {
                        CompanyID = new IdentifierType { Value = customerVat },
                        TaxScheme = new TaxSchemeType { ID = "VAT" }
                    }
                };
            }

            // The legal entity is added only when the customer name is non-blank.
            string customerName = OptionalText(hd.Customer_Name);
            if (customerName != null)
            {
                party.PartyLegalEntity = new List<PartyLegalEntityType>
                {
                    new PartyLegalEntityType
                    {
                        RegistrationName = customerName
                    }
                };
            }

            return new CustomerPartyType { Party = party };
        }

        /// <summary>
        /// Turns null, empty or whitespace text into null and trims anything else, so optional
        /// fields are set to null rather than to blank text.
        /// </summary>
        private static string OptionalText(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
    }
}
