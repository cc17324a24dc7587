/*
 * Installs, reinstalls and uninstalls software items for a software management front end, and
 * reports each result to the shell, a toast or a restart prompt. WCF and MEF expose it as one
 * shared service object. LaunchProgram runs an uninstaller under the shared SoftwareUpdateLock and
 * judges success by whether the item's version can still be found. SendUninstallResult then
 * updates the software database and notifies the user, and in a restore it can call
 * InstallSoftwareItem to reinstall the item. InstallSoftwareItem takes the same lock, selects the
 * matching module in an AppsDriversRecovery list, starts the install and blocks on _finishEvent.
 * The library callbacks signal that event and share _bSucceed, _bRestore and _installsoftwareItem
 * with InstallNofityFunction, which records the outcome and can offer a restart or shutdown dialog
 * on the UI dispatcher.
 */
using System.Collections.Generic;
using System.Threading;
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using ManageMySoftwareAPI;
using VAIOREAD;
using ManageMySoftwareAPI.CrossProcessCommunication;
using System.Timers;
using System.IO.Compression;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.WindowsAPICodePack.Dialogs;
using VAIOCare.Utilities.VCUtilities;
using VAIOCareToolkit.APIs;
using VAIOCareToolkit.App;
using VAIOCareToolkit.KnownPath;
using VAIOCareToolkit.Localization;
using VAIOCareToolkit.Logger;
using VAIOCareToolkit.StateManager;
using VAIOCareToolkit.SystemState;
using VAIOCareToolkit.HighPrivilegeCommonFunc;
using WMIC;
using VAIOCareToolkit;
using VAIOCareToolkit.PubSub;

