// Stand-in for TouchSocket written for this project: addresses and the connection-level types.
namespace TouchSocket.Sockets
{
    public class IPHost
    {
        /// <summary>
        /// Every local address at this port (for listening).
        /// </summary>
        public IPHost(int port)
        {
            Host = "";
            Port = port;
        }

        /// <summary>
        /// "host:port", e.g. "127.0.0.1:7789".
        /// </summary>
        public IPHost(string hostAndPort)
        {
            int colon = hostAndPort.LastIndexOf(':');
            if (colon <= 0)
            {
                throw new FormatException($"'{hostAndPort}' is not host:port");
            }
            Host = hostAndPort.Substring(0, colon).Trim().Trim('[', ']');
            Port = int.Parse(hostAndPort.Substring(colon + 1));
        }

        public string Host { get; }

        public int Port { get; }
    }

    public interface ITcpClientBase
    {
        string ID { get; }

        void Close();
    }

    public class DisconnectEventArgs : Core.TouchSocketEventArgs
    {
    }
}
