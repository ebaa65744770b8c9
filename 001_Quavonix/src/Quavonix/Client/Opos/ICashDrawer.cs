/*
 * Contract for a cash drawer that is named at initialization and opened on demand.
 */
namespace Quavonix.Client.Opos
{
    public interface ICashDrawer
    {
        void Initialize(string deviceName);
        void Open();
        string DeviceName { get; }        
    }
}
