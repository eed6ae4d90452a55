// Stand-in for the ZATCA Fatoora API (v2): checks a posted invoice for real (UBL XML, UUID, invoice hash,
// XAdES signature value against the certificate in the XML, ICV, PIH, QR) and builds the cleared invoice.
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Zatca;

/// <summary>One item of validationResults.infoMessages / warningMessages / errorMessages.</summary>
public sealed record ResultMessage(string Type, string Code, string Category, string Message, string Status);

public sealed class InvoiceCheck
{
    const string NsInv = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
    const string NsCac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
    const string NsCbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    const string NsExt = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
    const string NsDs = "http://www.w3.org/2000/09/xmldsig#";
    const string SignaturePath = "/inv:Invoice/ext:UBLExtensions//ds:Signature";

    public readonly List<ResultMessage> Info = new(), Warnings = new(), Errors = new();
    /// <summary>true: simplified (KSA-2 "02…"), false: standard tax invoice ("01…"), null: unknown.</summary>
    public bool? Simplified { get; private set; }
    XmlDocument? doc;
    XmlNamespaceManager? ns;
    string hash = "";
    X509Certificate? cert;

    public string Status => Errors.Count > 0 ? "ERROR" : Warnings.Count > 0 ? "WARNING" : "PASS";
    public object ValidationResults => new
    {
        infoMessages = Info, warningMessages = Warnings, errorMessages = Errors, status = Status
    };

    void Error(string code, string category, string message) => Errors.Add(new("ERROR", code, category, message, "ERROR"));
    void Warning(string code, string category, string message) => Warnings.Add(new("WARNING", code, category, message, "WARNING"));

    public static InvoiceCheck Run(string? invoiceHash, string? uuid, string? invoiceBase64, TestCa ca)
    {
        var c = new InvoiceCheck();
        c.Check(invoiceHash, uuid, invoiceBase64, ca);
        return c;
    }

    void Check(string? invoiceHash, string? uuid, string? invoiceBase64, TestCa ca)
    {
        byte[] xml;
        try
        {
            xml = Convert.FromBase64String(invoiceBase64 ?? "");
            doc = Load(xml);
            if (doc.DocumentElement is not { LocalName: "Invoice", NamespaceURI: NsInv })
                throw new XmlException("the root element is not {" + NsInv + "}Invoice");
        }
        catch (Exception e) when (e is FormatException or XmlException)
        {
            Error("XSD_ZATCA_INVALID", "XSD validation", "The invoice is not a base64 UBL 2.1 Invoice XML: " + e.Message);
            return;
        }
        ns = Namespaces(doc);
        // Before reporting XSD_ZATCA_VALID, this stub only checks that the XML parses with a UBL
        // Invoice root element, whereas ZATCA validates the whole document against the UBL 2.1
        // schema.
        Info.Add(new("INFO", "XSD_ZATCA_VALID", "XSD validation", "The invoice parses as a UBL 2.1 Invoice", "PASS"));

        string type = Text("/inv:Invoice/cbc:InvoiceTypeCode/@name");
        Simplified = type.StartsWith("02") ? true : type.StartsWith("01") ? false : null;
        if (Simplified == null)
            Error("BR-KSA-06", "KSA", "The invoice transaction code (KSA-2, cbc:InvoiceTypeCode/@name) must start with 01 (standard) or 02 (simplified); found '" + type + "'");

        string xmlUuid = Text("/inv:Invoice/cbc:UUID");
        if (xmlUuid == "" || xmlUuid != (uuid ?? "").Trim())
            Error("invalid-invoice-uuid", "INVOICE_UUID_ERRORS", "The uuid in the API body ('" + uuid + "') does not match cbc:UUID of the XML ('" + xmlUuid + "')");

        hash = Convert.ToBase64String(HashOf(xml));
        if ((invoiceHash ?? "").Trim() != hash)
            Error("invalid-invoice-hash", "INVOICE_HASHING_ERRORS", "The invoiceHash in the API body does not match the hash calculated from the XML");
        if (Text(SignaturePath + "/ds:SignedInfo/ds:Reference[1]/ds:DigestValue") != hash)
            Error("invalid-signed-invoice-hash", "INVOICE_HASHING_ERRORS", "The ds:DigestValue of the invoice reference in the signature does not match the hash calculated from the XML");

        CheckSignature(ca);

        if (Text("/inv:Invoice/cac:AdditionalDocumentReference[cbc:ID='ICV']/cbc:UUID") == "")
            Error("BR-KSA-33", "KSA", "The invoice counter value (KSA-16, AdditionalDocumentReference ICV) is missing");
        if (Text("/inv:Invoice/cac:AdditionalDocumentReference[cbc:ID='PIH']/cac:Attachment/cbc:EmbeddedDocumentBinaryObject") == "")
            Error("BR-KSA-26", "KSA", "The previous invoice hash (KSA-13, AdditionalDocumentReference PIH) is missing");
        if (Simplified == true)
        {
            string qr = Text("/inv:Invoice/cac:AdditionalDocumentReference[cbc:ID='QR']/cac:Attachment/cbc:EmbeddedDocumentBinaryObject");
            if (qr == "")
                Error("BR-KSA-27", "KSA", "A simplified invoice must carry the QR code (KSA-14, AdditionalDocumentReference QR)");
            else if (!TlvReadable(qr))
                Error("QRCODE_INVALID", "QRCODE_VALIDATION", "The QR code is not a base64 TLV holding tags 1 to 5");
        }
    }

