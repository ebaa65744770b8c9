using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using Quavonix.DeviceCentral.Common;

namespace Quavonix.DeviceCenterAdminTool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceConfiguration.xml");

        private static readonly XmlSerializer ConfigSerializer = new XmlSerializer(typeof(ServiceConfiguration));

        public static ServiceConfiguration ServiceConfiguration { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            using (var stream = File.OpenRead(ConfigPath))
            {
                ServiceConfiguration = (ServiceConfiguration)ConfigSerializer.Deserialize(stream);
            }

            base.OnStartup(e);
        }

        /// <summary>
        /// Writes the configuration back to ServiceConfiguration.xml.
        /// </summary>
        public static void UpdateConfig()
        {
            using (var stream = File.Create(ConfigPath))
            {
                ConfigSerializer.Serialize(stream, ServiceConfiguration);
            }
        }

        /// <summary>
        /// The installed printers, read off the UI thread. A printer whose default paper is under
        /// 100 mm wide is a receipt printer.
        /// </summary>
        public static Task<List<PrinterDescription>> GetPrinters()
        {
            return Task.Run(() => PrinterSettings.InstalledPrinters.Cast<string>().Select(name => new PrinterDescription
            {
                Name = name,
                // The paper's width is in hundredths of an inch.
                IsSmall = new PrinterSettings { PrinterName = name }.DefaultPageSettings.PaperSize.Width * 0.254 < 100
            }).ToList());
        }

        /// <summary>
        /// Sets the account that the service runs under.
        /// </summary>
        /// <returns>The return value of Win32_Service.Change: 0 when accepted.</returns>
        public static uint SetCredentials(string userName, string password)
        {
            using (var service = new ManagementObject($"Win32_Service.Name='{Global.AppName}'"))
            {
                var parameters = service.GetMethodParameters("Change");
                parameters["StartName"] = userName;
                parameters["StartPassword"] = password;
                var result = service.InvokeMethod("Change", parameters, null);
                return (uint)result["ReturnValue"];
            }
        }
    }
}
