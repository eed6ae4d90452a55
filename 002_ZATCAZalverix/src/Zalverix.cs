/*
 * Holds shared settings in static properties, data shapes for invoices, company records, invoice
 * lines and API results, and helpers that build certificate signing requests, load certificates
 * and compute invoice totals. CSR.Create returns a base64 request and a base64 JWK private key,
 * and Certificate.Load(CSR) turns that key back into a certificate with the key attached. The
 * Certificate and CSR helpers read cCookies.AppPath, ZatcaAPI, CCSID, Base64Certificate and
 * PrivateKey, and InvTool reads cCookies.rounding, so these must be set before the helpers run.
 * InvTool stores its results in static properties, so each call overwrites the previous invoice's
 * totals.
 */
namespace ZATCA.Zalverix
{
    using System;
    using System.IO;
    using ZATCA.Zalverix.Entity;

    /// <summary>
    /// Settings are static, so a value set by one caller is seen by every later caller in the
    /// process.
    /// </summary>
    public class cCookies
    {
        public static string AppPath { get; set; }
        public static char ISystem { get; set; } = 'N';
        /// <summary>
        /// Is_Simulation and CSR.Create branch on this value, and only 2 counts as core.
        /// </summary>
        public static int ZatcaAPI { get; set; } = 0;//=0 Developer API =1 simulation API =2 core API 
        /// <summary>
        /// Decimal places InvTool rounds prices and totals to. With the default 2, Method2 rounds a
        /// price of 10.005 to 10.01.
        /// </summary>
        public static int rounding { get; set; } = 2;

        public static decimal VATPER { get; set; }
        public static string CSR { get; set; }

        /// <summary>
        /// Load2 reads binarySecurityToken from this object without a null check, so it must be
        /// assigned before Load2 runs.
        /// </summary>
        public static ResponseObject CCSID { get; set; }
        public static Chilkat.Cert XCert { get; set; }
        /// <summary>
        /// Load3 reads this property and PrivateKey; the key text is handed to Chilkat as UTF-8
        /// bytes.
        /// </summary>
        public static string Base64Certificate { get; set; }
        public static string PrivateKey { get; set; }
        public static object Err { get; set; }
        public static string Secr { get; set; }
        /// <summary>
        /// Unlocks the Chilkat bundle for the process. On failure it only writes LastErrorText to
        /// debug output and returns, so callers get neither a return value nor an exception.
        /// </summary>
        public static void UnLookChilkat()
        {
            Chilkat.Global g = new Chilkat.Global();
            bool success = g.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
             
            if (!success)
            {
               System.Diagnostics.Debug.WriteLine(g.LastErrorText);
                return;
            }

            // A status of 2 is reported as a purchased unlock; any other status after a successful
            // unlock is reported as trial mode.
            int status = g.UnlockStatus;
            if (status == 2)
            {
                System.Diagnostics.Debug.WriteLine("Unlocked using purchased unlock code.");
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("Unlocked in trial mode.");
            } 
        }
        /// <summary>
        /// Maps ZatcaAPI to a label. Any value outside 0 to 2 leaves SD empty, so an empty string
        /// is returned.
        /// </summary>
        public static string getAPIDec()
        {
            string SD = "";
            switch (ZatcaAPI)
            {
                case 0:
                    SD = "Developer API";
                    break;
                case 1:
                    SD = "simulation API";
                    break;
                case 2:
                    SD = "Core API";
                    break;
            }
            return SD;
        }
        /// <summary>
        /// Matches only the exact strings "0", "1" and "2"; null, padded or other text returns an
        /// empty string.
        /// </summary>
        public static string getAPIDec(string API)
        {
            string SD = "";
            switch (API)
            {
                case "0":
                    SD = "Developer API";
                    break;
                case "1":
                    SD = "simulation API";
                    break;
                case "2":
                    SD = "Core API";
                    break;
            }
            return SD;
        }
        /// <summary>
        /// Returns true for every value except 2, so both the developer setting 0 and out-of-range
        /// values count as simulation.
        /// </summary>
        public static bool Is_Simulation()
        {
            if (ZatcaAPI == 2) return false;
            else
                return true;
        }
    }
}

namespace ZATCA.Zalverix.Entity
{
    using System;
    using System.Collections.Generic;
    using ZATCA.Zalverix.Entity.Shared;
    /// <summary>
    /// CSR.Create fills csr and pk with base64 text, and Certificate.Load(CSR) reads Cer and pk
    /// back.
    /// </summary>
    [Serializable]
    public class CSR
    {
        public string mcid { get; set; }
        public string csr { get; set; }
        public string Cer { get; set; }
        public string pk { get; set; }
        public string sec { get; set; }
        public int SYSINVTYPE { get; set; }
    }
    /// <summary>
    /// CLEARED defaults to false and ErrMsg to empty, so a new instance reads as not cleared with
    /// no error.
    /// </summary>
    public class Invoice
    {
        public string invoiceHash { get; set; }
        public string uuid { get; set; }
        public string invoice { get; set; }
        public string QR { get; set; }

