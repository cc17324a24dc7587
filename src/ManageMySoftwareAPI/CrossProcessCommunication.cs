using System.ServiceModel;

namespace ManageMySoftwareAPI.CrossProcessCommunication
{
    /// <summary>
    /// The privileged service that installs, uninstalls and restores software for the front end.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IManageMySoftwareCallBack))]
    public interface ISoftwareServiceContract
    {
        [OperationContract]
        bool InstallSoftwareItem(SoftwareItem softwareItem, bool bRestoreClicked);

        [OperationContract]
        bool LaunchProgram(string strUninstaller, string strUninsallParameter, string path, bool bWait, SoftwareItem softwareItem, bool bIsRestore);

        [OperationContract]
        bool RestoreSoftwareItem(SoftwareItem softwareItem);
    }

    /// <summary>
    /// The call back from the service when an operation has finished.
    /// </summary>
    public interface IManageMySoftwareCallBack
    {
        [OperationContract(IsOneWay = true)]
        void OnFinishCallBack(bool progress);
    }

    /// <summary>
    /// The notices of completed operations, sent to the process that shows the software list.
    /// </summary>
    [ServiceContract]
    public interface ISoftwareManagerCompleteContract
    {
        [OperationContract(IsOneWay = true)]
        void NotifyCompletedStatus(bool bSuccess);

        [OperationContract(IsOneWay = true)]
        void RefeshUpdateBtn();
    }
}
