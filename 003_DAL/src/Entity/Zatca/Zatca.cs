/*
 * Records for stored e-invoices, device certificates, API choices and validation messages; none of
 * them has logic. The machine number and movement are text in EInvoice but int in ZatacMessages,
 * so matching a message to its invoice needs a conversion on one side.
 */
namespace Entity.Zatca
{
    /// <summary>A stored signed e-invoice (EInvoice table), one link of a machine's hash chain.</summary>
    public class EInvoice
    {
        public int ISSYEAR { get; set; }
        public int ISSDAT { get; set; }
        public string MCNO { get; set; } = "";
        public string MOVMNT { get; set; } = "";
        public int INVNO { get; set; }
        public int ICV { get; set; }
        public string UIID { get; set; } = "";
        public string INVHASH { get; set; } = "";
        public string QR { get; set; } = "";
        public string INVOICE { get; set; } = "";
        /// <summary>
        /// INVTYPE is a char, '\0' until set, and STATUS starts false; cSQLHelper.Command passes a
        /// char as a one-character string.
        /// </summary>
        public char INVTYPE { get; set; }
        public bool STATUS { get; set; }
    }

    public class ZatcaCert
    {
        public string MCID { get; set; } = "";
        /// <summary>
        /// PRIVATEKEY and SECRET are held as plain strings on the object and are "" until set.
        /// </summary>
        public string PRIVATEKEY { get; set; } = "";
        public string CSR { get; set; } = "";
        public string CERTIFICATE { get; set; } = "";
        public string SECRET { get; set; } = "";
        public int API { get; set; }
    }

    public class ZatcaAPI
    {
        public int API_ID { get; set; }
        public string API_Desc { get; set; } = "";
        public bool IS_Active { get; set; }
    }

    public class ZatacMessages
    {
        public int ISSYEAR { get; set; }
        public int ISSDAT { get; set; }
        public int MCNO { get; set; }
        public int MOVMNT { get; set; }
        public int INVNO { get; set; }
        public string category { get; set; } = "";
        public string code { get; set; } = "";
        public string message { get; set; } = "";
        public char MType { get; set; }
    }
}
