using System.ServiceModel;
using ManageMySoftwareAPI.CrossProcessCommunication;
using VAIOCare.Utilities.KeyUtilities;

namespace ManageMySoftwareBL
{
    /// <summary>
    /// Implement the IManageMySoftwareCallBack interface for the callback class.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class ManageMySoftwareBLCallBack : IManageMySoftwareCallBack
    {
        #region Variables
        private SoftwareManager _currentInstance;
        private string checkItem;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="instance">instance of software manager</param>
        public ManageMySoftwareBLCallBack(SoftwareManager instance)
        {
            _currentInstance = instance;
        }

        /// <summary>
        /// Call finished Callback
        /// </summary>
        /// <param name="progress">installed the part sucessfully or not.</param>
        public void OnFinishCallBack(bool progress)
        {
            _currentInstance.OnFinished(progress);
        }
    }
}
