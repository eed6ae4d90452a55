/*
 * Loads the active ZATCA API and the certificate stored for one machine number. It publishes them
 * in static properties here and in the library's cCookies, and returns the certificate as an
 * X509Certificate2. It returns null when ZATCA is switched off in AppSetting, no API is active, or
 * no non-empty certificate is stored. AppPath must be assigned before the call, because it is
 * copied into cCookies at that moment. EInvoice.Create and ZatcaSetting read ZCertificate,
 * CompInfo and VATOBJ after this call.
 */
using System;
using System.Security.Cryptography.X509Certificates;

using DAL.ZATCA;
using Entity.Zatca;
using Entity.Accounting;
using Entity;

using ZATCA.Zalverix.Entity.Shared;
using DAL;
using ZATCA.Zalverix.Entity;
using ZATCA.Zalverix.Entity.API;

namespace DBL.ZATCA
{
    public static class Cookies
    {
        // AppPath
        public static string AppPath { get; set; }

        // ZATCA
        public static Entity.Zatca.ZatcaAPI zatcaAPI { get; set; }

        /// <summary>
        /// Assigned only when a non-empty certificate is found, so a later call that finds none
        /// leaves the earlier value in place.
        /// </summary>
        public static Entity.Zatca.ZatcaCert ZCertificate { get; set; }

        // COMPANY INFO
        public static Entity.ComponyInfo CompInfo { get; set; }

        // VAT INFO
        public static Entity.VAT VATOBJ { get; set; }

        public static System.Security.Cryptography.X509Certificates.X509Certificate2 Load_Zatca_Setting(string MCNO)
        {
            X509Certificate2 c=null;
            if (AppSetting.ZATCA)
            {
                DAL.ZATCA.ZatcaAPI apiDAL = new DAL.ZATCA.ZatcaAPI();
                // Reassigned on every call while ZATCA is enabled, and can become null here.
                zatcaAPI = apiDAL.getActiveAPI();
                if (zatcaAPI != null)
                {
                    global::ZATCA.Zalverix.cCookies.ZatcaAPI = zatcaAPI.API_ID;
                    global::ZATCA.Zalverix.cCookies.UnLookChilkat();
                    global::ZATCA.Zalverix.cCookies.AppPath = AppPath;
                    global::ZATCA.Zalverix.cCookies.ISystem = 'F';

                    DAL.ZATCA.ZatcaCert certDAL = new DAL.ZATCA.ZatcaCert();
                    Entity.Zatca.ZatcaCert _cert = certDAL.LoadCerificate(MCNO, zatcaAPI.API_ID);
                    if (_cert != null && _cert.CERTIFICATE!="")
                    {
                        ZCertificate = _cert;
                        DBL.ZATCA.Cookies.CompInfo = CompInfo;
                        DBL.ZATCA.Cookies.VATOBJ = VAT.VATOBJ;
                        // CCSID is replaced only when a secret is stored; otherwise cCookies keeps
                        // whatever credentials it already held.
                        if (_cert != null && _cert.SECRET != "")
                        {
                            global::ZATCA.Zalverix.cCookies.CCSID = new global::ZATCA.Zalverix.Entity.ResponseObject();
                            global::ZATCA.Zalverix.cCookies.CCSID.secret = ZCertificate.SECRET;
                            global::ZATCA.Zalverix.cCookies.CCSID.binarySecurityToken = ZCertificate.CERTIFICATE;
                        }
                        // The certificate is stored as Base64 (of the DER, or of the DER's Base64
                        // text as ZATCA issues it). Text that is not Base64 throws FormatException
                        // here. Mono cannot Import into a certificate, so it is built from the DER.
                        byte[] bc = Convert.FromBase64String(_cert.CERTIFICATE); c = new X509Certificate2(bc[0] == 0x30 ? bc : Convert.FromBase64String(System.Text.Encoding.ASCII.GetString(bc)));
                    }

                }
            }
            return c;
        }
    }
}