        public bool CLEARED { get; set; } = false;
        public string ErrMsg { get; set; } = "";
    }
    public class InvoiceResponce
    {
        public string invoiceHash { get; set; }
        public string status { get; set; }//PASS or fale
        public List<Object> warnings { get; set; }
        public List<Object> errors { get; set; }
    }
    /// <summary>
    /// Load2 decodes binarySecurityToken as a base64 certificate.
    /// </summary>
    public class ResponseObject
    {
        public ulong requestID { get; set; }
        public string dispositionMessage { get; set; }
        public string binarySecurityToken { get; set; }
        public string secret { get; set; }

    }
    public class VAT
    {
        public Decimal Percentage { get; set; }
        public string TypeCode { get; set; }
        public string ExemptionReasonCode { get; set; }
        public string ExemptionReason { get; set; }
    }
    [Serializable]
    public class SInvoice
    {
        public string invoiceHash { get; set; }
        public string uuid { get; set; }
        public string invoice { get; set; }
        public string QR { get; set; }
    }

}
namespace ZATCA.Zalverix.Entity.Shared
{
    using System;
    public class CompanyInfo
    {
        public string Compony_Name { get; set; }
        public string VATNO { get; set; }
        public string RegisterNo { get; set; }

        public string StreetName { get; set; }
        public string BuildingNumber { get; set; }
        public string PlotIdentification { get; set; }
        public string CitySubdivisionName { get; set; }
        public string CityName { get; set; }
        public string PostalZone { get; set; }
    }
    /// <summary>
    /// Method2 multiplies DISAMT and TAX1LIN by ITMQTY, so both are per-unit amounts. VAT is a
    /// percentage: it is divided by 100 and also used as the grouping key for tax.
    /// </summary>
    public class TrDT
    {
        public int INVLN { get; set; }
        public string ITMCODE { get; set; }
        public string BARCODE { get; set; }
        public Decimal ITMQTY { get; set; }
        public Decimal PRIC { get; set; }
        public Decimal SPRIC { get; set; }
        public Decimal DISAMT { get; set; }
        public Decimal TAX1LIN { get; set; }
        public string ITMNAME { get; set; }
        public Decimal VAT { get; set; }
        public Decimal VATAMT { get; set; }
        public string VATCategoryCode { get; set; }
        public string VATReasonCode { get; set; }
        public string VATReasonAr { get; set; }
        public string VATReasonEn { get; set; }
    }
    /// <summary>
    /// TOTAL, DISAMT, TAX1AMT and VATLIN feed PayableAmount in Method2, which writes VATAMT back.
    /// MOVMNT and REMARK drive GetActualCreditDebitReason.
    /// </summary>
    public class TrHD
    {
        public int INVNO { get; set; }
        public int ISSDAT { get; set; }
        public string REMARK { get; set; }
        public Decimal TOTAL { get; set; }
        public Decimal DISAMT { get; set; }
        public Decimal VATLIN { get; set; }
        public decimal VATAMT { get; set; }
        public Decimal TAX1AMT { get; set; }
        public string TIM { get; set; }

        public int MOVMNT { get; set; }
        public string UUID { get; set; }
        public Decimal CARDAMT { get; set; }
        public Decimal CASHAMT { get; set; }
        public string ourref { get; set; }

        public char InvType { get; set; }
        public string Customer_Name { get; set; }
        public string Customer_VATNO { get; set; }
        public string IdentificationCode { get; set; }
        public string BuildingNumber { get; set; }
        public string StreetName { get; set; }
        public string AdditionalStreetName { get; set; }
        public string PlotIdentification { get; set; }
        public string CitySubdivisionName { get; set; }
        public string CityName { get; set; }
        public string PostalZone { get; set; }
    }

}

namespace ZATCA.Zalverix.Entity.API
{
    using System.Collections.Generic;

    /// <summary>
    /// Takes its warning and error item types from the ZATCA.Zalverix.API namespace rather than
    /// from this one.
    /// </summary>
    public class ClearedInvoiceResultModel
    {
        public string clearanceStatus { get; set; }
        public string clearedInvoice { get; set; }
        public validationResults validationResults { get; set; }
        public List<ZATCA.Zalverix.API.WarningModel> warningMessages
        { get; set; }
        public List<ZATCA.Zalverix.API.ErrorModel> errorMessages
        { get; set; }
    }
    public class validationResults
    {
        public List<infoMessages> infoMessages { get; set; }
    }
    public class infoMessages
    {
        public string type { get; set; }
        public string code { get; set; }
        public string category { get; set; }
        public string message { get; set; }
        public string status { get; set; }
    }
}

