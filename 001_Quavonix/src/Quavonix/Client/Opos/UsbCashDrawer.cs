/*
 * Opens a USB cash drawer through the MSPOS_USB native library, getting a handle on each Open call
 * and releasing it at the end. Initialize2 must supply the description before Open, because
 * OpenDevice reads its UsbDeviceId. Failures are only written to Trace.
 */
using System;
using System.Diagnostics;

namespace Quavonix.Client.Opos
{
    public class UsbCashDrawer : ICashDrawer2
    {
        private IntPtr _drawerHandle;

        public string DeviceName { get; private set; }

        private Quavonix.DeviceCentral.Common.CashDrawerDescription CashDrawerDescription { get; set; }

        public void Initialize(string deviceName)
        {
            DeviceName = deviceName;
            _drawerHandle = IntPtr.Zero;
        }

        public void Initialize2(Quavonix.DeviceCentral.Common.CashDrawerDescription cashDrawerDescription)
        {
            CashDrawerDescription = cashDrawerDescription;
        }

        private void OpenDevice()
        {
            // In the default unchecked context the cast keeps only the low eight bits, so an id of
            // 256 selects drawer 0.
            _drawerHandle = UsbCashDrawerPInvoke.GetDrawerHandle((byte)this.CashDrawerDescription.UsbDeviceId);
        }

        private void CloseDevice()
        {
            if (IntPtr.Zero == _drawerHandle)
                return;

            UsbCashDrawerPInvoke.ReleaseDrawerHandle(_drawerHandle);
            _drawerHandle = IntPtr.Zero;
        }

        public void Open()
        {
            OpenDevice();
            if (IntPtr.Zero != _drawerHandle)
            {
                int ret = UsbCashDrawerPInvoke.GetDrawerStatus(_drawerHandle);
                // Only status 1 leads to OpenDrawer, status 2 skips it without tracing, and any
                // other status is traced.
                if (1 == ret)
                {
                    ret = UsbCashDrawerPInvoke.OpenDrawer(_drawerHandle);
                    if (0 >= ret)
                    {
                        Trace.WriteLine("UsbCashDrawer.OpenDrawer - Can not find cash drawer");
                    }
                }
                else
                {
                    if (2 != ret)
                    {
                        Trace.WriteLine("UsbCashDrawer.GetDrawerStatus - Can not find cash drawer");
                    }
                }
            }
            else
            {
                Trace.WriteLine("UsbCashDrawer.GetDrawerHandle - Can not find cash drawer");
            }

            // This runs on every path, and CloseDevice skips the native call when the handle is
            // zero.
            CloseDevice();
        }
    }
}
