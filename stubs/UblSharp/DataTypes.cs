// Stand-in for UblSharp (UBL 2.1 for .NET): the basic value types; the owning property names the cbc element.
using System.Xml.Serialization;

namespace UblSharp.CoreComponentTypes
{
    /// <summary>Text content, the base of TextType and NameType.</summary>
    public class cctTextType
    {
        [XmlText] public string Value { get; set; }
    }
}

namespace UblSharp.UnqualifiedDataTypes
{
    using UblSharp.CoreComponentTypes;

    /// <summary>
    /// UBL TextType also carries languageID and languageLocaleID attributes, which this stub has no
    /// members for; the same holds for NameType.
    /// </summary>
    public class TextType : cctTextType
    {
        public static implicit operator TextType(string value) => value == null ? null : new TextType { Value = value };
    }

    public class NameType : cctTextType
    {
        public static implicit operator NameType(string value) => value == null ? null : new NameType { Value = value };
    }

    public class IdentifierType
    {
        [XmlAttribute] public string schemeID { get; set; }
        [XmlText] public string Value { get; set; }
        public static implicit operator IdentifierType(string value) => value == null ? null : new IdentifierType { Value = value };
    }

    public class CodeType
    {
        [XmlAttribute] public string name { get; set; }
        [XmlText] public string Value { get; set; }
        public static implicit operator CodeType(string value) => value == null ? null : new CodeType { Value = value };
    }

    public class AmountType
    {
        [XmlAttribute] public string currencyID { get; set; }
        [XmlText] public decimal Value { get; set; }
    }

    public class QuantityType
    {
        [XmlAttribute] public string unitCode { get; set; }
        [XmlText] public decimal Value { get; set; }
    }

    public class PercentType
    {
        [XmlText] public decimal Value { get; set; }
        public static implicit operator PercentType(decimal value) => new PercentType { Value = value };
    }

    public class DateType
    {
        /// <summary>yyyy-MM-dd</summary>
        [XmlText] public string ValueString { get; set; }
        public static implicit operator DateType(string value) => string.IsNullOrEmpty(value) ? null : new DateType { ValueString = value };
    }

    public class TimeType
    {
        [XmlText] public string ValueString { get; set; }
    }

    public class BinaryObjectType
    {
        [XmlAttribute] public string mimeCode { get; set; }
        [XmlText(DataType = "base64Binary")] public byte[] Value { get; set; }
    }

    public class IndicatorType
    {
        [XmlText] public bool Value { get; set; }
    }
}
