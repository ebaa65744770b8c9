/*
 * Contract for printing PDF bytes, optionally to a named printer.
 */
namespace Quavonix.Client.Opos
{
    public interface IPdfPrinter
    {
        bool Print(byte[] pdf, string printerName = null);
    }
}
