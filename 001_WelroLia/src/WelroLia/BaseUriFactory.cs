using System.Net;
using System.Net.Sockets;

namespace WelroLia
{
    public static class BaseUriFactory
    {
        /// <summary>
        /// Scanning starts at the bottom of the dynamic port range, 49152.
        /// </summary>
        private static int basePort = 49152;

        /// <summary>
        /// Static initialisation runs once, on first use of the class, and both scans ports and
        /// writes the registry at that point.
        /// </summary>
        private static string uri = GetUri();

        public static string BaseUri
		{
			get
			{
				return uri;
			}
		}

		private static string GetUri()
		{
			var ip = IPAddress.Parse("127.0.0.1");
			var port = GetPort(ip);
			DorlabexRegistry.SetBaseUri($"http://{ip}:{port}");
			return $"http://{ip}:{port}";
		}

        private static int GetPort(IPAddress ipAddress)
        {

            var port = basePort;

            do
            {
             // The port is free only at the moment of the probe; another process can take it
             // before the server binds.
             if (OpenPort(ipAddress, port))
             {
                 return port;
             }
             port++;
            } while (port <= IPEndPoint.MaxPort);

            // Returned only when every port from 49152 to 65535 failed to open.
            return -1;
        }

        private static bool OpenPort(IPAddress ipAddress, int port)
        {
            try
            {
                var tcpListener = new TcpListener(ipAddress, port);
                tcpListener.Start();
                tcpListener.Stop();
                return true;
            }
            catch
            {
                return false;
            }
        }


    }
}
