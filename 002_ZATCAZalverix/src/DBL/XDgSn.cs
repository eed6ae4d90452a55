/*
 * Signs a saved invoice file in place. SignXML loads the certificate and EC private key through
 * LoadSigner, hashes the invoice with InvoiceHash before anything is added, and signs that hash.
 * It then appends the signature block with El, one element at a time in document order. The
 * signed-properties digest is filled last, from a detached canonical copy, because it covers the
 * signing time and certificate details written just before it. Names is shared with QR.Create,
 * which reads the signed file with the same prefixes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace ZATCA.Zalverix.DBL
{
    /// <summary>
    /// Signs a saved UBL invoice in place with ZATCA's XAdES enveloped signature (prefix ds) inside
    /// sac:SignatureInformation. ds:Reference[0] carries the invoice hash; ds:SignatureValue is the
    /// ECDSA (SHA256withECDSA) signature over the hash's 32 bytes.
    /// </summary>
    public class XDgSn
    {
        /// <summary>
        /// When true, LoadSigner ignores the record passed to SignXML and takes the certificate and
        /// key from the onboarding folder.
        /// </summary>
        public bool OnBoarding { get; set; }
        public string XMLFILE { get; set; }

        /// <summary>
        /// These are the namespace and algorithm URIs written into the signature; El uses Ds for
        /// every ds: name and Xades for any other name.
        /// </summary>
        private const string Ds = "http://www.w3.org/2000/09/xmldsig#";
        private const string Xades = "http://uri.etsi.org/01903/v1.3.2#";
        private const string Sha256Uri = "http://www.w3.org/2001/04/xmlenc#sha256";
        private const string C14N11 = "http://www.w3.org/2006/12/xml-c14n11";

        public void SignXML(string xmlFilePath, Entity.CSR cerData)
        {
            // The signer is loaded first, so a record that cannot be parsed fails before the file
            // is read or changed.
            LoadSigner(cerData, out X509Certificate cert, out ECPrivateKeyParameters key);
            // Whitespace is kept because it is part of the canonical bytes hashed below; dropping
            // it would change those bytes and so the hash.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(xmlFilePath);
            // The hash is taken before the signature exists, so it depends only on the invoice
            // content as loaded.
            string invoiceHash = Convert.ToBase64String(InvoiceHash(doc));

            // This signer applies SHA-256 before ECDSA, so the signed input is the 32 hash bytes
            // themselves, decoded back from base64, not the XML.
            var signer = SignerUtilities.GetSigner("SHA-256withECDSA");
            signer.Init(true, key);
            byte[] h = Convert.FromBase64String(invoiceHash);
            signer.BlockUpdate(h, 0, h.Length);
            string signatureValue = Convert.ToBase64String(signer.GenerateSignature());
            // The certificate's DER bytes are reused for KeyInfo and for the certificate digest.
            byte[] certDer = cert.GetEncoded();

            // The file must already contain sac:SignatureInformation; without it the null parent
            // makes El throw, and nothing is saved.
            var sig = El(doc.SelectSingleNode("//sac:SignatureInformation", Names(doc)), "ds:Signature", null, "Id", "signature");
            // The ds prefix is declared here so every ds: element below, and the detached signed
            // properties, can resolve it.
            sig.SetAttribute("xmlns:ds", Ds);
            var info = El(sig, "ds:SignedInfo");
            El(info, "ds:CanonicalizationMethod", null, "Algorithm", C14N11);
            El(info, "ds:SignatureMethod", null, "Algorithm", "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256");
            // URI "" names the whole document; its transforms name the same three exclusions that
            // InvoiceHash removes.
            var docRef = El(info, "ds:Reference", null, "Id", "invoiceSignedData", "URI", "");
            var transforms = El(docRef, "ds:Transforms");
            foreach (var xpath in new[] { "not(//ancestor-or-self::ext:UBLExtensions)", "not(//ancestor-or-self::cac:Signature)",
                                          "not(//ancestor-or-self::cac:AdditionalDocumentReference[cbc:ID='QR'])" })
                El(El(transforms, "ds:Transform", null, "Algorithm", "http://www.w3.org/TR/1999/REC-xpath-19991116"), "ds:XPath", xpath);
            El(transforms, "ds:Transform", null, "Algorithm", C14N11);
            El(docRef, "ds:DigestMethod", null, "Algorithm", Sha256Uri);
            // The invoice hash goes in as plain base64 of its 32 bytes, unlike the two HexBase64
            // digests below.
            El(docRef, "ds:DigestValue", invoiceHash);
            var propsRef = El(info, "ds:Reference", null, "Type", "http://www.w3.org/2000/09/xmldsig#SignatureProperties", "URI", "#xadesSignedProperties");
            El(propsRef, "ds:DigestMethod", null, "Algorithm", Sha256Uri);
            var propsDigest = El(propsRef, "ds:DigestValue");
            // SignatureValue came from the invoice hash only, so it can be written before the
            // properties digest exists.
            El(sig, "ds:SignatureValue", signatureValue);
            El(El(El(sig, "ds:KeyInfo"), "ds:X509Data"), "ds:X509Certificate", Convert.ToBase64String(certDer));

            // Target matches the Id given to ds:Signature.
            var qualifying = El(El(sig, "ds:Object"), "xades:QualifyingProperties", null, "Target", "signature");
            qualifying.SetAttribute("xmlns:xades", Xades);
            var props = El(qualifying, "xades:SignedProperties", null, "Id", "xadesSignedProperties");
            var signedSig = El(props, "xades:SignedSignatureProperties");
            // UTC, whole seconds, no zone suffix, and culture-independent digits.
            El(signedSig, "xades:SigningTime", DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture));
            var certId = El(El(signedSig, "xades:SigningCertificate"), "xades:Cert");
            var certDigest = El(certId, "xades:CertDigest");
            El(certDigest, "ds:DigestMethod", null, "Algorithm", Sha256Uri);
            El(certDigest, "ds:DigestValue", HexBase64(certDer));
            var issuerSerial = El(certId, "xades:IssuerSerial");
            // The issuer name is written in BouncyCastle's X509Name text form; the serial number
            // as a decimal string.
            El(issuerSerial, "ds:X509IssuerName", cert.IssuerDN.ToString());
            El(issuerSerial, "ds:X509SerialNumber", cert.SerialNumber.ToString());
            // This is filled last because the digest covers all of SignedProperties, including the
            // time and issuer serial just added; Detached carries the ancestors' xmlns:ds and
            // xmlns:xades into the canonical bytes.
            propsDigest.InnerText = HexBase64(Canonical(Detached(props)));

            doc.Save(xmlFilePath);
        }

        /// <summary>
        /// The invoice hash: SHA-256 over the inclusive C14N of the invoice without ext:UBLExtensions,
        /// cac:Signature and the QR cac:AdditionalDocumentReference.
        /// </summary>
        internal static byte[] InvoiceHash(XmlDocument doc)
        {
            // A deep copy is used so the removals leave the caller's document, which is signed and
            // saved afterwards, untouched.
            var copy = (XmlDocument)doc.CloneNode(true);
            // The matches are collected into a list before removal so the loop never walks a list
            // that changes under it.
            foreach (XmlNode n in copy.SelectNodes("//ext:UBLExtensions | //cac:Signature | //cac:AdditionalDocumentReference[cbc:ID='QR']", Names(copy))
                                      .Cast<XmlNode>().ToList())
                n.ParentNode.RemoveChild(n);
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Canonical(copy));
        }

        /// <summary>
        /// These prefixes serve every XPath here and in QR.Create; inv exists because XPath has no
        /// default namespace, so /inv:Invoice is needed to match the root.
        /// </summary>
        internal static XmlNamespaceManager Names(XmlDocument doc)
        {
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("inv", "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2");
            ns.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            ns.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            ns.AddNamespace("ext", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2");
            ns.AddNamespace("sac", "urn:oasis:names:specification:ubl:schema:xsd:SignatureAggregateComponents-2");
            ns.AddNamespace("ds", Ds);
            return ns;
        }

        /// <summary>
        /// The record's certificate (ZATCA's binarySecurityToken: base64 of the base64-DER text) and key
        /// (base64 of the JWK); an empty record, or an onboarding run, signs with AppPath\ONBOARDING.
        /// </summary>
        private void LoadSigner(Entity.CSR cerData, out X509Certificate cert, out ECPrivateKeyParameters key)
        {
            // An onboarding run takes the folder pair even when the record has a certificate; a
            // null record or empty Cer does too.
            if (OnBoarding || string.IsNullOrEmpty(cerData?.Cer))
            {
                Certificate.LoadFromOnBoardingFolder(out string strCer, out string strPK);
                cert = new X509CertificateParser().ReadCertificate(Encoding.ASCII.GetBytes(strCer));
                var o = new PemReader(new StringReader(strPK)).ReadObject();
                // PemReader returns a key pair for some PEM forms and a bare private key for
                // others; either way the private part is kept, and the cast throws if it is not
                // EC.
                key = (ECPrivateKeyParameters)((o as AsymmetricCipherKeyPair)?.Private ?? o);
                return;
            }
            // Cer is decoded twice: base64 to ASCII text, and that text is itself the base64 of
            // the certificate DER.
            cert = new X509CertificateParser().ReadCertificate(
                Convert.FromBase64String(Encoding.ASCII.GetString(Convert.FromBase64String(cerData.Cer))));
            var jwk = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(cerData.pk)));
            // d is base64url, so - and _ map back to + and /, and padding restores a length
            // divisible by 4: 43 characters get (4 - 3) % 4 = 1 '=', 44 get none.
            string d = ((string)jwk["d"]).Replace('-', '+').Replace('_', '/');
            // Sign 1 keeps d positive whatever its top bit; the curve comes from crv through the
            // named-curve table.
            key = new ECPrivateKeyParameters("EC", new Org.BouncyCastle.Math.BigInteger(1, Convert.FromBase64String(d.PadRight(d.Length + (4 - d.Length % 4) % 4, '='))),
                                             ECNamedCurveTable.GetOid((string)jwk["crv"]));
        }

        /// <summary>
        /// Each new element becomes the last child, so call order is document order; attrs are
        /// name/value pairs, and an odd trailing name is skipped by the i + 1 bound.
        /// </summary>
        private static XmlElement El(XmlNode parent, string name, string text = null, params string[] attrs)
        {
            var e = parent.OwnerDocument.CreateElement(name, name.StartsWith("ds:") ? Ds : Xades);
            for (int i = 0; i + 1 < attrs.Length; i += 2) e.SetAttribute(attrs[i], attrs[i + 1]);
            if (text != null) e.InnerText = text;
            return (XmlElement)parent.AppendChild(e);
        }

        /// <summary>The element alone in a document, carrying every namespace declaration in scope.</summary>
        private static XmlDocument Detached(XmlElement element)
        {
            var d = new XmlDocument { PreserveWhitespace = true };
            var copy = (XmlElement)d.AppendChild(d.ImportNode(element, true));
            // The walk goes from the nearest ancestor outward and skips names already on the copy,
            // so the nearest declaration wins and the element's own are kept.
            for (var a = element.ParentNode as XmlElement; a != null; a = a.ParentNode as XmlElement)
                foreach (XmlAttribute at in a.Attributes)
                    if ((at.Prefix == "xmlns" || at.Name == "xmlns") && !copy.HasAttribute(at.Name)) copy.SetAttribute(at.Name, at.Value);
            return d;
        }

        private static byte[] Canonical(XmlDocument doc)
        {
            // false excludes comments; this inclusive C14N 1.0 transform emits the namespace
            // declarations in scope.
            var t = new XmlDsigC14NTransform(false);
            t.LoadInput(doc);
            using (var s = (Stream)t.GetOutput(typeof(Stream)))
            using (var m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }

        /// <summary>ZATCA's digest form for the certificate and the signed properties: base64 of the hex text of the SHA-256.</summary>
        private static string HexBase64(byte[] data)
        {
            // The lowercase hex of the 32-byte hash is 64 ASCII characters, and their base64 is 88
            // characters.
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(Encoding.ASCII.GetBytes(string.Concat(sha.ComputeHash(data).Select(b => b.ToString("x2")))));
        }
    }
}
