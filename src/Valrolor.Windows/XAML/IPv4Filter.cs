using System.Net;
using System.Net.Sockets;

namespace Valrolor.Windows.XAML
{
    /// <summary>
    /// Tells whether a text is an IPv4 address in dotted-quad form, such as 192.168.0.1.
    /// </summary>
    public class IPv4Filter
    {
        public static bool IsIPv4Address(string text)
        {
            return text != null &&
                   text.Trim().Split('.').Length == 4 &&
                   IPAddress.TryParse(text.Trim(), out IPAddress address) &&
                   address.AddressFamily == AddressFamily.InterNetwork;
        }
    }
}
