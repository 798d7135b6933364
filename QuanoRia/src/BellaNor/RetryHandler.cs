/*
 * Sends the same request again until it gets a response below 500 or has tried MaxTries times. On
 * the last try, a 5xx response or an exception goes back to the caller.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BellaNor
{
    /// <summary>
    /// Sends a request again when it throws or answers 5xx, up to three tries in all.
    /// </summary>
    public class RetryHandler : DelegatingHandler
    {
        const int MaxTries = 3;

        public RetryHandler(HttpMessageHandler innerHandler) : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The loop ends only by return or by an exception the filter lets through: any
            // exception on the third try, or any exception once cancellation is requested.
            for (int tries = 1; ; tries++)
            {
                try
                {
                    var response = await base.SendAsync(request, cancellationToken);
                    // A 5xx on an earlier try is disposed, and the request goes again at once with
                    // no delay.
                    if ((int)response.StatusCode < 500 || tries == MaxTries)
                        return response;
                    response.Dispose();
                }
                catch (Exception) when (tries < MaxTries && !cancellationToken.IsCancellationRequested)
                {
                }
            }
        }
    }
}
