using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace TALNENOR.Models.Diagnostics
{
    /// <summary>
    /// HTTP handler of the service clients: passes each request on and writes every call that
    /// fails (method, url, status and body) to the error output.
    /// </summary>
    public class HttpDiagnosticsHandler : DelegatingHandler
    {
        public HttpDiagnosticsHandler() : base(new HttpClientHandler())
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                // The body is buffered by reading it, so the caller can still read it afterwards.
                var body = response.Content == null ? "" : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.Error.WriteLine($"[http] {request.Method} {request.RequestUri} -> {(int)response.StatusCode} {response.ReasonPhrase}: {body}");
            }
            return response;
        }
    }
}
