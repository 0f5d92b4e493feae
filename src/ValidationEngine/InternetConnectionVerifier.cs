/*
 * Treats the internet as reachable when a GET to the configured check address succeeds within ten
 * seconds.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace WindowsSelfHealingTool.ValidationEngine
{
    public class InternetConnectionVerifier : ISystemStateVerifier
    {
        async public Task<bool> Verify(CancellationToken cancellationToken)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                try
                {
                    // Timeouts, cancellation, a missing or invalid address, and network errors are
                    // all caught below and reported as false rather than thrown.
                    using (var response = await client.GetAsync(ConfigurationManager.AppSettings["ConnectionCheckUrl"], cancellationToken))
                    {
                        return response.IsSuccessStatusCode;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