namespace ZATCA.Zalverix.API
{
    using System.Collections.Generic;

    public class CleardInvoiceResultModel
    {
        public string invoiceHash { get; set; }
        public string clearedInvoice { get; set; }
        public string status { get; set; }
        public List<WarningModel> warnings { get; set; }
        public List<ErrorModel> errors { get; set; }
    }
    public class ErrorModel
    {
        public string category { get; set; }
        public string code { get; set; }
        public string message { get; set; }
    }
    public class InfoModel
    {
        public string description { get; set; }
        public string message { get; set; }
    }
    public class InternalError
    {
        public string code { get; set; }
        public string message { get; set; }
    }

    public class InvoiceResultModel
    {
        public string invoiceHash { get; set; }
        public string status { get; set; }
        public List<WarningModel> warning { get; set; }
        public List<ErrorModel> erros { get; set; }
    }
    /// <summary>
    /// Serves only to group its nested types; Root is the top-level shape, holding
    /// validationResults and reportingStatus.
    /// </summary>
    public class InvoiceResultModel2
    {
        public InvoiceResultModel2() { }
        public class InfoMessage
        {
            public string type { get; set; }
            public string code { get; set; }
            public string category { get; set; }
            public string message { get; set; }
            public string status { get; set; }
        }

        public class Root
        {
            public ValidationResults validationResults { get; set; }
            public string reportingStatus { get; set; }
        }

        public class ValidationResults
        {
            public List<InfoMessage> infoMessages { get; set; }
            public List<WarningModel> warningMessages { get; set; }
            public List<ErrorModel> errorMessages { get; set; }
            public string status { get; set; }
        }

    }

    public class MessageModel
    {
        public string type { get; set; }
        public string code { get; set; }
        public string category { get; set; }
        public string message { get; set; }
        public string status { get; set; }
    }
    public class validationModel
    {
        public ValidationResult validationResults { get; set; }
    }

    /// <summary>
    /// One shape holds both the reporting and the clearance status fields, so either may be null
    /// depending on the response.
    /// </summary>
    public class ValidationResult
    {
        public List<MessageModel> infoMessages { get; set; }
        public List<MessageModel> warningMessages { get; set; }
        public List<MessageModel> errorMessages { get; set; }
        public string reportingStatus { get; set; }
        public string clearanceStatus { get; set; }
        public string qrSellertStatus { get; set; }
        public string qrBuyertStatus { get; set; }
    }

    public class WarningModel
    {
        public string category { get; set; }
        public string code { get; set; }
        public string message { get; set; }
    }
}

namespace ZATCA.Zalverix.DBL
{
    using Chilkat;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Text;
    using ZATCA.Zalverix;
    using ZATCA.Zalverix.Entity;
    using ZATCA.Zalverix.Entity.Shared;
    using static System.Net.Mime.MediaTypeNames;
    /// <summary>
    /// Each loader builds a Chilkat.Cert and attaches a private key. Success flags are assigned but
    /// never checked, so a failed load still returns a Cert object without raising an error.
    /// </summary>
    public class Certificate
    {
        public static Chilkat.Cert Load()
        {
            //example
            Chilkat.Cert cert = new Chilkat.Cert();
            cert.LoadFromFile(@"C:\Users\devuser\Desktop\MyCert\cert.pem");
            Chilkat.PrivateKey key = new Chilkat.PrivateKey();
            key.LoadPem(@"C:\Users\devuser\Desktop\MyCert\ec-secp256k1-priv-key.pem");
            cert.SetPrivateKey(key);
            return cert;
        }
        /// <summary>
        /// Reverses CSR.Create's key encoding. csr.Cer is base64 certificate data, and csr.pk is
        /// base64 of the JWK text.
        /// </summary>
        public static Chilkat.Cert Load(ZATCA.Zalverix.Entity.CSR csr)
        {
            Cert cert = new Chilkat.Cert();
            bool success = cert.LoadFromBase64(csr.Cer);

            Chilkat.PrivateKey key = new Chilkat.PrivateKey();
            Chilkat.BinData jwkBd = new Chilkat.BinData();
            success = jwkBd.LoadBinary(System.Text.Encoding.UTF8.GetBytes(csr.pk));

            // Convert.FromBase64String throws if pk is null or not valid base64, so the key must
            // come in the exact form Create produced.
            var key75 = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(csr.pk));

