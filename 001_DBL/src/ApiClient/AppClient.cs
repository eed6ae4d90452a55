using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ApiClient
{
    /// <summary>
    /// Client of the program's own web service. Every request carries the app id in the header
    /// "AppID" and the secret key in the header "APIKey"; routes are relative to URI.
    /// </summary>
    public class AppClient
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        private readonly string appId;
        private readonly string secretKey;

        /// <summary>Base address of the service, with or without the closing "/".</summary>
        public string URI { get; set; } = "";

        public AppClient(string appId, string secretKey)
        {
            this.appId = appId ?? "";
            this.secretKey = secretKey ?? "";
        }

        /// <summary>The answer, or null when the service cannot be reached.</summary>
        public Task<HttpResponseMessage> Get(string route)
        {
            return Send(HttpMethod.Get, route, null);
        }

        /// <summary>Posts the body as JSON; the answer, or null when the service cannot be reached.</summary>
        public Task<HttpResponseMessage> Post(string route, object body)
        {
            return Send(HttpMethod.Post, route, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string route, HttpContent content)
        {
            try
            {
                var req = new HttpRequestMessage(method, new Uri((URI ?? "").TrimEnd('/') + "/" + (route ?? "").TrimStart('/'))) { Content = content };
                req.Headers.Add("AppID", appId);
                req.Headers.Add("APIKey", secretKey);
                return await Http.SendAsync(req).ConfigureAwait(false);
            }
            catch (HttpRequestException) { return null; }
            catch (TaskCanceledException) { return null; }
            catch (UriFormatException) { return null; }
            catch (InvalidOperationException) { return null; }
        }
    }
}
