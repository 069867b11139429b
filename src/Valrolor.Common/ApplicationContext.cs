/*
 * Holds process-wide flags and a settable synchronization context, and answers two environment
 * queries: whether the machine's DNS domain name ends with a fixed suffix (ignoring case), and the
 * host's resolved name.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;

namespace Valrolor.Common
{
    public static class ApplicationContext
    {
        public static bool IsApplicationClosed { get; set; }

        public static SynchronizationContext? SynchronizationContext { get; set; }

        public static bool IsUserInValrolorDomain()
        {
            IPGlobalProperties iPGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            return iPGlobalProperties.DomainName.EndsWith("corp.example", System.StringComparison.OrdinalIgnoreCase);
        }

        public static string GetHostName()
        {
            string hostName = Dns.GetHostName();
            try
            {
                return Dns.GetHostEntry(hostName).HostName;
            }
            catch
            {
                // If resolving the host entry throws, the short host name is returned instead, or
                // "localhost" when that is empty.
                return string.IsNullOrEmpty(hostName) ? "localhost" : hostName;
            }
        }
    }
}
