// Stand-in for UblSharp (UBL 2.1 for .NET): the aggregate (cac) and extension (ext) types the invoice code sets.
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UblSharp.UnqualifiedDataTypes;

namespace UblSharp.CommonExtensionComponents
{
    [XmlType(Namespace = Ns.Ext)]
    public class UBLExtensionType
    {
        public IdentifierType ExtensionURI { get; set; }
        /// <summary>The element written inside ext:ExtensionContent.</summary>
        [XmlIgnore] public XmlElement ExtensionContent { get; set; }

        [XmlElement("ExtensionContent")]
        public ExtensionContentType ExtensionContentXml
        {
            get => ExtensionContent == null ? null : new ExtensionContentType { Any = ExtensionContent };
            set => ExtensionContent = value?.Any;
        }
    }

    [XmlType(Namespace = Ns.Ext)]
    public class ExtensionContentType
    {
        [XmlAnyElement] public XmlElement Any { get; set; }
    }
}

namespace UblSharp.CommonAggregateComponents
{
    // Members in UBL 2.1 schema order; basic values are cbc elements, aggregates cac elements.
    [XmlType(Namespace = Ns.Cac)]
    public class OrderReferenceType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ID { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class BillingReferenceType
    {
        public DocumentReferenceType InvoiceDocumentReference { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class DocumentReferenceType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType UUID { get; set; }
        public AttachmentType Attachment { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class AttachmentType
    {
        [XmlElement(Namespace = Ns.Cbc)] public BinaryObjectType EmbeddedDocumentBinaryObject { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class SignatureType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public TextType SignatureMethod { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class SupplierPartyType
    {
        public PartyType Party { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class CustomerPartyType
    {
        public PartyType Party { get; set; }
    }

    /// <summary>
    /// The UBL 2.1 party also has PartyName, Contact and other members that this stub lacks, so
    /// they can't be set or read here.
    /// </summary>
    [XmlType(Namespace = Ns.Cac)]
    public class PartyType
    {
        [XmlElement("PartyIdentification")] public List<PartyIdentificationType> PartyIdentification { get; set; }
        public AddressType PostalAddress { get; set; }
        [XmlElement("PartyTaxScheme")] public List<PartyTaxSchemeType> PartyTaxScheme { get; set; }
        [XmlElement("PartyLegalEntity")] public List<PartyLegalEntityType> PartyLegalEntity { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class PartyIdentificationType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ID { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class AddressType
    {
        [XmlElement(Namespace = Ns.Cbc)] public NameType StreetName { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public NameType AdditionalStreetName { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public TextType BuildingNumber { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public TextType PlotIdentification { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public NameType CitySubdivisionName { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public NameType CityName { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public TextType PostalZone { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public TextType CountrySubentity { get; set; }
        public CountryType Country { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class CountryType
    {
        [XmlElement(Namespace = Ns.Cbc)] public CodeType IdentificationCode { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class PartyTaxSchemeType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType CompanyID { get; set; }
        public TaxSchemeType TaxScheme { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class TaxSchemeType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ID { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class PartyLegalEntityType
    {
        [XmlElement(Namespace = Ns.Cbc)] public NameType RegistrationName { get; set; }
    }

    /// <summary>
    /// The UBL 2.1 delivery also has a delivery address, location and party; only
    /// ActualDeliveryDate exists here.
    /// </summary>
    [XmlType(Namespace = Ns.Cac)]
    public class DeliveryType
    {
        [XmlElement(Namespace = Ns.Cbc)] public DateType ActualDeliveryDate { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class PaymentMeansType
    {
        [XmlElement(Namespace = Ns.Cbc)] public CodeType PaymentMeansCode { get; set; }
        [XmlElement("InstructionNote", Namespace = Ns.Cbc)] public List<TextType> InstructionNote { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class TaxTotalType
    {
        [XmlElement(Namespace = Ns.Cbc)] public AmountType TaxAmount { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public AmountType RoundingAmount { get; set; }
        [XmlElement("TaxSubtotal")] public List<TaxSubtotalType> TaxSubtotal { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class TaxSubtotalType
    {
        [XmlElement(Namespace = Ns.Cbc)] public AmountType TaxableAmount { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public AmountType TaxAmount { get; set; }
        public TaxCategoryType TaxCategory { get; set; }
    }

    /// <summary>
    /// The UBL 2.1 tax category also has Name, PerUnitAmount and other members that are absent
    /// here.
    /// </summary>
    [XmlType(Namespace = Ns.Cac)]
    public class TaxCategoryType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public PercentType Percent { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public CodeType TaxExemptionReasonCode { get; set; }
        [XmlElement("TaxExemptionReason", Namespace = Ns.Cbc)] public List<TextType> TaxExemptionReason { get; set; }
        public TaxSchemeType TaxScheme { get; set; }
    }

    /// <summary>
    /// ChargeTotalAmount and PrepaidAmount, which UBL 2.1 places before PayableRoundingAmount, have
    /// no member here.
    /// </summary>
    [XmlType(Namespace = Ns.Cac)]
    public class MonetaryTotalType
    {
        [XmlElement(Namespace = Ns.Cbc)] public AmountType LineExtensionAmount { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public AmountType TaxExclusiveAmount { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public AmountType TaxInclusiveAmount { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public AmountType AllowanceTotalAmount { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public AmountType PayableRoundingAmount { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public AmountType PayableAmount { get; set; }
    }

    /// <summary>
    /// UBL 2.1 invoice lines also carry members such as Note, OrderLineReference and
    /// DocumentReference, which this stub has no properties for.
    /// </summary>
    [XmlType(Namespace = Ns.Cac)]
    public class InvoiceLineType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public QuantityType InvoicedQuantity { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public AmountType LineExtensionAmount { get; set; }
        [XmlElement("AllowanceCharge")] public List<AllowanceChargeType> AllowanceCharge { get; set; }
        [XmlElement("TaxTotal")] public List<TaxTotalType> TaxTotal { get; set; }
        public ItemType Item { get; set; }
        public PriceType Price { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class ItemType
    {
        [XmlElement(Namespace = Ns.Cbc)] public NameType Name { get; set; }
        [XmlElement("ClassifiedTaxCategory")] public List<TaxCategoryType> ClassifiedTaxCategory { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class PriceType
    {
        [XmlElement(Namespace = Ns.Cbc)] public AmountType PriceAmount { get; set; }
    }

    [XmlType(Namespace = Ns.Cac)]
    public class AllowanceChargeType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IndicatorType ChargeIndicator { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public CodeType AllowanceChargeReasonCode { get; set; }
        [XmlElement("AllowanceChargeReason", Namespace = Ns.Cbc)] public List<TextType> AllowanceChargeReason { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public AmountType Amount { get; set; }
        [XmlElement("TaxCategory")] public List<TaxCategoryType> TaxCategory { get; set; }
    }
}