            success = key.LoadJwk(key75);


            success = cert.SetPrivateKey(key);
            return cert;
        }

        public static Chilkat.Cert Load2()
        {
            //example
            Chilkat.Cert cert = new Chilkat.Cert();

            // cCookies.CCSID must be set first, because its token is loaded as the certificate
            // body.
            bool success = cert.LoadFromBase64(cCookies.CCSID.binarySecurityToken);
            Chilkat.PrivateKey key = new Chilkat.PrivateKey();


            success = key.LoadPem(@"C:\Users\devuser\Desktop\MyCert\PriviateKey.pem");

            success = cert.SetPrivateKey(key);
            return cert;
        }
        /// <summary>
        /// Loads the certificate and key from cCookies.Base64Certificate and cCookies.PrivateKey,
        /// passing a fixed password to LoadAnyFormat. It then writes the certificate PEM to a
        /// folder on disk and caches the result in cCookies.XCert for later use.
        /// </summary>
        public static Chilkat.Cert Load3()
        {
            //example
            Chilkat.Cert cert = new Chilkat.Cert();


            bool success = cert.LoadFromBase64(cCookies.Base64Certificate);
            Chilkat.PrivateKey key = new Chilkat.PrivateKey();

            Chilkat.BinData jwkBd = new Chilkat.BinData();
            success = jwkBd.LoadBinary(System.Text.Encoding.UTF8.GetBytes(cCookies.PrivateKey));
            // LoadAnyFormat lets the key text be any format Chilkat recognises, unlike Load(CSR),
            // which accepts only base64-wrapped JWK.
            success = key.LoadAnyFormat(jwkBd, "123");
            success = cert.SetPrivateKey(key);
            var SX = cert.ExportCertPem();
            string FP = @"C:\Users\devuser\Desktop\MyCert\Test\";
            success = cert.ExportCertPemFile($@"{FP}\Cer.pem");
            var pkx = cert.GetPrivateKeyPem();

            cCookies.XCert = cert;
            return cert;
        }

