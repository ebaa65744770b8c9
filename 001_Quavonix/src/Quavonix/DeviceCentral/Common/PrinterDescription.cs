namespace Quavonix.DeviceCentral.Common
{
    public class PrinterDescription
    {
        public string Name { get; set; }

        /// <summary>
        /// A receipt printer, as opposed to an A4 printer.
        /// </summary>
        public bool IsSmall { get; set; }
    }
}
