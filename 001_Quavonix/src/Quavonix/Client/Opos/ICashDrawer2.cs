/*
 * Extends the cash drawer contract with initialization from a device description.
 */
namespace Quavonix.Client.Opos
{
    public interface ICashDrawer2 : ICashDrawer
    {
        void Initialize2(Quavonix.DeviceCentral.Common.CashDrawerDescription cashDrawerDescription);
    }
}
