using System.Diagnostics;

namespace Quavonix.DeviceCenterAdminTool
{
    public static class Firewall
    {
        /// <summary>
        /// Allows inbound TCP connections to the port, replacing an earlier rule for it.
        /// </summary>
        public static void OpenPort(int port)
        {
            var rule = $"name=\"{Global.AppName} {port}\"";
            Netsh($"advfirewall firewall delete rule {rule}");
            Netsh($"advfirewall firewall add rule {rule} dir=in action=allow protocol=TCP localport={port}");
        }

        private static void Netsh(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("netsh", arguments) { CreateNoWindow = true, UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }
    }
}
