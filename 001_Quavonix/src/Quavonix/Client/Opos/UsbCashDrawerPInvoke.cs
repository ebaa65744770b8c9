/*
 * Declares the MSPOS_USB native functions used to get a cash drawer handle, query its status, open
 * the drawer and release the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Quavonix.Client.Opos
{
    public static class UsbCashDrawerPInvoke
    {
        /// <summary>
        /// SetLastError lets callers read the native error code with Marshal.GetLastWin32Error
        /// after each call.
        /// </summary>
        [DllImport("MSPOS_USB.dll", SetLastError = true)]
        public static extern IntPtr GetDrawerHandle(byte drawer_number);

        [DllImport("MSPOS_USB.dll", SetLastError = true)]
        public static extern int GetDrawerStatus(IntPtr device_handle);

        [DllImport("MSPOS_USB.dll", SetLastError = true)]
        public static extern int OpenDrawer(IntPtr device_handle);

        [DllImport("MSPOS_USB.dll", SetLastError = true)]
        public static extern int ReleaseDrawerHandle(IntPtr device_handle);
    }
}
