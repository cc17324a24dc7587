// Stand-in for the host program's WCF helper: a service of the module hosted on a named pipe.
using System;
using System.ServiceModel;

namespace VAIOCareToolkit.WcfHelper
{
    public abstract class AbstractWcfHost<TService, TContract> : ServiceHost
    {
        protected AbstractWcfHost()
            : base(typeof(TService))
        {
            AddServiceEndpoint(typeof(TContract), new NetNamedPipeBinding(), EndpointAddress().Uri);
        }

        /// <summary>
        /// The service's endpoint on this machine.
        /// </summary>
        public static EndpointAddress EndpointAddress()
        {
            return new EndpointAddress("net.pipe://localhost/" + typeof(TService).FullName);
        }
    }
}
