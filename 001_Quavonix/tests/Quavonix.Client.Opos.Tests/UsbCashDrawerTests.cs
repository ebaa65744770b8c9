/*
 * Runs UsbCashDrawer against drawer files in a temp folder named by MSPOS_USB_DRAWERS, one file
 * per UsbDeviceId holding "open" or "closed". Each test uses its own id, so the tests can share
 * the folder. They check either the file or what Open traced.
 */
using System;
using System.Diagnostics;
using System.IO;
using Quavonix.Client.Opos;
using Quavonix.DeviceCentral.Common;
using Xunit;

namespace Quavonix.Client.Opos.Tests
{
    public class UsbCashDrawerTests
    {
        private static readonly string Drawers = Path.Combine(Path.GetTempPath(), "drawers-" + Guid.NewGuid());

        static UsbCashDrawerTests()
        {
            Directory.CreateDirectory(Drawers);
            // It is set in the static constructor so that it is in place before any drawer is
            // created.
            Environment.SetEnvironmentVariable("MSPOS_USB_DRAWERS", Drawers);
        }

        /// <returns>What the drawer traced.</returns>
        private static string Open(int usbDeviceId)
        {
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            // Trace.Listeners is process-wide, so the finally removes this listener and later
            // tests do not write into this test's output.
            Trace.Listeners.Add(listener);
            try
            {
                var drawer = new UsbCashDrawer();
                drawer.Initialize("MS USB Cash Drawer");
                drawer.Initialize2(new CashDrawerDescription { UsbDeviceId = usbDeviceId });
                drawer.Open();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            return trace.ToString();
        }

        [Fact]
        public void Open_OpensAClosedDrawer()
        {
            File.WriteAllText(Path.Combine(Drawers, "1"), "closed");

            Open(1);

            Assert.Equal("open", File.ReadAllText(Path.Combine(Drawers, "1")));
        }

        [Fact]
        public void Open_LeavesAnOpenDrawerWithoutATrace()
        {
            File.WriteAllText(Path.Combine(Drawers, "2"), "open");

            Assert.Equal(string.Empty, Open(2));
            Assert.Equal("open", File.ReadAllText(Path.Combine(Drawers, "2")));
        }

        [Fact]
        public void Open_TracesAMissingDrawer()
        {
            // No file named 3 is ever written, so the drawer finds nothing.
            Assert.Contains("UsbCashDrawer.GetDrawerHandle - Can not find cash drawer", Open(3));
        }
    }
}
