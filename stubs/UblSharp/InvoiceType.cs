// Stand-in for UblSharp (UBL 2.1 for .NET): the Invoice document the invoice code builds, and its Save.
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UblSharp.CommonAggregateComponents;
using UblSharp.CommonExtensionComponents;
using UblSharp.UnqualifiedDataTypes;

namespace UblSharp
{
    internal static class Ns
    {
        public const string Inv = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
        public const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        public const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        public const string Ext = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
    }

    /// <summary>UBL 2.1 Invoice; members in schema order, null members are left out.</summary>
    [XmlRoot("Invoice", Namespace = Ns.Inv)]
    [XmlType(Namespace = Ns.Inv)]
    public class InvoiceType
    {
        [XmlArray("UBLExtensions", Namespace = Ns.Ext), XmlArrayItem("UBLExtension", Namespace = Ns.Ext)]
        public List<UBLExtensionType> UBLExtensions { get; set; }
        /// <summary>
        /// UBL 2.1 puts UBLVersionID and CustomizationID before ProfileID and DueDate after
        /// IssueTime; this stub has none of them, so they can't be written.
        /// </summary>
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ProfileID { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType UUID { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public DateType IssueDate { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public TimeType IssueTime { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public CodeType InvoiceTypeCode { get; set; }
        [XmlElement("Note", Namespace = Ns.Cbc)] public List<TextType> Note { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public CodeType DocumentCurrencyCode { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public CodeType TaxCurrencyCode { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public OrderReferenceType OrderReference { get; set; }
        [XmlElement("BillingReference", Namespace = Ns.Cac)] public List<BillingReferenceType> BillingReference { get; set; }
        [XmlElement("ContractDocumentReference", Namespace = Ns.Cac)] public List<DocumentReferenceType> ContractDocumentReference { get; set; }
        [XmlElement("AdditionalDocumentReference", Namespace = Ns.Cac)] public List<DocumentReferenceType> AdditionalDocumentReference { get; set; }
        [XmlElement("Signature", Namespace = Ns.Cac)] public List<SignatureType> Signature { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public SupplierPartyType AccountingSupplierParty { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public CustomerPartyType AccountingCustomerParty { get; set; }
        [XmlElement("Delivery", Namespace = Ns.Cac)] public List<DeliveryType> Delivery { get; set; }
        [XmlElement("PaymentMeans", Namespace = Ns.Cac)] public List<PaymentMeansType> PaymentMeans { get; set; }
        /// <summary>
        /// UBL 2.1 also allows PaymentTerms, PrepaidPayment and AllowanceCharge before TaxTotal;
        /// they are absent here.
        /// </summary>
        [XmlElement("TaxTotal", Namespace = Ns.Cac)] public List<TaxTotalType> TaxTotal { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public MonetaryTotalType LegalMonetaryTotal { get; set; }
        [XmlElement("InvoiceLine", Namespace = Ns.Cac)] public List<InvoiceLineType> InvoiceLine { get; set; }

        /// <summary>Prefixes declared on the root element.</summary>
        [XmlNamespaceDeclarations] public XmlSerializerNamespaces Xmlns { get; set; }
    }

    public static class UblDocumentExtensions
    {
        /// <summary>Writes the document as UTF-8 XML; the folder must exist.</summary>
        public static void Save<T>(this T document, string fileName) where T : class
        {
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            // The root's namespace is the default one; the document's own Xmlns declares the prefixes (no xsi/xsd).
            var root = (XmlRootAttribute)System.Attribute.GetCustomAttribute(typeof(T), typeof(XmlRootAttribute));
            var ns = new XmlSerializerNamespaces();
            ns.Add("", root?.Namespace ?? "");
            using (var writer = XmlWriter.Create(fileName, settings))
                new XmlSerializer(typeof(T)).Serialize(writer, document, ns);
        }
    }
}
