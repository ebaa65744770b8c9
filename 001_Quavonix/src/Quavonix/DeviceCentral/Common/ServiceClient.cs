using System;
using System.ServiceModel;

namespace Quavonix.DeviceCentral.Common
{
    /// <summary>
    /// A WCF client of the service contract T at an https address.
    /// </summary>
    public class ServiceClient<T>
    {
        private readonly string _uri;

        public ServiceClient(string uri)
        {
            _uri = uri;
        }

        /// <summary>
        /// Runs one call on a new channel and closes it.
        /// </summary>
        public TResult ExecFunction<TResult>(Func<T, TResult> function)
        {
            var factory = new ChannelFactory<T>(new BasicHttpsBinding(), new EndpointAddress(_uri));
            var channel = (IClientChannel)factory.CreateChannel();
            try
            {
                var result = function((T)channel);
                channel.Close();
                factory.Close();
                return result;
            }
            catch
            {
                channel.Abort();
                factory.Abort();
                throw;
            }
        }
    }
}
