using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZATCA.Zalverix.API;
using ZATCA.Zalverix.Entity;
using ZATCA.Zalverix.Entity.API;

namespace ZATCA.Zalverix.DBL
{
    /// <summary>
    /// Client of the ZATCA Fatoora API v2. The environment is cCookies.ZatcaAPI at each call, its base
    /// URL the host program's appSettings key ZatcaAPI0 (developer portal), ZatcaAPI1 (simulation) or
    /// ZatcaAPI2 (core). Callers block on .Wait()/.Result, so every await uses ConfigureAwait(false).
    /// </summary>
    public static class WebAPI
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>Validation result of the last invoice call; null when its answer carried none.</summary>
        public static validationModel Msg { get; private set; }

        /// <summary>Validation result of the last clearance call; null when its answer carried none.</summary>
        public static validationModel ValidationResult { get; private set; }

        /// <summary>Asks for a compliance CSID with the CSR (base64 of its PEM) and the portal's OTP; the
        /// answer goes to cCookies.CCSID, an empty one when none came.</summary>
        public static async Task CCSIDAsync(string csr, string otp)
        {
            var req = Request("/compliance", new { csr }, false);
            req.Headers.Add("OTP", otp);
            var answer = await Send(req).ConfigureAwait(false);
            cCookies.CCSID = Parse<ResponseObject>(answer.Body) ?? new ResponseObject();
        }

        /// <summary>Compliance check of an invoice with the compliance CSID; true on PASS or WARNING.</summary>
        public static async Task<bool> CheckAsync(Invoice inv)
        {
            var answer = await PostInvoice("/compliance/invoices", inv, null).ConfigureAwait(false);
            return Msg != null && (answer.Status == HttpStatusCode.OK || answer.Status == HttpStatusCode.Accepted);
        }

        public static Task ReportAsync(Invoice inv)
        {
            return ReportAsync2(inv);
        }

        /// <summary>Reports a simplified invoice; null when no validation result came back.</summary>
        public static async Task<InvoiceResultModel2.Root> ReportAsync2(Invoice inv)
        {
            var answer = await PostInvoice("/invoices/reporting/single", inv, "0").ConfigureAwait(false);
            return Msg == null ? null : Parse<InvoiceResultModel2.Root>(answer.Body);
        }

        /// <summary>Clears a standard invoice; null when no validation result came back.</summary>
        public static async Task<ClearedInvoiceResultModel> ClearanceAsync2(Invoice inv)
        {
            ValidationResult = null;
            var answer = await PostInvoice("/invoices/clearance/single", inv, "1").ConfigureAwait(false);
            ValidationResult = Msg;
            var result = Msg == null ? null : Parse<ClearedInvoiceResultModel>(answer.Body);
            if (result?.validationResults != null && result.validationResults.infoMessages == null)
                result.validationResults.infoMessages = new List<infoMessages>();
            return result;
        }

        /// <summary>True when the selected environment gives any HTTP answer.</summary>
        public static async Task<bool> CanReachZatcaAsync()
        {
            var answer = await Send(new HttpRequestMessage(HttpMethod.Get, BaseUrl)).ConfigureAwait(false);
            return answer.Status != null;
        }

        private static string BaseUrl
        {
            get
            {
                string key = "ZatcaAPI" + cCookies.ZatcaAPI;
                return ConfigurationManager.AppSettings[key]
                       ?? throw new ConfigurationErrorsException("appSettings has no " + key + " (ZATCA base URL).");
            }
        }

        private static async Task<(HttpStatusCode? Status, string Body)> PostInvoice(string path, Invoice inv, string clearanceStatus)
        {
            Msg = null;
            var req = Request(path, new { invoiceHash = inv.invoiceHash, uuid = inv.uuid, invoice = inv.invoice }, true);
            if (clearanceStatus != null) req.Headers.Add("Clearance-Status", clearanceStatus);
            var answer = await Send(req).ConfigureAwait(false);
            var m = Parse<validationModel>(answer.Body);
            var v = m?.validationResults;
            if (v != null)
            {
                v.infoMessages = v.infoMessages ?? new List<MessageModel>();
                v.warningMessages = v.warningMessages ?? new List<MessageModel>();
                v.errorMessages = v.errorMessages ?? new List<MessageModel>();
                Msg = m;
            }
            return answer;
        }

        private static HttpRequestMessage Request(string path, object body, bool auth)
        {
            var req = new HttpRequestMessage(HttpMethod.Post, BaseUrl.TrimEnd('/') + path)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            req.Headers.Accept.ParseAdd("application/json");
            req.Headers.Add("Accept-Version", "V2");
            req.Headers.Add("Accept-Language", "en");
            var csid = cCookies.CCSID;
            if (auth && csid != null)
                req.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(csid.binarySecurityToken + ":" + csid.secret)));
            return req;
        }

        private static async Task<(HttpStatusCode? Status, string Body)> Send(HttpRequestMessage req)
        {
            try
            {
                using (req)
                using (var res = await Http.SendAsync(req).ConfigureAwait(false))
                    return (res.StatusCode, await res.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                return (null, null);
            }
        }

        private static T Parse<T>(string body) where T : class
        {
            if (string.IsNullOrWhiteSpace(body)) return null;
            try { return JsonConvert.DeserializeObject<T>(body); }
            catch (JsonException) { return null; }
        }
    }
}
