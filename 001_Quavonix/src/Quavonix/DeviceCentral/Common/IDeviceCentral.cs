using System.ServiceModel;

namespace Quavonix.DeviceCentral.Common
{
    /// <summary>
    /// The Device Central service's WCF contract.
    /// </summary>
    [ServiceContract]
    public interface IDeviceCentral
    {
        /// <summary>
        /// Makes the service read its configuration again.
        /// </summary>
        [OperationContract]
        bool ReloadConfig(string securityKey);
    }
}