namespace ManageMySoftwareBL.Wcf
{
    /// <summary>
    /// With a single instance context, one object serves every call, so fields such as _bSucceed,
    /// _bRestore and _installsoftwareItem are shared across calls. Reentrant concurrency lets a
    /// call come back in while this instance is making an outgoing call, for example to
    /// _iSoftwareManagerCompleteContract. The Shared MEF creation policy below likewise yields one
    /// exported instance.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Reentrant,
        IncludeExceptionDetailInFaults = true)]
	/// <summary>
	/// SoftwareManager - This class is an example of how to create a backend implementation of the 
	/// interface ISoftwareService (the cross process communication interface with the front 
	/// end).
	/// </summary>    
	[Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
	public class SoftwareManager : ISoftwareServiceContract
    {
        private const string PROGRESS = "Progress";
        /// <summary>
        /// Name of the registry value read by the constructor; its content picks the recovery
        /// library's log level through VCIEnableLog.
        /// </summary>
        private const string LOGGING_LEVEL = "LoggingLevel";
        /// <summary>
        /// These four strings are the only values VCIEnableLog maps. The match is exact and
        /// case-sensitive, so "debug" or any other text leaves library logging unchanged.
        /// </summary>
        private const string LOGGING_DEBUG = "Debug";
        private const string LOGGING_WARNING = "Warning";
        private const string LOGGING_INFO = "Info";
        private const string LOGGING_ERROR = "Error";
        /// <summary>
        /// Outcome of the current install as seen by the library callbacks. InstallSoftwareItem
        /// resets it to false, and OnInstallFinished, OnSetupFailed, OnRecoveryMediaRequired and
        /// OnAppDriverListReady write it just before they pass it to InstallNofityFunction.
        /// </summary>
        private bool _bSucceed = false;
        /// <summary>
        /// True when the current install is a restore (reinstall). InstallNofityFunction uses it to
        /// choose UpdateAfterRestore over UpdateAfterInstall, to pick the message keys, and to
        /// decide whether to refresh the update button.
        /// </summary>
        private bool _bRestore = false;
        /// <summary>
        /// Item that the install callbacks report on. The library events only carry library
        /// arguments, so the item reaches InstallNofityFunction through this field, set at the
        /// start of InstallSoftwareItem.
        /// </summary>
        private SoftwareItem _installsoftwareItem;
        /// <summary>
        /// Set by LaunchProgram to the item being uninstalled.
        /// </summary>
        private SoftwareItem _uninstallsoftwareItem;
        private SoftwareItem _restoresoftwareItem;
        /// <summary>
        /// Holds the restart/shutdown dialog while ShowTaskDialog has it open, so that both button
        /// handlers can close it. It is reset to null once Show returns.
        /// </summary>
        private TaskDialog _restartShutDownTaskDialog = null;
        /// <summary>
        /// Chosen by PopUpDialog before the dialog is shown and read by RestartNowButton_Click to
        /// decide between restart and shutdown.
        /// </summary>
        private RestartShutDown _restartShutDownOperation;
        private TaskDialog _testTaskDialog = null;

        #region Global Variable
        // defines the interface to the software manager
        [Import(typeof(ISoftwareManagerCompleteContract), AllowRecomposition = true, AllowDefault = true)]
        public ISoftwareManagerCompleteContract _iSoftwareManagerCompleteContract;

        // defines an instance to the logger
        [Import]
        private ILogger _logger;

        // defines an instance to the localization service
        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Passed into each Utilities instance that creates or deletes the scheduled task.
        /// GetInstance resolves it from the application service when the import has not been filled
        /// yet.
        /// </summary>
        [Import]
        public IHighPrivilegeCommonFunc _highCommonFunc;

        /// <summary>
        /// The default instance reads versions in LaunchProgram. Scheduler calls replace this field
        /// with new Utilities(_highCommonFunc), so after the first such call later version reads
        /// also use the instance that holds the high-privilege helper.
        /// </summary>
        private Utilities _utilites = new Utilities();
        /// <summary>
        /// Reads and writes SoftwareInformation records keyed by release ID. Every database update
        /// after an install, restore or uninstall goes through it.
        /// </summary>
        private SoftwareInformationFactory softwareInformationFactory = new SoftwareInformationFactory();
        /// <summary>
        /// Created anew by each InstallSoftwareItem call and set to null after a successful list
        /// request. The event handlers and the subscribe/unsubscribe helpers all act on whatever
        /// instance this field holds.
        /// </summary>
        private VAIOREAD.AppsDriversRecovery appsDriversRecovery;
        /// <summary>
        /// Created just before Install is started. InstallSoftwareItem blocks on it until a
        /// callback calls Set. As an AutoResetEvent, one Set releases one waiting thread and then
        /// resets.
        /// </summary>
        private AutoResetEvent _finishEvent;

        /// <summary>
        /// Copy of the continue-to-install registry value that ClearRegistry takes before deleting
        /// it. When it is non-empty, InstallNofityFunction reports with a toast and dialog even if
        /// the shell process is running.
        /// </summary>
        private string _strConinueInstall = string.Empty;
        /// <summary>
        /// Copy of the restart-or-shutdown registry value that ClearRegistry takes before deleting
        /// it.
        /// </summary>
        private string _strRebootShutdown = string.Empty;
        /// <summary>
        /// Resolved when the object is created and may be null, so the reporting and tray-icon
        /// paths check it before each use.
        /// </summary>
        private INotification _notification = AppCore.ApplicationService.GetInstanceOf<INotification>();
        #endregion Global Variable

        #region Constructor
        /// <summary>
        /// Resolves services, applies the registry log level and makes sure a logger exists. Every
        /// exception is swallowed, so construction itself never throws.
        /// </summary>
        public SoftwareManager()
        {
            try
            {
                // this must be called first
                GetInstance();

                // An absent or empty value skips VCIEnableLog and leaves the library's logging as
                // it was.
                string strLoggingLevel = VCCommonFunc.GetRegistryValue(LOGGING_LEVEL);
                if (!String.IsNullOrEmpty(strLoggingLevel))
                {
                    VCIEnableLog(strLoggingLevel);
                }

                // MEF fills [Import] fields only after the constructor returns, so _logger is
                // normally still null here. The application service supplies an instance for use
                // until then.
                if (_logger == null)
                {
                    _logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion Constructor

        #region UserDefinedMethod
        /// <summary>
        /// UninstallSoftwareItem
        /// </summary>
        /// <param name="strUninstaller"></param>
        /// <param name="strUnisallParameter"></param>
        /// <param name="path"></param>
        /// <param name="bWait"></param>
        /// <param name="softwareItem"></param>
        /// <returns></returns>
        public bool LaunchProgram(string strUninstaller, string strUnisallParameter, string path, bool bWait, SoftwareItem softwareItem,bool bIsRestore)
        {
            // Returns true only when, after the uninstaller has run, the item's version can be
            // found neither at its version-check path nor in the registry. A refused lock or any
            // exception yields false, and every path reports through SendUninstallResult.
            bool bUninstall = false;
            // Records that this call took the lock, so that only a lock acquired here is released
            // below and in the catch.
            bool bLockRequested = false;
            try
            {
                _uninstallsoftwareItem = softwareItem;
                string tempFolderPath = string.Empty;
                bool bExistTemFile = false;
                // Marker inside the uninstall parameters. With a setup.exe uninstaller that exists
                // on disk, it makes the installer folder run from a temporary copy, and the marker
                // itself is stripped before launch.
                string sourceFile = "-runfromtemp";

                // If another operation already holds SoftwareUpdateLock, nothing runs. bUninstall
                // stays false, and the failure is reported at the SendUninstallResult call below.
                if (AppCore.StateManager.RequestLock(this, LockType.SoftwareUpdateLock))
                {
                    bLockRequested = true;

                    // notify tray icon that this module has started
                    AnimateSystemTrayIcons("14.01_TaskbarToolTip_7", SystemStateIcon.Working);
                    // request a lock SoftwareUpdateLock (to avoid repeated and simultaneously executed updates)
                    _logger.Log("LaunchProgram RequestLock success", Category.Info, Priority.High);

                    // A command containing "wmic" has its first five characters removed and goes
                    // to WMICExecutor, with no hidden form and no temp copy. For example, "wmic
                    // product where name='X' call uninstall" becomes "product where name='X' call
                    // uninstall".
                    if(strUninstaller.Contains("wmic"))
                    {
                        WMICExecutor executor = new WMICExecutor(strUninstaller.Remove(0, 5));
                        executor.Execute();
                    }
                    else
                    {
                        // All three must hold: the path contains setup.exe, the file exists and
                        // the parameters carry the marker. Otherwise the uninstaller runs in place
                        // with unchanged parameters.
                        if (strUninstaller.Contains("setup.exe") && File.Exists(strUninstaller) && strUnisallParameter.Contains(sourceFile))
                        {
                            _logger.Log("LaunchProgram " + strUninstaller, Category.Info, Priority.High);
                            // Cuts the path at the last "setup.exe" and drops the separator before
                            // it. "C:\Apps\X\setup.exe" gives index 10, and Substring(0, 9) yields
                            // the folder "C:\Apps\X".
                            int length = strUninstaller.LastIndexOf("setup.exe");
                            string copyFrom = strUninstaller.Substring(0, length - 1);
                            _logger.Log("LaunchProgram " + copyFrom, Category.Info, Priority.High);

                            // A fresh GUID folder under the known Temp path keeps each copy apart
                            // from earlier or concurrent ones. bExistTemFile is set before copying
                            // so that the finally block below deletes the copy once the program
                            // has been launched.
                            Guid guid = Guid.NewGuid();
                            KnownPathManager pathManager = AppCore.ApplicationService.GetInstanceOf<KnownPathManager>();
                            string temfoldpath = pathManager.GetKnownPath(KnownPathManager.PathEnum.Temp);
                            tempFolderPath = Path.Combine(temfoldpath, guid.ToString());
                            bExistTemFile = true;
                            _logger.Log("LaunchProgram CopyFilesToTemp " + tempFolderPath, Category.Info, Priority.High);

                            // On failure CopyFilesToTemp removes the partial copy itself and
                            // rethrows. The outer catch then reports a failed uninstall without
                            // launching anything.
                            CopyFilesToTemp(copyFrom, tempFolderPath);
                            _logger.Log("LaunchProgram CopyFilesToTemp finished", Category.Info, Priority.High);
                            // Points the launch at the copied setup.exe instead of the original,
                            // which stays untouched.
                            strUninstaller = Path.Combine(tempFolderPath, "setup.exe");

                            // Removes the first marker together with one following character,
                            // capped at the end of the string. "-runfromtemp /s" loses 13
                            // characters and becomes "/s", while "/s -runfromtemp" (index 3, 12
                            // left) loses 12 and becomes "/s ".
                            int num = strUnisallParameter.IndexOf(sourceFile);
                            strUnisallParameter = strUnisallParameter.Remove(num, Math.Min(sourceFile.Length + 1, strUnisallParameter.Length - num));
                            _logger.Log("LaunchProgram " + strUnisallParameter, Category.Info, Priority.High);
                        }

                        _logger.Log("LaunchProgram start", Category.Info, Priority.High);
                        // A hidden form is brought to the foreground before launching so that the
                        // uninstaller's windows can come to the front. The finally block closes it
                        // even when the launch throws.
                        Form hideForm = new Form();
                        try
                        {
                            PopUpHideDialog(hideForm);
                            // bWait is passed through unchanged, so whether this call returns
                            // before the uninstaller exits depends on VCCommonFunc.
                            VCCommonFunc.Instance.LaunchProgram(strUninstaller, strUnisallParameter, path, bWait);
                        }
                        finally
                        {
                            hideForm.Close();
                            // The temp copy is deleted after the launch call returns or throws.
                            // DeleteCopyFiles swallows its own errors, so cleanup cannot replace
                            // the launch outcome.
                            if(bExistTemFile)
                            {
                                _logger.Log("LaunchProgram  delete copied files", Category.Info, Priority.Medium);
                                DeleteCopyFiles(tempFolderPath);
                            }
                        }
                    }

                    // Success test: the version is read from VersionCheckPath after its
                    // environment variables are expanded. If nothing is found, the registry is
                    // searched by the item's release record, and only when both come back empty
                    // does the uninstall count as successful.
                    string strUninstall = _utilites.ReadVersion(_utilites.ReplacePathEnvironment(softwareItem.VersionCheckPath));
                    if (string.IsNullOrEmpty(strUninstall))
                    {
                        SoftwareInformation software = softwareInformationFactory.GetsoftwareByReleaseID(softwareItem.ReleaseId);  
                        strUninstall = _utilites.FindVersionByRegistry(software);
                    }
                    if (string.IsNullOrEmpty(strUninstall))
                    {
                        bUninstall = true;
                        _logger.Log("UninstallSoftwareItem uninstall success", Category.Info, Priority.Medium);
                    }                    
                }

                // The result is reported while the lock is still held. In a restore,
                // SendUninstallResult may release the lock and run InstallSoftwareItem, which
                // takes and releases it again; the IsLocked check below then finds it free and
                // skips a second release.
                SendUninstallResult(softwareItem, bUninstall, bIsRestore);

                // release the lock SoftwareUpdateLock
                if (bLockRequested &&
                AppCore.StateManager.IsLocked(LockType.SoftwareUpdateLock))
                {
                    // Released only when this call took the lock and it is still held.
                    _logger.Log("UninstallSoftwareItem release lock", Category.Info, Priority.Medium);
                    AppCore.StateManager.ReleaseLock(LockType.SoftwareUpdateLock);
                }
            }
            catch
            {
                // Any exception on the way, including from the launch, the version checks or the
                // reporting, ends up here. The lock is released before the failure report.
                _logger.Log("UninstallSoftwareItem exception", Category.Info, Priority.Medium);
                // release the lock SoftwareUpdateLock
                if (bLockRequested &&
                    AppCore.StateManager.IsLocked(LockType.SoftwareUpdateLock))
                {
                    _logger.Log("UninstallSoftwareItem release lock", Category.Info, Priority.Medium);
                    AppCore.StateManager.ReleaseLock(LockType.SoftwareUpdateLock);
                }
                // The failure path reports false to the shell or the toast, and also clears the
                // registry flags and the scheduled task.
                SendUninstallResult(softwareItem, false, bIsRestore);
            }
            finally
            {
                // Runs on every exit path, including a refused lock where no animation was
                // started, and sets the default tooltip and idle icon.
                RestoreSystemTrayIcons();
            }
            return bUninstall;
        }


        /// <summary>
        /// SendUninstallResult
        /// </summary>
        /// <param name="softwareItem"></param>
        /// <param name="bSuccess"></param>
        private void SendUninstallResult(SoftwareItem softwareItem, bool bSuccess,bool bIsRestore)
        {
            // On success it schedules cleanup when a restart or shutdown is needed, updates the
            // database, and then notifies the shell or shows a toast. In a restore it may continue
            // straight into a reinstall. On failure it clears the install flags and the scheduled
            // task before reporting.
            if (bSuccess)
            {
                // The scheduled task is created only for items that ask for a restart or shutdown
                // after uninstall; CreateClearRegistryForUninsntall chooses which of the two.
                if (softwareItem.UninstallRestart || softwareItem.UninstallShutdown)
                {
                    CreateClearRegistryForUninsntall(softwareItem);
                }

                // The database is updated before any notification, so the shell or the reinstall
                // reads the post-uninstall state.
                UpdateAfterUninstall(softwareItem);
                // When the shell process is running, the result goes only through the completion
                // contract. There is then no toast, no dialog and no automatic reinstall.
                if (VCCommonFunc.Instance.IsProcessRunning("VAIOShell"))
                {
                    _logger.Log("UninstallSoftwareItem result with PELVOVANShell on " + bSuccess.ToString(), Category.Info, Priority.Medium);
                    _iSoftwareManagerCompleteContract.NotifyCompletedStatus(bSuccess);
                }
                else
                {
                    if (_notification != null)
                    {
                        _logger.Log("UninstallSoftwareItem result without PELVOVANShell on" + bSuccess.ToString(), Category.Info, Priority.Medium);
                        // A restore whose uninstall needs a restart or shutdown stops here with a
                        // toast and the prompt, so the reinstall does not run now. Otherwise the
                        // reinstall starts at once.
                        if (bIsRestore)
                        {
                            if (softwareItem.UninstallRestart || softwareItem.UninstallShutdown)
                            {
                                string restoreNotificationLabel = string.Format(GetL10nResource("10.20_Text_5b"), softwareItem.Name);
                                _notification.NotifyUserAsync(false, restoreNotificationLabel
                                    , @"ViewManageMySoftware", NotificationType.UAC, ToastDuration.Long, "");
                                PopUpDialog(softwareItem, false);
                                return;
                            }

                            // release the lock SoftwareUpdateLock before installing the item again
                            if (AppCore.StateManager.IsLocked(LockType.SoftwareUpdateLock))
                            {
                                _logger.Log("UninstallSoftwareItem release lock", Category.Info, Priority.Medium);
                                AppCore.StateManager.ReleaseLock(LockType.SoftwareUpdateLock);
                            }
                            // Runs synchronously inside the caller's LaunchProgram call, which
                            // returns only after the reinstall and its reporting have finished.
                            InstallSoftwareItem(softwareItem, true);
                            return;
                        }

                        // Resource "10.20_Text_5b" is a format string whose {0} receives the item
                        // name; a missing key yields "[10.20_Text_5b]" with no name inserted.
                        string notificationLabelSoftwareUninstallSuccessfull = string.Format(GetL10nResource("10.20_Text_5b"), softwareItem.Name);
                        _notification.NotifyUserAsync(false, notificationLabelSoftwareUninstallSuccessfull
                            , @"ViewManageMySoftware", NotificationType.UAC, ToastDuration.Long, "");
                        if (softwareItem.UninstallRestart || softwareItem.UninstallShutdown)
                        {
                            PopUpDialog(softwareItem, false);
                        }
                    }
                }
            }
            else
            {
                // Failure clears the continue-to-install and restart flags, so a later install
                // does not act on them.
                ClearRegistry();

                // Deleting the scheduled task goes through a Utilities instance that holds the
                // high-privilege helper, and this field keeps that instance afterwards.
                _utilites = new Utilities(_highCommonFunc);
                _utilites.DeleteTaskscheduler();

                // As on success, a running shell receives only the completion status.
                if (VCCommonFunc.Instance.IsProcessRunning("VAIOShell"))
                {
                    _logger.Log("UninstallSoftwareItem uninstall 8888" + bSuccess.ToString(), Category.Info, Priority.Medium);
                    _iSoftwareManagerCompleteContract.NotifyCompletedStatus(bSuccess);
                }
                else
                {
                    string notificationLabel = string.Empty;
                    if (_notification != null)
                    {
                        // A failed restore uses message key 1c and returns. A plain uninstall
                        // failure falls through to key 1b below.
                        if (bIsRestore)
                        {
                            notificationLabel = string.Format(GetL10nResource("10.06_LinkedMessage_1c"), softwareItem.Name);
                            _notification.NotifyUserAsync(false, notificationLabel
                                , @"ViewManageMySoftware", NotificationType.UAC, ToastDuration.Long, "");
                            return;
                        }
                    }

                    if (_notification != null && !bIsRestore)
                    {
                        notificationLabel = string.Format(GetL10nResource("10.06_LinkedMessage_1b"), softwareItem.Name);
                        _notification.NotifyUserAsync(false, notificationLabel
                            , @"ViewManageMySoftware", NotificationType.UAC, ToastDuration.Long, "");
                    }
                }
            }
        }
 
        /// <summary>
        /// ClearRegistry for Install
        /// </summary>
        private void ClearRegistry()
        {
            // Both values are copied into fields before deletion, so InstallNofityFunction can
            // still tell whether continue-to-install was set when this install began. A value is
            // deleted only if it was non-empty.
            _strRebootShutdown = VCCommonFunc.GetRegistryValue(Constants.NEEDRESTARTORSHOTDOWN);
            _strConinueInstall = VCCommonFunc.GetRegistryValue(Constants.MMS_CONTINUETOINSTALL);

            if (!string.IsNullOrEmpty(_strRebootShutdown))
            {
                VCCommonFunc.DeleteRegistryValue(Constants.NEEDRESTARTORSHOTDOWN);
            }
            if (!string.IsNullOrEmpty(_strConinueInstall))
            {
                VCCommonFunc.DeleteRegistryValue(Constants.MMS_CONTINUETOINSTALL);
            }
        }

        /// <summary>
        /// Update database
        /// </summary>
        /// <param name="softItem"></param>
        private void UpdateAfterUninstall(SoftwareItem softItem)
        {
            // The record's Version is set to its post-install check value, and the record is then
            // handled in one of four ways: "Ato-Nose" releases are deleted, and the others are
            // updated according to whether they are recoverable and whether they are their own
            // original release.
            SoftwareInformation software = softwareInformationFactory.GetsoftwareByReleaseID(softItem.ReleaseId);
            software.Version = software.VersionCheckAfterInstallation;        

            // The original release's record is looked up even when the branch taken does not use
            // it.
            SoftwareInformation originalSoftware = softwareInformationFactory.GetsoftwareByReleaseID(softItem.OriginalReleaseId);

            // string.Equals here is ordinal and case-sensitive, so only the exact text "Ato-Nose"
            // deletes the record.
            if (string.Equals(software.ReleaseType, "Ato-Nose"))
            {
                _logger.Log("UpdateAfterUninstall ato-nose", Category.Info, Priority.Medium);
                softwareInformationFactory.DeleteSofteware(software);
            }
            else if (software.Recoverable)
            {
                _logger.Log("UpdateAfterUninstall recoverable", Category.Info, Priority.Medium);
                // Equal original and current release IDs mean the record is its own original, and
                // only its updated Version is written.
                if (string.Equals(software.OriginalReleaseID, software.ReleaseID))
                {
                    _logger.Log("UpdateAfterUninstall p1 items", Category.Info, Priority.Medium);
                    softwareInformationFactory.UpdateTable(software);
                }
                else
                {
                    _logger.Log("UpdateAfterUninstall two items", Category.Info, Priority.Medium);
                    // For a recoverable update of another release, UpdateFlag is set on the
                    // original record and cleared on the current one.
                    originalSoftware.UpdateFlag = true;
                    softwareInformationFactory.UpdateTable(originalSoftware);
                    software.UpdateFlag = false;
                    softwareInformationFactory.UpdateTable(software);
                }
            }
            else if (!software.Recoverable)
            {
                _logger.Log("UpdateAfterUninstall not recoverable", Category.Info, Priority.Medium);
                if (string.Equals(software.OriginalReleaseID, software.ReleaseID))
                {
                    _logger.Log("UpdateAfterUninstall p1 items", Category.Info, Priority.Medium);
                    // A non-recoverable item that is its own original is hidden from the manage
                    // list instead of being deleted.
                    software.HideForManageList = true;
                    softwareInformationFactory.UpdateTable(software);
                }
                else
                {
                    _logger.Log("UpdateAfterUninstall two items", Category.Info, Priority.Medium);
                    // For a non-recoverable update of another release, UpdateFlag is cleared on
                    // both records.
                    originalSoftware.UpdateFlag = false;
                    softwareInformationFactory.UpdateTable(originalSoftware);
                    software.UpdateFlag = false;
                    softwareInformationFactory.UpdateTable(software);
                }
            }
        }

        /// <summary>
        /// InstallSoftwareItem
        /// </summary>
        /// <param name="softwareItem"></param>
        /// <returns></returns>
        public bool InstallSoftwareItem(SoftwareItem softwareItem, bool bRestoreClicked)
        {
            // Returns true only when a module matching the item's label was found and the
            // library's install wait has ended, whatever _bSucceed then holds. The result itself
            // reaches the user through InstallNofityFunction, called either here or from the
            // library callbacks.
            bool bStarted = false;
            bool bLockRequested = false;
            try
            {
                // The callbacks and InstallNofityFunction read these three fields, so they are set
                // before anything that can report.
                _bRestore = bRestoreClicked;
                _bSucceed = false;
                _installsoftwareItem = softwareItem;

                // A refused lock reports failure at once (the final else below) and skips the tray
                // animation.
                if (AppCore.StateManager.RequestLock(this, LockType.SoftwareUpdateLock))
                {
                    bLockRequested = true;

                    // notify tray icon that this module has started
                    string strToolTip = bRestoreClicked ? "14.01_TaskbarToolTip_6" : "14.01_TaskbarToolTip_5";
                    AnimateSystemTrayIcons(strToolTip, SystemStateIcon.Working);

                    // request a lock SoftwareUpdateLock (to avoid repeated and simultaneously executed updates)
                    _logger.Log("InstallSoftwareItem RequestLock Succeed", Category.Info, Priority.Medium);

                    // Must run before any reporting: it copies the continue-to-install flag into
                    // _strConinueInstall, which InstallNofityFunction checks, and removes both
                    // registry values.
                    ClearRegistry();
                    appsDriversRecovery = new AppsDriversRecovery("ManageMySoftware");
                    if (appsDriversRecovery == null)
                    {
                        if (VCCommonFunc.Instance.IsProcessRunning("VAIOShell") && string.IsNullOrEmpty(_strConinueInstall))
                        {
                            _iSoftwareManagerCompleteContract.NotifyCompletedStatus(false);
                        }
                        else if (_notification != null)
                        {
                            string notificationLabel = string.Format(GetL10nResource("10.06_LinkedMessage_1d"), softwareItem.Name);
                            _notification.NotifyUserAsync(false, notificationLabel
                                , @"ViewManageMySoftware", NotificationType.UAC, ToastDuration.Long, "");
                        }
                    }

                    _logger.Log("InstallSoftwareItem111", Category.Info, Priority.Medium);

                    // The list is requested only when GetWin7RecoveryPartition returns 1; any
                    // other value reports failure.
                    if (VCCommonFunc.Instance.GetWin7RecoveryPartition() == 1)
                    {
                        _logger.Log("InstallSoftwareItem GetWin7RecoveryPartition", Category.Info, Priority.Medium);

                        // These handlers are attached before the list request so that
                        // media-required and mismatch events raised while the list is being built
                        // reach OnRecoveryMediaRequired and OnMismatch.
                        SubscribeToVCIEventsInitial();

                        GotAppDriverList enListRequestResult = appsDriversRecovery.GetAppDriverList();
                        switch (enListRequestResult)
                        {
                            // A pending request is retried once at once. A result that is still
                            // pending or in progress reports failure, and the code below skips the
                            // install because the result is not Succeeded.
                            case GotAppDriverList.GotAppDriverList_RequestPending:
                                enListRequestResult = appsDriversRecovery.GetAppDriverList();
                                if (enListRequestResult == GotAppDriverList.GotAppDriverList_RequestPending ||
                                    enListRequestResult == GotAppDriverList.GotAppDriverList_InProgress)
                                {
                                    InstallNofityFunction(softwareItem, false);
                                }
                                break;
                            case GotAppDriverList.GotAppDriverList_Succeeded:
                                // On success AppDriverFinalized detaches the media-required and
                                // mismatch handlers before the install begins.
                                AppDriverFinalized(ListStatus.ListStatus_Succeeded);
                                break;
                        }
                        
                        _logger.Log("InstallSoftwareItem GetAppDriverList", Category.Info, Priority.Medium);

                        if (enListRequestResult == GotAppDriverList.GotAppDriverList_Succeeded)
                        {
                            ModuleView module = null;
                            int index = 0;
                            // Applications are searched first and Drivers only when no application
                            // matches. The first item whose Name equals CustmerLabel wins, and
                            // index or x counts its position so the selected module can be written
                            // back to the same slot.
                            foreach (ModuleView item in appsDriversRecovery.Applications)
                            {
                                if (item.Name == softwareItem.CustmerLabel)
                                {
                                    module = item;
                                    break;
                                }
                                index++;
                            }
                            if (module != null)
                            {
                                module.IsSelected = true;
                                appsDriversRecovery.Applications[index] = module;
                            }
                            else
                            {
                                int x = 0;
                                foreach (ModuleView item in appsDriversRecovery.Drivers)
                                {
                                    if (item.Name == softwareItem.CustmerLabel)
                                    {
                                        module = item;
                                        break;
                                    }
                                    x++;
                                }
                                if (module != null)
                                {
                                    module.IsSelected = true;
                                    appsDriversRecovery.Drivers[x] = module;
                                }
                            }

                            // proceed to install if there's a match found
                            if (module != null)
                            {
                                // wait again
                                _finishEvent = new AutoResetEvent(false);

                                // install process
                                _logger.Log("InstallSoftwareItem Install", Category.Info, Priority.Medium);
                                // The install handlers are attached before Install starts so that
                                // a quick finish or failure event is not missed.
                                SubscribeToVCIEventsInstall();
                                appsDriversRecovery.Install(InstallFilter.PELVOVANUpdateAndHDDInstall);

                                // No timeout is given. Because the media-required handler was
                                // detached by AppDriverFinalized on the success path, the wait
                                // ends when OnInstallFinished or OnSetupFailed calls Set.
                                _finishEvent.WaitOne();
                                UnsubscribeFromVCIEventsInstall();

                                // clean up
                                UnsubscribeFromVCIEventsFinal();
                                // Set once the wait has ended, even if the callback reported a
                                // failure.
                                bStarted = true;
                            }
                            else
                            {
                                // No application or driver matches the label, so failure is
                                // reported and no install is started.
                                InstallNofityFunction(softwareItem, false);
                            }

                            // Library cleanup and dropping the instance happen only on the path
                            // where the list request succeeded.
                            VAIOREAD.Utility.Cleanup();
                            appsDriversRecovery = null;
                        }
                    }
                    else
                    {
                        InstallNofityFunction(softwareItem, false);
                    }
                }
                else
                {
                    InstallNofityFunction(softwareItem, false);
                }

                // Released only when this call took the lock and it is still held.
                if (bLockRequested &&
                AppCore.StateManager.IsLocked(LockType.SoftwareUpdateLock))
                {
                    _logger.Log("InstallSoftwareItem release lock", Category.Info, Priority.Medium);
                    AppCore.StateManager.ReleaseLock(LockType.SoftwareUpdateLock);
                }
            }
            catch
            {
                // Any exception reports failure and releases a lock taken here. If a callback has
                // already reported, the user gets a second report.
                _logger.Log("InstallSoftwareItem exception", Category.Info, Priority.Medium);
                InstallNofityFunction(softwareItem, false);
                if (bLockRequested &&
                AppCore.StateManager.IsLocked(LockType.SoftwareUpdateLock))
                {
                    AppCore.StateManager.ReleaseLock(LockType.SoftwareUpdateLock);
                }
            }
            finally
            {
                // The tray icon and tooltip are reset on every exit, whether the result was
                // success, failure or an exception.
                RestoreSystemTrayIcons();
            }
            return bStarted;
        }

        /// <summary>
        /// restore software item
        /// </summary>
        /// <param name="softwareItem"></param>
        /// <returns></returns>
        public bool RestoreSoftwareItem(SoftwareItem softwareItem)
        {
            bool bStarted = false;

            return bStarted;
        }

        /// <summary>
        /// get instance
        /// </summary>
        private void GetInstance()
        {
            // Each service is resolved from the application service only when still null, because
            // MEF imports are not yet filled while the constructor runs.
            if (_iSoftwareManagerCompleteContract == null)
            {
                _iSoftwareManagerCompleteContract = AppCore.ApplicationService.GetInstanceOf<ISoftwareManagerCompleteContract>();
            }

            // Get instance of the localization service
            if (_localizationService == null)
            {
                _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            }

            if (_highCommonFunc == null)
            {
                _highCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            }
        }

        /// <summary>
        /// get L10n resource
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetL10nResource(string key)
        {
            // Returns an empty string when there is no localization service, and "[key]" when the
            // key has no resource. For example, a missing "10.11_Button_3" gives
            // "[10.11_Button_3]".
            if (_localizationService != null)
            {
                object returnValue = _localizationService.GetLocalizedResource<Object>(Constants.PLUGIN_NAME, key)
                    ?? string.Format("[{0}]", key);
                return returnValue.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// animate system tray icons
        /// </summary>
        /// <param name="key"></param>
        private void AnimateSystemTrayIcons(string key, SystemStateIcon stateIcon)
        {
            // Does nothing without a notification service. Otherwise it sets the tooltip, if one
            // is usable, and then starts the working-icon animation.
            if (_notification != null)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    // This reads the service directly rather than through GetL10nResource. Text
                    // containing '[' or ']' is not applied, and the previous tooltip stays.
                    string strToolTipText = _localizationService.GetLocalizedResource<string>(Constants.PLUGIN_NAME, key);
                    if (!strToolTipText.Contains("[") && !strToolTipText.Contains("]"))
                    {
                        // set tool tip text
                        _notification.SetSystemTrayTooltipAsync(strToolTipText);
                    }
                }
                
                // now set animated icon
                string[] icons = { "notification_working_1.ico", "notification_working_2.ico",
                    "notification_working_3.ico", "notification_working_4.ico",
                    "notification_working_5.ico", "notification_working_6.ico",
                    "notification_working_7.ico", "notification_working_8.ico",
                    "notification_working_9.ico", "notification_working_10.ico"};
                // The ten working frames are handed over together with the state icon and the
                // default animation behavior.
                _notification.SetSytemTrayIconAnimationAsync(stateIcon, icons, 250, TrayIconAnimationBehavior.Default);
            }
        }

        /// <summary>
        /// restore system tray icons
        /// </summary>
        private void RestoreSystemTrayIcons()
        {
            // Called from the finally blocks of LaunchProgram and InstallSoftwareItem; it returns
            // the tooltip to heading "01.3.3_Heading_2" and the icon to NotWorking.
            string strToolTipText = GetL10nResource("01.3.3_Heading_2");
            if (_notification != null)
            {
                // restore to default tool tip text
                _notification.SetSystemTrayTooltipAsync(strToolTipText);
                // restore to default tray icon
                _notification.SetSystemTrayIconAsync(SystemStateIcon.NotWorking);
            }
        }

        /// <summary>
        /// VCIEnableLog
        /// </summary>
        /// <param name="strLogLevel"></param>
        public void VCIEnableLog(string strLogLevel)
        {
            // Maps the registry text to a library level, for example "Info" to InformationPlus and
            // "Warning" to ErrorsPlus. An unmatched or empty string keeps Empty, and EnableLog is
            // then not called.
            VAIOREAD.LoggingLevel eLoggingLevel = VAIOREAD.LoggingLevel.Empty;
            if (!string.IsNullOrEmpty(strLogLevel))
            {
                switch (strLogLevel)
                {
                    case LOGGING_DEBUG:
                        eLoggingLevel = VAIOREAD.LoggingLevel.All;
                        break;
                    case LOGGING_INFO:
                        eLoggingLevel = VAIOREAD.LoggingLevel.InformationPlus;
                        break;
                    case LOGGING_WARNING:
                        eLoggingLevel = VAIOREAD.LoggingLevel.ErrorsPlus;
                        break;
                    case LOGGING_ERROR:
                        eLoggingLevel = VAIOREAD.LoggingLevel.ErrorsOnly;
                        break;
                }
            }

            if (eLoggingLevel != VAIOREAD.LoggingLevel.Empty)
            {
                VAIOREAD.Utility.EnableLog(eLoggingLevel);
            }

        }
        #endregion UserDefinedMethod

        #region PropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Attached during installation but takes no action.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void OnInstallStatus(object sender, InstallStatusEventArgs ise)
        {
            // Every install action is received and ignored; progress is not tracked.
            switch (ise.Action)
            {
                case InstallAction.Identify:
                    {
                        break;
                    }
                case InstallAction.Install:
                    {
                        break;
                    }
                case InstallAction.Rollback:
                    {
                        break;
                    }
                case InstallAction.Dependent:
                    {
                        break;
                    }
                default:
                    break;
            }

        }

        private void OnInstallFinished(object sender, InstallFinishedEventArgs ife)
        {
            // ProceedingWithAnotherPackage sets success and Install_Finished clears it.
            // Install_Finished_LastPackage and any other status keep the current value, which is
            // false unless an earlier event set it. Every event then reports and signals the wait.
            switch (ife.Status)
            {
                case InstallStatus.Install_ProceedingWithAnotherPackage:
                    {
                        _bSucceed = true;
                        break;
                    }
                case InstallStatus.Install_Finished:
                    {
                        _bSucceed = false;
                        break;
                    }
                case InstallStatus.Install_Finished_LastPackage:
                    {
                         break;
                    }
                default:
                    break;
            }
            // Exceptions are swallowed so they never propagate back into the library's event
            // raise.
            try
            {
                _logger.Log("OnInstallFinished111", Category.Info, Priority.Medium);
                InstallNofityFunction(_installsoftwareItem, _bSucceed); 
                                    
                if (_finishEvent != null)
                {
                    // The first Set releases InstallSoftwareItem's WaitOne. Later events still
                    // report through InstallNofityFunction.
                    _finishEvent.Set();
                }

                _logger.Log("OnInstallFinished2222", Category.Info, Priority.Medium);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Update database For Install
        /// </summary>
        private void UpdateAfterInstall(SoftwareItem softwareItem)
        {
            // Two mutually exclusive branches keyed on whether the record is its own original
            // release; an empty ReleaseID updates nothing. The install date uses D2/D2/D4 padding,
            // so month 3 prints as "03" and the year with four digits.
            SoftwareInformation software = softwareInformationFactory.GetsoftwareByReleaseID(softwareItem.ReleaseId);

            //p1 items
            if (!string.IsNullOrEmpty(software.ReleaseID) &&
                string.Equals(software.ReleaseID, software.OriginalReleaseID))
            {
                _logger.Log("UpdateAfterInstall p1 item", Category.Info, Priority.Medium);
                software.InstallOn = string.Format("{0:D2}/{1:D2}/{2:D4}", DateTime.Today.Month,
                DateTime.Today.Day, DateTime.Today.Year);
                // The chained assignment sets both Version and OriginalVersion to the post-install
                // check value.
                software.Version = software.OriginalVersion = software.VersionCheckAfterInstallation;
                softwareInformationFactory.UpdateTable(software);
            }

            //not p1 items
            if (!string.IsNullOrEmpty(software.ReleaseID) &&
                !string.Equals(software.ReleaseID, software.OriginalReleaseID))
            {
                _logger.Log("UpdateAfterInstall two items", Category.Info, Priority.Medium);
                // The original release's record gets UpdateFlag true and the newly installed one
                // gets false, and both are written.
                SoftwareInformation originalSoftware = softwareInformationFactory.GetsoftwareByReleaseID(softwareItem.OriginalReleaseId);
                originalSoftware.UpdateFlag = true;

                software.Version = software.OriginalVersion = software.VersionCheckAfterInstallation;
                software.InstallOn = string.Format("{0:D2}/{1:D2}/{2:D4}", DateTime.Today.Month,
                DateTime.Today.Day, DateTime.Today.Year);

                softwareInformationFactory.UpdateTable(originalSoftware);
                software.UpdateFlag = false;
                softwareInformationFactory.UpdateTable(software);
            }
        }

        /// <summary>
        /// Update database For Restore
        /// </summary>
        private void UpdateAfterRestore(SoftwareItem softwareItem)
        {
            // Writes the same fields as UpdateAfterInstall. InstallNofityFunction picks this path
            // when _bRestore is set.
            SoftwareInformation software = softwareInformationFactory.GetsoftwareByReleaseID(softwareItem.ReleaseId);

            if (!string.IsNullOrEmpty(software.ReleaseID) &&
               string.Equals(software.ReleaseID, software.OriginalReleaseID))
            {
                _logger.Log("UpdateAfterRestore p1 item", Category.Info, Priority.Medium);
                software.InstallOn = string.Format("{0:D2}/{1:D2}/{2:D4}", DateTime.Today.Month,
                DateTime.Today.Day, DateTime.Today.Year);
                software.Version = software.OriginalVersion = software.VersionCheckAfterInstallation;
                softwareInformationFactory.UpdateTable(software);
            }

            if (!string.IsNullOrEmpty(software.ReleaseID) &&
               !string.Equals(software.ReleaseID, software.OriginalReleaseID))
            {
                _logger.Log("UpdateAfterRestore two items", Category.Info, Priority.Medium);
                SoftwareInformation originalSoftware = softwareInformationFactory.GetsoftwareByReleaseID(softwareItem.OriginalReleaseId);
                originalSoftware.UpdateFlag = true;

                software.InstallOn = string.Format("{0:D2}/{1:D2}/{2:D4}", DateTime.Today.Month,
                DateTime.Today.Day, DateTime.Today.Year);
                software.Version = software.OriginalVersion = software.VersionCheckAfterInstallation;

                softwareInformationFactory.UpdateTable(originalSoftware);
                software.UpdateFlag = false;
                softwareInformationFactory.UpdateTable(software);
            }
        }

        /// <summary>
        /// InstallNofityFunction
        /// </summary>
        /// <param name="softwareItem"></param>
        /// <param name="bSuccess"></param>
        private void InstallNofityFunction(SoftwareItem softwareItem, bool bSucceed)
        {
            // On success it schedules the cleanup task and updates the database. It then reports
            // either to the shell's completion contract or, when the shell is not running or
            // continue-to-install was set, by toast, update-button refresh and restart dialog. All
            // exceptions are swallowed.
            try
            {
                if (bSucceed)
                {
                    // The scheduler task type comes from the item's InstallShutDown flag: shutdown
                    // if set, restart otherwise.
                    CreateClearRegistryForInsntall(softwareItem);
                    if (_bRestore)
                    {
                        UpdateAfterRestore(softwareItem);
                    }
                    else
                    {
                        UpdateAfterInstall(softwareItem);
                    }
                }

                // _strConinueInstall was captured by ClearRegistry at the start of this install.
                // When it is set, the toast path is taken even with the shell running.
                if (VCCommonFunc.Instance.IsProcessRunning("VAIOShell") && string.IsNullOrEmpty(_strConinueInstall))
                {
                    _logger.Log("OnInstallFinished install succeed", Category.Info, Priority.Medium);
                    //send the results back
                    _iSoftwareManagerCompleteContract.NotifyCompletedStatus(bSucceed);
                    if (_bRestore)
                        _iSoftwareManagerCompleteContract.RefeshUpdateBtn();
                }
                else if (_notification != null)
                {
                    _logger.Log("OnInstallFinished else" , Category.Info, Priority.Medium);
                    string notificationLabel = string.Empty;
                    // Messages by outcome: success with restore uses key 5c, plain success 5a,
                    // failed restore 1c and plain failure 1d; each is formatted with the item
                    // name.
                    if (bSucceed)
                    {
                        if (_bRestore)
                        {
                            _logger.Log("OnInstallFinished Continue install succeed", Category.Info, Priority.Medium);
                            notificationLabel = string.Format(GetL10nResource("10.20_Text_5c"), softwareItem.Name);
                        }
                        else
                        {
                            _logger.Log("OnInstallFinished restart or shutdown install succeed", Category.Info, Priority.Medium);
                            notificationLabel = string.Format(GetL10nResource("10.20_Text_5a"), softwareItem.Name);
                        }
                    }
                    else
                    {
                        if (_bRestore)
                        {
                            _logger.Log("OnInstallFinished Continue install failed", Category.Info, Priority.Medium);

                            notificationLabel = string.Format(GetL10nResource("10.06_LinkedMessage_1c"), softwareItem.Name);
                        }
                        else
                        {
                            _logger.Log("OnInstallFinished restart or shutdown install failed", Category.Info, Priority.Medium);
                            notificationLabel = string.Format(GetL10nResource("10.06_LinkedMessage_1d"), softwareItem.Name);
                        }
                    }

                    _notification.NotifyUserAsync(false, notificationLabel
                        , @"ViewManageMySoftware", NotificationType.UAC, ToastDuration.Long, "");

                    //update mms upation button
                    if (_bRestore)
                        _iSoftwareManagerCompleteContract.RefeshUpdateBtn();

                    // bFlag true always selects the restart wording, and the dialog is offered
                    // whether the install succeeded or failed.
                    PopUpDialog(softwareItem, true);
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Show a hidden form and bring it to the foreground
        /// </summary>
        /// <returns></returns>
        private void PopUpHideDialog(Form hideForm)
        {
            // Show followed by Hide creates the window handle without leaving anything visible, so
            // the form can be made the foreground window.
            hideForm.AllowTransparency = true;
            hideForm.ShowInTaskbar = false;
            hideForm.Visible = false;

            hideForm.Show();
            hideForm.Hide();

            uint processThreadId = 0;
            uint currentThreadId = 0;

            // Uses the first process named VAIOShell, if there is one. Without it the handle is
            // IntPtr.Zero and the thread ID lookup yields 0.
            Process[] shellProcesses = Process.GetProcessesByName("VAIOShell");
            IntPtr shellWindowHandle = shellProcesses.Length > 0 ? shellProcesses[0].MainWindowHandle : IntPtr.Zero;
            // GetWindowThreadProcessId returns the window's thread ID and writes the process ID
            // into the ref argument. Assigning the return value to the same variable leaves the
            // thread ID in it.
            processThreadId = GetWindowThreadProcessId(shellWindowHandle, ref processThreadId);
            currentThreadId = GetWindowThreadProcessId(hideForm.Handle, ref currentThreadId);

            // When the two windows belong to different threads, input is attached only for the
            // foreground calls and detached right after, because an attachment persists until it
            // is removed.
            if (processThreadId != currentThreadId)
            {
                AttachThreadInput(processThreadId, currentThreadId, true);
                SetForegroundWindow(hideForm.Handle);
                BringWindowToTop(hideForm.Handle);
                AttachThreadInput(processThreadId, currentThreadId, false);
            }
            else
            {
                SetForegroundWindow(hideForm.Handle);
                BringWindowToTop(hideForm.Handle);
            }
        }

        /// <summary>
        /// The text is chosen in this order: bFlag, then UninstallRestart, then UninstallShutdown,
        /// then the default. Only the shutdown branch uses the "10.11a" keys and sets Shutdown;
        /// every other case asks for a restart.
        /// </summary>
        public void PopUpDialog(SoftwareItem softwareItem, bool bFlag)
        {
            string title = string.Empty, notification = string.Empty,
                button1Txt = string.Empty, button2Txt = string.Empty,
                head = string.Empty;

            if (bFlag)
            {
                _restartShutDownOperation = RestartShutDown.Restart;

                title = GetL10nResource("14.01_Logo_A");
                notification = GetL10nResource("10.11_Heading_1");
                head = GetL10nResource("10.11_Message_2");
                button1Txt = GetL10nResource("10.11_Button_3");
                button2Txt = GetL10nResource("10.11_Button_4");

                // Keeps only the first line of the heading, so "Restart needed\nSave your work"
                // becomes "Restart needed".
                string strSplitCode = "\n";
                if (notification.Contains(strSplitCode))
                {
                    int strIndex = notification.IndexOf(strSplitCode);
                    notification = notification.Remove(strIndex);
                }
            }
            else if (softwareItem.UninstallRestart)
            {
                _restartShutDownOperation = RestartShutDown.Restart;

                title = GetL10nResource("14.01_Logo_A");
                notification = GetL10nResource("10.11_Heading_1");
                head = GetL10nResource("10.11_Message_2");
                button1Txt = GetL10nResource("10.11_Button_3");
                button2Txt = GetL10nResource("10.11_Button_4");

                string strSplitCode = "\n";
                if (notification.Contains(strSplitCode))
                {
                    int strIndex = notification.IndexOf(strSplitCode);
                    notification = notification.Remove(strIndex);
                }
            }
            else if (softwareItem.UninstallShutdown)
            {

                _restartShutDownOperation = RestartShutDown.Shutdown;

                title = GetL10nResource("14.01_Logo_A");
                notification = GetL10nResource("10.11a_Heading_1");
                head = GetL10nResource("10.11a_Message_2");
                button1Txt = GetL10nResource("10.11a_Button_3");
                button2Txt = GetL10nResource("10.11a_Button_4");

                string strSplitCode = "\n";
                if (notification.Contains(strSplitCode))
                {
                    int strIndex = notification.IndexOf(strSplitCode);
                    notification = notification.Remove(strIndex);
                }
            }
            else
            {
                _restartShutDownOperation = RestartShutDown.Restart;

                title = GetL10nResource("14.01_Logo_A");
                notification = GetL10nResource("10.11_Heading_1");
                head = GetL10nResource("10.11_Message_2");
                button1Txt = GetL10nResource("10.11_Button_3");
                button2Txt = GetL10nResource("10.11_Button_4");

                string strSplitCode = "\n";
                if (notification.Contains(strSplitCode))
                {
                    int strIndex = notification.IndexOf(strSplitCode);
                    notification = notification.Remove(strIndex);
                }
            }



            // Invoke runs ShowTaskDialog on the UI thread and waits for it to return, so the
            // calling thread stays blocked while the dialog is open. The heading goes into the
            // instruction text and the message into the content.
            Action deletegate = () => ShowTaskDialog(title, head, notification, button1Txt, button2Txt);
            AppCore.UIDispatcher.Invoke(deletegate, DispatcherPriority.DataBind, null);
        }

        /// <summary>
        /// CreateClearRegistry for Install
        /// </summary>
        private void CreateClearRegistryForInsntall(SoftwareItem softItem)
        {
            // Install cleanup follows InstallShutDown, while the uninstall variant below follows
            // UninstallShutdown. Both use a Utilities instance that holds the high-privilege
            // helper.
            RestartShutDown restartShutDown = softItem.InstallShutDown ? RestartShutDown.Shutdown : RestartShutDown.Restart;
            _utilites = new Utilities(_highCommonFunc);
            _utilites.CreateClearRegistryTaskscheduler(restartShutDown);
        }
        /// <summary>
        /// CreateClearRegistry for Uninstall
        /// </summary>
        private void CreateClearRegistryForUninsntall(SoftwareItem softItem)
        {
            RestartShutDown restartShutDown = softItem.UninstallShutdown ? RestartShutDown.Shutdown : RestartShutDown.Restart;
            _utilites = new Utilities(_highCommonFunc);
            _utilites.CreateClearRegistryTaskscheduler(restartShutDown);
        }

        private void ShowTaskDialog(string caption, string content, string instruction,
           string button1Text, string button2Text)
        {
            // The dialog is stored in the field so the button handlers can close it. Cancelable is
            // false, so only its two buttons close it.
            _restartShutDownTaskDialog = new TaskDialog();
            _restartShutDownTaskDialog.Caption = caption;
            _restartShutDownTaskDialog.Text = content;
            _restartShutDownTaskDialog.InstructionText = instruction;
            _restartShutDownTaskDialog.Icon = TaskDialogStandardIcon.None;
            _restartShutDownTaskDialog.Cancelable = false;

            // The owner is the application's main window, so Application.Current and its
            // MainWindow must exist when this runs on the UI thread.
            _restartShutDownTaskDialog.OwnerWindowHandle = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;

            TaskDialogButton button1 = new TaskDialogButton("RestartNowButton", button1Text);
            button1.Click += new EventHandler(RestartNowButton_Click);
            // The restart-now button is the default button; the second button is the later option.
            button1.Default = true;
            _restartShutDownTaskDialog.Controls.Add(button1);
            TaskDialogButton linkLabel1 = new TaskDialogButton("RestartLaterButton", button2Text);
            linkLabel1.Click += new EventHandler(RestartLaterButton_Click);
            _restartShutDownTaskDialog.Controls.Add(linkLabel1);
            _restartShutDownTaskDialog.Show();

            // Runs after Show returns. Handlers that fire after this point find null and skip
            // Close.
            _restartShutDownTaskDialog = null;
        }

        /// <summary>
        /// Closes the dialog, then restarts or shuts down as set in _restartShutDownOperation by
        /// PopUpDialog.
        /// </summary>
        private void RestartNowButton_Click(object sender, EventArgs e)
        {
            if (_restartShutDownTaskDialog != null)
            {
                _restartShutDownTaskDialog.Close();
            }

            if (_restartShutDownOperation == RestartShutDown.Restart)
            {
                VAIOCare.Utilities.KeyUtilities.SystemInformationWrapper.RestartSystem();
            }
            else if (_restartShutDownOperation == RestartShutDown.Shutdown)
            {
                VAIOCare.Utilities.KeyUtilities.SystemInformationWrapper.ShutdownSystem();
            }

        }

        /// <summary>
        /// Closes the dialog only; the scheduled task created on success stays in place.
        /// </summary>
        private void RestartLaterButton_Click(object sender, EventArgs e)
        {
            if (_restartShutDownTaskDialog != null)
            {
                _restartShutDownTaskDialog.Close();
            }
        }

        /// <summary>
        /// Publishes a "-software" command-line parameter set to subscribers of
        /// CommandLineParametersXME through cross-module messaging.
        /// </summary>
        public void GotoSoftwareHubView()
        {
            CommandLineParametersXME args = new CommandLineParametersXME();
            args.CommandLineParameters = new string[] { @"-software" };
            CrossModuleCommunication<CommandLineParametersXME>.Publish(args);
        }

        #region For appDirver in Uninstall

        /// <summary>
        /// Report a failed setup and stop waiting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="sfe"></param>
        private void OnSetupFailed(object sender, SetupFailedEventArgs sfe)
        {
            #region Change the value if Continue to install = YES
            // A setup failure reports failure for the current item and releases
            // InstallSoftwareItem's wait.
            _bSucceed = false;
            InstallNofityFunction(_installsoftwareItem, _bSucceed);
            if (_finishEvent != null)
            {
                _finishEvent.Set();
            }
            #endregion
        }

        /// <summary>
        /// Reports failure and releases the wait whenever media is requested; the disc index is not
        /// used and true is always returned.
        /// </summary>
        private bool OnRecoveryMediaRequired(int nDiscIndex)
        {
            _bSucceed = false;

            InstallNofityFunction(_installsoftwareItem, _bSucceed);
            if (_finishEvent != null)
            {
                _finishEvent.Set();
            }
            return true;
        }

        private void OnAppDriverListReady(object sender, ListStatus listStatus)
        {
            // Starts at InProgress, so when GetAppDriverList throws, the finally block finalizes
            // with RecoveryDriveError.
            GotAppDriverList enResult = GotAppDriverList.GotAppDriverList_InProgress;

            if (listStatus == ListStatus.ListStatus_Succeeded)
            {
                try
                {
                    enResult = appsDriversRecovery.GetAppDriverList();
                    // A list that is still pending or in progress reports failure and returns. The
                    // finally block still runs AppDriverFinalized with RecoveryDriveError, which
                    // keeps _bSucceed false.
                    if (enResult == GotAppDriverList.GotAppDriverList_RequestPending ||
                        enResult == GotAppDriverList.GotAppDriverList_InProgress)
                    {
                        _bSucceed = false;
                        InstallNofityFunction(_installsoftwareItem, _bSucceed);
                        if (_finishEvent != null)
                        {
                            _finishEvent.Set();
                        }
                        return;
                    }
                }
                catch (Exception)
                {
                    _bSucceed = false;
                    InstallNofityFunction(_installsoftwareItem, _bSucceed);
                    if (_finishEvent != null)
                    {
                        _finishEvent.Set();
                    }
                }
                finally
                {
                    // unsubscribe only if there are no pending requests
                    AppDriverFinalized((enResult == GotAppDriverList.GotAppDriverList_Succeeded) ? ListStatus.ListStatus_Succeeded : ListStatus.ListStatus_RecoveryDriveError);
                }
            }
            else
            {
                // A non-success status goes straight to AppDriverFinalized without a list request.
                AppDriverFinalized(listStatus);
            }
        }

        private void AppDriverFinalized(ListStatus status)
        {
            // Succeeded detaches the media-required and mismatch handlers, and NoMatchesFound
            // releases the wait. Every other status only clears _bSucceed, and ShutdownBlock stays
            // attached until UnsubscribeFromVCIEventsFinal.
            switch (status)
            {
                case ListStatus.ListStatus_Succeeded:
                    // A new delegate for the same method on the same instance compares equal, so
                    // this removes the handler that was added as a method group.
                    appsDriversRecovery.RecoveryMediaRequiredEvent -= new AppsDriversRecovery.RecoveryMediaRequiredEventHandler(OnRecoveryMediaRequired);
                    appsDriversRecovery.MismatchEvent -= new AppsDriversRecovery.MismatchEventHandler(OnMismatch);
                    break;

                case ListStatus.ListStatus_NoMatchesFound:
                    _bSucceed = false;
                    // there's no match so finish waiting
                    _finishEvent.Set();
                    break;

                case ListStatus.ListStatus_ClockError:
                    _bSucceed = false;
                    break;
                case ListStatus.ListStatus_RecoveryDriveError:
                    _bSucceed = false;
                    break;
                default:
                    _bSucceed = false;
                    break;
            }
        }

        /// <summary>
        /// Behaves like OnRecoveryMediaRequired: reports failure, releases the wait and returns
        /// true.
        /// </summary>
        private bool AppDriver_MediaRequired(int discIndex)
        {
            #region Change the value if Continue to install = YES

            _bSucceed = false;
            InstallNofityFunction(_installsoftwareItem, _bSucceed);
            if (_finishEvent != null)
            {
                _finishEvent.Set();
            }
            #endregion

            return true;
        }

        private bool OnMismatch(object sender, MismatchType type)
        {
            // Every mismatch type is accepted by returning true.
            return true;
        }

        private void OnShutdownBlock(object sender, bool bShutdownBlock)
        {
        }

        /// <summary>
        /// Each += adds another delegate, so each call must be paired with
        /// UnsubscribeFromVCIEventsInstall. Otherwise handlers pile up on the instance and report
        /// more than once.
        /// </summary>
        private void SubscribeToVCIEventsInstall()
        {
            appsDriversRecovery.PropertyChanged += OnPropertyChanged;
            appsDriversRecovery.InstallStatusEvent += OnInstallStatus;
            appsDriversRecovery.InstallFinishedEvent += OnInstallFinished;
            appsDriversRecovery.SetupFailedEvent += OnSetupFailed;
        }

        private void UnsubscribeFromVCIEventsInstall()
        {
            appsDriversRecovery.PropertyChanged -= OnPropertyChanged;
            appsDriversRecovery.InstallStatusEvent -= OnInstallStatus;
            appsDriversRecovery.InstallFinishedEvent -= OnInstallFinished;
            appsDriversRecovery.SetupFailedEvent -= OnSetupFailed;
        }

        /// <summary>
        /// Paired with UnsubscribeFromVCIEventsFinal. Removing a handler already detached by
        /// AppDriverFinalized does nothing.
        /// </summary>
        private void SubscribeToVCIEventsInitial()
        {
            appsDriversRecovery.RecoveryMediaRequiredEvent += OnRecoveryMediaRequired;
            appsDriversRecovery.MismatchEvent += OnMismatch;
            appsDriversRecovery.ShutdownBlockEvent += OnShutdownBlock;
        }

        private void UnsubscribeFromVCIEventsFinal()
        {
            appsDriversRecovery.RecoveryMediaRequiredEvent -= OnRecoveryMediaRequired;
            appsDriversRecovery.MismatchEvent -= OnMismatch;
            appsDriversRecovery.ShutdownBlockEvent -= OnShutdownBlock;
        }

        /// <summary>
        /// Copies the files of one folder, overwriting existing ones, and then recurses into each
        /// subfolder. For example "src\a.dll" and "src\sub\b.dll" become "dst\a.dll" and
        /// "dst\sub\b.dll". On any error the destination is deleted and the exception rethrown, so
        /// each level up removes its own part of the tree.
        /// </summary>
        private void CopyFilesToTemp(string strOriginalDirectory,string strDestDirectory)
        {
            try
            {
                _logger.Log("LaunchProgram CopyFilesToTemp11", Category.Info, Priority.High);
                // CreateDirectory does nothing when the folder already exists, so the pre-creation
                // in the loop below does no harm.
                Directory.CreateDirectory(strDestDirectory);

                string[] sourceAllDir = Directory.GetDirectories(strOriginalDirectory);
                _logger.Log("LaunchProgram CopyFilesToTemp22", Category.Info, Priority.High);

                string[] sourceAllFiles = Directory.GetFiles(strOriginalDirectory);
                _logger.Log("LaunchProgram CopyFilesToTemp33", Category.Info, Priority.High);

                if (sourceAllFiles.Length != 0)
                {
                    for (int i = 0; i < sourceAllFiles.Length; i++)
                    {
                        // Rebuilds the source path from the folder and file name, and overwrite is
                        // true so leftovers at the destination are replaced.
                        File.Copy(Path.Combine(strOriginalDirectory, Path.GetFileName(sourceAllFiles[i])), Path.Combine(strDestDirectory, Path.GetFileName(sourceAllFiles[i])), true);
                        _logger.Log(sourceAllFiles[i], Category.Info, Priority.High);
                    }
                }

                _logger.Log("LaunchProgram CopyFilesToTemp44", Category.Info, Priority.High);

                if (sourceAllDir.Length != 0)
                {
                    _logger.Log("LaunchProgram CopyFilesToTemp55", Category.Info, Priority.High);
                    for (int i = 0; i < sourceAllDir.Length; i++)
                    {
                        Directory.CreateDirectory(Path.Combine(strDestDirectory, Path.GetFileName(sourceAllDir[i])));
                        CopyFilesToTemp(Path.Combine(strOriginalDirectory, Path.GetFileName(sourceAllDir[i])), Path.Combine(strDestDirectory, Path.GetFileName(sourceAllDir[i])));
                    }
                }
                else
                {
                    _logger.Log("LaunchProgram CopyFilesToTemp66", Category.Info, Priority.High);
                    // A folder without subfolders ends the recursion here.
                    return;
                }
            }
            catch
            {
                // an incomplete copy is not run: remove it and report the failure
                DeleteCopyFiles(strDestDirectory);
                // A bare throw keeps the original exception and stack trace for LaunchProgram's
                // catch.
                throw;
            }
        }

        /// <summary>
        /// Deletes the folder tree when it exists and swallows every error, so a failed cleanup in
        /// LaunchProgram's finally cannot turn into a reported uninstall failure.
        /// </summary>
        private void DeleteCopyFiles(string strPah)
        {
            try
            {
                if (Directory.Exists(strPah))
                {
                    _logger.Log("LaunchProgram  delete copied files", Category.Info, Priority.Medium);
                    Directory.Delete(strPah, true);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Win32 call that asks to make the window foreground. PopUpHideDialog calls it with input
        /// attached when the threads differ.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool BringWindowToTop(IntPtr handle);

        /// <summary>
        /// Returns the ID of the thread that created the window and writes the owning process ID
        /// into the ref argument.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, ref uint lpdwProcessId);

        /// <summary>
        /// Shares input state between two threads while bAttach is true. Calling it again with
        /// false undoes the attachment, as PopUpHideDialog does.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool bAttach);

        #endregion
        #endregion PropertyChanged
    }
}
