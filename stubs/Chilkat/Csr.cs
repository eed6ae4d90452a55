// Stand-in for Chilkat.Csr: PKCS#10 requests on BouncyCastle, with the extension request given as Chilkat's
// ASN.1-as-XML tree (set, sequence, oid, asnOctets, printable, utf8, contextSpecific[tag, constructed]).
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;

namespace Chilkat
{
    public class Csr
    {
        private Pkcs10CertificationRequest loaded;
        private Asn1Set extensionRequest;

        public string CommonName { get; set; }
        public string Country { get; set; }
        public string CompanyDivision { get; set; }
        public string Company { get; set; }
        public bool LastMethodSuccess { get; private set; }

        public bool LoadCsrPem(string pem)
        {
            try { loaded = new PemReader(new StringReader(pem ?? "")).ReadObject() as Pkcs10CertificationRequest; }
            catch (IOException) { loaded = null; }
            return LastMethodSuccess = loaded != null;
        }

        /// <summary>Writes the loaded request's extension request (the attribute's value set) into extReq.</summary>
        public bool GetExtensionRequest(Xml extReq)
        {
            var attrs = loaded?.GetCertificationRequestInfo().Attributes;
            var attr = attrs?.OfType<Asn1Encodable>().Select(AttributePkcs.GetInstance)
                .FirstOrDefault(a => a.AttrType.Equals(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest));
            if (attr == null) return LastMethodSuccess = false;
            var d = new XmlDocument();
            try { d.AppendChild(ToXml(d, attr.AttrValues)); }
            catch (Exception e) when (e is ArgumentException || e is IOException) { return LastMethodSuccess = false; }
            return LastMethodSuccess = extReq.SetDocument(d);
        }

        public bool SetExtensionRequest(Xml extReq)
        {
            try { extensionRequest = (Asn1Set)ToAsn1(extReq.Node); }
            catch (Exception e) when (e is ArgumentException || e is InvalidCastException || e is FormatException) { return LastMethodSuccess = false; }
            return LastMethodSuccess = true;
        }

        /// <summary>Signs the request (SHA256withECDSA) with the key and returns its PEM.</summary>
        public string GenCsrPem(PrivateKey privKey)
        {
            LastMethodSuccess = false;
            // Only an EC key is accepted, and the request is always signed with SHA256withECDSA,
            // whereas Chilkat's Csr also signs with RSA keys and lets the hash algorithm be
            // chosen.
            if (privKey?.Key == null) return null;
            var oids = new[] { X509Name.C, X509Name.OU, X509Name.O, X509Name.CN };
            var values = new[] { Country, CompanyDivision, Company, CommonName };
            var keep = Enumerable.Range(0, 4).Where(i => !string.IsNullOrEmpty(values[i])).ToList();
            var subject = new X509Name(keep.Select(i => oids[i]).ToList(), keep.Select(i => values[i]).ToList());
            var attrs = extensionRequest == null ? null
                : new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, extensionRequest));
            var req = new Pkcs10CertificationRequest("SHA256withECDSA", subject, privKey.Public, attrs, privKey.Key);
            var w = new StringWriter();
            new PemWriter(w).WriteObject(req);
            LastMethodSuccess = true;
            return w.ToString();
        }

        private static Asn1Encodable ToAsn1(XmlElement e)
        {
            var kids = e.ChildNodes.OfType<XmlElement>().Select(ToAsn1).ToArray();
            switch (e.Name)
            {
                case "set": return new DerSet(kids);
                case "sequence": return new DerSequence(kids);
                case "oid": return new DerObjectIdentifier(e.InnerText);
                case "printable": return new DerPrintableString(e.InnerText);
                case "utf8": return new DerUtf8String(e.InnerText);
                case "asnOctets": return new DerOctetString(kids.Single());
                case "contextSpecific":
                    return new DerTaggedObject(e.GetAttribute("constructed") == "1", int.Parse(e.GetAttribute("tag")), kids.Single());
                // Only these node names are read. Chilkat's ASN.1 XML has more kinds, such as
                // integers, and any of those makes SetExtensionRequest return false here.
                default: throw new ArgumentException("unknown ASN.1 node " + e.Name);
            }
        }

        private static XmlElement ToXml(XmlDocument d, Asn1Encodable a)
        {
            XmlElement e;
            switch (a)
            {
                case Asn1Set s: e = d.CreateElement("set"); foreach (Asn1Encodable k in s) e.AppendChild(ToXml(d, k)); break;
                case Asn1Sequence s: e = d.CreateElement("sequence"); foreach (Asn1Encodable k in s) e.AppendChild(ToXml(d, k)); break;
                case DerObjectIdentifier o: e = d.CreateElement("oid"); e.InnerText = o.Id; break;
                case DerPrintableString p: e = d.CreateElement("printable"); e.InnerText = p.GetString(); break;
                case DerUtf8String u: e = d.CreateElement("utf8"); e.InnerText = u.GetString(); break;
                case Asn1OctetString o:
                    e = d.CreateElement("asnOctets");
                    e.AppendChild(ToXml(d, Asn1Object.FromByteArray(o.GetOctets())));
                    break;
                case Asn1TaggedObject t:
                    e = d.CreateElement("contextSpecific");
                    e.SetAttribute("tag", t.TagNo.ToString());
                    e.SetAttribute("constructed", t.IsExplicit() ? "1" : "0");
                    e.AppendChild(ToXml(d, t.GetObject()));
                    break;
                default: throw new ArgumentException("unsupported ASN.1 type " + a.GetType().Name);
            }
            return e;
        }
    }
}
