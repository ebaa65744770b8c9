using System;
using System.Management;

namespace Quavonix.DeviceCenterAdminTool
{
    public static class Global
    {
        /// <summary>
        /// The service's name, also the caption of the tool's message boxes.
        /// </summary>
        public const string AppName = "DeviceCentral";

        public static readonly TimeSpan ServiceRunStopTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The address of the service's WCF endpoint.
        /// </summary>
        public static string GetServiceUrl(int port, string host)
        {
            return $"https://{host}:{port}/DeviceCentral/";
        }

        /// <summary>
        /// The address of the service's REST endpoint.
        /// </summary>
        public static string GetClientRestServiceUrl(int port, string host)
        {
            return $"https://{host}:{port}/DeviceCentral/Rest/";
        }

        public static void PrintTestPage(string printerName)
        {
            using (var searcher = new ManagementObjectSearcher("Select * from Win32_Printer"))
            {
                foreach (ManagementObject printer in searcher.Get())
                {
                    if (printerName.Equals(printer["Name"].ToString()))
                    {
                        printer.InvokeMethod("PrintTestPage", null);
                    }
                }
            }
        }
    }
}
