using System;
using System.Configuration;
using System.Net;

namespace WindowsSelfHealingTool.Tests
{
    /// <summary>
    /// Answers the configured connection check address on this machine while it is not disposed.
    /// </summary>
    internal sealed class ConnectionCheckListener : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public ConnectionCheckListener()
        {
            listener.Prefixes.Add(new Uri(ConfigurationManager.AppSettings["ConnectionCheckUrl"]).GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            Answer();
        }

        public void Dispose()
        {
            listener.Close();
        }

        async private void Answer()
        {
            try
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    // No kept-alive connection may outlive this listener and fail a later check.
                    context.Response.KeepAlive = false;
                    context.Response.StatusCode = 204;
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
