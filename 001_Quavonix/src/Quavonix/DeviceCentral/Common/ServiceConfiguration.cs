using System.Collections.Generic;

namespace Quavonix.DeviceCentral.Common
{
    /// <summary>
    /// The Device Central service's settings, stored as XML.
    /// </summary>
    public class ServiceConfiguration
    {
        public string SecurityKey { get; set; }

        /// <summary>
        /// 0: devices connected to this computer; 1: also devices in the network.
        /// </summary>
        public int Mode { get; set; }

        public int ExternalHttpsPort { get; set; }

        /// <summary>
        /// The original drawers and the copies made of them.
        /// </summary>
        public List<CashDrawerDescription> CashDrawerDescription { get; set; } = new List<CashDrawerDescription>();
    }
}
