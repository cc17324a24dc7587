/*
 * Delivers install-completion and refresh-button notifications, using one service contract on both
 * sides of a named pipe. When AppCore.HostProcess is VCHostProcess.SoftwareInstller,
 * NotifyCompleteStatus has no proxy and passes each call to the SoftwareManager taken from the
 * application service. In any other process it forwards the call through a NotificationProxy to
 * the address NotificationDataHost supplies. The proxy is rebuilt whenever its channel is closing,
 * closed or faulted, and it swallows call failures, so a notification that cannot be delivered is
 * dropped without an error.
 */
using System;
using System.Windows;
using ManageMySoftwareAPI.CrossProcessCommunication;
using ManageMySoftwareAPI;
using System.ServiceModel;
using System.ComponentModel.Composition;
using VAIOCareToolkit.App;
using VAIOCareToolkit.WcfHelper;

namespace ManageMySoftwareBL.VCWcf
{

    #region Server-side Implementation

    /// <summary>
    /// NotifyCompleteStatus class. 
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    [Export(typeof(ISoftwareManagerCompleteContract))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NotifyCompleteStatus : ISoftwareManagerCompleteContract
    {
        /// <summary>
        /// Null only in the SoftwareInstller host; both notify methods use this to choose between
        /// handling the call locally and forwarding it.
        /// </summary>
        private NotificationProxy _proxy = null;
        public OperationContext Context;
        SoftwareManager _softwareManager;

        public NotifyCompleteStatus()
        {
            if (AppCore.HostProcess != VCHostProcess.SoftwareInstller)
            {
                _proxy = new NotificationProxy();
            }
        }

        /// <summary>
        /// Refeshes the update BTN.
        /// </summary>
        public void RefeshUpdateBtn()
        {
            if (_proxy == null)
            {
                _softwareManager = AppCore.ApplicationService.GetInstanceOf<SoftwareManager>();
                _softwareManager.RefeshUpdateBtn();
                return;
            }
            else
            {
                // A WCF channel that is closing, closed or faulted cannot carry further calls, so
                // it is aborted and replaced before use.
                if (ProxyIsBroken())
                {
                    _proxy.Abort();
                    _proxy = new NotificationProxy();
                }
                _proxy.RefeshUpdateBtn();
            }
        }

        /// <summary>
        /// Notifies the completed status.
        /// </summary>
        /// <param name="bSuccess">if set to <c>true</c> [b success].</param>
        public void NotifyCompletedStatus(bool bSuccess)
        {
            if (_proxy == null)
            {
                _softwareManager = AppCore.ApplicationService.GetInstanceOf<SoftwareManager>();
                _softwareManager.OnFinished(bSuccess);
                return;
            }
            if (ProxyIsBroken())
            {
                _proxy.Abort();
                _proxy = new NotificationProxy();
            }
            _proxy.NotifyCompletedStatus(bSuccess);                
        }

        /// <summary>
        /// Proxies the is broken.
        /// </summary>
        /// <returns></returns>
        private bool ProxyIsBroken()
        {
            return (_proxy.State == CommunicationState.Closed ||
                        _proxy.State == CommunicationState.Closing ||
                        _proxy.State == CommunicationState.Faulted);
        }
        
    }

    /// <summary>
    /// NotificationDataHost class.
    /// </summary>
    public class NotificationDataHost : AbstractWcfHost<NotifyCompleteStatus, ISoftwareManagerCompleteContract>
    {
    }

    #endregion

    #region Client Proxy

    /// <summary>
    /// NotificationProxy class.
    /// </summary>
    public class NotificationProxy : System.ServiceModel.ClientBase<ISoftwareManagerCompleteContract>, ISoftwareManagerCompleteContract
    {
        /// <summary>
        /// Infinite send and receive timeouts make a call wait as long as the other end takes; the
        /// address comes from NotificationDataHost, so client and host use the same pipe.
        /// </summary>
        public NotificationProxy()
            : base(new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
                NotificationDataHost.EndpointAddress())
        {
        }

        #region ISoftwareManagerContract Members

        /// <summary>
        /// Notifies the completed status.
        /// </summary>
        /// <param name="bSuccess">if set to <c>true</c> [b success].</param>
        public void NotifyCompletedStatus(bool bSuccess)
        {
            try
            {
                // Any communication failure is swallowed, so the caller never learns whether the
                // notification arrived.
                Channel.NotifyCompletedStatus(bSuccess);
            }
            catch
            {
            }
        }


        /// <summary>
        /// Refreshes the update button.
        /// </summary>
        public void RefeshUpdateBtn()
        {
            try
            {
                Channel.RefeshUpdateBtn();
            }
            catch
            {
            }
        }

        #endregion
    }

    #endregion 
}
