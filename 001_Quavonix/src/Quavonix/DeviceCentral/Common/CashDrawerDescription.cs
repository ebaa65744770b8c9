namespace Quavonix.DeviceCentral.Common
{
    /// <summary>
    /// One cash drawer of the service's configuration: an original, or a copy that the user
    /// names and sets up.
    /// </summary>
    public class CashDrawerDescription
    {
        public string Name { get; set; }

        public bool IsCopy { get; set; }

        public bool IsPreConfigured { get; set; }

        public bool IsConfigured { get; set; }

        /// <summary>
        /// The type name of the window that edits this drawer's settings, or empty when it has none.
        /// </summary>
        public string ConfigEditor2 { get; set; }

        public string PrinterName { get; set; }

        public int UsbDeviceId { get; set; }

        public CashDrawerDescription Clone()
        {
            return (CashDrawerDescription)MemberwiseClone();
        }
    }
}
