// Stand-in for the StarMicronics StarIO SDK, which no registry serves. Only the members that the
// library calls: "TCP:host[:port]" opens a TCP connection (port 9100 when none is given); any other
// port name has no device here and throws PortException.
using System;
using System.IO;
using System.Net.Sockets;

namespace StarMicronics.StarIO
{
    public class PortException : Exception
    {
        public PortException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Only the type of a field here.
    /// </summary>
    public class StarPrinterStatus
    {
    }

    public interface IPort
    {
        bool GetOnlineStatus();

        /// <returns>The number of bytes written.</returns>
        uint WritePort(byte[] writeBuffer, uint offset, uint size);
    }

    public class Factory
    {
        public static readonly Factory I = new Factory();

        public IPort GetPort(string portName, string portSettings, int timeoutMillis)
        {
            var parts = portName.Split(':');
            if (parts.Length < 2 || parts.Length > 3 || parts[0] != "TCP")
                throw new PortException("No device on port " + portName);

            var client = new TcpClient { SendTimeout = timeoutMillis };
            try
            {
                var port = parts.Length == 3 && parts[2].Length > 0 ? int.Parse(parts[2]) : 9100;
                if (!client.ConnectAsync(parts[1], port).Wait(timeoutMillis))
                    throw new TimeoutException("No answer from " + portName);
            }
            catch (Exception ex)
            {
                client.Close();
                throw new PortException(ex.Message, ex);
            }
            return new TcpPort(client);
        }

        /// <summary>
        /// Closes the port's connection; releasing it again does nothing.
        /// </summary>
        public void ReleasePort(IPort port)
        {
            ((TcpPort)port).Client.Close();
        }

        private class TcpPort : IPort
        {
            public TcpPort(TcpClient client)
            {
                Client = client;
            }

            public TcpClient Client { get; }

            public bool GetOnlineStatus()
            {
                return Client.Connected;
            }

            public uint WritePort(byte[] writeBuffer, uint offset, uint size)
            {
                try
                {
                    Client.GetStream().Write(writeBuffer, (int)offset, (int)size);
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is ObjectDisposedException)
                {
                    throw new PortException(ex.Message, ex);
                }
                return size;
            }
        }
    }
}
