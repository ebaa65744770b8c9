/*
 * Opens a cash drawer attached to a Windows printer by sending that printer a one-character
 * control string. Initialize finds the printer through WMI and turns its port into a connection
 * string: "TCP:" plus the address for network ports, the raw port name for LPT or COM, or
 * "usbprn:" plus the printer name otherwise. Open then writes through a Win32 file handle for LPT
 * ports or through a StarIO port for all others. Connection and write failures return quietly, so
 * callers never learn that the drawer stayed shut.
 */
using System;
using System.Management;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using StarMicronics.StarIO;

namespace Quavonix.Client.Opos
{
    public class StarPrinterWithCashDrawer : ICashDrawer
    {
        /// <summary>
        /// Holds a StarIO port only while PrintToPrinter runs, and is released and nulled when that
        /// method returns normally.
        /// </summary>
        private IPort _sPort;
        private StarPrinterStatus _sPrinterStatus;
        /// <summary>
        /// Initialize sets this once, and it is never empty afterwards, so it also serves as the
        /// already-initialized flag.
        /// </summary>
        private string _portName;

        [DllImport("Kernel32.dll")]
        private static extern IntPtr CreateFileA([MarshalAs(UnmanagedType.LPStr)] string lpFileName,
                                                  uint dwDesiredAccess,
                                                  uint dwShareMode,
                                                  IntPtr lpSecurityAttributes,
                                                  uint dwCreationDisposition,
                                                  uint dwFlagsAndAttributes,
                                                  IntPtr hTemplateFile);

        /// <summary>
        /// Open reads _portName, so it fails on null unless this method has been called first.
        /// </summary>
        public void Initialize(string printerName)
        {
            if (!string.IsNullOrWhiteSpace(_portName))
            {
                throw new InvalidOperationException("Already initialiazed.");
            }

            DeviceName = printerName;
            _portName = getPrinterPort(DeviceName);
        }

        public void Open()
        {
            // COM ports, TCP strings and usbprn strings all take the StarIO path.
            if (_portName.Contains("LPT"))
                PrintToLPTPrinter("\x07");
            else
                PrintToPrinter("\x07");
        }

        public string DeviceName { get; private set; }

        /// <summary>
        /// Names are matched exactly and case-sensitively. A printer that is not found, or whose
        /// port is neither a four-part dotted name nor LPT or COM, falls back to the usbprn form.
        /// </summary>
        private string getPrinterPort(string printerName)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_Printer"))
            using (ManagementObjectCollection printers = searcher.Get())
            {
                foreach (ManagementObject printer in printers)
                {
                    string name = printer["Name"].ToString();
                    if (printerName.Equals(name))
                    {
                        string port = printer["PortName"].ToString();
                        // Identify a TCP/IP printer
                        if (port.Split('.').Length == 4)
                        {
                            // The Standard TCP/IP Port monitor keeps the real address under the
                            // port's registry key. HostName is read first and IPAddress is the
                            // fallback, and if the key is missing the port name itself is parsed.
                            string ipAddress = null;
                            // Get the IP address of the printer
                            using (var regMonitor = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\" + port, RegistryKeyPermissionCheck.Default,
                                                      System.Security.AccessControl.RegistryRights.QueryValues))
                            {
                                if (regMonitor != null)
                                {
                                    ipAddress = (string)regMonitor.GetValue("HostName", string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
                                    if (string.IsNullOrWhiteSpace(ipAddress))
                                        ipAddress = (string)regMonitor.GetValue("IPAddress", string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
                                    port = ipAddress;
                                }
                            }

                            // The whole match is kept, so an address followed by ":9100" keeps its
                            // port, while a bare address gives just "TCP:" and the address.
                            return string.Format("TCP:{0}", ExtractIPandPortRegex.Match(port).Value);
                        }
                        // Identify a LPT or COM printer
                        if (port.Contains("LPT") || port.Contains("COM"))
                            return port;
                    }
                }
            }
            return string.Format("usbprn:{0}", printerName);
        }

        /// <summary>
        /// Captures a four-part dotted address with an optional colon and a port of up to five
        /// digits, and does not check the ranges of those digits.
        /// </summary>
        private static Regex ExtractIPandPortRegex = new Regex(@"(?<IP>(?:(?:[0-9]{1,3}\.){3})(?:[0-9]{1,3}))+(?::)?(?<Port>[0-9]{1,5})?");

        private void PrintToPrinter(string prnData)
        {
            // Releases a port that is still set because an earlier call ended with an exception
            // other than PortException.
            if (_sPort != null)
            {
                Factory.I.ReleasePort(_sPort);
            }

            bool printerOnline;
            try
            {
                // A PortException while opening or querying the port, or an offline printer, ends
                // the call with the port released and nothing sent.
                _sPort = Factory.I.GetPort(_portName, string.Empty, 10000);
                printerOnline = _sPort.GetOnlineStatus();
            }
            catch (PortException)
            {
                if (_sPort != null)
                {
                    Factory.I.ReleasePort(_sPort);
                }

                _sPort = null;
                return;
            }

            if (!printerOnline)
            {
                Factory.I.ReleasePort(_sPort);
                _sPort = null;
                return;
            }

            byte[] commands = Encoding.UTF8.GetBytes(prnData);
            uint total = 0;
            while (commands.Length > total)
            {
                var lastTotal = total;
                try
                {
                    // WritePort can accept fewer bytes than it is offered, so the offset and
                    // remaining count move forward by the amount it reports.
                    total += _sPort.WritePort(commands, total, (uint)commands.Length - total);
                }
                catch (PortException)
                {
                    Factory.I.ReleasePort(_sPort);
                    _sPort = null;
                    return;
                }

                // Without this check, a write that reports zero bytes would loop forever.
                if (lastTotal == total)
                {
                    Factory.I.ReleasePort(_sPort);
                    _sPort = null;
                    return;
                }
            }
            Factory.I.ReleasePort(_sPort);
            _sPort = null;
        }

        private void PrintToLPTPrinter(string prnData)
        {
            var printer = CreateFileA(_portName, 3u,
                                3u, IntPtr.Zero,
                                3u, 0, IntPtr.Zero);
            // CreateFileA returns INVALID_HANDLE_VALUE (-1) when the port cannot be opened.
            if (printer != new IntPtr(-1))
            {
                // The handle from CreateFileA is wrapped as read/write, and disposing the stream
                // releases it, even when a write fails.
                using (FileStream fileStream = new FileStream(printer, FileAccess.ReadWrite, true, 1024, false))
                {
                    Encoder enc = Encoding.UTF8.GetEncoder();
                    char[] arChar = prnData.ToCharArray();
                    // The buffer is fixed at ten bytes. The encoded data must fit or
                    // Encoder.GetBytes throws, and all ten bytes are written, so any unused tail
                    // is sent as zeros.
                    byte[] arBytes = new byte[10];
                    enc.GetBytes(arChar, 0, arChar.Length, arBytes, 0, true);
                    fileStream.Write(arBytes, 0, arBytes.Length);
                    fileStream.Flush();
                }
            }
        }
    }
}
