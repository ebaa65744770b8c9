/*
 * Contract for printing an image, optionally to a named printer.
 */
using System.Drawing;

namespace Quavonix.Client.Opos
{
    public interface IImagePrinter
    {
        bool Print(Image image, string printerName = null);
    }
}
