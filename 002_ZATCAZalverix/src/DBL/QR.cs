using System;
using System.IO;
using System.Text;
using System.Xml;
using Org.BouncyCastle.X509;
using ZATCA.Zalverix.Entity.Shared;

namespace ZATCA.Zalverix.DBL
{
    public static class QR
    {
        /// <summary>
        /// ZATCA phase-2 QR of a signed invoice file: base64 of the TLV of seller name, VAT number,
        /// timestamp, total with VAT, VAT total, invoice hash, signature value, public key and the
        /// certificate's signature. Written into the file as its third cac:AdditionalDocumentReference
        /// (ID QR) and returned.
        /// </summary>
        public static string Create(CompanyInfo comp, TrHD hd, string xmlFilePath)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(xmlFilePath);
            var ns = XDgSn.Names(doc);
            string Value(string xpath) => doc.SelectSingleNode(xpath, ns)?.InnerText ?? "";
            var cert = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(Value("//ds:X509Certificate")));

            var tlv = new MemoryStream();
            void Tag(int tag, byte[] v)
            {
                tlv.WriteByte((byte)tag);
                tlv.WriteByte((byte)v.Length);
                tlv.Write(v, 0, v.Length);
            }
            void Text(int tag, string v) => Tag(tag, Encoding.UTF8.GetBytes(v));
            Text(1, comp.Compony_Name);
            Text(2, comp.VATNO);
            Text(3, Value("/inv:Invoice/cbc:IssueDate") + "T" + Value("/inv:Invoice/cbc:IssueTime"));
            Text(4, Value("/inv:Invoice/cac:LegalMonetaryTotal/cbc:TaxInclusiveAmount"));
            Text(5, Value("/inv:Invoice/cac:TaxTotal/cbc:TaxAmount"));
            Text(6, Value("//ds:SignedInfo/ds:Reference[1]/ds:DigestValue"));
            Text(7, Value("//ds:SignatureValue"));
            Tag(8, cert.CertificateStructure.SubjectPublicKeyInfo.GetDerEncoded());
            Tag(9, cert.GetSignature());
            string qr = Convert.ToBase64String(tlv.ToArray());

            // Placed right after the ICV and PIH references without added whitespace, so the hashed
            // content (everything but this element) stays as signed.
            string cac = ns.LookupNamespace("cac"), cbc = ns.LookupNamespace("cbc");
            var adr = doc.CreateElement("cac", "AdditionalDocumentReference", cac);
            adr.AppendChild(doc.CreateElement("cbc", "ID", cbc)).InnerText = "QR";
            var obj = (XmlElement)adr.AppendChild(doc.CreateElement("cac", "Attachment", cac))
                                     .AppendChild(doc.CreateElement("cbc", "EmbeddedDocumentBinaryObject", cbc));
            obj.SetAttribute("mimeCode", "text/plain");
            obj.InnerText = qr;
            var refs = doc.SelectNodes("/inv:Invoice/cac:AdditionalDocumentReference", ns);
            var last = refs[refs.Count - 1];
            last.ParentNode.InsertAfter(adr, last);
            doc.Save(xmlFilePath);
            return qr;
        }
    }
}
