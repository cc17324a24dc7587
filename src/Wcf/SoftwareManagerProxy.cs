using System;
using ManageMySoftwareAPI;
using ManageMySoftwareAPI.CrossProcessCommunication;
using System.ServiceModel;
using VAIOCareToolkit.WcfHelper;
using System.Threading;

namespace ManageMySoftwareBL.Wcf
{
    /// <summary>
    /// ManageMySoftware WCF Proxy
    /// </summary>
    public class SoftwareManagerProxy : DuplexClientBase<ISoftwareServiceContract>, ISoftwareServiceContract
    {
        #region Constructor

        /// <summary>
        /// Constructor, set proxy service binding properties.
        /// </summary>
        /// <param name="callbackInstance">Instance of subscriber</param>
        public SoftwareManagerProxy(InstanceContext callbackInstance)
            : base(callbackInstance, new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue }, AbstractWcfHost<SoftwareManager, ISoftwareServiceContract>.EndpointAddress())
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///  Implements service contract method, calls service contract method to install software.
        /// </summary>
        /// <param name="softwareItem">ManageMySoftware software item object</param>
        /// <param name="bRestoreClicked">Is the function fired from the Restore button?</param>
        /// <returns>True if execution was successful, False if exception</returns>
        public bool InstallSoftwareItem(SoftwareItem softwareItem, bool bRestoreClicked)
        {
            bool bReturn = false;
            try
            {
                bReturn = Channel.InstallSoftwareItem(softwareItem, bRestoreClicked);
            }
            catch
            {
                bReturn = false;
            }

            return bReturn;
        }

        /// <summary>
        /// Implements service contract method, calls service contract method to launch a program.
        /// </summary>
        /// <param name="strUninstaller">Uninstaller name or Folder path information</param>
        /// <param name="strUninsallParameter">Uninstaller parameter</param>
        /// <param name="path">installer path</param>
        /// <param name="bWait">is installation independent of ManageMySoftware process</param>
        /// <param name="softwareItem">Software item object of ManageMySoftware</param>
        /// <param name="bIsRestore">is this a Restore app process</param>
        /// <returns>True if execution was successful, False if exception</returns>
        public bool LaunchProgram(string strUninstaller, string strUninsallParameter, string path, bool bWait, SoftwareItem softwareItem, bool bIsRestore)
        {
            bool bReturn = false;
            try
            {
                bReturn = Channel.LaunchProgram(strUninstaller, strUninsallParameter, path, bWait, softwareItem, bIsRestore);
            }
            catch
            {
                bReturn = false;
            }

            return bReturn;
        }

        /// <summary>
        /// Implements service contract method, calls service contract method to restore software.
        /// </summary>
        /// <param name="softwareItem">ManageMySoftware software item object</param>
        /// <returns>True if execution was successful, False if exception</returns>
        public bool RestoreSoftwareItem(SoftwareItem softwareItem)
        {
            bool bReturn = false;
            try
            {
                bReturn = Channel.RestoreSoftwareItem(softwareItem);
            }
            catch
            {
                bReturn = false;
            }

            return bReturn;
        }

        /// <summary>
        /// Create and return wcf client's instance 
        /// </summary>
        /// <param name="instance">Proxy service's instance</param>
        /// <param name="callbackInstance">Publisher's instance</param>
        /// <returns>true if connection with the server is created, false otherwise</returns>
        public static bool WaitForVCAdminEvent(ref SoftwareManagerProxy instance, InstanceContext callbackInstance)
        {
            bool bRes = false;
            int i = 0;
            instance = new SoftwareManagerProxy(callbackInstance);
            for (; i < 50; i++)
            {                
                try
                {
                    instance.Open();
                }
                catch
                {
                    instance.Abort();
                    instance = new SoftwareManagerProxy(callbackInstance);
                    Thread.Sleep(500); 
                    continue;
                }                
                break;
            }
            if (i != 50)
                bRes = true;

            return bRes;
        }

        #endregion
    }
}