    void CheckSignature(TestCa ca)
    {
        string certText = Text(SignaturePath + "/ds:KeyInfo/ds:X509Data/ds:X509Certificate");
        try { cert = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(certText)); }
        catch (Exception) { cert = null; }
        if (cert == null)
        {
            Error("invalid-certificate", "CERTIFICATE_ERRORS", "The signature holds no readable ds:X509Certificate (base64 DER)");
            return;
        }
        bool ok;
        try
        {
            var v = SignerUtilities.GetSigner("SHA-256withECDSA");
            v.Init(false, cert.GetPublicKey());
            byte[] h = Convert.FromBase64String(hash);
            v.BlockUpdate(h, 0, h.Length);
            ok = v.VerifySignature(Convert.FromBase64String(Text(SignaturePath + "/ds:SignatureValue")));
        }
        catch (Exception) { ok = false; }
        if (!ok)
            Error("invalid-signature", "SIGNATURE_ERRORS", "ds:SignatureValue does not verify against the invoice hash with the key of the certificate in the XML");
        if (!ca.Issued(cert))
            Warning("invalid-signing-certificate", "CERTIFICATE_ERRORS", "The certificate used for signing was not issued by this service (CCSID / PCSID)");
    }

    /// <summary>The invoice hash: the XML without ext:UBLExtensions, cac:Signature and the QR
    /// AdditionalDocumentReference, canonicalised (inclusive C14N, no comments), SHA-256.</summary>
    public static byte[] HashOf(byte[] xml)
    {
        XmlDocument d = Load(xml);
        var n = Namespaces(d);
        foreach (string p in new[] { "/inv:Invoice/ext:UBLExtensions", "/inv:Invoice/cac:Signature",
                                     "/inv:Invoice/cac:AdditionalDocumentReference[cbc:ID='QR']" })
            foreach (XmlNode x in d.SelectNodes(p, n)!.Cast<XmlNode>().ToList())
                x.ParentNode!.RemoveChild(x);
        var t = new XmlDsigC14NTransform(false);
        t.LoadInput(d);
        return SHA256.HashData((Stream)t.GetOutput(typeof(Stream)));
    }

    /// <summary>The invoice as received with the QR ZATCA puts on a cleared tax invoice (third
    /// AdditionalDocumentReference, ID QR), base64. The QR sits outside the hashed content.</summary>
    public string ClearedInvoice(string originalBase64)
    {
        XmlDocument d = Load(Convert.FromBase64String(originalBase64));
        var n = Namespaces(d);
        XmlNode? obj = d.SelectSingleNode("/inv:Invoice/cac:AdditionalDocumentReference[cbc:ID='QR']/cac:Attachment/cbc:EmbeddedDocumentBinaryObject", n);
        if (obj == null)
        {
            XmlElement adr = d.CreateElement("cac", "AdditionalDocumentReference", NsCac);
            XmlElement id = d.CreateElement("cbc", "ID", NsCbc);
            id.InnerText = "QR";
            XmlElement att = d.CreateElement("cac", "Attachment", NsCac);
            var bin = d.CreateElement("cbc", "EmbeddedDocumentBinaryObject", NsCbc);
            bin.SetAttribute("mimeCode", "text/plain");
            att.AppendChild(bin);
            adr.AppendChild(id);
            adr.AppendChild(att);
            XmlNode? after = d.SelectSingleNode("/inv:Invoice/cac:AdditionalDocumentReference[cbc:ID='PIH']", n)
                          ?? d.SelectSingleNode("/inv:Invoice/cac:AdditionalDocumentReference[last()]", n);
            if (after != null) d.DocumentElement!.InsertAfter(adr, after);
            else d.DocumentElement!.InsertBefore(adr, d.SelectSingleNode("/inv:Invoice/cac:Signature", n));
            obj = bin;
        }
        obj.InnerText = Qr(d, n);
        using var ms = new MemoryStream();
        using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            d.Save(w);
        return Convert.ToBase64String(ms.ToArray());
    }

    /// <summary>ZATCA phase-2 QR: base64 of TLV (tag byte, length byte, value) from the XML's values.</summary>
    string Qr(XmlDocument d, XmlNamespaceManager n)
    {
        string T(string p) => d.SelectSingleNode(p, n)?.InnerText.Trim() ?? "";
        const string party = "/inv:Invoice/cac:AccountingSupplierParty/cac:Party";
        var tlv = new MemoryStream();
        void Add(int tag, byte[] v)
        {
            tlv.WriteByte((byte)tag);
            tlv.WriteByte((byte)Math.Min(v.Length, 255));
            tlv.Write(v, 0, Math.Min(v.Length, 255));
        }
        void AddText(int tag, string s) => Add(tag, Encoding.UTF8.GetBytes(s));
        AddText(1, T(party + "/cac:PartyLegalEntity/cbc:RegistrationName"));
        AddText(2, T(party + "/cac:PartyTaxScheme/cbc:CompanyID"));
        AddText(3, T("/inv:Invoice/cbc:IssueDate") + "T" + T("/inv:Invoice/cbc:IssueTime"));
        AddText(4, T("/inv:Invoice/cac:LegalMonetaryTotal/cbc:TaxInclusiveAmount"));
        AddText(5, T("/inv:Invoice/cac:TaxTotal[1]/cbc:TaxAmount"));
        AddText(6, hash);
        AddText(7, T(SignaturePath + "/ds:SignatureValue"));
        if (cert != null)
        {
            Add(8, cert.CertificateStructure.SubjectPublicKeyInfo.GetEncoded());
            Add(9, cert.GetSignature());
        }
        return Convert.ToBase64String(tlv.ToArray());
    }

    static bool TlvReadable(string qr)
    {
        try
        {
            byte[] b = Convert.FromBase64String(qr);
            var tags = new HashSet<int>();
            int i = 0;
            while (i < b.Length)
            {
                if (i + 2 > b.Length || i + 2 + b[i + 1] > b.Length) return false;
                tags.Add(b[i]);
                i += 2 + b[i + 1];
            }
            return Enumerable.Range(1, 5).All(tags.Contains);
        }
        catch (FormatException) { return false; }
    }

    string Text(string xpath) => doc!.SelectSingleNode(xpath, ns!)?.InnerText.Trim() ?? "";

    static XmlDocument Load(byte[] xml)
    {
        var d = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
        using var r = XmlReader.Create(new MemoryStream(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
        d.Load(r);
        return d;
    }

    static XmlNamespaceManager Namespaces(XmlDocument d)
    {
        var n = new XmlNamespaceManager(d.NameTable);
        n.AddNamespace("inv", NsInv);
        n.AddNamespace("cac", NsCac);
        n.AddNamespace("cbc", NsCbc);
        n.AddNamespace("ext", NsExt);
        n.AddNamespace("ds", NsDs);
        return n;
    }
}
