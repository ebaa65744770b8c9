/*
 * Checks the drawer's Open against printers written into a private registry. Most cases register a
 * printer, and sometimes a Standard TCP/IP port for it, then let Open connect to a loopback
 * listener and assert that the first byte sent is 0x07. The other cases check that Open does not
 * throw when the port can't be reached, and that Initialize refuses a second call.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Quavonix.Client.Opos;
using Xunit;

namespace Quavonix.Client.Opos.Tests
{
    public class StarPrinterWithCashDrawerTests
    {
        /// <summary>
        /// Both paths end in a backslash so that a printer or port name can be appended to form its
        /// own subkey.
        /// </summary>
        private const string PrintersKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers\";
        private const string PortsKey = @"System\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\";

        static StarPrinterWithCashDrawerTests()
        {
            // Mono keeps the registry in files; this points it at a fresh folder before its first use.
            var folder = Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder);
        }

        private static string AddPrinter(string port)
        {
            // The GUID keeps each printer apart, since all tests of the class share one registry
            // folder.
            var name = "Receipt " + Guid.NewGuid();
            using (var key = Registry.LocalMachine.CreateSubKey(PrintersKey + name))
            {
                key.SetValue("Name", name);
                key.SetValue("Port", port);
            }
            return name;
        }

        private static void AddTcpPort(string port, string hostName, string ipAddress)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(PortsKey + port))
            {
                key.SetValue("HostName", hostName);
                key.SetValue("IPAddress", ipAddress);
            }
        }

        private static int OpenAndReadFirstByte(Func<int, string> printerOnPort)
        {
            // Port 0 lets the system pick a free port, and the callback reads it back from
            // LocalEndpoint to build the address.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var accepted = listener.AcceptTcpClientAsync();
                var drawer = new StarPrinterWithCashDrawer();
                drawer.Initialize(printerOnPort(((IPEndPoint)listener.LocalEndpoint).Port));
                drawer.Open();
                // Waits at most 5 s for the connection, so a drawer that never connects fails the
                // test instead of hanging it. ReadByte returns -1 if the connection closes without
                // data.
                Assert.True(accepted.Wait(5000));
                using (var client = accepted.Result)
                    return client.GetStream().ReadByte();
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void Open_SendsBelToThePrintersTcpIpPort()
        {
            var bel = OpenAndReadFirstByte(port =>
            {
                const string portName = "IP_127.0.0.1";
                // Here HostName carries host and port and IPAddress stays empty, while the next
                // test's monitor-key case does the reverse.
                AddTcpPort(portName, "127.0.0.1:" + port, string.Empty);
                return AddPrinter(portName);
            });

            Assert.Equal(0x07, bel);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Open_FindsTheAddressInIPAddressOrInThePortName(bool monitorKey)
        {
            var bel = OpenAndReadFirstByte(port =>
            {
                // Without a monitor key, the printer's port name is the address itself.
                if (!monitorKey)
                    return AddPrinter("127.0.0.1:" + port);
                const string portName = "IP_127.0.0.2";
                AddTcpPort(portName, string.Empty, "127.0.0.1:" + port);
                return AddPrinter(portName);
            });

            Assert.Equal(0x07, bel);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Open_ReturnsQuietly_WhenThePortCannotBeOpened(bool knownPrinter)
        {
            // An unknown printer resolves to a usbprn: port; a known one here names a closed port.
            var drawer = new StarPrinterWithCashDrawer();
            drawer.Initialize(knownPrinter ? AddPrinter("127.0.0.1:1") : "No such printer");

            // Passes as long as Open does not throw; nothing else is checked.
            drawer.Open();
        }

        [Fact]
        public void Initialize_Throws_WhenCalledTwice()
        {
            var drawer = new StarPrinterWithCashDrawer();
            drawer.Initialize("No such printer");

            Assert.Throws<InvalidOperationException>(() => drawer.Initialize("No such printer"));
        }
    }
}
