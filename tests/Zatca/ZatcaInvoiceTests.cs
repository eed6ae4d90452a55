/*
 * Checks the ZATCA library's invoice work against an independent reading done here with System.Xml
 * and BouncyCastle. Each test instance gets a fresh temporary AppPath from NewAppPath and builds
 * the fixed invoice from Ubl. The library writes and signs the UBL file, and the helpers reload it
 * to recompute the hash, verify the ECDSA signature, split the QR into TLV fields and inspect the
 * CSR and its key. NewAppPath sets the static cCookies.AppPath and ZatcaAPI, so these tests depend
 * on the one-at-a-time database collection. Dispose deletes the folder afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;
using ZATCA.Zalverix;
using ZATCA.Zalverix.DBL;
using ZATCA.Zalverix.Entity.Shared;
using Invoice = ZATCA.Zalverix.Entity.Invoice;

namespace Tests.Zatca
{
    /// <summary>The library's invoice jobs: signed UBL files with QR, the CSR, and the XML readers.</summary>
    // The library statics (cCookies) are shared with the DBL e-invoice tests of the database collection.
    [Collection(TestDb.Collection)]
    public class ZatcaInvoiceTests : IDisposable
    {
        /// <summary>
        /// The same PIH value goes to every CreateEInvoice and CreateXML call here and, through the
        /// static import, in WebApiTests.
        /// </summary>
        internal const string PIH = "NWZlY2ViNjZmZmM4NmYzOGQ5NTI3ODZjNmQ2OTZjNzljMmRiYzIzOWRkNGU5MWI0NjcyOWQ3M2EyN2ZiNTdlOQ==";
        /// <summary>
        /// xunit builds one instance per test, so each test writes into its own folder, which
        /// Dispose removes.
        /// </summary>
        private readonly string app = NewAppPath();

        /// <summary>A fresh cCookies.AppPath holding CSR.csr and the ONBOARDING certificate; environment 1.</summary>
        internal static string NewAppPath()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets a folder of
            // its own.
            string app = Path.Combine(Path.GetTempPath(), "zatca-" + Guid.NewGuid().ToString("N"));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(app, "EINV"));
            Directory.CreateDirectory(Path.Combine(app, "ONBOARDING"));
            // These files must sit in the test output directory; File.Copy throws if one is
            // missing.
            foreach (var f in new[] { "CSR.csr", "ONBOARDING/cert.pem", "ONBOARDING/key.pem" })
                File.Copy(Path.Combine(bin, f), Path.Combine(app, f));
            // The library writes its EINV and ONBOARDING files under AppPath. Setting ZatcaAPI
            // back to 1 here also undoes the switch to 0 made in the CSR test.
            cCookies.AppPath = app;
            cCookies.ZatcaAPI = 1;
            return app;
        }

        public void Dispose() => Directory.Delete(app, true);

        /// <summary>
        /// Every test uses the same invoice: lines of 1×100 and 2×50 with 5 off the second, header
        /// TOTAL 200, DISAMT 10 and VATLIN 28.50 (15% of 190). The QR's total field therefore reads
        /// 200 − 10 + 28.50 = 218.50. TIM carries spaces that must not reach the file's IssueTime.
        /// </summary>
        internal static cUBL Ubl(int movement, char type, string ourref = null, string remark = null) => new cUBL
        {
            hd = new TrHD
            {
                INVNO = 15, ISSDAT = 20250115, TIM = " 09:05:00 ", MOVMNT = movement, UUID = Guid.NewGuid().ToString(),
                TOTAL = 200.00m, DISAMT = 10.00m, VATLIN = 28.50m, InvType = type, ourref = ourref, REMARK = remark,
                Customer_Name = "عميل الاختبار", Customer_VATNO = "311111111111113", IdentificationCode = "TIN",
                StreetName = "King Fahd", BuildingNumber = "1234", CitySubdivisionName = "Olaya", CityName = "Riyadh", PostalZone = "12345"
            },
            dt = new List<TrDT>
            {
                new TrDT { INVLN = 1, ITMNAME = "صنف أ", ITMQTY = 1, PRIC = 100.00m, VAT = 15, VATCategoryCode = "S" },
                new TrDT { INVLN = 2, ITMNAME = "صنف ب", ITMQTY = 2, PRIC = 50.00m, DISAMT = 5.00m, VAT = 15, VATCategoryCode = "S" }
            },
            CompInfo = new CompanyInfo
            {
                Compony_Name = "شركة الاختبار المحدودة", VATNO = "300000000000003", RegisterNo = "1010010000", StreetName = "Olaya St",
                BuildingNumber = "7777", PlotIdentification = "1", CitySubdivisionName = "Olaya", CityName = "Riyadh", PostalZone = "11564"
            }
        };

        /// <summary>
        /// storedCert true signs with a certificate made by Issue for the record's own CSR. False
        /// passes an empty record, so the test only checks that the signature verifies with
        /// whatever certificate the file embeds.
        /// </summary>
        [Theory]
        [InlineData(3, 'S', false, "0200000", "388")]
        [InlineData(3, 'T', true, "0100000", "388")]
        [InlineData(4, 'S', false, "0200000", "381")]
        public void CreateEInvoiceWritesSignedUblWithQr(int movement, char type, bool storedCert, string name, string code)
        {
            // Movement 4 needs an ourref and a remark; without ourref, CreateEInvoice throws (see
            // the third BadLine case).
            var ubl = Ubl(movement, type, movement == 4 ? "14" : null, movement == 4 ? "إرجاع بضاعة" : null);
            var record = new ZATCA.Zalverix.Entity.CSR();
            X509Certificate issued = null;
            if (storedCert)
            {
                record = new ZATCA.Zalverix.DBL.CSR().Create("PC-1", "Riyadh Branch", "EGS1", "Riyadh", "300000000000003", "شركة", 2);
                // Cer takes the same double-base64 form that a binarySecurityToken has.
                record.Cer = Issue(ReadCsr(record.csr), out issued);
            }

            Invoice ee = ubl.CreateEInvoice(7, movement, 1, 15, PIH, 2, type, record);

            // The file name joins the first four CreateEInvoice arguments with hyphens, so (7, 3,
            // 1, 15) gives 7-3-1-15.xml.
            string path = Path.Combine(app, "EINV", "7-" + movement + "-1-15.xml");
            var doc = Load(File.ReadAllBytes(path), out var ns);
            Assert.Equal("urn:oasis:names:specification:ubl:schema:xsd:Invoice-2", doc.DocumentElement.NamespaceURI);
            // Movement 4 adds Note after InvoiceTypeCode and BillingReference after
            // TaxCurrencyCode; otherwise the order is fixed.
            var expected = "UBLExtensions ProfileID ID UUID IssueDate IssueTime InvoiceTypeCode"
                           + (movement == 4 ? " Note" : "") + " DocumentCurrencyCode TaxCurrencyCode" + (movement == 4 ? " BillingReference" : "")
                           + " AdditionalDocumentReference AdditionalDocumentReference AdditionalDocumentReference Signature AccountingSupplierParty"
                           + " AccountingCustomerParty Delivery PaymentMeans TaxTotal TaxTotal LegalMonetaryTotal InvoiceLine InvoiceLine";
            // Joining the local names checks both the order and the count of the root's element
            // children, but not their namespaces.
            Assert.Equal(expected, string.Join(" ", doc.DocumentElement.ChildNodes.OfType<XmlElement>().Select(e => e.LocalName)));
            Assert.Equal(name, Text(doc, ns, "/inv:Invoice/cbc:InvoiceTypeCode/@name"));
            Assert.Equal(code, Text(doc, ns, "/inv:Invoice/cbc:InvoiceTypeCode"));
            Assert.Equal("09:05:00", Text(doc, ns, "/inv:Invoice/cbc:IssueTime"));
            Assert.Equal(ubl.hd.UUID, ee.uuid);
            // ee.invoice must be the base64 of the exact file bytes, not of a re-serialised
            // document.
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(path)), ee.invoice);
            if (movement == 4)
                Assert.Equal("14", Text(doc, ns, "/inv:Invoice/cac:BillingReference/cac:InvoiceDocumentReference/cbc:ID"));

            // The hash the reader gives equals the hash recomputed from the final file, and the signature verifies with the file's certificate.
            string hash = HashOf(File.ReadAllBytes(path));
            // HashOf recomputes the hash here from the saved file, independently of the library.
            Assert.Equal(hash, ee.invoiceHash);
            var cert = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(Text(doc, ns, "//ds:Signature/ds:KeyInfo/ds:X509Data/ds:X509Certificate")));
            if (issued != null) Assert.Equal(issued, cert);
            // SHA-256withECDSA hashes its input again, so the signature must be over SHA-256 of
            // the 32 decoded hash bytes, not over the XML.
            var verifier = SignerUtilities.GetSigner("SHA-256withECDSA");
            verifier.Init(false, cert.GetPublicKey());
            verifier.BlockUpdate(Convert.FromBase64String(hash), 0, 32);
            string signature = Text(doc, ns, "//ds:Signature/ds:SignatureValue");
            Assert.True(verifier.VerifySignature(Convert.FromBase64String(signature)));

            // The QR is the third reference and holds the nine TLV fields of this invoice.
            Assert.Equal("QR", Text(doc, ns, "/inv:Invoice/cac:AdditionalDocumentReference[3]/cbc:ID"));
            // The attachment text and ee.QR are the same base64 of the TLV bytes.
            Assert.Equal(ee.QR, Text(doc, ns, "/inv:Invoice/cac:AdditionalDocumentReference[3]/cac:Attachment/cbc:EmbeddedDocumentBinaryObject"));
            // Tlv fails on a duplicate tag, so equal keys 1..9 also prove that each tag appears
            // once.
            var tlv = Tlv(Convert.FromBase64String(ee.QR));
            Assert.Equal(Enumerable.Range(1, 9), tlv.Keys);
            // Fields 1–7 are UTF-8 text: seller name, VAT number, ISSDAT 20250115 joined with the
            // trimmed time, total 218.50, VAT 28.50, hash and signature.
            string[] texts = { "شركة الاختبار المحدودة", "300000000000003", "2025-01-15T09:05:00", "218.50", "28.50", hash, signature };
            Assert.Equal(texts, Enumerable.Range(1, 7).Select(t => Encoding.UTF8.GetString(tlv[t])));
            // Fields 8 and 9 are raw bytes, the DER public-key info and the certificate's
            // signature, so they are compared unencoded.
            Assert.Equal(cert.CertificateStructure.SubjectPublicKeyInfo.GetDerEncoded(), tlv[8]);
            Assert.Equal(cert.GetSignature(), tlv[9]);
        }

        /// <summary>
        /// Each case breaks one rule. VAT 0 on a category S line; a 120 discount on a 1×100 line;
        /// movement 4 with a remark but no ourref. The expected text is the library's own message.
        /// </summary>
        [Theory]
        [InlineData(3, 0, 0, "الفئة الضريبية S تتطلب نسبة أكبر من صفر في سطر الفاتورة 1.")]
        [InlineData(3, 15, 120, "خصم السطر أكبر من قيمة السطر أو غير صالح. رقم السطر: 1")]
        [InlineData(4, 15, 0, "رقم الفاتورة الأصلية مطلوب للإشعار الدائن أو المدين.")]
        public void BadLineThrowsTheCodesMessage(int movement, decimal vat, decimal discount, string message)
        {
            var ubl = Ubl(movement, 'S', null, "سبب");
            ubl.dt[0].VAT = vat;
            ubl.dt[0].DISAMT = discount;
            var e = Assert.Throws<InvalidOperationException>(() => ubl.CreateEInvoice(7, movement, 1, 15, PIH, 2, 'S', new ZATCA.Zalverix.Entity.CSR()));
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void CsrCarriesZatcaExtensionsAndItsKey()
        {
            var r = new ZATCA.Zalverix.DBL.CSR().Create("PC-7", "Riyadh Branch", "EGS1", "Jeddah", "300000000000003", "شركة الاختبار", 1);
            var req = ReadCsr(r.csr);
            Assert.True(req.Verify());
            var pub = (ECPublicKeyParameters)req.GetPublicKey();
            Assert.Equal(SecObjectIdentifiers.SecP256k1, pub.PublicKeyParamSet);
            // BouncyCastle prints the subject in stored order, so this also checks that C, OU, O
            // and CN come in that order.
            Assert.Equal("C=SA,OU=Riyadh Branch,O=شركة الاختبار,CN=EGS1", req.GetCertificationRequestInfo().Subject.ToString());

            // The request's first attribute holds the extension request, whose first value is the
            // X509Extensions.
            var ext = X509Extensions.GetInstance(Asn1Set.GetInstance(AttributePkcs.GetInstance(req.GetCertificationRequestInfo().Attributes[0]).AttrValues)[0]);
            // The template name is a DER string inside the extension octets. Environment 1 gives
            // this name; environment 0 gives the one checked at the end.
            Assert.Equal("PREZATCA-Code-Signing", ExtensionText(ext.GetExtension(new DerObjectIdentifier("1.3.6.1.4.1.311.20.2"))));
            // The alternative name's first entry is a directory name; Rdn reads the first value of
            // each RDN in it.
            var dn = X509Name.GetInstance(GeneralNames.GetInstance(ext.GetExtension(X509Extensions.SubjectAlternativeName).GetParsedValue()).GetNames()[0].Name);
            string Rdn(string oid) => (string)dn.GetValueList(new DerObjectIdentifier(oid))[0];
            // Only the two ends are checked: "1-" at the start and "|3-" followed by the first
            // Create argument at the end.
            Assert.StartsWith("1-", Rdn("2.5.4.4"));
            Assert.EndsWith("|3-PC-7", Rdn("2.5.4.4"));
            Assert.Equal(new[] { "300000000000003", "1000", "Jeddah", "FS" },
                         new[] { "0.9.2342.19200300.100.1.1", "2.5.4.12", "2.5.4.26", "2.5.4.15" }.Select(Rdn));

            // r.pk is base64 of a JWK JSON whose d is base64url, which UrlBase64 turns back into
            // bytes.
            var jwk = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(r.pk)));
            var d = new BigInteger(1, UrlBase64((string)jwk["d"]));
            // The stored private scalar must give the CSR's public point: G·d normalised equals Q.
            Assert.Equal(pub.Q, pub.Parameters.G.Multiply(d).Normalize());

            // Certificate.Load on the stored record gives the certificate holding that key.
            r.Cer = Issue(req, out var issued);
            // Certificate.Load reads both Cer and pk from the record, so the two must belong
            // together.
            var loaded = Certificate.Load(r);
            Assert.Equal(issued, new X509CertificateParser().ReadCertificate(Encoding.ASCII.GetBytes(loaded.ExportCertPem())));
            // PemReader may return a key pair or a bare private key; EcKey accepts either.
            var key = EcKey(new PemReader(new StringReader(loaded.GetPrivateKeyPem())).ReadObject());
            Assert.Equal(d, key.D);

            // The developer portal (environment 0) asks for its own template.
            cCookies.ZatcaAPI = 0;
            var dev = ReadCsr(new ZATCA.Zalverix.DBL.CSR().Create("PC-7", "Riyadh Branch", "EGS1", "Jeddah", "300000000000003", "شركة الاختبار", 1).csr);
            ext = X509Extensions.GetInstance(Asn1Set.GetInstance(AttributePkcs.GetInstance(dev.GetCertificationRequestInfo().Attributes[0]).AttrValues)[0]);
            Assert.Equal("TSTZATCA-Code-Signing", ExtensionText(ext.GetExtension(new DerObjectIdentifier("1.3.6.1.4.1.311.20.2"))));
        }

        [Fact]
        public void XInvoiceToolReadsSignedFileAndItsBase64()
        {
            var ubl = Ubl(3, 'S');
            var ee = ubl.CreateEInvoice(7, 3, 1, 15, PIH, 2, 'S', new ZATCA.Zalverix.Entity.CSR());
            var file = new XInvoiceTool(Path.Combine(app, "EINV", "7-3-1-15.xml"));
            // With "" the tool reads no file; each getter then works on the base64 passed to it.
            var none = new XInvoiceTool("");
            Assert.Equal(new[] { ubl.hd.UUID, ee.invoiceHash, ee.QR, ee.invoice },
                         new[] { file.getUUID(), file.getInvoiceHash(), file.getQR(), file.getBase64() });
            Assert.Equal(ee.invoiceHash, none.getInvoiceHash(ee.invoice));
            Assert.Equal(ee.QR, none.getQR(ee.invoice));
            Assert.Contains("شركة الاختبار المحدودة", Base64.EncodeFrom64(ee.invoice));
            Assert.Contains("<cbc:RegistrationName>شركة الاختبار المحدودة</cbc:RegistrationName>", file.getXML());
            // An invoice with no QR reference gives "", not null.
            Assert.Equal("", none.getQR(Base64.EncodeTo64("<Invoice/>")));

            // Numbers that run together alike (movement 3, invoice 115; movement 31, invoice 15) keep a file each.
            var a = Ubl(3, 'S');
            // Invoice 115 under movement 3 and invoice 15 under movement 31 would both read 3115
            // if their numbers were joined plainly. The hyphens give 7-3-1-115.xml and
            // 7-31-1-15.xml.
            a.hd.INVNO = 115;
            var b = Ubl(31, 'S');
            var uuids = new[] { ee.uuid, a.CreateEInvoice(7, 3, 1, 115, PIH, 3, 'S', new ZATCA.Zalverix.Entity.CSR()).uuid, b.CreateEInvoice(7, 31, 1, 15, PIH, 4, 'S', new ZATCA.Zalverix.Entity.CSR()).uuid };
            // Three distinct files must exist, one per UUID; sorting both sides makes the
            // comparison independent of file order.
            Assert.Equal(uuids.OrderBy(u => u), Directory.GetFiles(Path.Combine(app, "EINV")).Select(f => new XInvoiceTool(f).getUUID()).OrderBy(u => u));
        }

        // ---- helpers: an independent reading of the files ----

        internal static XmlDocument Load(byte[] xml, out XmlNamespaceManager ns)
        {
            // PreserveWhitespace keeps the file's whitespace text nodes, so the canonical form
            // matches the bytes the library hashed; without it the hash would differ.
            var doc = new XmlDocument { PreserveWhitespace = true };
            using (var s = new MemoryStream(xml)) doc.Load(s);
            ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("inv", "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2");
            ns.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            ns.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            ns.AddNamespace("ext", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2");
            ns.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            return doc;
        }

        private static string Text(XmlDocument doc, XmlNamespaceManager ns, string xpath) => doc.SelectSingleNode(xpath, ns)?.InnerText;

        /// <summary>SHA-256 of the C14N of the file without ext:UBLExtensions, cac:Signature and the QR reference, base64.</summary>
        internal static string HashOf(byte[] xml)
        {
            var doc = Load(xml, out var ns);
            // The matches are copied to a list first, so removing nodes does not disturb the
            // enumeration of the query result.
            foreach (XmlNode n in doc.SelectNodes("/inv:Invoice/ext:UBLExtensions | /inv:Invoice/cac:Signature | /inv:Invoice/cac:AdditionalDocumentReference[cbc:ID='QR']", ns)
                                     .Cast<XmlNode>().ToList())
                n.ParentNode.RemoveChild(n);
            // false means C14N without comments.
            var t = new XmlDsigC14NTransform(false);
            t.LoadInput(doc);
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash((Stream)t.GetOutput(typeof(Stream))));
        }

        private static SortedDictionary<int, byte[]> Tlv(byte[] b)
        {
            var r = new SortedDictionary<int, byte[]>();
            // Each entry is a tag byte, a length byte and that many value bytes, so i advances by
            // 2 + length. For example, 01 03 a b c 02 … stores tag 1 with 3 bytes and resumes at i
            // = 5. A repeated tag makes Add throw, and one length byte caps each value at 255
            // bytes.
            for (int i = 0; i < b.Length; i += 2 + b[i + 1]) r.Add(b[i], b.Skip(i + 2).Take(b[i + 1]).ToArray());
            return r;
        }

        /// <summary>
        /// csrBase64 is base64 of the PEM text, not of DER.
        /// </summary>
        internal static Pkcs10CertificationRequest ReadCsr(string csrBase64) =>
            (Pkcs10CertificationRequest)new PemReader(new StringReader(Encoding.UTF8.GetString(Convert.FromBase64String(csrBase64)))).ReadObject();

        /// <summary>A test CA's certificate for the CSR's key, as ZATCA's binarySecurityToken (base64 of the base64-DER text).</summary>
        internal static string Issue(Pkcs10CertificationRequest req, out X509Certificate cert)
        {
            // Each call makes a new CA key on secp256k1, the curve the CSR test expects, so
            // certificates from different calls never share an issuer key.
            var g = new ECKeyPairGenerator("EC");
            g.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256k1, new SecureRandom()));
            var ca = g.GenerateKeyPair();
            var gen = new X509V3CertificateGenerator();
            // The serial comes from the current UTC ticks.
            gen.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            gen.SetIssuerDN(new X509Name("CN=Test CA"));
            gen.SetSubjectDN(req.GetCertificationRequestInfo().Subject);
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddYears(1));
            gen.SetPublicKey(req.GetPublicKey());
            cert = gen.Generate(new Asn1SignatureFactory("SHA256withECDSA", ca.Private));
            // DER is base64-encoded, that text is taken as ASCII bytes, and those are
            // base64-encoded again, the form WebApiTests decodes twice.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(Convert.ToBase64String(cert.GetEncoded())));
        }

        private static string ExtensionText(X509Extension e) => ((IAsn1String)Asn1Object.FromByteArray(e.Value.GetOctets())).GetString();

        private static ECPrivateKeyParameters EcKey(object o) =>
            (ECPrivateKeyParameters)((o as Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair)?.Private ?? o);

        /// <summary>
        /// Base64url uses - and _ and drops padding. For example, length 43 gives (4 − 43 % 4) % 4
        /// = 1 '=', and length 44 gives none.
        /// </summary>
        private static byte[] UrlBase64(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }
    }
}