        /// <summary>
        /// AppPath is expected without a trailing separator, because each path appends a leading
        /// backslash.
        /// </summary>
        public static Chilkat.Cert LoadFromFolder()
        {
            Chilkat.Cert cert = new Chilkat.Cert();
            cert.LoadFromFile(cCookies.AppPath + @"\DATA\cer.pem");
            Chilkat.PrivateKey key = new Chilkat.PrivateKey();
            key.LoadPem(cCookies.AppPath + @"\DATA\key.pem");
            cert.SetPrivateKey(key);
            return cert;
        }
        /// <summary>
        /// Opens DATA\cer.pem as an exportable X509Certificate2 and exports its DER bytes. These
        /// are base64-encoded with line breaks and wrapped in PEM markers, and the whole PEM text
        /// is passed through Base64.EncodeTo64.
        /// </summary>
        public static string getBase64()
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 cerX = new System.Security.Cryptography.X509Certificates.X509Certificate2(cCookies.AppPath + @"\DATA\cer.pem", "XXXXXXXXXXXXXX",
                             System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable);
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.AppendLine("-----BEGIN CERTIFICATE-----");
            builder.AppendLine(System.Convert.ToBase64String(cerX.Export(
                System.Security.Cryptography.X509Certificates.X509ContentType.Cert, "XXXXXXXXXXXXXX"),
                System.Base64FormattingOptions.InsertLineBreaks));
            builder.AppendLine("-----END CERTIFICATE-----");
            return Base64.EncodeTo64(builder.ToString());
        }
        /// <summary>
        /// Same as LoadFromFolder, but reads cert.pem and key.pem from the ONBOARDING subfolder.
        /// </summary>
        public static Chilkat.Cert LoadFromOnBoardingFolder()
        {
            Chilkat.Cert cert = new Chilkat.Cert();

            string DPath = "\\ONBOARDING\\";
            cert.LoadFromFile(cCookies.AppPath + DPath + "cert.pem");
            Chilkat.PrivateKey key = new Chilkat.PrivateKey();
            key.LoadPem(cCookies.AppPath + @"\ONBOARDING\key.pem");
            cert.SetPrivateKey(key);
            return cert;
        }
        /// <summary>
        /// Returns the raw PEM text without parsing it; File.ReadAllText throws if either file is
        /// missing.
        /// </summary>
        public static void LoadFromOnBoardingFolder(out string strCer, out string strPK)
        {
            strCer = File.ReadAllText(cCookies.AppPath + @"\ONBOARDING\cert.pem");
            strPK = File.ReadAllText(cCookies.AppPath + @"\ONBOARDING\key.pem");
        }

    }
    public class CSR
    {
        /// <summary>
        /// Builds a new secp256k1 key and a PEM signing request whose extensions carry the device,
        /// VAT and location data. It returns null if the template file cannot be read, parsed or
        /// yields no extension request, or if key generation or signing fails.
        /// </summary>
        public ZATCA.Zalverix.Entity.CSR Create(string PCID, string CompanyDivision, string DeviceName,
                                              string City, string VATNO, string CompanyName, int SysInvType)
        {
            ZATCA.Zalverix.Entity.CSR csr = new ZATCA.Zalverix.Entity.CSR();

            // Kept for any SysInvType outside 0 to 2, so an unknown value requests both invoice
            // kinds.
            string O = "1100"; //by default for standard and simplified inv
            //CompanyDivision any Name Real or fake
            switch (SysInvType)
            {
                case 0: O = "0100"; break; //Stnd Invo
                case 1: O = "1000"; break; //simplified Invo
                case 2: O = "1100"; break; //Std + simp / B2B and B2C both
            }


            Chilkat.StringBuilder sb = new Chilkat.StringBuilder();
            // The template CSR.csr under AppPath must exist and hold a parseable request with an
            // extension request. Only these three checks gate the method; the new request is built
            // from scratch below.
            bool success = sb.LoadFile(cCookies.AppPath + @"\CSR.csr", "utf-8");
            if (!success)
            {
                return null;
            }
            Chilkat.Csr csr2 = new Chilkat.Csr();
            success = csr2.LoadCsrPem(sb.GetAsString());
            if (!success)
            {
                return null;
            }
            Chilkat.Xml xml = new Chilkat.Xml();

            success = csr2.GetExtensionRequest(xml);
            if (!success)
            {
                return null;
            }



            // Resulting template name: 2 gives the first value, 1 and out-of-range values give the
            // PRE value, and 0 gives the TST value. The second check must come after
            // Is_Simulation, because Is_Simulation is also true for 0.
            string typ = "ZATCA-Code-Signing";
            if (cCookies.Is_Simulation())
                typ = "PREZATCA-Code-Signing";
            if (cCookies.ZatcaAPI == 0)
                typ = "TSTZATCA-Code-Signing";


            Chilkat.Xml aXml = new Chilkat.Xml();
            aXml.Tag = "set";

            aXml.UpdateChildContent("sequence|sequence|oid", "1.3.6.1.4.1.311.20.2");
            aXml.UpdateChildContent("sequence|sequence|asnOctets|printable", typ);

            aXml.UpdateChildContent("sequence|sequence[1]|oid", "2.5.29.17");


            aXml.UpdateAttrAt("sequence|sequence[1]|asnOctets|sequence|contextSpecific", true, "tag", "4");
            aXml.UpdateAttrAt("sequence|sequence[1]|asnOctets|sequence|contextSpecific", true, "constructed", "1");

            aXml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set|sequence|oid", "2.5.4.4");
            aXml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set|sequence|utf8", "1-melteRo|2-V01|3-" + PCID);

            aXml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[1]|sequence|oid", "0.9.2342.19200300.100.1.1");
            aXml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[1]|sequence|utf8", VATNO);

            aXml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[2]|sequence|oid", "2.5.4.12");
            aXml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[2]|sequence|utf8", O);

            aXml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[3]|sequence|oid", "2.5.4.26");
            aXml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[3]|sequence|utf8", City);

            aXml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[4]|sequence|oid", "2.5.4.15");
            aXml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[4]|sequence|utf8", "FS");

            Chilkat.Ecc ecc = new Chilkat.Ecc();
            Chilkat.Prng prng = new Chilkat.Prng();

            // Generate a secp256k1 key..
            Chilkat.PrivateKey privKey = ecc.GenEccKey("secp256k1", prng);
            // Checked through LastMethodSuccess, because GenEccKey reports failure on the Ecc
            // object, not through its return value.
            if (!ecc.LastMethodSuccess)
            {
                return null;
            }

            Chilkat.Csr genCsr = new Chilkat.Csr();
            // Subject fields: DeviceName becomes the common name, the country is fixed to "SA",
            // and CompanyDivision and CompanyName become the unit and organisation.
            genCsr.CommonName = DeviceName;
            genCsr.Country = "SA";          //countryName
            genCsr.CompanyDivision = CompanyDivision;     //Organizational Unit
            genCsr.Company = CompanyName;  //Organizational Name

            // Indicate that the CSR extensions are formatted as XML
            success = genCsr.SetExtensionRequest(aXml);

            // The key is exported to JWK, reloaded and then used to sign, so the request is signed
            // by exactly the key text that is stored in csr.pk.
            string jwkPrivKeyStr_secret = privKey.GetJwk();
            Chilkat.PrivateKey privKey_secret = new Chilkat.PrivateKey();
            privKey_secret.LoadJwk(jwkPrivKeyStr_secret);
            string sPemCsr = genCsr.GenCsrPem(privKey_secret);
            if (!genCsr.LastMethodSuccess)
            {
                return null;
            }
            // csr.csr holds base64 of the PEM text, not of the DER bytes; csr.pk holds base64 of
            // the UTF-8 JWK string.
            Chilkat.BinData outData = new Chilkat.BinData();
            success = outData.AppendString(sPemCsr, "utf-8");
            string outBase64 = outData.GetEncoded("base64");

            csr.csr = outBase64;

            outData = new Chilkat.BinData();
            success = outData.AppendString(jwkPrivKeyStr_secret, "utf-8");
            outBase64 = outData.GetEncoded("base64");
            csr.pk = outBase64;

            return csr;

        }
    }

    /// <summary>
    /// Computes invoice totals from a header and its lines, publishing them through static
    /// properties and writing VATAMT back to the header. Callers read the properties right after a
    /// call, since the next call replaces them.
    /// </summary>
    public static class InvTool
    {
        public static Decimal VATAMT { get; set; }
        public static Decimal LINESTOTAL { get; set; }
        public static Decimal LineExtensionAmount { get; set; }
        public static Decimal TaxExclusiveAmount { get; set; }
        public static Decimal TaxInclusiveAmount { get; set; }
        public static Decimal TaxAmount { get; set; }
        public static Decimal PayableRoundingAmount { get; set; }
        public static Decimal PayableAmount { get; set; }
        /// <summary>
        /// Spreads the header discount across lines in proportion to each line's value. Example:
        /// TOTAL 100, DISAMT 10 and a line of PRIC 20 x 2 give a line share of 40/100*10 = 4, or 2
        /// per unit, so the line adds (20-2)*2 = 36.
        /// </summary>
        public static void Fill_Items_Discount(TrHD hd, List<TrDT> dt)
        {

            VATAMT = 0M;
            LINESTOTAL = 0M;

            foreach (var pp in dt)
            {
                // PRIC is rounded in place on the caller's objects. Math.Round's default is
                // to-even, so 2.345 becomes 2.34 here, while Method2 would round it to 2.35.
                pp.PRIC = Math.Round(pp.PRIC, cCookies.rounding);
                decimal DISAMTP;
                DISAMTP = 0;
                // These guards keep a zero TOTAL or a zero quantity from dividing by zero; that
                // line then gets no discount.
                if (hd.TOTAL != 0)
                    DISAMTP = (pp.PRIC * pp.ITMQTY / hd.TOTAL) * hd.DISAMT;
                if (pp.ITMQTY != 0)
                    DISAMTP /= pp.ITMQTY;
                if (pp.VAT > 0)
                    VATAMT += ((pp.PRIC - DISAMTP) * pp.ITMQTY);
                LINESTOTAL += ((pp.PRIC - DISAMTP) * pp.ITMQTY);
            }

            // VATAMT holds the summed discounted value of lines with a positive rate, not a tax
            // amount, and only its rounded copy reaches the header.
            hd.VATAMT = Math.Round(VATAMT, cCookies.rounding);

        }
        public static void Fill_Invoice_Totals(TrHD hd, List<TrDT> dt)
        {
            #region Method2

            Method2(hd, dt);
            #endregion
        }
        /// <summary>
        /// Rounds each line's price, amount, discount and TAX1 first, then taxes each rate group,
        /// then sums line bases, then derives the payable figures. Example with 2 places: a line of
        /// 10.005 x 3, discount 1 per unit, 15% gives 30.03-3.00 = 27.03 and tax 4.05. Adding a 5 x
        /// 2 line at 0% gives LINESTOTAL 37.03, VATAMT 27.03 and TaxInclusiveAmount 41.08.
        /// </summary>
        private static void Method2(TrHD hd, List<TrDT> dt)
        {

            int x = cCookies.rounding;

            // 2) حساب قيم الأسطر الأساسية قبل الخصم
            var lineAmounts = new decimal[dt.Count];
            var lineDiscounts = new decimal[dt.Count];
            var lineTax1 = new decimal[dt.Count];

            for (int i = 0; i < dt.Count; i++)
            {
                var dtRow = dt[i];
                dtRow.PRIC = Math.Round(dtRow.PRIC, x, MidpointRounding.AwayFromZero);
                lineAmounts[i] = Math.Round(dtRow.PRIC * dtRow.ITMQTY, x, MidpointRounding.AwayFromZero);
                lineDiscounts[i] = Math.Round(dtRow.DISAMT * dtRow.ITMQTY, x, MidpointRounding.AwayFromZero);
                lineTax1[i] = Math.Round(dtRow.TAX1LIN * dtRow.ITMQTY, x, MidpointRounding.AwayFromZero);

                // Rejects a negative line discount or one above the line amount, naming the INVLN
                // in the message, before any total is touched.
                if (lineDiscounts[i] < 0 || lineDiscounts[i] > lineAmounts[i])
                {
                    throw new InvalidOperationException($"خصم السطر أكبر من قيمة السطر أو غير صالح. رقم السطر: {dtRow.INVLN}");
                }
            }

            // 4) حساب ضريبة الفاتورة من مجموع قيم الأسطر الخاضعة للضريبة
            TaxAmount = 0m;

            // Grouping by rate rounds tax once per rate instead of once per line. Two 15% bases of
            // 0.03 give 0.01 for their combined 0.06, where per-line rounding would give 0.00.
            var taxGroups = Enumerable.Range(0, dt.Count).GroupBy(i => dt[i].VAT);

            foreach (var group in taxGroups)
            {
                var groupTaxable = group.Sum(i => lineAmounts[i] - lineDiscounts[i] + lineTax1[i]);
                groupTaxable = Math.Round(groupTaxable, x, MidpointRounding.AwayFromZero);

                var groupTax = group.Key > 0
                    ? Math.Round((groupTaxable * group.Key) / 100, x, MidpointRounding.AwayFromZero)
                    : 0m;

                TaxAmount += groupTax;
            }

            // 7) حساب VATAMT من (قيمة السطر - الخصم + TAX1LIN) للأسطر الخاضعة للضريبة فقط
            VATAMT = 0m;
            LINESTOTAL = 0;
            // LINESTOTAL takes every line, but VATAMT only lines with a positive rate; zero-rate
            // lines add to the total and not to the taxable base.
            for (int i = 0; i < dt.Count; i++)
            {
                decimal vatableSubtotal = (lineAmounts[i] - lineDiscounts[i]) + lineTax1[i];

                LINESTOTAL += vatableSubtotal;

                if (dt[i].VAT > 0)
                {
                    VATAMT += vatableSubtotal;
                }
            }

            LINESTOTAL = Math.Round(LINESTOTAL, x, MidpointRounding.AwayFromZero);
            VATAMT = Math.Round(VATAMT, x, MidpointRounding.AwayFromZero);

            // No header discount is subtracted here; hd.DISAMT enters only PayableAmount, so line
            // discounts must already be in TrDT.DISAMT.
            LineExtensionAmount = LINESTOTAL;
            TaxExclusiveAmount = LineExtensionAmount;
            TaxInclusiveAmount = Math.Round(TaxExclusiveAmount + TaxAmount, x, MidpointRounding.AwayFromZero);

            var lineTax1Sum = Math.Round(lineTax1.Sum(), x, MidpointRounding.AwayFromZero);
            var headerTax1 = Math.Round(hd.TAX1AMT, x, MidpointRounding.AwayFromZero);

            // The check runs only when the header TAX1 is positive, so a zero or negative header
            // value skips the comparison.
            if (headerTax1 > 0 && headerTax1 != lineTax1Sum)
            {
                throw new InvalidOperationException(
                    $"إجمالي TAX1 في الرأس ({headerTax1.ToString("F" + x)}) لا يطابق مجموع TAX1LIN في التفاصيل ({lineTax1Sum.ToString("F" + x)}).");
            }

            // PayableAmount comes from header figures, while TaxInclusiveAmount comes from the
            // lines. Their gap becomes PayableRoundingAmount; for example, a header payable of
            // 41.10 against 41.08 gives 0.02.
            PayableAmount = Math.Round(hd.TOTAL - hd.DISAMT + lineTax1Sum + hd.VATLIN, x, MidpointRounding.AwayFromZero);
            PayableRoundingAmount = Math.Round(PayableAmount - TaxInclusiveAmount, x, MidpointRounding.AwayFromZero);
            hd.VATAMT = VATAMT;

        }

        /// <summary>
        /// Splits the invoice discount over eligible lines by largest remainder in minor units.
        /// Example: 10.00 over three lines of 10 gives 1000 minor units, 333 each with 1 left over;
        /// the tie goes to index 0, so the results are 3.34, 3.33 and 3.33.
        /// </summary>
        private static decimal[] RecalculateDiscount(List<TrDT> dt, decimal[] lineAmounts, decimal invoiceDiscount, int decimals)
        {
            var recalculatedDiscounts = new decimal[dt.Count];

            // reset discounts
            foreach (var row in dt)
            {
                // All rows are zeroed first, so lines that are ineligible, or all lines when there
                // is no discount, end with DISAMT 0.
                row.DISAMT = 0m;
            }

            // early exit when there is no invoice discount
            if (invoiceDiscount <= 0)
            {
                return recalculatedDiscounts;
            }

            // Throws when the line amounts total zero or less, or when the discount exceeds that
            // total, so the share below never divides by zero.
            var totalAmount = lineAmounts.Sum();
            if (totalAmount <= 0)
            {
                throw new InvalidOperationException("لا يمكن توزيع الخصم لأن إجمالي البنود يساوي صفرًا أو أقل.");
            }

            if (invoiceDiscount > totalAmount)
            {
                throw new InvalidOperationException("خصم الفاتورة أكبر من إجمالي البنود.");
            }

            // distribute in minor units so rounding is based on decimal places
            var eligibleIndexes = Enumerable.Range(0, dt.Count)
                .Where(i => dt[i].ITMQTY > 0 && lineAmounts[i] > 0)
                .ToArray();

            // Only lines with positive quantity and positive amount share the discount; if none
            // qualify, the method throws.
            if (eligibleIndexes.Length == 0)
            {
                throw new InvalidOperationException("لا توجد بنود صالحة لتوزيع الخصم عليها.");
            }

            // scaling is 10 to the power of decimals; for 2 places it is 100, so amounts become
            // whole cents.
            var scaling = decimal.One;
            for (var i = 0; i < decimals; i++)
            {
                scaling *= 10m;
            }

            var totalMinor = invoiceDiscount * scaling;
            var baseMinor = new decimal[dt.Count];
            var fractions = new decimal[dt.Count];

            foreach (var i in eligibleIndexes)
            {
                var raw = totalMinor * lineAmounts[i] / totalAmount;
                baseMinor[i] = decimal.Floor(raw);
                fractions[i] = raw - baseMinor[i];
            }

            var allocated = baseMinor.Sum();
            // Each fraction is below 1, so remaining is smaller than the number of eligible lines
            // and the loop below stays inside order.
            var remaining = decimal.ToInt32(totalMinor - allocated);

            // The largest fractions receive the leftover units first; ties go to the lower index,
            // so the result is repeatable.
            var order = eligibleIndexes
                .OrderByDescending(i => fractions[i])
                .ThenBy(i => i)
                .ToArray();

            for (var i = 0; i < remaining; i++)
            {
                baseMinor[order[i]] += decimal.One;
            }

            foreach (var i in eligibleIndexes)
            {
                recalculatedDiscounts[i] = baseMinor[i] / scaling;
                // DISAMT is stored per unit because Method2 multiplies it by ITMQTY again;
                // eligible lines have ITMQTY above zero, so this never divides by zero.
                dt[i].DISAMT = recalculatedDiscounts[i] / dt[i].ITMQTY;
            }

            return recalculatedDiscounts;
        }


        /// <summary>
        /// Returns null for movements outside the listed set. Otherwise it returns the trimmed
        /// REMARK, or a fixed Arabic reason for movements 4, 20, 32 and 34.
        /// </summary>
        public static string GetActualCreditDebitReason(TrHD hd)
        {
            // A null header throws rather than returning null, so null remains reserved for "not a
            // credit or debit movement".
            if (hd == null) throw new ArgumentNullException(nameof(hd));

            var isCreditDebit = hd.MOVMNT == 4 ||
                                hd.MOVMNT == 20 ||
                                hd.MOVMNT == 32 ||
                                hd.MOVMNT == 34 ||
                                hd.MOVMNT == 41;

            if (!isCreditDebit)
                return null;

            // A non-blank remark always wins over the defaults, and it is returned trimmed.
            var reason = hd.REMARK?.Trim();
            if (string.IsNullOrWhiteSpace(reason))
            {
                switch (hd.MOVMNT)
                {
                    case 4:
                    case 20:
                        reason = "إرجاع بناءً على طلب العميل";
                        break;
                    case 32:
                        reason = "إلغاء اشتراك";
                        break;
                    case 34:
                        reason = "إلغاء تذكرة خدمة";
                        break;
                    // Movement 41 has no default reason, so it reaches this branch and throws
                    // unless REMARK is filled in.
                    default:
                        throw new InvalidOperationException($"يجب تحديد سبب الإشعار للحركة رقم {hd.MOVMNT}.");
                }
            }

            return reason;
        }
    }
}
