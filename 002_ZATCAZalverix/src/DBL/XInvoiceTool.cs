/*
 * Reads a UBL invoice XML, either from the file path given at construction or from a string passed
 * by the caller, and returns single values from it: the signature digest, the UUID, an embedded
 * attachment's content, or the whole file as text or Base64. Each call loads or parses its source
 * anew and caches nothing but the path. The XML lookups return an empty string when loading fails
 * or the element is absent.
 */
using System.IO;
using System.Xml;
using Chilkat;
using System;

namespace ZATCA.Zalverix.DBL
{
    public class XInvoiceTool
    {
        /// <summary>
        /// Set once by the constructor and read by every method that works from the file.
        /// </summary>
        private string FPath = "";

        public XInvoiceTool(string XMLFilePath)
        {
            FPath = XMLFilePath;

        }

        public string getInvoiceHash()
        {
            var XmlX = new Chilkat.Xml();

            string EInvHash = "";
            if (XmlX.LoadXmlFile(FPath))
            {
                // The pipe-separated path starts at the document root and descends through the
                // signature extension to the digest of the indexed ds:Reference.
                EInvHash = XmlX.GetChildContent("ext:UBLExtensions|ext:UBLExtension|ext:ExtensionContent|sig:UBLDocumentSignatures|sac:SignatureInformation|ds:Signature|ds:SignedInfo|ds:Reference[0]|ds:DigestValue");

            }
            return EInvHash;

        }

        public string getUUID()
        {
            var XmlX = new Chilkat.Xml();

            string UUID = "";
            if (XmlX.LoadXmlFile(FPath))
            {
                // The path is relative to the root, so only a top-level cbc:UUID is found.
                UUID = XmlX.GetChildContent("cbc:UUID");

            }
            return UUID;
        }


        public string getBase64()
        {
            string Content;
            // FileMode.Open throws when the file is missing, whereas the XML methods return an
            // empty string.
            using (FileStream f = new FileStream(FPath, FileMode.Open))
            {
                byte[] byteData = new byte[f.Length];
                int count = f.Read(byteData, 0, (int)f.Length);
                Content = System.Convert.ToBase64String(byteData);
            }
            return Content;
        }

        public string getXML()
        {
            string Content;
            using (FileStream f = new FileStream(FPath, FileMode.Open))
            {
                byte[] byteData = new byte[f.Length];
                int count = f.Read(byteData, 0, (int)f.Length);
                // The invoice files are written in UTF-8, whatever the machine's code page.
                Content = System.Text.Encoding.UTF8.GetString(byteData);
            }
            return Content;
        }


        public string getQR()
        {
            var XmlX = new Chilkat.Xml();

            string QR = "";
            if (XmlX.LoadXmlFile(FPath))
            {
                QR = XmlX.GetChildContent("cac:AdditionalDocumentReference[2]|cac:Attachment|cbc:EmbeddedDocumentBinaryObject");

            }
            return QR;
        }


        /// <summary>
        /// Runs the same lookup as getQR() on the caller's string after passing it through
        /// Base64.EncodeFrom64, and ignores the stored path.
        /// </summary>
        public string getQR(string InvoiceBase64)
        {
            var XmlX = new Chilkat.Xml();

            string QR = "";
            if (XmlX.LoadXml(Base64.EncodeFrom64(InvoiceBase64)))
            {
                QR = XmlX.GetChildContent("cac:AdditionalDocumentReference[2]|cac:Attachment|cbc:EmbeddedDocumentBinaryObject");

            }
            return QR;


         }


        /// <summary>
        /// String-based counterpart of getInvoiceHash(), using the same digest path.
        /// </summary>
        public string getInvoiceHash(string InvoiceBase64)
        {
            var XmlX = new Chilkat.Xml();
            
            string EInvHash = "";
            if (XmlX.LoadXml(Base64.EncodeFrom64(InvoiceBase64)))
            {
                EInvHash = XmlX.GetChildContent("ext:UBLExtensions|ext:UBLExtension|ext:ExtensionContent|sig:UBLDocumentSignatures|sac:SignatureInformation|ds:Signature|ds:SignedInfo|ds:Reference[0]|ds:DigestValue");

            }
            return EInvHash;
        }

    }
}
