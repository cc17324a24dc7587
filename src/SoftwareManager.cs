/*
 * Manages a catalogue of preinstalled software. It builds the display list from the local software
 * database, runs installs, uninstalls and restores through a WCF duplex proxy, and keeps the
 * database in step with SMDF and XSMDF description files and the Windows uninstall registry. Each
 * operation runs on a background thread and ends in OnFinished, which uses the shared _bFlag and
 * _softwareItem* fields to know which operation and item it is finishing, so only one operation is
 * tracked at a time. Database writers wait on a named manual-reset event, reset it while working
 * and set it again in finally, which holds off other processes that open the same name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ManageMySoftwareAPI;
using ManageMySoftwareBL.Wcf;
using VAIOCare.Utilities.KeyUtilities;
using VAIOCare.Utilities.VCUtilities;
using VAIOCareToolkit.APIs;
using VAIOCareToolkit.App;
using VAIOCareToolkit.Logger;
using VAIOCareToolkit.Localization;
using VAIOCareToolkit.PubSub;
using SystemInfo = VAIOCare.Utilities.KeyUtilities.SystemInformationWrapper;
using VAIOCareToolkit.ProgressBar;
using VAIOCareToolkit.HighPrivilegeCommonFunc;


namespace ManageMySoftwareBL
{
	/// <summary>
	/// This is to call the software library dll which implements ISoftwareManager interface
	/// </summary>

   
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISoftwareManager))]
	public class SoftwareManager : ISoftwareManager, IEvents, ITemplate
	{
		#region Const members
		/// <summary>
		/// Names of SMDF and database fields kept as constants. Within this class SMID is read as
		/// an XML attribute of each ChangeItem in the learn installer log, and ICON is the column
		/// key that InitDatabase passes to UpdateItems.
		/// </summary>
		private const string RELEASES = "Releases";
		private const string SMID = "SMID";
		private const string RELEASEID = "ReleaseId";
		private const string VENDOR = "Vendor";
		private const string INSTALLEDSIZE = "InstalledSize";
		private const string HIDEFROMMANAGELIST = "HidefromManageList";
		private const string DETAILEDVERSION = "DetailedVersion";
		private const string PATHTOAPPLICATION = "PathToApplication";
		private const string UNINSTALLABLE = "Uninstallable";
		private const string UNINSTALLCOMMAND = "UninstallCommand";
		private const string UNINSTALLREBOOTSHUTDOWN = "UninstallRebootShutdown";
		private const string VERIFICATIONPATH = "VerificationPath";
		private const string VERSIONCHECKAFTERINSTALLATION = "VersionCheckAfterInstallation";
		private const string TOTALSIZE = "totalSize";
		private const string REBOOTSETTING = "rebootsetting";
		private const string RECOVERABLE = "recoverable";
		private const string SETUPFILE = "setupFile";
		private const string COMMANDLINEARGUMENTS = "commandLineArguments";
		private const string BASEPLUS = "baseplus";
		private const string INSTALLERTYPE = "installerType";
		private const string INSTALLORDERINDEX = "installOrderIndex";
		private const string MODULETYPE = "moduleType";
		private const string OS = "os";
		private const string PARTTYPE = "partType";
		private const string PATHTORELEASE = "pathToRelease";
		private const string TEMPORARY = "temporary";
		private const string LOCALLIZEDDATA = "LocalizedData";
		private const string CODE = "Code";
		private const string NAME = "Name";
		private const string SUMMARY = "Summary";
		private const string CATEGORYID = "CategoryId";
		private const string CATEGORYNAME = "CategoryName";
		private const string MAINCATEGORYID = "MainCategoryId";
		private const string SMIDTOCATEGORYMAPPING = "SMIDToCategoryMapping";
		private const string CATEGORYLIST = "CategoryList";

		// original file learn
		private const string LEARNFOLDER = @"C:\ProgramData\Sony Corporation\VAIO Care Learn\";
		/// <summary>
		/// Folder that receives copied SMDF and XSMDF files, which UpdateDataBase later scans. It
		/// ends with a separator because file names are appended by plain concatenation, as in
		/// UpdateSMDFPATH + strFileName.
		/// </summary>
		private readonly string UpdateSMDFPATH = Path.Combine(VAIOCare.Utilities.VCUtilities.VCPathManager.VCProgramDataPath, Constants.SMDF_FOLDER) + Path.DirectorySeparatorChar;
		/// <summary>
		/// XML log of processed update files. It holds one SMDFLogItem per file, with Filename as
		/// child 0 and Status as child 1. KeepLogUpdatedFile writes these entries and the list
		/// readers rely on the same indices.
		/// </summary>
		private readonly string UpdateLogFilePath = Path.Combine(VAIOCare.Utilities.VCUtilities.VCPathManager.VCProgramDataPath, Constants.UPDATE_LOG_FILE_NAME);
		// Learn file
		private const string LEARNXML = @"\Learn.xml";
		/// <summary>
		/// These learn content file names start with a backslash so they can be appended to a
		/// folder path by concatenation.
		/// </summary>
		private const string BACKGROUNDSCREENSHOT = @"\BackgroundScreenshot.png";
		private const string CONTENT = @"\Content.txt";
		private const string MOVIE = @"\Tutorial.mp4";
		// use to convert icon file
		private const string EXE = "exe";
		/// <summary>
		/// EXE and ICO are bare substrings, not dotted extensions. ExtractIcon replaces every "exe"
		/// in an executable's file name with "ico" to find a matching icon file, and
		/// ExtracIconFromEXE then replaces "ico" with "png" for the saved image. For example,
		/// app.exe becomes app.ico and then app.png.
		/// </summary>
		private const string ICO = "ico";
		// ICON key word
		private const string ICON = "icon";
		// for learn
		private const string LEARNCONTENT = "learncontent";
		private const string LANGREGION = "LangRegion";
		private const string LEARNITEM = "LearnItem";

        // SMDF Readflag attributes
        private const string HELPLOCATION = "HelpLocation";
        /// <summary>
        /// Value names read from a product's Uninstall registry key. DisplayIcon is the third icon
        /// source in ExtractIcon, and UninstallString, Publisher, InstallDate and EstimatedSize
        /// fill empty database fields in the Find*ByRegistry methods.
        /// </summary>
        private const string DISPLAYICON = "DisplayIcon";
        /// <summary>
        /// Root of the Windows Installer cache. ExtractIcon looks for {GUID}\ARPPRODUCTICON.exe
        /// under this folder as its fourth icon source.
        /// </summary>
        private const string WINDOWSINSTALLER = @"C:\Windows\Installer\";
        private const string ARPPRODUCTICON = @"ARPPRODUCTICON.exe";
        private const string UNINSTALLSTRING = @"UninstallString";
        private const string PUBLISHER = @"Publisher";
        public const string INSTALLON = "InstallDate";
        private const string ESTIMATEDSIZE = "EstimatedSize";
        private const string DISPLAYVERSION = "DisplayVersion";

        //ShellName
        private const string VAIOSHELLNAME = "VAIOShell";

        #endregion

        /// <summary>
        /// SoftwareProxy is to connect the WCF service
        /// </summary>
        private SoftwareManagerProxy _softwareProxy;

        /// <summary>
        /// The program which is executing.
        /// </summary>
        private FunctionExcuted _bFlag;
        /// <summary>
        /// Backs IsOs64; the constructor sets it once from Environment.Is64BitOperatingSystem.
        /// </summary>
        private bool _bIsOs64;
        /// <summary>
        /// Stays false while the uninstall half of a restore is pending. UpdateAfterRestore sets it
        /// true when it moves on to the install half, and ContinueToInstall also sets it; the
        /// finishing branch of UpdateAfterRestore clears it again.
        /// </summary>
        private bool _bRestore;
        /// <summary>
        /// Marks a driver-module restore, which skips the uninstall half. Because it is set before
        /// the install starts, the first completion goes straight to the finishing branch of
        /// UpdateAfterRestore.
        /// </summary>
        private bool _bRestoreForDriver;
        /// <summary>
        /// Set to true each time OnFinished runs.
        /// </summary>
        private bool _bFeedback;

        /// <summary>
        /// Provide title and strCul for program.
        /// </summary>
        private string _title = string.Empty;

        /// <summary>
        /// Localization Service
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// High privilege common function reference.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        public IHighPrivilegeCommonFunc _highCommonFunc;

        /// <summary>
        /// Provide localization parameter which is used to read XSMDF which contains localization information.
        /// It is read from API ILocalizationSupport.
        /// Like zh_TW from _cultureLocalization;
        /// </summary>
        private string _strCul = string.Empty;
        
        /// <summary>
        /// Provide parameter for reading SMDFFile.
        /// </summary>
        private string _strCulForSMDF = string.Empty;
        // To read CMP region parameter for SMDF files
        private string _strRegionForSMDF = string.Empty;

        /// <summary>
        /// Also assigned by the importing constructor. MEF fills field imports only after
        /// construction, and SetLocalizationParameters needs the culture during the constructor.
        /// </summary>
        [Import]
        private ILocalizationSupport _localizationSupport;
        
        /// <summary>
        /// Use to log.
        /// </summary>
        [Import]
        private ILogger _logger;

        /// <summary>
        /// Use to control the Progressbar.
        /// </summary>
        [Import]
        private IProgressData _progress;

        /// <summary>
        /// Use to notify user.
        /// </summary>
        [Import]
        private INotification _notification;

        /// <summary>
        /// Provide Location of VAIO Care Icon.
        /// </summary>
        private string _defaultIconFile = Path.Combine(VAIOCare.Utilities.VCUtilities.VCPathManager.VCProgramDataPath, "Icon", "Default_ico.png");
        
        /// <summary>
        /// Provide Location of VAIO Care Learn.
        /// </summary>
        private string _defaultVAIOCareLearnPath = VAIOCare.Utilities.VCUtilities.VCPathManager.VCProgramDataPath.Replace(Path.DirectorySeparatorChar + "VAIO Care" + Path.DirectorySeparatorChar, Path.DirectorySeparatorChar + "VAIO Care Learn" + Path.DirectorySeparatorChar);
        
        /// <summary>
        /// Provide InstallCallback
        /// </summary>
        private Action<bool> _onInstallComplete;
        
        /// <summary>
        /// Provide OnRestoreComplete
        /// </summary>
        private Action<bool> _onRestoreComplete;

        /// <summary>
        /// Provide _onUninstallComplete
        /// </summary>
        private Action<bool> _onUninstallComplete;

        /// <summary>
        /// Provide Icon destination copy path
        /// </summary>
        private string _strCopyPath = string.Empty;
        
        /// <summary>
        /// Icon folder with a trailing separator so file names can be appended directly. DESTFOLDER
        /// + "Default_ico.png" is the same file as _defaultIconFile. ExtractIcon creates this
        /// folder when it is absent, while ParseUpdateSoftwareList copies icons only when it
        /// already exists.
        /// </summary>
        private string DESTFOLDER = Path.Combine(VAIOCare.Utilities.VCUtilities.VCPathManager.VCProgramDataPath, "Icon") + Path.DirectorySeparatorChar;

        /// <summary>
        /// Provide registry path.
        /// </summary>
        private string REGISTRYUNINSTALL = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// Uninstall key paths for the native registry view and for the 32-bit Wow6432Node view on
        /// a 64-bit system.
        /// </summary>
        private string REGISTRYUNINSTALLWOW6432NODE = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// Provide SoftwareList which is used to store and render in the UI.
        /// </summary>
        private ObservableCollection<SoftwareItem> _SoftwareContainerList;
        /// <summary>
        /// GetSoftwareList points this field and _SoftwareContainerList at one shared collection.
        /// Changes made through Software are therefore also seen through SoftwareOriginal, until a
        /// setter replaces one of the references.
        /// </summary>
        private ObservableCollection<SoftwareItem> _SoftwareContainerOriginalList;


        /// <summary>
        /// Init the software factory.
        /// </summary>
        private SoftwareInformationFactory softwareInformationFactory = new SoftwareInformationFactory();

        /// <summary>
        /// Init the Utilities.
        /// </summary>
        private Utilities _utilities = new Utilities();        

        /// <summary>
        /// Provide EventWaitHandle used to handle reading database cross process.
        /// </summary>
        private EventWaitHandle _eventHandleNet;
        
        /// <summary>
        /// The software which is being installed.
        /// </summary>
        private SoftwareItem _softwareItemInstall;

        /// <summary>
        /// The software which is being restored (uninstall + install).
        /// </summary>
        private SoftwareItem _softwareItemRestore;

        /// <summary>
        /// The software which is being uninstalled.
        /// </summary>
        private SoftwareItem _softwareItemUninstall;

        /// <summary>
        /// Provide LastUpdateSoftwareList FOR SOFTWARE UPDATE.
        /// </summary>
        private List<UpdateSoftware> _lastUpdateSoftwareList = new List<UpdateSoftware>();

        /// <summary>
        /// Win32 ExtractIconEx from shell32. It fills the big and small arrays with icon handles
        /// taken from a file, starting at icon index i.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "ExtractIconEx", CharSet = CharSet.Auto)]
        private static extern int ExtractIconEx(string path, int i, IntPtr[] big, IntPtr[] small, uint op);
  
        /// <summary>
        /// Provide softwarelist to refresh UI.
        /// </summary>
        public ObservableCollection<SoftwareItem> Software
        {
            // UpdateAfterUninstall, UpdateAfterInstall and UpdateAfterRestore search this
            // collection by Name and Version to find the entry an operation touched.
            get { return _SoftwareContainerList; }
            set { _SoftwareContainerList = value; }
        }

        /// <summary>
        /// Provide softwarelist to refresh UI.
        /// </summary>
        public ObservableCollection<SoftwareItem> SoftwareOriginal
        {
            get { return _SoftwareContainerOriginalList; }
            set { _SoftwareContainerOriginalList = value; }
        }


        /// <summary>
        /// Provide EventWaitHandle used to handle reading database cross process.
        /// </summary>
        public EventWaitHandle EventHanderNet
        {
            // Exposes the named event so other code can share the same cross-process lock. When it
            // is null, UpdateDataBase, InitDatabase and ParseCommandLine skip their work, because
            // each tests for null before WaitOne.
            get { return _eventHandleNet; }
            set { _eventHandleNet = value; }
        }

        /// <summary>
        /// The SoftwareManagerService proxy.
        /// this proxy is constructed lazily for the first time uses.
        /// </summary>
        private SoftwareManagerProxy SoftwareProxy
        {
            get
            {
                // Every read calls LaunchVCAdmin first. When that returns false, the current
                // _softwareProxy is returned as it is, null or in whatever state it is in, and
                // every caller in this class checks for null before using it.
                if (LaunchVCAdmin())
                {
                    // A new callback handler and InstanceContext are built on every access. They
                    // are used only when a proxy has to be created or replaced.
                    ManageMySoftwareBLCallBack callBackHanlder = new ManageMySoftwareBLCallBack(this);
                    InstanceContext context = new InstanceContext(callBackHanlder);
                    if (_softwareProxy == null)
                    {
                        _softwareProxy = new SoftwareManagerProxy(context);
                        // WaitForVCAdminEvent takes the proxy by ref, so it may replace the
                        // instance just created.
                        SoftwareManagerProxy.WaitForVCAdminEvent(ref _softwareProxy, context);
                    }
                    else if (_softwareProxy.State == CommunicationState.Closed
                        || _softwareProxy.State == CommunicationState.Closing
                        || _softwareProxy.State == CommunicationState.Faulted)
                    {
                        // A proxy that is closing, closed or faulted cannot be reused. It is
                        // aborted to release its channel and a new one is built with the same
                        // callback context.
                        _softwareProxy.Abort();
                        _softwareProxy = new SoftwareManagerProxy(context);
                        SoftwareManagerProxy.WaitForVCAdminEvent(ref _softwareProxy, context);
                    }
                }
                return _softwareProxy;
            }
        }

        public bool IsOs64
        {
            get { return _bIsOs64; }
            set { _bIsOs64 = value; }
        }

		#region Event
		public event ProgressbarEventHandler OnProgressEvent;
		public event NewSoftwareEventHandler OnNewSoftware;
		/// <summary>
		/// Raised, when a subscriber exists, after the database or update state changes so
		/// subscribers can reload the list.
		/// </summary>
		public event ReGetSoftwareListEventHandler OnReGetSoftwareList;
		public event RefreshUpdateButtonEventHandler OnRefreshUpdateButtton;

		//event define for installation completed
		public event InstallCompletedEventHandler OnInstallCompletedEvent;

		public event InternetConnectionEventHandler OnInternetConnectionEvent;

		//event define for shutdown
		public event NotifyShutdownRestartedNeededEventHandler OnNotifyShutdownRestartedNeededEvent;

		public event NotifyConnectedToPaygNetworkEventHandler OnNotifyConnectedToPaygNetworkEvent;

		public event NotifyImportantInfoAlertEventHandler OnNotifyImportantInfoAlertEvent;
		public event NotifyPlugInPowerCordEventHandler OnNotifyPlugInPowerCordEvent;
		public event NotifyHDDSpaceNotEnoughEventHandler OnNotifyHDDSpaceNotEnoughEvent;

		#endregion

        /// <summary>
        /// Runs under MEF with the localization support passed in. Any exception during setup is
        /// swallowed, so _eventHandleNet can stay null, and the lock-guarded methods then do
        /// nothing.
        /// </summary>
        [ImportingConstructor]
        public SoftwareManager(ILocalizationSupport iLocalizationSupport)
        {
            _localizationSupport = iLocalizationSupport;
            try
            {
                this.IsOs64 = Environment.Is64BitOperatingSystem;
                // Needs _localizationSupport, so it runs only after that field has been assigned
                // above.
                SetLocalizationParameters();
                // Opens the machine-wide named event, or creates it when no process has created it
                // yet. A new event starts signaled in manual-reset mode, so waiters pass until
                // someone calls Reset. If the name already exists, its current state is kept and
                // the initial value is ignored.
                _eventHandleNet = new EventWaitHandle(true, EventResetMode.ManualReset, Constants.GLOBAL_EVENT_FOR_DATABASE);
            }
            catch
            {
                //need do nothing
            }
        }

        /// <summary>
        /// Asks a new factory whether the database is usable. Nothing is cached, so each call
        /// checks again.
        /// </summary>
        public bool ValidDatabase()
        {
            bool bRet = false;
            SoftwareInformationFactory factory = new SoftwareInformationFactory();
            bRet = factory.ValidDatabase();
            return bRet;
        }

		/// <summary>
		/// Replaces _utilities with an instance bound to the high-privilege helper and asks it to
		/// schedule a restart task. Later uses of _utilities in this class get that instance.
		/// </summary>
		public void RestartOrShutdownLater()
		{
            _utilities = new Utilities(this._highCommonFunc);
            _utilities.CreateClearRegistryTaskscheduler(RestartShutDown.Restart);
		}

		/// <summary>
		/// Starts an uninstall and returns at once; the result comes later through OnFinished,
		/// which calls onUninstallComplete on the UI dispatcher. The item and callback are stored
		/// in fields for OnFinished, so a second call before completion replaces them. When the
		/// admin service cannot be opened, or the item has no uninstall command, the callback runs
		/// directly with false on the calling thread.
		/// </summary>
		public void UninstallSoftwareItem(ref SoftwareItem softwareItem, Action<bool> onUninstallComplete)
		{
            try
            {
                _softwareItemUninstall = softwareItem;
                _onUninstallComplete = onUninstallComplete;
                _logger.Log("LaunchProgram start", Category.Info, Priority.High);
                _bFlag = FunctionExcuted.Uninstall;

                //Add adminprivilege check
                if (!LaunchVCAdmin())
                {
                    _onUninstallComplete(false);
                    return;
                }

                if (softwareItem != null && !string.IsNullOrEmpty(softwareItem.UninstallAppCommand))
                {
                    // start progress bar here
                    StartProgressBar(FunctionExcuted.Uninstall);

                    // parse the appcatalog of the selected item
                    string strUninstaller = string.Empty;
                    string strUninsallParameter = string.Empty;

                    // Returns [executable, arguments]. Either entry is null when it could not be
                    // found, and the log line below shows whether the executable was found.
                    string[] strParAll = ParseUninstallCommand(softwareItem.UninstallAppCommand);
                    strUninstaller = strParAll[0];
                    strUninsallParameter = strParAll[1];
                    _logger.Log( (strUninstaller != null).ToString() + " " + strUninstaller, Category.Info, Priority.High);

                    // Copied to a local because a lambda cannot capture a ref parameter.
                    var localSoftwareItem = softwareItem;
                    Thread uninstallThread = new Thread(
                        () =>
                        {
                            if (SoftwareProxy != null)
                            {
                                // The final argument is false here. RestoreSoftwareItem makes the
                                // same call with true.
                                SoftwareProxy.LaunchProgram(strUninstaller, strUninsallParameter, "", true, localSoftwareItem,false);
                            }
                        });

                    // A background thread, so a pending service call does not keep the process
                    // alive at exit.
                    uninstallThread.IsBackground = true;
                    uninstallThread.Start();
                   
                    _logger.Log("uninstallThread start", Category.Info, Priority.Medium);
                }
                else
                {
                    _onUninstallComplete(false);
                    _logger.Log("uninstallcommand is empty", Category.Info, Priority.Medium);
                }
            }
            catch
            {
                // On any exception the progress bar is hidden and the caller is told of failure
                // through the UI dispatcher at DataBind priority.
                _logger.Log("uninstall exception", Category.Info, Priority.Medium);
                EndProgressBar();
                _onUninstallComplete = onUninstallComplete;
                Action showErrorDlg = () => { _onUninstallComplete(false); };
                AppCore.UIDispatcher.Invoke(showErrorDlg, System.Windows.Threading.DispatcherPriority.DataBind);
            }
		}

		/// <summary>
		/// Follows the same pattern as UninstallSoftwareItem, but there is no command to parse. The
		/// service installs _softwareItemInstall on a background thread, and the Install case of
		/// OnFinished completes the work.
		/// </summary>
		public void InstallSoftwareItem(ref SoftwareItem softwareItem, Action<bool> onInstallComplete)
		{
            try
            {
                _onInstallComplete = onInstallComplete;
                _softwareItemInstall = softwareItem;
                _bFlag = FunctionExcuted.Install;
                 _logger.Log("InstallSoftwareItem start", Category.Info, Priority.Medium);

                //Add adminprivilege check
                if (!LaunchVCAdmin())
                {
                    _logger.Log("InstallSoftwareItem LaunchVCAdmin failed", Category.Info, Priority.Medium);
                    _onInstallComplete(false);
                    return;
                }


                // start progress bar here
                StartProgressBar(FunctionExcuted.Install);
                _logger.Log("InstallSoftwareItem start progress bar", Category.Info, Priority.Medium);

                Thread installThread = new Thread(() =>
                {
                    if (SoftwareProxy != null)
                    {
                        // The second argument is false here. Every restore-related install in this
                        // class passes true.
                        SoftwareProxy.InstallSoftwareItem(_softwareItemInstall, false);
                    }
                });

                installThread.IsBackground = true;
                installThread.Start();
                _logger.Log("installThread start", Category.Info, Priority.Medium);
            }
            catch
            {
                _logger.Log("install exception", Category.Info, Priority.Medium);
                EndProgressBar();
                Action showErrorDlg = () => { _onInstallComplete(false); };
                AppCore.UIDispatcher.Invoke(showErrorDlg, System.Windows.Threading.DispatcherPriority.DataBind);
            }
		}

		/// <summary>
		/// Restores a package in one of two ways. An ordinary package is uninstalled and then
		/// reinstalled; a driver module is reinstalled straight away. _bFlag is Restore in both
		/// cases, so OnFinished sends each completion to UpdateAfterRestore, which uses _bRestore
		/// and _bRestoreForDriver to tell the phases apart.
		/// </summary>
		public void RestoreSoftwareItem(ref SoftwareItem softwareItem, System.Action<bool> onRestoreComplete)
		{
			//we need to uninstall the existing version of the package,resolve the dependences,and then install the package.

			//we just uninstall and install the item.
            try
            {
                 _logger.Log("RestoreSoftwareItem start", Category.Info, Priority.Medium);
                _onRestoreComplete = onRestoreComplete;
                _softwareItemRestore = softwareItem;
                _bFlag = FunctionExcuted.Restore;

               string strUninstaller = string.Empty;
                string strUninsallParameter = string.Empty;

                string[] strParAll;

                // An item counts as a driver only when PartType is "Module" and ModuleType is
                // "Driver Module". Every other item goes through the uninstall half first.
                if (!(softwareItem.PartType == "Module" && softwareItem.ModuleType == "Driver Module"))
                {
                    strParAll = ParseUninstallCommand(softwareItem.UninstallAppCommand);
                    strUninstaller = strParAll[0];
                    strUninsallParameter = strParAll[1];
                     _logger.Log( strUninstaller + " " + strUninsallParameter, Category.Info, Priority.Medium);

                    //Add adminprivilege check
                    if (!LaunchVCAdmin())
                    {
                        _logger.Log("RestoreSoftwareItem LaunchVCAdmin failed", Category.Info, Priority.Medium);
                        _onRestoreComplete(false);
                        return;
                    }

                    // start progress bar here, but use uninstall progress bar
                    StartProgressBar(FunctionExcuted.Uninstall);
                    _logger.Log("RestoreSoftwareItem StartProgressBar", Category.Info, Priority.Medium);

                    // create auto start of windows after reboot
                    if (_softwareItemRestore.UninstallRestart || _softwareItemRestore.UninstallShutdown)
                    {
                        _utilities = new Utilities(this._highCommonFunc);
                        // When the uninstall needs a reboot or shutdown, a scheduled task is
                        // created with the text "SMID;ReleaseId". ContinueToInstall later splits a
                        // stored value of that same shape on ';' to resume the install after the
                        // restart.
                        _utilities.CreateTaskscheduler(_softwareItemRestore.Id + ";" + _softwareItemRestore.ReleaseId);
                    }

                    // strUninstaller is null or empty when parsing failed. The restore then ends
                    // at once with false and the progress bar is hidden.
                    if (softwareItem != null && !string.IsNullOrEmpty(strUninstaller))
                    {
                        var localSoftwareItem = softwareItem;
                        Thread uninstallThread = new Thread(
                            () =>
                            {
                                if (SoftwareProxy != null)
                                {
                                    // This is the same call as the plain uninstall except that the
                                    // final argument is true.
                                    SoftwareProxy.LaunchProgram(strUninstaller, strUninsallParameter, "", true, localSoftwareItem,true);
                                }
                            });

                        uninstallThread.IsBackground = true;
                        uninstallThread.Start();
                        _logger.Log("RestoreSoftwareItem uninstallThread start", Category.Info, Priority.Medium);
                    }
                    else
                    {
                        _logger.Log("RestoreSoftwareItem strInstaller is empty", Category.Info, Priority.Medium);
                        // warning dialog here
                        EndProgressBar();
                        _onRestoreComplete(false);
                    }
                }
                else if (softwareItem.PartType == "Module" && softwareItem.ModuleType == "Driver Module")
                {
                    _logger.Log("RestoreSoftwareItem driver restore", Category.Info, Priority.Medium);
                    // Set before the install starts, so UpdateAfterRestore takes its finishing
                    // branch on the first completion.
                    _bRestoreForDriver = true;

                    //Add adminprivilege check
                    if (!LaunchVCAdmin())
                    {
                        _logger.Log("RestoreSoftwareItem start vcadmin failed", Category.Info, Priority.Medium);
                        _onRestoreComplete(false);
                        return;
                    }

                    // start progress bar here
                    StartProgressBar(FunctionExcuted.Install);
                      _logger.Log("RestoreSoftwareItem start progress bar", Category.Info, Priority.Medium);

                    // driver package is installed directly without uninstalling first
                    Thread restoreThread = new Thread(() =>
                    {
                        if (SoftwareProxy != null)
                        {
                            SoftwareProxy.InstallSoftwareItem(_softwareItemRestore, true);
                        }
                    });

                    restoreThread.IsBackground = true;
                    restoreThread.Start();
                    _logger.Log("restoreThread start", Category.Info, Priority.Medium);
                }
                else
                {
                    _onRestoreComplete(false);
                    _logger.Log("Restore else", Category.Info, Priority.Medium);
                }
            }
            catch
            {
                _logger.Log("RestoreSoftwareItem exception", Category.Info, Priority.Medium);
                EndProgressBar();
                Action showErrorDlg = () => { _onRestoreComplete(false); };
                AppCore.UIDispatcher.Invoke(showErrorDlg, System.Windows.Threading.DispatcherPriority.DataBind);
            }
		}

        /// <summary>
        /// Builds the UI list from the database records. For each item it works out whether it is
        /// installed, which buttons to show and which group it belongs to. Records that fit no
        /// group are left out. The result replaces both Software and SoftwareOriginal with one
        /// shared collection, and is also handed back through the ref parameter.
        /// </summary>
        public void GetSoftwareList(ref ObservableCollection<SoftwareItem> softCollection)
        {
            ObservableCollection<SoftwareItem> softwarelist = new ObservableCollection<SoftwareItem>();

            SoftwareInformationFactory factory = new SoftwareInformationFactory();

            // Localized names and summaries come from the culture and region prepared by
            // SetLocalizationParameters.
            SoftwareInformation[] installedSoftwareList = factory.GetSoftwareList(false, _strCul, _strCulForSMDF, _strRegionForSMDF);
            foreach (SoftwareInformation softtemp in installedSoftwareList)
            {
                bool bIntalled = false;
                bool bValid = true;

                bool bDriver = false;
                if (softtemp.PartType == "Module" && softtemp.ModuleType == "Driver Module")
                    bDriver = true;
          
                string PathToApplication = _utilities.GetValidAppPath(softtemp.PathToApplication);
                // The verification path decides whether the item is installed. A version read from
                // that file means installed; otherwise a registry lookup for the record is tried.
                // A non-empty version from either source counts as installed.
                string strPathContant = ParseVerificationPath(softtemp.VerificationPath);
               
                string strVersionByFile = _utilities.ReadVersion(strPathContant);
                if (!string.IsNullOrEmpty(strVersionByFile))
                {
                    bIntalled = true;
                }
                else
                {
                    strVersionByFile = _utilities.FindVersionByRegistry(softtemp);
                    bIntalled = !(string.IsNullOrEmpty(strVersionByFile)) ? true : false;
                }

                // Default property values
                double doubInstalledSize = 0;

                if (!string.IsNullOrEmpty(softtemp.InstalledSize))
                {
                    try
                    {
                        doubInstalledSize = Convert.ToDouble(softtemp.InstalledSize);
                    }
                    catch
                    {
                        //need do nothing
                    }
                }
                bool bRestart = false;
                // The comparison is case-sensitive, so only exactly "Reboot" or "Shutdown" sets
                // the uninstall flags.
                if (string.Equals(softtemp.UninstallRebootShutdown, "Reboot"))
                {
                    bRestart = true;
                }
                bool bShutDown = false;
                if (string.Equals(softtemp.UninstallRebootShutdown, "Shutdown"))
                {
                    bShutDown = true;
                }
                bool bInstallRestart = false;
                if (softtemp.Reboot)
                {
                    bInstallRestart = true;
                }
                bool bInstallShutDown = false;
                bInstallRestart = true;
                // Assign htese value to masterability object property
                SoftwareItem softItem = new SoftwareItem()
                {
                    VersionCheckAfterInstall = softtemp.VersionCheckAfterInstallation,
                    Id = softtemp.SMID,
					ReleaseId = softtemp.ReleaseID,
					OriginalReleaseId = softtemp.OriginalReleaseID,
                    IsInstalled = bIntalled,
                    Name = softtemp.Name,
                    CompanyName = softtemp.Vendor,
                    PartType = softtemp.PartType,
                    Icon = softtemp.Icon,
                    Uninstallable = softtemp.Uninstallable,
                    InstalledSize = doubInstalledSize,
                    InstalledOn = softtemp.InstallOn,
                    UninstallRestart = bRestart,
                    UninstallShutdown = bShutDown,
                    InstallShutDown = bInstallShutDown,
                    InstallRestart = bInstallRestart,
                    CommandLineArguments = softtemp.CommandLineArguments,
                    OriginalVersion = softtemp.OriginalVersion,
                    Description = softtemp.Summary,
                    CustmerLabel = softtemp.CustomerLabel,
                    UninstallAppCommand = softtemp.UninstallAppCommand,
                    Recoverable = softtemp.Recoverable,
                    PathApp = PathToApplication,
                    ModuleType = softtemp.ModuleType,
                    VersionCheckPath = softtemp.VerificationPath,
                    HasUpdate = softtemp.HasUpdate
                };


                // Matched against the enum name text, so ato_nose items are those whose stored
                // Type equals "ato_nose".
                if (string.Equals(softtemp.Type, SoftwareType.ato_nose.ToString()))
                {
                    softItem.Type = SoftwareType.ato_nose;

                }

                // The displayed version is the detected file or registry version when there is
                // one. Otherwise it is the version expected after installation.
                if (!string.IsNullOrEmpty(strVersionByFile))// no learning, support later version of detector
                {
                    softItem.Version = strVersionByFile;
                }
                else
                {
                    softItem.Version = softtemp.VersionCheckAfterInstallation;
                }

                if (softtemp.MainCategory != null)
                {
                    softItem.Category = softtemp.MainCategory.CategoryName;
                    softItem.MainCategory = softtemp.MainCategory;
                    softItem.SubCategoryArray = softtemp.SubCategoryArray;
                }


                // Only the first CategoryInfo entry is used, both for LearnCategory here and for
                // grouping below.
                if (softtemp.CategoryInfo != null && softtemp.CategoryInfo.Length > 0)
                {
                    softItem.LearnCategory = softtemp.CategoryInfo[0].CategoryName;
                }

                // A null or absent icon path falls back to the default icon file.
                if (!System.IO.File.Exists(softItem.Icon))
                {
                    softItem.Icon = _defaultIconFile;
                }

                // ShowInstall
                softItem.ShowInstall = (softtemp.Recoverable && !bIntalled) ? true : false;

                if (!bIntalled && (softtemp.Type == SoftwareType.ato_nose.ToString()))
                {
                    softItem.ShowInstall = true;
                }

                // ShowUpdate value
                softItem.ShowUpdate = softtemp.HasUpdate ? true: false;

                // ShowLearn value   
                bool bCheckOS = false;
                // Learn More is offered only when the OS version is below 6.2 and the record has
                // learn content. For example, version 6.1 gives true and 10.0 gives false.
                Version osVersion = System.Environment.OSVersion.Version;
                Version version = new Version("6.2");
                if (osVersion < version)
                {
                    bCheckOS = true;
                }


                softItem.ShowLearnMore = (bCheckOS && softtemp.HasLearn) ? true : false;
         
                // ShowUninstall
                softItem.ShowUninstall = (bIntalled && softtemp.Uninstallable) ? true : false;

                // Show Restore
                if (bIntalled && softtemp.Recoverable && !string.IsNullOrEmpty(softtemp.UninstallAppCommand) && !bDriver)
                {
                    // Restore is shown for installed, recoverable items. A non-driver also needs
                    // an uninstall command, because its restore starts with an uninstall. A driver
                    // does not, because its restore only reinstalls.
                    softItem.ShowRestore = true;
                }
                else if (bIntalled && softtemp.Recoverable && bDriver != false)
                {
                    softItem.ShowRestore = true;
                }
                else
                {
                    softItem.ShowRestore = false;
                }

                // which group does it belong to?
                if (!bIntalled && (softtemp.Type==SoftwareType.ato_nose.ToString()))
                { 
                    // Groups are chosen in this order: not installed and ato_nose goes to
                    // Recommended; not installed but recoverable to Uninstalled; installed with a
                    // first category other than "Unknown" to Installed_Cat; installed with
                    // "Unknown" to Installed_NoCat. Anything else is marked invalid and dropped,
                    // for example an installed item without category info, or an absent item that
                    // is neither recoverable nor ato_nose.
                    softItem.Group = SoftwareGroup.Recommended;
                    
                }
                else
                if (!bIntalled && softtemp.Recoverable)
                {
                    softItem.Group = SoftwareGroup.Uninstalled;
                }
                else if (bIntalled && (softtemp.CategoryInfo != null
                    && softtemp.CategoryInfo.Length > 0
                    && (!string.Equals(softtemp.CategoryInfo[0].CategoryName,"Unknown"))))
                {
                    softItem.Group = SoftwareGroup.Installed_Cat;
                }
                else if (bIntalled && (softtemp.CategoryInfo != null
                    && softtemp.CategoryInfo.Length > 0
                    && (string.Equals(softtemp.CategoryInfo[0].CategoryName, "Unknown"))))
                {
                    softItem.Group = SoftwareGroup.Installed_NoCat;
                }
                else
                {
                    bValid = false;
                }

                if (bValid)
                {                   
                    softwarelist.Add(softItem);
                }
            }

            // The ref parameter is given a new collection rather than filled, so the collection
            // object the caller passed in is left unchanged.
            softCollection = softwarelist;

            _SoftwareContainerOriginalList = softCollection;
            _SoftwareContainerList = softCollection;
        }

		#region Interface methods which is called by the service to notify it the operation is completed.
		/// <summary>
		/// Raised after the install process is completed.
		/// </summary>
		/// <param name="bSuccess"></param>
		public void OnFinished(bool bSuccess)
		{
			//when register, just call update button directly.
            _bFeedback = true;
            // OnFinished is the completion entry point for every operation this class starts.
            _logger.Log("OnFinished " + bSuccess.ToString() + " " + _bFlag.ToString(), Category.Info, Priority.Medium);
			// _bFlag holds the last operation started by this instance, so the completion is
			// routed by it rather than by anything in the call. Unknown, the initial value, falls
			// into default and offers a restart on success.
			switch (_bFlag)
			{
				case FunctionExcuted.Uninstall:
					{

                        _logger.Log("OnFinished FunctionExcuted.Uninstall " + bSuccess.ToString(), Category.Info, Priority.Medium);
						// get the version of the softwareItem here
                        string strPathContant = _utilities.ReplacePathEnvironment(_softwareItemUninstall.VersionCheckPath);                        
                                                
                        // The database record is fetched for the registry lookup below.
                        SoftwareInformation softtemp = softwareInformationFactory.GetsoftwareByReleaseID(_softwareItemUninstall.ReleaseId);
                        
                        // The success flag passed in is not taken alone. The version is read again
                        // from the verification path and then the registry, and if either still
                        // finds the software, the uninstall counts as failed.
                        string strVersionByFile = _utilities.ReadVersion(strPathContant);
                        if (string.IsNullOrEmpty(strVersionByFile))
                        {
                            strVersionByFile = _utilities.FindVersionByRegistry(softtemp);
                        }

                        if (!string.IsNullOrEmpty(strVersionByFile))
                        {
                            bSuccess = false;
                        }
                        _logger.Log("OnFinished " + bSuccess.ToString() , Category.Info, Priority.Medium);	
						if (bSuccess)
						{
                            // List state is updated before the UI callback, so the callback
                            // already sees the item moved or removed.
                            UpdateAfterUninstall();
						}

                        EndProgressBar();
                        _logger.Log("OnFinished EndProgressBar()", Category.Info, Priority.Medium);
                        Action notifiy = () => { _onUninstallComplete(bSuccess); };
                        // Dispatcher.Invoke blocks this thread until the callback has run on the
                        // UI thread.
                        AppCore.UIDispatcher.Invoke(notifiy,System.Windows.Threading.DispatcherPriority.DataBind);
                        _logger.Log("OnFinished AppCore.UIDispatcher.Invoke(notifiy", Category.Info, Priority.Medium);
						if (bSuccess)
						{
							// The reboot or shutdown request is raised only after the UI has been
							// told of success.
							if (_softwareItemUninstall.UninstallRestart || _softwareItemUninstall.UninstallShutdown)
							{
								//run shutdown restart
								SendUninstallRebootShutdownEvent(_softwareItemUninstall);
							}
						}
					}
					break;
				case FunctionExcuted.Install:
                    _logger.Log("OnFinished FunctionExcuted.Install " + bSuccess.ToString(), Category.Info, Priority.Medium);
					if (bSuccess)
					{
						UpdateAfterInstall();
					}
					
					EndProgressBar();
					{
                        Action notifiy = () => { _onInstallComplete(bSuccess); };
                        AppCore.UIDispatcher.Invoke(notifiy, System.Windows.Threading.DispatcherPriority.DataBind);
					}
					if (bSuccess)
					{
						//run shutdown restart
						SendInstallRebootShutdownEvent(_softwareItemInstall);
					}
					break;
				case FunctionExcuted.Restore:
					_logger.Log("OnFinished FunctionExcuted.Restore  " + bSuccess.ToString(), Category.Info, Priority.Medium);
					// Every completion while _bFlag is Restore goes to UpdateAfterRestore, for
					// both the uninstall half and the install half.
					UpdateAfterRestore(bSuccess);
					break;
				// ContinueToInstall sets this flag, so the install it starts after a restart
				// finishes here without touching the list or any UI callback.
				case FunctionExcuted.ContinueRestore:
					// do nothing
					_logger.Log("OnFinished FunctionExcuted.ContinueToInstall  " + bSuccess.ToString(), Category.Info, Priority.Medium);
					break;
				default:
					if (bSuccess)
					{
						ShowRebootOrShutDownDiaglog( RestartShutDown.Restart);
					}
					break;
			}
		}
		#endregion

		/// <summary>
		/// Asks for a restart or shutdown. Subscribers of OnNotifyShutdownRestartedNeededEvent get
		/// the request when there are any. Otherwise a new Wcf.SoftwareManager pops up its dialog
		/// for a placeholder item whose install and uninstall flags carry the choice.
		/// </summary>
		public void ShowRebootOrShutDownDiaglog(RestartShutDown flag)
		{
			ShutdownRestartedNeededEventArgs args = null;
			SoftwareItem item = new SoftwareItem();
			if (flag == RestartShutDown.Restart)
			{
				// Reboot
				item.InstallRestart = true;
				item.UninstallRestart = true;

			}
			else
			{
				item.InstallShutDown = true;
				item.UninstallShutdown = true;
			}
			args = new ShutdownRestartedNeededEventArgs()
			{
				RestartOrShutDown = flag == RestartShutDown.Shutdown ? RestartShutDown.Shutdown : RestartShutDown.Restart,
			};

			if (OnNotifyShutdownRestartedNeededEvent != null)
			{
				OnNotifyShutdownRestartedNeededEvent(this, args);
			}
			else
			{
				ManageMySoftwareBL.Wcf.SoftwareManager softwaremanager = new ManageMySoftwareBL.Wcf.SoftwareManager();
				softwaremanager.PopUpDialog(item, true);
			}
		}

        /// <summary>
        /// Resumes a restore after a reboot or shutdown. It reads "SMID;ReleaseId" from the
        /// registry, removes the scheduled task and the registry value, rebuilds a SoftwareItem
        /// from the database and starts its install. A failure to open the admin service, or any
        /// exception, produces a toast rather than a callback, because no caller is waiting.
        /// </summary>
        public void ContinueToInstall()
        {
			try
			{
				//get the software
				_bFlag = FunctionExcuted.ContinueRestore;
				_bRestore = true;
               
                // Only values containing ';' are used, and only the first two parts are read. For
                // "a;b;c" the SMID is a and the release id is b. A value without ';' makes the
                // method do nothing.
                string strRegValue = VCCommonFunc.GetRegistryValue(Constants.MMS_CONTINUETOINSTALL);

				//for backup
				if (!string.IsNullOrEmpty(strRegValue)
						&& strRegValue.Contains(";"))
				{
					string[] strIDArray = strRegValue.Split(new char[] { ';' });
					//start the progress bar
					string strSMID = strIDArray[0];
					string strReleaseID = strIDArray[1];


                    // remove restart task
                    Utilities utilities = new Utilities(this._highCommonFunc);
                    // Removing both the task and the registry value keeps the resume from running
                    // again at the next start.
                    utilities.DeleteTaskscheduler();
                                        
                    //remove the register
                    // clear to void executing multi time

                    if (_highCommonFunc != null)
                    {
                        _highCommonFunc.DeleteRegistryValue(Constants.MMS_CONTINUETOINSTALL);
                    }
                    
					SoftwareInformation item = softwareInformationFactory.GetsoftwareByReleaseID(strReleaseID);

                    // avoid auto continue to install
                    SoftwareNameSummary nameSum = softwareInformationFactory.GetSoftwareNameSummary(strReleaseID, this._strCulForSMDF, _strRegionForSMDF);
                    // The name is replaced by the localized one for the current SMDF culture and
                    // region, so any toast below shows it.
                    item.Name = nameSum.Name;

                    if (item != null)
                    {

                        bool bIntalled = false;
                        string strPathApp = _utilities.GetValidAppPath(item.PathToApplication);

                 //parse the appcatalog of the selected item
                string strPathContant = ParseVerificationPath(item.VerificationPath);

                // Only the file version sets IsInstalled here; the registry is not consulted.
                string strVersionByFile = _utilities.ReadVersion(strPathContant);
                        if (!string.IsNullOrEmpty(strVersionByFile))
                        {
                            bIntalled = true;
                        }

                        // Default property values
						double doubInstalledSize = 0;
                        if (!string.IsNullOrEmpty(item.InstalledSize))
                        {
                            try
                            {
                                doubInstalledSize = Convert.ToDouble(item.InstalledSize);
                            }
                            catch (Exception)
                            {
                                //need do nothing
                            }
                        }
                        bool bRestart = false;
                        if (string.Equals(item.UninstallRebootShutdown, "Reboot"))
                        {
                            bRestart = true;
                        }
                        bool bShutDown = false;
                        if (string.Equals(item.UninstallRebootShutdown, "Shutdown"))
                        {
                            bShutDown = true;
                        }
                        bool bInstallRestart = false;
                        if (item.Reboot)
                        {
                            bInstallRestart = true;
                        }
                        bool bInstallShutDown = false;


                        // Assign htese value to masterability object property
                        SoftwareItem itemToInstall = new SoftwareItem()
                        {
                            Id = item.SMID,
                            IsInstalled = bIntalled,
                            Name = item.Name,
                            CompanyName = item.Vendor,
                            PartType = item.PartType,
                            Icon = item.Icon,
                            Uninstallable = item.Uninstallable,
                            Version = item.Version,
                            InstalledSize = doubInstalledSize,
                            InstalledOn = item.InstallOn,
                            UninstallRestart = bRestart,
                            UninstallShutdown = bShutDown,
                            InstallShutDown = bInstallShutDown,
                            InstallRestart = bInstallRestart,
                            CommandLineArguments = item.CommandLineArguments,
                            OriginalVersion = item.OriginalVersion,
                            Description = item.Summary,
                            CustmerLabel = item.CustomerLabel,
                            UninstallAppCommand = item.UninstallAppCommand,
                            Recoverable = item.Recoverable,
                            PathApp = strPathApp,
                        };


                         // Stored in the field so the exception handler below can name the item in
                         // its toast.
                         _softwareItemRestore = itemToInstall;

                        //Add adminpriviledge check
                        if (!LaunchVCAdmin())
                        {
                            _logger.Log("RestoreSoftwareItem LaunchVCAdmin failed", Category.Info, Priority.Medium);
                            //start a toast
                            if (_notification != null)
                            {
                                // The localized text is a format string with the item name as {0}.
                                // A missing key yields the bracketed key text instead.
                                string msg = string.Format(GetL10nResource("10.06_LinkedMessage_1c"), itemToInstall.Name);
                                _notification.NotifyUserAsync(false, msg, "",
                                    NotificationType.restore,
                                    ToastDuration.proj_guideline,
                                    string.Empty);
                            }
                            return;
                        }

                        Thread installThread = new Thread(() =>
                        {
                            if (SoftwareProxy != null)
                            {
                                SoftwareProxy.InstallSoftwareItem(itemToInstall, true);
                            }
                        });

                        installThread.IsBackground = true;
                        installThread.Start();
                        _logger.Log("RestoreSoftwareItem continue installThread start", Category.Info, Priority.Medium);


                    }
                }
            }
            catch
            {
                _logger.Log("RestoreSoftwareItem exception", Category.Info, Priority.Medium);
                if (_notification != null)
                {
                    string msg = string.Format(GetL10nResource("10.06_LinkedMessage_1d"), _softwareItemRestore.Name);
                    _notification.NotifyUserAsync(false, msg, "",
                        NotificationType.restore,
                        ToastDuration.proj_guideline,
                        string.Empty);
                }
            }
        }

        public void RestartComputer()
        {
            SystemInfo.RestartSystem();
        }

        public void ShutdownComputer()
        {
            SystemInfo.ShutdownSystem();
        }
               
        private string ParseVerificationPath(string strVerificationPath)
        {
            // Turns a stored verification path into a concrete file path. A value containing ';'
            // must split into exactly two parts, 64-bit first and 32-bit second. For example,
            // "A;B" gives A on a 64-bit OS and B otherwise, while "A;B;C" gives an empty string.
            // Environment variables are then expanded by ReplacePathEnvironment.
            string strPathContant = string.Empty;

            //In some case, the csv contains info for both 32 bit and 64 bit in the path . in this case split it .
            if (strVerificationPath.Contains(";"))
            {
                string[] strArray = strVerificationPath.Split(new char[] { ';' });
                if (null != strArray && 2 == strArray.Length)
                {
                    strPathContant = Environment.Is64BitOperatingSystem ? strArray[0] : strArray[1];
                }
            }
            else
            {
                strPathContant = strVerificationPath;
            }

            // process path system environment variable
            strPathContant = _utilities.ReplacePathEnvironment(strPathContant);

            return strPathContant;
        }

		#region Update UI after install/restore
		/// <summary>
		/// Updates the uninstalled item after a confirmed uninstall. The loop only finds the list
		/// entry matching _softwareItemUninstall by Name and Version; the flags are changed on
		/// _softwareItemUninstall itself. A recoverable item stays listed in Uninstalled with
		/// Install shown; any other item's matching entry is removed. When nothing matches,
		/// itemRemoved is still the new placeholder, so Remove finds nothing.
		/// </summary>
		private void UpdateAfterUninstall()
		{
			//After uninstalled the item,update the installed,uninstall buttons and the item status whether should be removed from the list or add to the "not install row".

			if (Software != null)
			{
				SoftwareItem itemRemoved = new SoftwareItem();

				foreach (SoftwareItem item in Software)
				{
					if (item.Name.Equals(_softwareItemUninstall.Name) &&
						item.Version.Equals(_softwareItemUninstall.Version))
					{	

						_softwareItemUninstall.IsInstalled = false;
						_softwareItemUninstall.ShowUninstall = false;

                        _softwareItemUninstall.ShowUpdate = false;
                        _softwareItemUninstall.ShowRestore = false;

						// Version falls back to the expected post-install version, which is what a
						// not-installed entry shows in GetSoftwareList.
						_softwareItemUninstall.Version = _softwareItemUninstall.VersionCheckAfterInstall;
						                        

                        if (_softwareItemUninstall.Recoverable)
                        {
                            _softwareItemUninstall.ShowInstall = true;
                            _softwareItemUninstall.Group = SoftwareGroup.Uninstalled;
                        }
                        else
                        {
                            itemRemoved = item;
                        }

						if (_softwareItemUninstall.ShowInstall)
						{
							// NewVersion is set only when Install is now offered, that is, for
							// recoverable items.
							_softwareItemUninstall.NewVersion = _softwareItemUninstall.OriginalVersion;
						}

						break;
					}
				}
                _logger.Log("UpdateAfterUninstall before remove item", Category.Info, Priority.Medium);
				Software.Remove(itemRemoved);
			}
		}

		/// <summary>
		/// After a successful install, takes the item out of the not-installed state. Install is
		/// hidden, Uninstall is shown if allowed, Restore is shown if recoverable, the group
		/// depends on whether LearnCategory is set, and today's date is stored. Nothing changes
		/// when no list entry matches the item's Name and Version.
		/// </summary>
		private void UpdateAfterInstall()
		{

			string strTrueUninstallCommand = ParseUninstallCommand(_softwareItemInstall.UninstallAppCommand)[0];
             _logger.Log("ParseUninstallCommand", Category.Info, Priority.Medium);
			if (Software != null)
			{
				foreach (SoftwareItem item in Software)
				{
					if (item.Name.Equals(_softwareItemInstall.Name) && 
						item.Version.Equals(_softwareItemInstall.Version))
					{
						_softwareItemInstall.ShowInstall = false;
						if (_softwareItemInstall.Uninstallable)
						{
							_softwareItemInstall.ShowUninstall = true;
						}
						else
						{
							_softwareItemInstall.ShowUninstall = false;
						}

						if (_softwareItemInstall.HasUpdate)
						{
							_softwareItemInstall.ShowUpdate = false;
						}

						if (_softwareItemInstall.Recoverable )
						{
							_softwareItemInstall.ShowRestore = true;
						}

                        if (!string.IsNullOrEmpty(_softwareItemInstall.LearnCategory))
						{
							_softwareItemInstall.Group = SoftwareGroup.Installed_Cat;
						}
						else
						{
							_softwareItemInstall.Group = SoftwareGroup.Installed_NoCat;
						}

						// D2 pads month and day to two digits and D4 pads the year to four, giving
						// MM/DD/YYYY.
						_softwareItemInstall.InstalledOn =
							string.Format("{0:D2}/{1:D2}/{2:D4}", DateTime.Today.Month, DateTime.Today.Day, DateTime.Today.Year);

						// Version is replaced only after the match, because the search above
						// compares the old Version.
						_softwareItemInstall.Version = _softwareItemInstall.OriginalVersion;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Handles both halves of a restore. With neither flag set, the completion is the uninstall
		/// half: it is confirmed by re-reading the file version, and then either a reboot or
		/// shutdown is requested, with the scheduled task resuming later, or the install half
		/// starts at once. With either flag set, the completion is the install half: buttons and
		/// date are refreshed, the caller is told and both flags are cleared.
		/// </summary>
		private void UpdateAfterRestore(bool bSuccess)
		{
			//start uninstall , then install
			//if it's "restore all", need continue to install
			// determine item name/version to change group
			if (!_bRestore && !_bRestoreForDriver)
			{
                _logger.Log("restore uninstall finish", Category.Info, Priority.Medium);
				_bRestore = true;

				// Only the verification file is checked here. A version still found turns a
				// reported success into failure.
				string strPathContant = _utilities.ReplacePathEnvironment(_softwareItemRestore.VersionCheckPath);
                
                string strVersionByFile = _utilities.ReadVersion(strPathContant);
                if (!string.IsNullOrEmpty(strVersionByFile))
                {
                    bSuccess = false;
                }
                _logger.Log("restore uninstall finish  " + bSuccess.ToString(), Category.Info, Priority.Medium);
				// Progressbar ends
				EndProgressBar();
                if (bSuccess)
                {
                    //Restart or Shutdown
                    if (_softwareItemRestore.UninstallRestart || _softwareItemRestore.UninstallShutdown)
                    {
                        softwareInformationFactory.GetsoftwareByReleaseID(_softwareItemRestore.ReleaseId);
                        SendUninstallRebootShutdownEvent(_softwareItemRestore);
                    }
                    else if (bSuccess && !_softwareItemRestore.UninstallRestart && !_softwareItemRestore.UninstallShutdown)
                    {
                        // The install half keeps _bFlag at Restore, so its completion comes back
                        // here with _bRestore already true.
                        StartProgressBar(FunctionExcuted.Install);

                        // continue with the install part of the restore
                        Thread restoreThread = new Thread(() =>
                        {
                            if (SoftwareProxy != null)
                            {
                                SoftwareProxy.InstallSoftwareItem(_softwareItemRestore, true);
                            }
                        });

                        restoreThread.IsBackground = true;
                        restoreThread.Start();
                    }
                }
                else
                {
                    //to remove the register code if restart or shut down fail
                    _utilities = new Utilities(this._highCommonFunc);
                    // After a failed uninstall half, the reboot task made by RestoreSoftwareItem
                    // is removed and the caller is told. _bRestore is reset so the next restore
                    // starts from the uninstall half.
                    _utilities.DeleteTaskscheduler();

                    Action notifiy = () => { _onRestoreComplete(bSuccess); };
                    AppCore.UIDispatcher.Invoke(notifiy, System.Windows.Threading.DispatcherPriority.DataBind);
                    _bRestore = false;
                    _logger.Log("restore uninstall failed", Category.Info, Priority.Medium);
                }
			}
            else if ((_bRestore || _bRestoreForDriver))
			{
				//restore uninstall success
				if (bSuccess)
				{
                    _logger.Log("restore install finish", Category.Info, Priority.Medium);
					if (Software != null)
					{
						foreach (SoftwareItem item in Software)
						{
							if (item.Name.Equals(_softwareItemRestore.Name) &&
								item.Version.Equals(_softwareItemRestore.Version))
							{
								_softwareItemRestore.ShowInstall = false;
								if (_softwareItemRestore.Uninstallable)
								{
									_softwareItemRestore.ShowUninstall = true;
								}
								else
								{
									_softwareItemRestore.ShowUninstall = false;
								}

								if (_softwareItemRestore.HasUpdate)
								{
									_softwareItemRestore.ShowUpdate = true;
								}
								else
								{
									_softwareItemRestore.ShowUpdate = false;
								}

								if (_softwareItemRestore.ShowRestore)
								{
									_softwareItemRestore.ShowRestore = true;
								}

								// Version becomes the expected post-install version only after the
								// match, because the search above compares the old value.
								_softwareItemRestore.Version = _softwareItemRestore.VersionCheckAfterInstall;

								_softwareItemRestore.InstalledOn =
									string.Format("{0:D2}/{1:D2}/{2:D4}", DateTime.Today.Month, DateTime.Today.Day, DateTime.Today.Year);

								break;
							}
						}
					}

				}

				EndProgressBar();

                // Notify the UI
                Action notifiy = () => { _onRestoreComplete(bSuccess); };
                AppCore.UIDispatcher.Invoke(notifiy, System.Windows.Threading.DispatcherPriority.DataBind);
                _bRestore = false;
                _bRestoreForDriver = false;

                // The reboot or shutdown follows the item's install flags, not its uninstall
                // flags.
                if (bSuccess)
                {
                    //Restart or Shutdown
                    SendInstallRebootShutdownEvent(_softwareItemRestore);
                }
            }

        }

		/// <summary>
		/// Raises a request from the install flags: Shutdown when InstallShutDown is set, Restart
		/// otherwise. Items built by GetSoftwareList have InstallShutDown false, so they request a
		/// restart. Unlike ShowRebootOrShutDownDiaglog, nothing happens when there is no
		/// subscriber.
		/// </summary>
		private void SendInstallRebootShutdownEvent(SoftwareItem softwareItem)
		{
			if (OnNotifyShutdownRestartedNeededEvent != null)
			{
				ShutdownRestartedNeededEventArgs args = new ShutdownRestartedNeededEventArgs()
				{
                    RestartOrShutDown = softwareItem.InstallShutDown ? RestartShutDown.Shutdown : RestartShutDown.Restart
				};
				OnNotifyShutdownRestartedNeededEvent(this, args);
			}
		}

		/// <summary>
		/// Same as the install variant, but driven by UninstallShutdown, which GetSoftwareList sets
		/// only when UninstallRebootShutdown is exactly "Shutdown".
		/// </summary>
		private void SendUninstallRebootShutdownEvent(SoftwareItem softwareItem)
		{
			if (OnNotifyShutdownRestartedNeededEvent != null)
			{
				ShutdownRestartedNeededEventArgs args = new ShutdownRestartedNeededEventArgs()
				{
					RestartOrShutDown = softwareItem.UninstallShutdown ? RestartShutDown.Shutdown : RestartShutDown.Restart
				};
				OnNotifyShutdownRestartedNeededEvent(this, args);
			}
		}

		#endregion

		#region ProgressBer Start/End
		/// <summary>
		/// Shows an indeterminate, non-cancellable progress bar with localized texts. Restore and
		/// other values set no title or description, which is why the restore paths pass Install or
		/// Uninstall instead. Nothing happens when no progress service was imported.
		/// </summary>
		private void StartProgressBar(FunctionExcuted function)
		{
			//send Progress event to the ui.
			if (_progress != null)
			{
				_progress.IsIndeterminateProgress = true;
				_progress.IsVisible = true;
                _progress.Progress = 100; // for indeterminate slide, only 100 is valid

                //strCul related, get localization resource
                _progress.ToolBranding = string.Empty;
                _progress.EnableCancelButton = false;
                switch (function)
                {
                    case FunctionExcuted.Install:
                        {
                            _progress.Title = GetL10nResource("10.20_HeadingDetail_1a");
                            _progress.Description = GetL10nResource("10.20_ProgressBar_2a");
                        }
                        break;
                    case FunctionExcuted.Uninstall:
                        {
                            _progress.Title = GetL10nResource("10.21_HeadingDetail_1a");
                            _progress.Description = GetL10nResource("10.21_ProgressBar_2a");
                        }
                        break;
                    case FunctionExcuted.Restore:
                        break;
                    default:
                        break;
                }
			}
		}

		/// <summary>
		/// Resets progress to 0 and hides the bar; StartProgressBar sets both again for the next
		/// operation.
		/// </summary>
		private void EndProgressBar()
		{
            _progress.Progress = 0;
			_progress.IsVisible = false;
		}		
		#endregion

		#region Handle install,uninstall and restore

		/// <summary>
		/// Parse the uninstall command.
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		private string[] ParseUninstallCommand(string command)
		{
			// Splits a stored uninstall command into [executable, arguments]. A ';' separates a
			// 64-bit variant from a 32-bit one, chosen by the OS. Commands mentioning wmic keep
			// the whole chosen text in the first entry and leave the arguments null. Both entries
			// stay null when the command is empty or parsing throws, so callers must check.
			string[] strParAll = new string[2];

			try
			{
				if (!string.IsNullOrEmpty(command))
				{
					if (command.Contains(";"))// splite the param with 32 and 64 bit
					{
						string[] strParams = command.Split(new char[] { ';' });

						if (strParams != null)
						{
							if (strParams[0].ToLowerInvariant().Contains("wmic"))
							{
								// wmic task needs no install/uninstall
								strParAll[0] = Environment.Is64BitOperatingSystem ? strParams[0] : strParams[1];
							}
							else
							{
								// to remove "\r\r\n"
								string strFilterString = "\r\r\n";

								// Only the first "\r\r\n" in the chosen variant is removed. For
								// example, "x\r\r\ny" becomes "xy".
								string strCommand = string.Empty;
								if (Environment.Is64BitOperatingSystem)
								{
									strCommand = strParams[0];
									if (strParams[0].Contains(strFilterString))
									{
										int index = strParams[0].IndexOf(strFilterString);
										strCommand = strParams[0].Remove(index, strFilterString.Length);

									}
								}
								else
								{
									strCommand = strParams[1];
									// remove the string from 32-bit command
									if (strParams[1].Contains(strFilterString))
									{
										int index = strParams[1].IndexOf(strFilterString);
										strCommand = strParams[1].Remove(index, strFilterString.Length);

                                    }
								}
                                strParAll = GetUninstallCommandSection(strCommand);
							}
						}
					}
					else if (command.ToLowerInvariant().Contains("wmic"))
					{
						// wmic task needs no install/uninstall
						strParAll[0] = command;
					}
					else
					{
                        strParAll = GetUninstallCommandSection(command);
					}
				}
			}
			catch
			{
				//parse failed
			}
			return strParAll;
		}

        /// <summary>
        /// Get the Installer/Uninstaller part from a whole command section.
        /// </summary>
        /// <param name="strCommand"></param>
        /// <returns></returns>
        private string[] GetUninstallCommandSection(string strCommand)
        {
            // Separates the executable from its arguments. With quotes, the executable is the text
            // between the first and last quote, and the arguments start two characters after the
            // last quote. For the 19-character command "C:\A\setup.exe" /x, the quotes sit at 0
            // and 15, so the executable is C:\A\setup.exe and the arguments are Substring(17),
            // "/x".
            string[] strParAll = new string[2];
            #region Get the setup part from a whole command section.
            if (!string.IsNullOrEmpty(strCommand))
            {
                if (strCommand.Contains("\""))
                {
                    string strTemp = string.Empty;
                    int iFirst = strCommand.IndexOf("\"");
                    int iSecond = strCommand.LastIndexOf("\"");

                    // A single quote is dropped and the path is cut just after the last
                    // "setup.exe", whose 9 characters are kept.
                    if (iFirst == iSecond)
                    {
                        strTemp = strCommand.Remove(iFirst, 1);
                        int secondSetupindex = strTemp.LastIndexOf("setup.exe");
                        strTemp = strTemp.Substring(0, secondSetupindex + 9);
                    }
                    if (iSecond > iFirst)
                    {
                        strTemp = strCommand.Substring(iFirst + 1, iSecond - iFirst - 1);
                    }
                    //It is special processing for Gate Way. Because the installer in path of inf file, We have to repair the path.
                    if (strTemp.ToLowerInvariant().Contains("setup.exe"))
                    {
                        // Paths to setup.exe get their environment variables expanded. When the
                        // file is absent under Constants.PROGRAMFILES, Constants.PROGRAMFILESX is
                        // put in its place by text substitution.
                        strParAll[0] = _utilities.ReplacePathEnvironment(strTemp);

                        //in 64bit operation system, Programm Files can not be found.
                        if (!System.IO.File.Exists(strParAll[0])
                            && strParAll[0].Contains(Constants.PROGRAMFILES)
                            && !strParAll[0].Contains(Constants.PROGRAMFILESX))
                        {
                            strParAll[0] = strParAll[0].Replace(Constants.PROGRAMFILES, Constants.PROGRAMFILESX);
                        }
                    }
                    else
                    {
                        strParAll[0] = strTemp;
                    }

                    // Arguments exist only when the command extends past the closing quote plus
                    // one separator character.
                    if (strCommand.Length > iSecond + 2)
                    {
                        strParAll[1] = strCommand.Substring(iSecond + 2);
                    }
                }
                else
                {
                    // Without quotes, the executable ends at the last match of Constants.EXE, or
                    // else Constants.MSI, or else Constants.BAT. The path keeps four characters
                    // from that match, and the arguments begin one character further on. A match
                    // at index 0, or no match, leaves both entries null.
                    int iExtra = 0;
                    string strPath = string.Empty;
                    string strPathContant = string.Empty;
                    if (strCommand.Contains(Constants.EXE))
                    {
                        iExtra = strCommand.LastIndexOf(Constants.EXE);
                    }
                    else if (strCommand.Contains(Constants.MSI))
                    {
                        iExtra = strCommand.LastIndexOf(Constants.MSI);
                    }
                    else if (strCommand.Contains(Constants.BAT))
                    {
                        iExtra = strCommand.LastIndexOf(Constants.BAT);
                    }

                    if (iExtra != 0 && iExtra != -1)
                    {
                        strPath = strCommand.Substring(0, iExtra + 4);
                        if (strPath.ToLowerInvariant().Contains("setup.exe"))
                        {
                            strParAll[0] = _utilities.ReplacePathEnvironment(strPath);
                            // Same Program Files substitution as the quoted case, but skipped when
                            // the path text contains "msi".
                            if (!System.IO.File.Exists(strParAll[0])
                                && strParAll[0].Contains(Constants.PROGRAMFILES)
                                && !strParAll[0].Contains(Constants.PROGRAMFILESX)
                                && !strParAll[0].Contains("msi"))
                            {
                                strParAll[0] = strParAll[0].Replace(Constants.PROGRAMFILES, Constants.PROGRAMFILESX);
                            }
                        }
                        else
                        {
                            strParAll[0] = strPath;
                        }


                        if (strCommand.Length > iExtra + 5)
                        {
                            strParAll[1] = strCommand.Substring(iExtra + 5);
                        }
                    }
                }
            }
            #endregion
            return strParAll;
        }

        #endregion

        /// <summary>
        /// Looks up a key in this plug-in's resources. A missing key comes back as the key in
        /// brackets, for example "[abc]", so the UI shows which text was not found.
        /// </summary>
        private string GetL10nResource(string key)
        {
            object result = _localizationService.GetLocalizedResource(Constants.PLUGIN_NAME, key) ?? string.Format("[{0}]", key);
            return result.ToString();
        }


        /// <summary>
        /// True when the current process is named VCAdmin or the thread principal is in the
        /// Administrators role.
        /// </summary>
        private bool IsInVCAdminProcess()
        {
            bool bRet = false;
            string strProcessName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;

            if (strProcessName == "VCAdmin" || IsHasAdminPriviledge())
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Reports whether the helper service could be opened. The install, uninstall and restore
        /// paths, and every SoftwareProxy access, depend on it.
        /// </summary>
        private bool LaunchVCAdmin()
        {
            //Replace launching the VCAdmin with Create and open the Service named VAIOCareHelperSoftware.
            return VCCommonFunc.Instance.OpenVCAdminServic();
        }

        /// <summary>
        /// Checks the Administrators role by switching the app domain to WindowsPrincipal policy
        /// and reading Thread.CurrentPrincipal. bRet starts as true, so an exception during the
        /// check is reported as having administrator rights.
        /// </summary>
        private bool IsHasAdminPriviledge()
        {
            bool bRet = true;

            try
            {
                AppDomain dom = Thread.GetDomain();

                // Without this policy, Thread.CurrentPrincipal would not be a WindowsPrincipal and
                // the cast below would fail.
                dom.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);

                WindowsPrincipal principal = (WindowsPrincipal)Thread.CurrentPrincipal;
                bRet = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                //keep the default value
            }
            return bRet;
        }

        /// <summary>
        /// Handles a published update message whose target is "-managemysoftware", in any case.
        /// When its software list differs from the last one, the method takes the cross-process
        /// lock, applies the list to files and database, and refreshes the UI. Other targets and
        /// unchanged lists are ignored, and every exception is swallowed.
        /// </summary>
        public void ParseCommandLine(MessageInfoXME xme)
        {
            bool bRelease = false;
            if (string.Equals(xme.EventTarget.ToLowerInvariant(), "-managemysoftware"))
            {
                try
                {
                    //update for learn arrow without icon updating
                    
                    if (CompareWithLastList(xme.SoftwareList))
                    {
                       // Refeh UI if there is difference between 2 lists.
				        
                        if (_eventHandleNet != null && _eventHandleNet.WaitOne(10 * 60 * 1000))
                        {
                            // 10 * 60 * 1000 ms is ten minutes. If the lock is still held after
                            // that, the message is skipped and bRelease stays false, so finally
                            // does not set an event this call never reset.
                            bRelease = true;
                            // Reset blocks other waiters in any process until finally sets the
                            // event. The last list is replaced before parsing, so a list that
                            // fails to apply is not retried until a different list arrives.
                            _eventHandleNet.Reset();

                            // For next time to compare list
                            _lastUpdateSoftwareList = xme.SoftwareList;

                            // Parse xme list
                            ParseUpdateSoftwareList(xme.SoftwareList);

                            // whether there is shell or not

                            if (VCCommonFunc.Instance.IsProcessRunning(VAIOSHELLNAME)
                                && (OnReGetSoftwareList != null))
                            {
                                // When the shell process is running and a subscriber is attached,
                                // the UI reloads the list itself. Otherwise the Wcf manager's
                                // contract is asked to refresh the update button.
                                EventArgs args = new EventArgs();
                                OnReGetSoftwareList(this, args);
                            }
                            else
                            {
                                ManageMySoftwareBL.Wcf.SoftwareManager manager = new ManageMySoftwareBL.Wcf.SoftwareManager();
                                // update the button state
                                manager._iSoftwareManagerCompleteContract.RefeshUpdateBtn();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    //need do nothing
                }
                finally
                {
                    // Sets the event only if this call reset it, so a timed-out wait never
                    // releases a lock held by someone else.
                    if (bRelease && _eventHandleNet != null)
                    {
                        _eventHandleNet.Set();
                    }
                }
            }
        }
        /// <summary>
        /// Parse the list to update local XSMDF Info
        /// </summary>
        /// <param name="updateSoftwareList"></param>
        private void ParseUpdateSoftwareList(List<VAIOCareToolkit.PubSub.UpdateSoftware> updateSoftwareList)
        {
            // Applies each entry that has an SMID. With the flag true, the icon and XSMDF are
            // copied locally and the XSMDF is parsed into the database; a recorder row is kept for
            // ato-nose releases, and for other releases only when the software is installed. With
            // the flag false, a recorded XSMDF is withdrawn, reverting an ato-nose or sustaining
            // release; with no record, HasUpdate is cleared. Entries without an SMID are skipped.
            foreach (UpdateSoftware updateSoftware in updateSoftwareList)
            {
                // To give an action to the SMDF/XSMDF files and DB items according to its UpdateFlag
                if (!string.IsNullOrEmpty(updateSoftware.SMID) && updateSoftware.UpdateFlag)
                {
                    // Xsmdf file path, need to replace enviroment variable
                    string strXsmdfPath = _utilities.ReplacePathEnvironment(updateSoftware.XSMDFPath);
                    string strIconPathTemp = _utilities.ReplacePathEnvironment(updateSoftware.IconPath);
                    
                    string strReleaseId = string.Empty;
                    string strIconPath = string.Empty;
                    string strStorePath = string.Empty;
                    
                    string strFileName = string.Empty;                  
                    string strReleaseType = string.Empty;
                    string strSMID = string.Empty;

                    // strIconPath is the destination in DESTFOLDER. The copy overwrites any
                    // earlier file of that name and is made only when the folder exists.
                    if (File.Exists(strIconPathTemp))
                    {
                        strFileName = System.IO.Path.GetFileName(strIconPathTemp);
                        strIconPath = DESTFOLDER + strFileName;

                        if (Directory.Exists(DESTFOLDER))
                        {
                            File.Copy(strIconPathTemp, strIconPath, true);
                        }
                    }

                    if (File.Exists(strXsmdfPath))
                    {
                        strFileName = System.IO.Path.GetFileName(strXsmdfPath);
                        strStorePath = UpdateSMDFPATH + strFileName;

                        if (Directory.Exists(UpdateSMDFPATH))
                        {
                            File.Copy(strXsmdfPath, strStorePath, true);
                        }

                        // Reading the release type and SMID first lets the branch below choose how
                        // to record this entry.
                        strReleaseId = GetReleaseId(strXsmdfPath, ref strReleaseType, ref strSMID);

                        ParseXSMDFInfo(strXsmdfPath, strIconPath, false);           
                    }
                    
                    
                    // for the same agent, we still need to read and update it when its smid is the same as it is in the xme.
                    
                    if (strReleaseType.ToLowerInvariant().Contains("ato-nose"))// case insensitive
                    {
                        // Ato-nose releases, matched case-insensitively, get a recorder row
                        // holding the stored XSMDF path and icon path.
                        softwareInformationFactory.InsertUpdateSMDFRecorder(updateSoftware.SMID, strStorePath, strIconPath, strReleaseType);
                    }
                    else
                    {
                        // Write or update the UpdateFlag item of DB when the file is not existing or the DB is not existing.
                        SoftwareInformation tempInfo = softwareInformationFactory.GetsoftwareBySMID(updateSoftware.SMID);
                        // Other releases are marked as having an update only when the verification
                        // file yields a version, meaning the software is installed. A recorder row
                        // is added only when an XSMDF was actually copied.
                        string strPathContant = ParseVerificationPath(tempInfo.VerificationPath);

                        string strVersionByFile = _utilities.ReadVersion(strPathContant);
                        if (!string.IsNullOrEmpty(strVersionByFile))
                        {
                            if (tempInfo != null && !string.IsNullOrEmpty(tempInfo.SMID))
                            {
                                tempInfo.HasUpdate = updateSoftware.UpdateFlag;
                                softwareInformationFactory.UpdateTable(tempInfo);


                                // remove it because the flag need to be removed when update the db
                                if (!string.IsNullOrEmpty(strStorePath))
                                {
                                    // For specially indicating which software has update
                                    softwareInformationFactory.InsertUpdateSMDFRecorder(updateSoftware.SMID, strStorePath, strIconPath, strReleaseType);
                                }
                            }
                        }
                    }

                }// for updatesoftware flag is false and the list contains smid
                else if (!string.IsNullOrEmpty(updateSoftware.SMID) && !updateSoftware.UpdateFlag)
                {
                    //processin the case for restore later
                    // when a character with no update comes in.
                    // withdraw the last op
                    // find and delete the smdf file
                    // find and delete the icon file
                    // delete the line in the table
                    string strStoreReleaseIdXML = string.Empty;

                    // The recorder values are read and the row is then deleted first, so the
                    // withdrawal runs once per SMID even if later steps throw.
                    string strStoreXSMDF = softwareInformationFactory.GetSMDFUpdateRecorder(updateSoftware.SMID, "FilePath");
                    string strIconStore = softwareInformationFactory.GetSMDFUpdateRecorder(updateSoftware.SMID, "IconPath");
                    // delete actions
                    softwareInformationFactory.DeleteSMDFUpdateRecorder(updateSoftware.SMID);

                    if (!string.IsNullOrEmpty(strStoreXSMDF))
                    {
                        // parse the xsmdf get the type

                        string strType = string.Empty;
                        string strSMID = string.Empty;

                        strStoreReleaseIdXML = GetReleaseId(strStoreXSMDF, ref strType, ref strSMID);

                        if (!string.IsNullOrEmpty(strStoreReleaseIdXML) && strType.ToLowerInvariant().Contains("ato-nose"))// case insensitive
                        {
                            // update the record \hasUpdate field
                            SoftwareInformation tempInfo = softwareInformationFactory.GetsoftwareByReleaseID(strStoreReleaseIdXML);

                            // UI may be not reflash when ui changed in backgroud
                            if (!string.IsNullOrEmpty(tempInfo.ReleaseID))
                            {
                                // Reverting an ato-nose release clears Type. GetSoftwareList reads
                                // Type to put uninstalled items under Recommended.
                                tempInfo.InstallOn = string.Format("{0:D2}/{1:D2}/{2:D4}", DateTime.Today.Month, DateTime.Today.Day, DateTime.Today.Year);

                                //need to be set the empty value to differ modificaiton and activation
                                tempInfo.Type = string.Empty;
                                softwareInformationFactory.UpdateTable(tempInfo);
                            }
                        }
                        else if (!string.IsNullOrEmpty(strStoreReleaseIdXML) && strType.ToLowerInvariant().Contains("sustaining"))
                        {
                            // get all learned program xml list
                            // judge this name whether existing in the xmllist or not
                            // if not existing, remove this xml and the the xml with the same smid with release type is reset to "".
                            // if existing, do nithing
                            string strFileName = System.IO.Path.GetFileName(strStoreXSMDF);
                            // A sustaining file already named in the update log has its sustaining
                            // row replaced from the same file. A file not in the log is parsed
                            // again as an install through ParseXSMDFInfo with installFlag true.
                            List<string> lstSucceedUpdate = GetAllFileNameList(UpdateLogFilePath);
                            if (lstSucceedUpdate.Contains(strFileName))
                            {
                                // detect sustaining table whether it has infomation or not
                                SoftwareInformation itemSustain = softwareInformationFactory.GetsoftwareItemBySMIDReleaseType(strSMID, "SustainingPatch");
                                SoftwareInformation itemOrigin = softwareInformationFactory.GetsoftwareItemBySMIDReleaseType(strSMID, "");
                                

                                if (null != itemSustain
                                        && !string.IsNullOrEmpty(itemSustain.ReleaseID))
                                {
									//read next update file aftering deleting the current update file
									ParseSMDF smdf = new ParseSMDF();
									VersionSMDFFileInformation smdfInforVersion = new VersionSMDFFileInformation();
									VAIOCare.Utilities.VCUtilities.SoftwareNameSummary[] softNameSummaryArray = null;
									SoftwareInformationSMDF[] softInforArray = smdf.ParseSMDFXML(strStoreXSMDF, ref smdfInforVersion, ref softNameSummaryArray);

									// The sustaining row is deleted inside this loop, once for
									// each record in the file.
									foreach (SoftwareInformationSMDF softTemp in softInforArray)
									{									
										//sustaining patch table have message, we need to clear the information
										softwareInformationFactory.DeleteSofteware(itemSustain);
                                        
                                        
                                        // update the original software to read from the next update
                                        if (itemOrigin.UpdateFlag)
                                        {
                                            if (!string.IsNullOrEmpty(itemOrigin.ReleaseID))
                                            {
                                                itemOrigin.UpdateFlag = false;
                                                itemOrigin.HasUpdate = false;
                                                 softwareInformationFactory.UpdateTable(itemOrigin);
                                            }
                                            InsertXSMDFSustaingInfo(itemOrigin, softTemp);
                                        }
                                        else  // update only sustaining task
                                        {
                                            InsertXSMDFSustaingInfo(itemSustain, softTemp);
                                        }
										
										//update category table
										ParseCategoryInfo categoryInfo = new ParseCategoryInfo();
										VAIOCare.Utilities.VCUtilities.SoftwareCategory[] softwareCategoryArray = categoryInfo.ParseCategory(strStoreXSMDF);
										UpdateCategoryInfoTable(softwareCategoryArray);
										UpdateLocalizationNameSummaryTable(softNameSummaryArray, true);
								   	}
                                }
                                
                            }
                            else // this file called "fall back"
                            {
                                // gets its release id and create the table automatically
                                ParseXSMDFInfo(strStoreXSMDF,string.Empty, true);
                            }
                        }
                    }
                    else // remove the independdent item if it is the last version.
                    {
                        // If there are no cache found local, so the restore item is independent, just remove the latest version.
                        SoftwareInformation tempInfo = softwareInformationFactory.GetsoftwareBySMID(updateSoftware.SMID);
                        // With no recorder row the entry is treated as independent: HasUpdate is
                        // cleared and InstallOn is set to today.
                        if (!string.IsNullOrEmpty(tempInfo.ReleaseID))
                        {
                            tempInfo.HasUpdate = false;
                            tempInfo.InstallOn = string.Format("{0:D2}/{1:D2}/{2:D4}", DateTime.Today.Month, DateTime.Today.Day, DateTime.Today.Year);
                            softwareInformationFactory.UpdateTable(tempInfo);
                        }
                    }
                }
            }
        }

        // Only for restore later, move this function in the situation of restoring a driver
        public void RefeshUpdateBtn()
        {
            // Raises OnReGetSoftwareList so subscribers reload the list; nothing happens without a
            // subscriber.
            if (OnReGetSoftwareList != null)
            {
                EventArgs args = new EventArgs();
                OnReGetSoftwareList(this, args);
            }
        }

        /// <summary>
        /// Compare with the last list to see whethere need to refresh UI
        /// </summary>
        /// <param name="newList"></param>
        /// <returns></returns>
        private bool CompareWithLastList(List<VAIOCareToolkit.PubSub.UpdateSoftware> newList)
        {
            // Reports whether a new list needs applying. It returns true when no list has been
            // applied yet, when the counts differ, or when any new entry has no match in the last
            // list on SMID, XSMDFPath, UpdateFlag and IconPath. A reordered but otherwise equal
            // list gives false. An empty new list after an empty last list gives true.
            bool bRet = false;

            if (_lastUpdateSoftwareList.Count == 0)
            {
                bRet = true;
            }
            else if(newList.Count != _lastUpdateSoftwareList.Count)
            {
                bRet = true;
            }
            else
            {
                foreach (UpdateSoftware newItem in newList)
                {
                    bool bExisted = false;
                    List<UpdateSoftware> lstSofList = _lastUpdateSoftwareList;
                    if (lstSofList.Where(d => string.Equals(newItem.SMID, d.SMID) 
                                            && string.Equals(newItem.XSMDFPath, d.XSMDFPath)
                                            && object.Equals(newItem.UpdateFlag, d.UpdateFlag) 
                                            && string.Equals(newItem.IconPath, d.IconPath))
                                        .Any())
                    {
                        bExisted = true;
                    }
                    if (!bExisted)
                    {
                        bRet = true;
                        break;
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// Parse xsmdf file to get the item info from it.
        /// </summary>
        /// <param name="strPath"></param>
        /// <param name="strIconPath"></param>
        /// <param name="installFlag"></param>
        private string ParseXSMDFInfo(string strPath, 
                                    string strIconPath,
                                    bool installFlag)
        {
            // Parses an XSMDF file and writes its records according to release type. It returns
            // the release id of the last record, or empty when the file is missing or parsing
            // throws. installFlag false accepts ato-nose releases not yet stored by SMID or
            // release id; installFlag true accepts sustaining releases. Each outcome is written to
            // the update log as success or failure.
            string strReleaseId = string.Empty;

            if (File.Exists(strPath))
            {
                //start read the xsmdf information
                try
                {
                    VersionSMDFFileInformation smdfInforVersion = new VersionSMDFFileInformation();
                    ParseSMDF smdf = new ParseSMDF();

                    VAIOCare.Utilities.VCUtilities.SoftwareNameSummary[] softNameSummaryArray = null;
                    SoftwareInformationSMDF[] softInforArray = smdf.ParseSMDFXML(strPath, ref smdfInforVersion, ref softNameSummaryArray);
                    if (softInforArray != null)
                    {
                        foreach (SoftwareInformationSMDF softTemp in softInforArray)
                        {
                            // strReleaseId ends as the last record's id. Each matching record
                            // passes the whole array to UpdateSoftwareInformationTable, so a file
                            // with several records is applied once per record.
                            strReleaseId = softTemp.ReleaseId;

                            // Only update for the initializing or installed one
                            if (softTemp.Releasetype.ToLowerInvariant().Contains("ato-nose") && !installFlag)
                            {
                                // verify whether there is a same release id record in the database 
                                // while preserving the log to avoid parsing again.

                                if (softwareInformationFactory.IsExistSoftwareItem(softTemp.SMID,true) 
                                    || softwareInformationFactory.IsExistSoftwareItem(softTemp.ReleaseId,false))
                                {
                                    // A release already present counts as a failure and is logged
                                    // as such.
                                    KeepLogUpdatedFile(strPath, Constants.LOG_FAILURE);
                                }
                                else if (UpdateSoftwareInformationTable(softInforArray, strIconPath, true))
                                {
                                    // update category table
                                    ParseCategoryInfo categoryInfo = new ParseCategoryInfo();
                                    VAIOCare.Utilities.VCUtilities.SoftwareCategory[] softwareCategoryArray = categoryInfo.ParseCategory(strPath);
                                    UpdateCategoryInfoTable(softwareCategoryArray);
                                    UpdateLocalizationNameSummaryTable(softNameSummaryArray, true);
                                    KeepLogUpdatedFile(strPath, Constants.LOG_SUCCESS);
                                }
                                else
                                {
                                    KeepLogUpdatedFile(strPath, Constants.LOG_FAILURE);
                                }

                            }
                            else if (softTemp.Releasetype.ToLowerInvariant().Contains("sustaining"))// sustaining case, will be installed only
                            {
                                if (installFlag)
                                {
                                    if (UpdateSoftwareInformationTable(softInforArray, string.Empty, true))
                                    {
                                        // update category table
                                        ParseCategoryInfo categoryInfo = new ParseCategoryInfo();
                                        VAIOCare.Utilities.VCUtilities.SoftwareCategory[] softwareCategoryArray = categoryInfo.ParseCategory(strPath);
                                        UpdateCategoryInfoTable(softwareCategoryArray);
                                        UpdateLocalizationNameSummaryTable(softNameSummaryArray, true);
                                        KeepLogUpdatedFile(strPath, Constants.LOG_SUCCESS);
                                    }
                                    else
                                    {
                                        KeepLogUpdatedFile(strPath, Constants.LOG_FAILURE);
                                    }
                                }

                                
                            }

                        }
                    }
                }
                catch
                {

                }
            }
            return strReleaseId;           
        }

        /// <summary>
        /// Get the release id only for spe install
        /// </summary>
        /// <param name="strPath"></param>
        private string GetReleaseId(string strPath, ref string strReleaseType, ref string strSMID)
        {
            // Parses the file only to read identity. It returns the release id, and fills the
            // release type and SMID through ref, from the last record. The ref arguments keep
            // their incoming values when the file is missing, empty or fails to parse.
            string strReleaseId = string.Empty;

            if (File.Exists(strPath))
            {
                //start read the xsmdf information
                try
                {
                    VersionSMDFFileInformation smdfInforVersion = new VersionSMDFFileInformation();
                    ParseSMDF smdf = new ParseSMDF();

                    VAIOCare.Utilities.VCUtilities.SoftwareNameSummary[] softNameSummaryArray = null;
                    SoftwareInformationSMDF[] softInforArray = smdf.ParseSMDFXML(strPath, ref smdfInforVersion, ref softNameSummaryArray);
                    if (softInforArray != null)
                    {
                        foreach (SoftwareInformationSMDF softTemp in softInforArray)
                        {
                            strReleaseId = softTemp.ReleaseId;
                            strReleaseType = softTemp.Releasetype;
                            strSMID = softTemp.SMID;
                        }
                    }
                }
                catch
                {

                }
            }
            return strReleaseId;

        }

        /// <summary>
        /// Pairs a file path with the timestamp read from its header, for sorting.
        /// </summary>
        struct FileNameData
        {
            public DateTime DT { get; set; }
            public string FilePath { get; set; }
        };


        /// <summary>
        /// Orders files oldest first by the second child of their Header element. CompareFileByDate
        /// sorts newest first, and the list is then reversed. A date that does not parse becomes
        /// DateTime.MinValue, and a file that fails to load keeps the default DT, which is also
        /// MinValue, so both sort to the front.
        /// </summary>
        private string[] SortFileList(string[] filePath)
        {
            List<FileNameData> fileSortedTimeList = new List<FileNameData>();
            foreach (string file in filePath)
            {
                FileNameData ftTemp = new FileNameData();
                ftTemp.FilePath = file;

                XMLWrapper xmlWrapper = new XMLWrapper();
                if (xmlWrapper.LoadXmlFile(file))
                {
                    XMLWrapper xmlRoot = xmlWrapper.FindChild("Header");

                    string strUTC = xmlRoot.GetChildContentByIndex(1);

                    DateTime dt = DateTime.UtcNow;

                    // TryParse sets dt even when it fails, so the UtcNow value is never kept.
                    DateTime.TryParse(strUTC, out dt);

                    ftTemp.DT = dt;
                }
                fileSortedTimeList.Add(ftTemp);
            }

            Array objectSortArray = fileSortedTimeList.ToArray();
            List<string> sortedFileList = new List<string>();

            if (0 != objectSortArray.Length)
            {
                //compare when event occured       
                System.Collections.IComparer myComparer = new CompareFileByDate();
                Array.Sort(objectSortArray, myComparer);

                foreach (FileNameData fileData in objectSortArray)
                {
                    sortedFileList.Add(fileData.FilePath);
                }
                sortedFileList.Reverse();
            }


            return sortedFileList.ToArray();
        }

        /// <summary>
        /// Collects the file names logged with status "success", in any case. Every other entry is
        /// cleared and the log is saved, so each call also prunes failure records.
        /// </summary>
        private List<string> GetSucceedUpdatedFileNameList(string logPath)
        {
            List<string> strUpdatedFiles = new List<string>();
            XMLWrapper file = new XMLWrapper();

            if (file.LoadXmlFile(logPath))
            {
                XMLWrapper smdfLogItem = file.FindChild("SMDFLogItem");
                while (true)
                {
                    if (smdfLogItem == null)
                    {
                        break;
                    }
                    // Get the status and judge 
                    string strStatus = smdfLogItem.GetChildContentByIndex(1);
                    if (string.Equals(strStatus.ToLowerInvariant(), "success"))
                    {
                        string strFilename =smdfLogItem.GetChildContentByIndex(0);
                        strUpdatedFiles.Add(strFilename);
                    }
                    else
                    {
                       // the error upated file will be removed from the log
                        smdfLogItem.ClearCurrentChild();
                    }
                    if (!smdfLogItem.NextSibling2())
                    {
                        break;
                    }
                }
                file.SaveXml(logPath);
            }
            return strUpdatedFiles;
        }

        /// <summary>
        /// Lists every logged file name whatever its status, without changing the log.
        /// ParseUpdateSoftwareList uses it to see whether a stored XSMDF was ever processed.
        /// </summary>
        private List<string> GetAllFileNameList(string logPath)
        {
            List<string> strUpdatedFiles = new List<string>();
            XMLWrapper file = new XMLWrapper();

            if (file.LoadXmlFile(logPath))
            {
                XMLWrapper smdfLogItem = file.FindChild("SMDFLogItem");
                while (true)
                {
                    if (smdfLogItem == null)
                    {
                        break;
                    }
                    // Get the file name
                    string strFilename = smdfLogItem.GetChildContentByIndex(0);
                    strUpdatedFiles.Add(strFilename);
                 
                    if (!smdfLogItem.NextSibling2())
                    {
                        break;
                    }
                }
                // No change to the file
            }
            return strUpdatedFiles;
        }

        #region add for test
        /// <summary>
        /// Returns files in strDirectory whose lower-cased name contains keyWords and that are not
        /// logged as successful. keyWords itself is not lower-cased, so it must be passed in lower
        /// case, as "smdf-modification" is. An exception ends the scan with whatever was collected.
        /// </summary>
        private string[] GetSMDFFileList(string strDirectory, string keyWords)
        {
            List<string> lstRet = new List<string>();
            try
            {
                if (!Directory.Exists(strDirectory))
                {
                    return lstRet.ToArray();
                }

                string[] strPath = Directory.GetFiles(strDirectory);
                List<string> updatedFileList = GetSucceedUpdatedFileNameList(UpdateLogFilePath);
                if (strPath != null && strPath.Length > 0)
                {
                    foreach (string strTemp in strPath)
                    {
                        // Judge whether it contains the words or not caring about its sequence
                        string strFileName = System.IO.Path.GetFileName(strTemp);
                        if (strFileName.ToLowerInvariant().Contains(keyWords) && !updatedFileList.Contains(strFileName))
                        {
                            lstRet.Add(strTemp);
                        }
                    }
                }
            }
            catch
            {

            }
            return lstRet.ToArray();
        }

        /// <summary>
        /// Returns every file in the folder, whatever its name, that is neither logged as
        /// successful nor held as a pending ato-nose record.
        /// </summary>
        private string[] GetXSMDFFileList(string strDirectory)
        {
            List<string> lstRet = new List<string>();
            try
            {
                if (!Directory.Exists(strDirectory))
                {
                    return lstRet.ToArray();
                }

                string[] strPath = Directory.GetFiles(strDirectory);
                List<string> updatedFileList = GetSucceedUpdatedFileNameList(UpdateLogFilePath);
                List<string> ato_noseFileList = softwareInformationFactory.GetSMDFALLUpdateRecorder();
                if (strPath != null && strPath.Length > 0)
                {
                    foreach (string strTemp in strPath)
                    {
                        // Judge whether it contains the words or not caring about its sequence
                        string strFileName = System.IO.Path.GetFileName(strTemp);
                        if (!updatedFileList.Contains(strFileName) && !ato_noseFileList.Contains(strFileName))
                        {
                            lstRet.Add(strTemp);
                        }
                    }
                }
            }
            catch
            {

            }
            return lstRet.ToArray();
        }

        #endregion add for test



#region For data updating in background
        /// <summary>
        /// Writes parsed records by release type and reports whether all of them succeeded;
        /// processing continues after a failure, and a null or empty array returns false.
        /// Independent records are inserted or updated in either mode. In SMDF mode, records whose
        /// release id exists are merged through UpdateValue and others are ignored. In XSMDF mode,
        /// ato-nose and sustaining records follow the rules below.
        /// </summary>
        private bool UpdateSoftwareInformationTable(SoftwareInformationSMDF[] softwareSMDF, string strIconPath, bool bUpdateXSMDF)
        {
            bool bRet = true;
            if (softwareSMDF != null && softwareSMDF.Length > 0)
            {
                foreach (SoftwareInformationSMDF softTemp in softwareSMDF)
                {
                    if (softTemp.Releasetype.ToLowerInvariant().Contains("independent"))// case insensitive 
                    {
                        InsertXSMDIndependentInfo(softTemp);
                    }
                    else if (!bUpdateXSMDF && softwareInformationFactory.IsExistSoftwareItem(softTemp.ReleaseId))
                    {
                        // use the releaseid to find the record
                        var item = softwareInformationFactory.GetsoftwareByReleaseID(softTemp.ReleaseId);
                        //write the value back
                        UpdateValue(ref item, softTemp);
                        // write the value back to the db
                        softwareInformationFactory.UpdateTable(item);

                    }
                    else if (bUpdateXSMDF)// update xsmdf only then some record can exist
                    {
                        // Insert into database if there is no ato_nose record in the record table in terms of its release id and smid
                        if (softTemp.Releasetype.ToLowerInvariant().Contains("ato-nose"))
                        {
                            // Checked once with the release id and false and once with the SMID
                            // and true; a hit on either rejects the record.
                            if (softwareInformationFactory.IsExistSoftwareItem(softTemp.ReleaseId, false)
                                || softwareInformationFactory.IsExistSoftwareItem(softTemp.SMID, true)) //smid and rleaseid not exist
                            {
                                bRet = false;
                            }
                            else
                            {
                                // only insert the ato_nose
                                InsertXSMDFAtoNoseInfo(softTemp, strIconPath);
                            }
                        }
                        else if (softTemp.Releasetype.ToLowerInvariant().Contains("sustaining"))// not independent , judege the release id and SMID along with smdf-x
                        {
                            //detect sustain first  Judge whether there is a table keeping the origin value
                            SoftwareInformation sustainingItem = softwareInformationFactory.GetsoftwareItemBySMIDReleaseType(softTemp.SMID, "SustainingPatch");// for bulk to delete

                            //detect origin second
                            SoftwareInformation originalItem = softwareInformationFactory.GetsoftwareItemBySMIDReleaseType(softTemp.SMID, string.Empty);
                            // Installation is judged from the original row's verification file,
                            // falling back to the registry entry of the sustaining row.
                            string strVerificationPath = ParseVerificationPath(originalItem.VerificationPath);
                            string strVersionByFile = _utilities.ReadVersion(strVerificationPath);
                            if (string.IsNullOrEmpty(strVersionByFile))
                            {
                                strVersionByFile = _utilities.FindVersionByRegistry(sustainingItem);
                            }

                            // A sustaining release is rejected when its release id is already
                            // stored or the software is not installed.
                            if (softwareInformationFactory.IsExistSoftwareItem(softTemp.ReleaseId)
                                || string.IsNullOrEmpty(strVersionByFile))
                            {
                                //must be answered, break and return false for regard it as a failure item
                                bRet = false;
                            }
                            else if (sustainingItem != null && !string.IsNullOrEmpty(sustainingItem.ReleaseID))
                            {
                                //delete the record from table
                                softwareInformationFactory.DeleteSofteware(sustainingItem);
                                // An earlier sustaining patch is replaced: its row is deleted and
                                // reinserted with the new release's values on top, and the
                                // original row loses its update flags.
                                InsertXSMDFSustaingInfo(sustainingItem, softTemp);


                                // update the original released to read from the most recently release
                                if (!string.IsNullOrEmpty(originalItem.ReleaseID))
                                {
                                    originalItem.UpdateFlag = false;
                                    originalItem.HasUpdate = false; // update for remove upgrate button
                                    softwareInformationFactory.UpdateTable(originalItem);
                                }
                            }
                            else if(!string.IsNullOrEmpty(originalItem.ReleaseID) && string.IsNullOrEmpty(sustainingItem.ReleaseID))
                            {
                                
                                // the sustain item is the latest version. update to the new version here.
                                originalItem.UpdateFlag = false;
                                originalItem.HasUpdate = false; // update for remove upgrate button
                                softwareInformationFactory.UpdateTable(originalItem);

                                // When only the original row exists, its flags are cleared first
                                // and a new sustaining row is built from it.
                                InsertXSMDFSustaingInfo(originalItem, softTemp);
                            }
                            else
                            {
                                bRet = false;
                            }

                        }
                    }
                }
            }
            else
            {
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Update the value of item with softItem value(from SMDF but not XSMDF)
        /// </summary>
        /// <param name="softItem"></param>
        /// <param name="softItemfromSMDF"></param>
        private void UpdateValue(ref VAIOCare.Utilities.VCUtilities.SoftwareInformation softItem,
                                SoftwareInformationSMDF softItemfromSMDF)
        {

            // Copies each SMDF field onto the record unless it holds Constants.NOUPDATEVALUE,
            // which means keep the stored value. Boolean fields go through Convert.ToBoolean,
            // which accepts only "True" or "False" in any case. Other text, or an empty value,
            // keeps the stored flag. Records without a release id are left untouched.
            if (softItem != null && !string.IsNullOrEmpty(softItem.ReleaseID))
            {

                if (!string.Equals(softItemfromSMDF.HideFromManageList, Constants.NOUPDATEVALUE))
                {
                    bool bHide = softItem.HideForManageList;
                    try
                    {
                        if (!string.IsNullOrEmpty(softItemfromSMDF.HideFromManageList))
                        {
                            bHide = Convert.ToBoolean(softItemfromSMDF.HideFromManageList);
                        }
                    }
                    catch
                    {

                    }
                    softItem.HideForManageList = bHide;
                }

                if (!string.Equals(softItemfromSMDF.InstalledSize, Constants.NOUPDATEVALUE))
                {
                    softItem.InstalledSize = softItemfromSMDF.InstalledSize;
                }

                if (!string.Equals(softItemfromSMDF.PathToApplication, Constants.NOUPDATEVALUE))
                {
                    softItem.PathToApplication = softItemfromSMDF.PathToApplication;
                }

                if (!string.Equals(softItemfromSMDF.SMID, Constants.NOUPDATEVALUE))
                {
                    softItem.SMID = softItemfromSMDF.SMID;
                }

                //add for identifying A_N_ software
                if (!string.Equals(softItemfromSMDF.GUIDx86, Constants.NOUPDATEVALUE))
                {
                    softItem.GUIDx86 = softItemfromSMDF.GUIDx86;
                }

                //add for identifying A_N_ software
                if (!string.Equals(softItemfromSMDF.GUIDx64, Constants.NOUPDATEVALUE))
                {
                    softItem.GUIDx64 = softItemfromSMDF.GUIDx64;
                }
                

                if (!string.Equals(softItemfromSMDF.Uninstallable, Constants.NOUPDATEVALUE))
                {
                    bool bUninstall = softItem.Uninstallable;
                    try
                    {
                        if (!string.IsNullOrEmpty(softItemfromSMDF.Uninstallable))
                        {
                            bUninstall = Convert.ToBoolean(softItemfromSMDF.Uninstallable);
                        }

                    }
                    catch
                    {

                    }
                    softItem.Uninstallable = bUninstall;
                }

                if (!string.Equals(softItemfromSMDF.UninstallRebootShutdown, Constants.NOUPDATEVALUE))
                {
                    softItem.UninstallRebootShutdown = softItemfromSMDF.UninstallRebootShutdown;
                }

                if (!string.Equals(softItemfromSMDF.UnistallCommand, Constants.NOUPDATEVALUE))
                {
                    softItem.UninstallAppCommand = softItemfromSMDF.UnistallCommand;
                }

                if (!string.Equals(softItemfromSMDF.Vendor, Constants.NOUPDATEVALUE))
                {
                    softItem.Vendor = softItemfromSMDF.Vendor;
                }

                if (!string.Equals(softItemfromSMDF.VerificaionPath, Constants.NOUPDATEVALUE))
                {
                    softItem.VerificationPath = softItemfromSMDF.VerificaionPath;
                }
            }
        }

        // for only xsmdf files
        private void InsertXSMDIndependentInfo(SoftwareInformationSMDF softTemp)
        {
            // Creates or refreshes an independent record from an XSMDF entry. Sentinel values
            // become empty strings so the UI does not show them. The record gets UpdateFlag and
            // ReleaseType "Independent", and OriginalReleaseID equals ReleaseID. An existing SMID
            // leads to an update by SMID instead of an insert. HideFromManageList and
            // Uninstallable become true only for the text "true" in any case.
            SoftwareInformation[] softInfo = new SoftwareInformation[1];
           
            //in order to hide UI displaying NOUPDATEVALUE
            if (string.Equals(softTemp.VerificaionPath, Constants.NOUPDATEVALUE))
            {
                softTemp.VerificaionPath = string.Empty;
            }

            if (string.Equals(softTemp.InstalledSize, Constants.NOUPDATEVALUE))
            {
                softTemp.InstalledSize = string.Empty;
            }

            if (string.Equals(softTemp.PathToApplication, Constants.NOUPDATEVALUE))
            {
                softTemp.PathToApplication = string.Empty;
            }

            if (string.Equals(softTemp.UninstallRebootShutdown, Constants.NOUPDATEVALUE))
            {
                softTemp.UninstallRebootShutdown = string.Empty;
            }

            if (string.Equals(softTemp.Vendor, Constants.NOUPDATEVALUE))
            {
                softTemp.Vendor = string.Empty;
            }

            if (string.Equals(softTemp.UnistallCommand, Constants.NOUPDATEVALUE))
            {
                softTemp.UnistallCommand = string.Empty;
            }

            if (string.Equals(softTemp.ReleaseId, Constants.NOUPDATEVALUE))
            {
                softTemp.ReleaseId = string.Empty;
            }

            if (string.Equals(softTemp.SMID, Constants.NOUPDATEVALUE))
            {
                softTemp.SMID = string.Empty;
            }

            if (string.Equals(softTemp.GUIDx64, Constants.NOUPDATEVALUE))
            {
                softTemp.GUIDx64 = string.Empty;
            }

            if (string.Equals(softTemp.GUIDx86, Constants.NOUPDATEVALUE))
            {
                softTemp.GUIDx86 = string.Empty;
            }


            SoftwareInformation softInfoTemp = new SoftwareInformation
            {
                InstalledSize = softTemp.InstalledSize,
                PathToApplication = softTemp.PathToApplication,
                ReleaseID = softTemp.ReleaseId,
                OriginalReleaseID = softTemp.ReleaseId,
                SMID = softTemp.SMID,
                UninstallRebootShutdown = softTemp.UninstallRebootShutdown,
                UninstallAppCommand = softTemp.UnistallCommand,
                Vendor = softTemp.Vendor,
                VerificationPath = softTemp.VerificaionPath,
                UpdateFlag = true,   // Mark the XSMDF file
                READFlag = true,    // not used
                ReleaseType = "Independent", GUIDx86 = softTemp.GUIDx86,
                GUIDx64 = softTemp.GUIDx64
            };

            //for independent
            if (String.Equals(softTemp.HideFromManageList.ToLowerInvariant(), "true"))
            {
                softInfoTemp.HideForManageList = true;
            }

            if(string.Equals(softTemp.Uninstallable.ToLowerInvariant(), "true"))
            {
                softInfoTemp.Uninstallable = true;
            }

            softInfo[0] = softInfoTemp;

            if (!softwareInformationFactory.IsExistSoftwareItem(softInfoTemp.SMID,true))
            {
                softwareInformationFactory.InsertTable(softInfo);
            }
            else // update for UpdateSoftwareInformationTable(softInforArray, strIconPath, true);
            {
                softwareInformationFactory.UpdateSoftwareInfoTableBySMID(softInfo[0]);
            }
        }

        /// <summary>
        /// Builds a sustaining-patch row from an existing row. The SMDF values are merged in;
        /// today's date, the new release id and ReleaseType "SustainingPatch" are set; and the row
        /// is inserted as new. OriginalReleaseID is not changed, and
        /// UpdateLocalizationNameSummaryTable uses it to find the parent names.
        /// </summary>
        private void InsertXSMDFSustaingInfo(SoftwareInformation softItem, SoftwareInformationSMDF softTemp)
        {
            // We need to create a item in the table which is the same for inserting a sustaining patch
            SoftwareInformation[] softInfo = new SoftwareInformation[1];

            UpdateValue(ref softItem, softTemp);

            // not replace the icon, use the local icon directly
            softItem.InstallOn = string.Format("{0:D2}/{1:D2}/{2:D4}", DateTime.Today.Month, DateTime.Today.Day, DateTime.Today.Year);
            softItem.HasUpdate = false; // false for identifying soft installed 
            softItem.UpdateFlag = true;
            softItem.READFlag = true;
            softItem.ReleaseID = softTemp.ReleaseId;
            softItem.ReleaseType = "SustainingPatch";

            softInfo[0] = softItem;

            softwareInformationFactory.InsertTable(softInfo);
        }

        /// <summary>
        /// Cleans sentinels the same way as the independent insert. The row is then inserted
        /// unconditionally with ReleaseType "Ato-Nose" and Type ato_nose, which lets
        /// GetSoftwareList place it under Recommended. It takes the copied icon when one was given.
        /// </summary>
        private void InsertXSMDFAtoNoseInfo(SoftwareInformationSMDF softTemp, string strIconPath) // From the file
        {
            SoftwareInformation[] softInfo = new SoftwareInformation[1];

            //in order to hide UI displaying NOUPDATEVALUE
            if (string.Equals(softTemp.VerificaionPath, Constants.NOUPDATEVALUE))
            {
                softTemp.VerificaionPath = string.Empty;
            }

            if (string.Equals(softTemp.InstalledSize, Constants.NOUPDATEVALUE))
            {
                softTemp.InstalledSize = string.Empty;
            }

            if (string.Equals(softTemp.PathToApplication, Constants.NOUPDATEVALUE))
            {
                softTemp.PathToApplication = string.Empty;
            }

            if (string.Equals(softTemp.UninstallRebootShutdown, Constants.NOUPDATEVALUE))
            {
                softTemp.UninstallRebootShutdown = string.Empty;
            }

            if (string.Equals(softTemp.Vendor, Constants.NOUPDATEVALUE))
            {
                softTemp.Vendor = string.Empty;
            }

            if (string.Equals(softTemp.UnistallCommand, Constants.NOUPDATEVALUE))
            {
                softTemp.UnistallCommand = string.Empty;
            }

            if (string.Equals(softTemp.ReleaseId, Constants.NOUPDATEVALUE))
            {
                softTemp.ReleaseId = string.Empty;
            }

            if (string.Equals(softTemp.SMID, Constants.NOUPDATEVALUE))
            {
                softTemp.SMID = string.Empty;
            }

            if (string.Equals(softTemp.GUIDx64, Constants.NOUPDATEVALUE))
            {
                softTemp.GUIDx64 = string.Empty;
            }

            if (string.Equals(softTemp.GUIDx86, Constants.NOUPDATEVALUE))
            {
                softTemp.GUIDx86 = string.Empty;
            }


            SoftwareInformation softInfoTemp = new SoftwareInformation
            {
                InstalledSize = softTemp.InstalledSize,
                PathToApplication = softTemp.PathToApplication,
                ReleaseID = softTemp.ReleaseId,
                OriginalReleaseID = softTemp.ReleaseId,
                SMID = softTemp.SMID,
                UninstallRebootShutdown = softTemp.UninstallRebootShutdown,
                UninstallAppCommand = softTemp.UnistallCommand,
                Vendor = softTemp.Vendor,
                VerificationPath = softTemp.VerificaionPath,
                UpdateFlag = true,   // Mark the XSMDF file
                READFlag = true,  // not used
                GUIDx64 = softTemp.GUIDx64,
                GUIDx86 = softTemp.GUIDx86,
                ReleaseType = "Ato-Nose",
            };

            // use local icon until right click the tab than download
            if (!string.IsNullOrEmpty(strIconPath))
            {
                softInfoTemp.Icon = strIconPath;
            }

            softInfoTemp.Type = SoftwareType.ato_nose.ToString();

            //for independent
            if (String.Equals(softTemp.HideFromManageList.ToLowerInvariant(), "true"))
            {
                softInfoTemp.HideForManageList = true;
            }

            if (string.Equals(softTemp.Uninstallable.ToLowerInvariant(), "true"))
            {
                softInfoTemp.Uninstallable = true;
            }

            softInfo[0] = softInfoTemp;

            softwareInformationFactory.InsertTable(softInfo);
        }

        /// <summary>
        /// Update name or summary
        /// </summary>
        /// <param name="softwareLocalInfo"></param>
        /// <returns></returns>
        private bool UpdateLocalizationNameSummaryTable(
                VAIOCare.Utilities.VCUtilities.SoftwareNameSummary[] softwareLocalInfo, 
                bool bUpdateXSMDF)
        {
            // Writes localized names and summaries. In XSMDF mode there are three cases: an
            // existing sustaining name row is deleted and reinserted with the new values; with
            // only a parent row, the parent values with new fields on top are inserted as a new
            // row; with no parent, the entry is inserted with sentinels blanked. In SMDF mode,
            // existing rows are updated and new ones added only for Independent records.
            bool bRet = false;
            if (softwareLocalInfo != null)
            {
                if (bUpdateXSMDF)
                {
                    SoftwareInformation itemOriginal;
                    SoftwareNameSummary softNameParent;
                    SoftwareNameSummary softName;
                    foreach (SoftwareNameSummary softinfo in softwareLocalInfo)
                    {
                        itemOriginal = softwareInformationFactory.GetsoftwareByReleaseID(softinfo.ReleaseId);

                        //need to modify for the release type
                        softNameParent = softwareInformationFactory.GetSoftwareNameSummary(
                               itemOriginal.OriginalReleaseID,
                               softinfo.Language,
                               this._strRegionForSMDF);

                        softName = softwareInformationFactory.GetSustainingSoftwareNameSummary(
                               itemOriginal.SMID,
                               itemOriginal.OriginalReleaseID,
                               softinfo.Language,
                               this._strRegionForSMDF);
                        if (!string.IsNullOrEmpty(softNameParent.ReleaseId)
                            && !string.IsNullOrEmpty(softName.ReleaseId))
                        {
                            softwareInformationFactory.DeleteLocalizationData(softName.ReleaseId);

                            // Fields holding the sentinel keep the stored text; every other field
                            // is overwritten.
                            if (!string.Equals(softinfo.Name, Constants.NOUPDATEVALUE))
                            {
                                softName.Name = softinfo.Name;
                            }
                            if (!string.Equals(softinfo.SMID, Constants.NOUPDATEVALUE))
                            {
                                softName.SMID = softinfo.SMID;
                            }
                            if (!string.Equals(softinfo.ReleaseId, Constants.NOUPDATEVALUE))
                            {
                                softName.ReleaseId = softinfo.ReleaseId;
                            }
                            if (!string.Equals(softinfo.Summary, Constants.NOUPDATEVALUE))
                            {
                                softName.Summary = softinfo.Summary;
                            }

                            softwareInformationFactory.InsertLocalization(softName);
                        }
                        else if (!string.IsNullOrEmpty(softNameParent.ReleaseId) 
                            && string.IsNullOrEmpty(softName.ReleaseId))
                        {
                            if (!string.Equals(softinfo.Name, Constants.NOUPDATEVALUE))
                            {
                                softNameParent.Name = softinfo.Name;
                            }
                            if (!string.Equals(softinfo.SMID, Constants.NOUPDATEVALUE))
                            {
                                softNameParent.SMID = softinfo.SMID;
                            }
                            if (!string.Equals(softinfo.ReleaseId, Constants.NOUPDATEVALUE))
                            {
                                softNameParent.ReleaseId = softinfo.ReleaseId;
                            }
                            if (!string.Equals(softinfo.Summary, Constants.NOUPDATEVALUE))
                            {
                                softNameParent.Summary = softinfo.Summary;
                            }
                            softwareInformationFactory.InsertLocalization(softNameParent);
                        }
                        else if (string.IsNullOrEmpty(softNameParent.ReleaseId))
                        {
                            if (string.Equals(softinfo.Name, Constants.NOUPDATEVALUE))
                            {
                                softinfo.Name = string.Empty;
                            }                          
                            if (string.Equals(softinfo.Summary, Constants.NOUPDATEVALUE))
                            {
                                softinfo.Summary = string.Empty;
                            }

                            softwareInformationFactory.InsertLocalization(softinfo);
                        }

                    }
                }
                else
                {
                    SoftwareNameSummary softName;
                    string strType;
                    foreach (SoftwareNameSummary softinfo in softwareLocalInfo)
                    {
                        softName = softwareInformationFactory.GetSoftwareNameSummary(
                                softinfo.ReleaseId,
                                softinfo.Language,
                                this._strRegionForSMDF);
                        
                        if (softName != null && !string.IsNullOrEmpty(softName.ReleaseId))
                        {
                            //name category summary icon
                            if (!string.Equals(softinfo.Name, Constants.NOUPDATEVALUE))
                            {
                                softName.Name = softinfo.Name;
                            }
                            if (!string.Equals(softinfo.SMID, Constants.NOUPDATEVALUE))
                            {
                                softName.SMID = softinfo.SMID;
                            }
                            if (!string.Equals(softinfo.Summary, Constants.NOUPDATEVALUE))
                            {
                                softName.Summary = softinfo.Summary;
                            }
                            softwareInformationFactory.UpdateLocationDataTable(softName);
                        }
                        else if (softName != null && string.IsNullOrEmpty(softName.ReleaseId))
                        {
                            // ReleaseType is read straight from the table, so in SMDF mode only
                            // Independent records get new localized rows.
                            strType = softwareInformationFactory.GetValueFromTableByReleaseId(softinfo.ReleaseId, "ReleaseType");
                            if (!string.IsNullOrEmpty(strType)
                                && string.Equals(strType.ToLowerInvariant(), "independent"))
                            {                               
                                softwareInformationFactory.InsertLocalization(softinfo);
                            }
                        }
                    }
                }
            }
            else
            {
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Replaces the category rows of every SMID in the array. All deletes run before any
        /// insert, because one SMID can have several categories in the same array; deleting inside
        /// the insert loop would wipe the first category when the second arrived. Entries with an
        /// empty SMID are not inserted. Returns false only for a null array.
        /// </summary>
        private bool UpdateCategoryInfoTable(VAIOCare.Utilities.VCUtilities.SoftwareCategory[] softwareCategoryInfo)
        {
            bool bRet = false;
            if (softwareCategoryInfo != null)
            {
                // delete first before inserting only when sustaining patch
                foreach (VAIOCare.Utilities.VCUtilities.SoftwareCategory category in softwareCategoryInfo)
                {
                    // For the same SMID delete all
                    SoftwareCategory tempCategory = softwareInformationFactory.GetSoftwareCategory(category.SMID);
                    if (tempCategory != null && !string.IsNullOrEmpty(tempCategory.SMID))
                    {
                        softwareInformationFactory.DeleteCategoryInfo(tempCategory.SMID);
                    }
                }

                foreach (VAIOCare.Utilities.VCUtilities.SoftwareCategory category in softwareCategoryInfo)
                {
                    if (!string.IsNullOrEmpty(category.SMID))
                    {
                        softwareInformationFactory.InsertCategoryInfo(category);
                    }
                }

                bRet = true;
            }
            else
            {
                bRet = false;
            }
            return bRet;
        }

        //Record all or Failed ones
        //Log style:
        // <filename : XXXXX</filename>
        // <status : success/failed</status>
        private bool KeepLogUpdatedFile(string strFilePath, string updateSutus)
        {
            // Appends an entry with Filename as child 0 and Status as child 1, as the log readers
            // expect, unless the file is already logged as successful. Fetching the success list
            // first also prunes failure entries, so a file that failed before ends up with a
            // single new entry. SaveXml runs even when loading failed, and its result is returned.
            bool bRet = false;
            try
            {
                List<string> updatedFileList = GetSucceedUpdatedFileNameList(UpdateLogFilePath);
                string strFileName = System.IO.Path.GetFileName(strFilePath);
                if (!updatedFileList.Contains(strFileName))
                {
                    XMLWrapper file = new XMLWrapper();
                    if(file.LoadXmlFile(UpdateLogFilePath))
                    {          
                        if (file != null)
                        {
                            XMLWrapper smdfLogItem = file.NewChild("SMDFLogItem", string.Empty);
                            smdfLogItem.NewChild("Filename", strFileName);
                            smdfLogItem.NewChild("Status", updateSutus);
                        }
                        else
                        {
                            bRet = false;
                        }
                    }
                    bRet = file.SaveXml(UpdateLogFilePath);
                    
                }
            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }

        // Update the database and xsmdf/smdf items
        public void UpdateDataBase()
        {
            //Handle access the xml/smdf file issue
            bool bRelease = false;
            // Updates the database from files waiting in the SMDF folder, under the cross-process
            // lock with a wait of 1 * 60 * 1000 ms, one minute. SMDF modification files are
            // applied first in SMDF mode, then the remaining unprocessed files in XSMDF mode.
            // Registry data and learn records are added after that, and subscribers are told to
            // reload. A timed-out wait does nothing.
            try
            {
                if (_eventHandleNet != null && _eventHandleNet.WaitOne(1 * 60 * 1000))
                {
                    bRelease = true;
                    _eventHandleNet.Reset();

                    VersionSMDFFileInformation smdfInforVersion = new VersionSMDFFileInformation();
                    ParseSMDF smdf = new ParseSMDF();
                    VAIOCare.Utilities.VCUtilities.SoftwareNameSummary[] softNameSummaryArray = null;

                    //Sort the files by the release date
                    ParseCategoryInfo categoryInfo = new ParseCategoryInfo();

                    //smdf files
                    string[] strSMDFPath = GetSMDFFileList(UpdateSMDFPATH, "smdf-modification");
                    // Oldest first, so a later modification overwrites an earlier one.
                    strSMDFPath = SortFileList(strSMDFPath);
                    if (strSMDFPath != null)
                    {
                        bool bSucceed = false;
                        foreach (string str in strSMDFPath)
                        {
                            bSucceed = false;
                            // smdfInforVersion and softNameSummaryArray are passed by ref and
                            // reused across files, so each parse supplies the localized names used
                            // just after it.
                            SoftwareInformationSMDF[] softInforArray = smdf.ParseSMDFXML(str, ref smdfInforVersion, ref softNameSummaryArray);
                            if (softInforArray != null
                                       && softInforArray.Length > 0
                                        && UpdateSoftwareInformationTable(softInforArray, string.Empty, false))
                            {
                                // update for localization file
                                UpdateLocalizationNameSummaryTable(softNameSummaryArray, false);

                                VAIOCare.Utilities.VCUtilities.SoftwareCategory[] softwareCategoryArray = categoryInfo.ParseCategory(str);
                                UpdateCategoryInfoTable(softwareCategoryArray);
                                bSucceed = true;
                            }

                            if (bSucceed)
                            {
                                KeepLogUpdatedFile(str, Constants.LOG_SUCCESS);
                            }
                            else
                            {
                                //keep the unsucceed file to avoid reading each time from the file path
                                KeepLogUpdatedFile(str, Constants.LOG_FAILURE);
                            }

                        }
                    }

                    //xsmdf files

                    string[] strXSMDFPath = GetXSMDFFileList(UpdateSMDFPATH);
                    // This list excludes only files logged as successful or recorded as pending
                    // ato-nose. A modification file that failed above is therefore offered again
                    // here in XSMDF mode.
                    strXSMDFPath = SortFileList(strXSMDFPath);
                    if (strXSMDFPath != null)
                    {
                        bool bSucceed = false;
                        foreach (string str in strXSMDFPath)
                        {
                            bSucceed = false;
                            SoftwareInformationSMDF[] softInforArray = smdf.ParseSMDFXML(str, ref smdfInforVersion, ref softNameSummaryArray);
                            if (softInforArray != null
                                   && softInforArray.Length > 0
                                    && UpdateSoftwareInformationTable(softInforArray, string.Empty, true))
                            {
                                // update for localization file
                                UpdateLocalizationNameSummaryTable(softNameSummaryArray, true);

                                VAIOCare.Utilities.VCUtilities.SoftwareCategory[] softwareCategoryArray = categoryInfo.ParseCategory(str);
                                UpdateCategoryInfoTable(softwareCategoryArray);
                                bSucceed = true;
                            }

                            if (bSucceed)
                            {
                                KeepLogUpdatedFile(str, Constants.LOG_SUCCESS);
                            }
                            else
                            {
                                //keep the unsucceed file to avoid reading each time from the file path
                                KeepLogUpdatedFile(str, Constants.LOG_FAILURE);
                            }

                        }

                    }


                    UpdateToDataBaseByGUID();

                    UpdateToLearnTable();

                    //refresh UI
                    if (OnReGetSoftwareList != null)
                    {
                        EventArgs args = new EventArgs();
                        OnReGetSoftwareList(this, args);

                    }

                }
            }
            catch
            {

            }
            finally
            {
                if (bRelease && _eventHandleNet != null)
                {
                    _eventHandleNet.Set();
                }
            }
        }
        /// <summary>
        /// Fills empty uninstall commands, vendors, sizes and, for independent records, install
        /// dates from the uninstall registry key found through each record's GUIDs. Every record is
        /// then written back, changed or not. An invalid database or an exception stops the work
        /// silently.
        /// </summary>
        public void UpdateToDataBaseByGUID()
        {
            try
            {
                if (softwareInformationFactory.ValidDatabase())
                {
                    SoftwareInformation[] softArray = softwareInformationFactory.GetSoftwareList(false);

                    if (softArray.Length != 0)
                    {
                        FindUninstallStringByRegistry(ref softArray);
                        FindVendorByRegistry(ref softArray);
                        FindInstalledSizeByRegistry(ref softArray);

                        FindInstallOnByRegistry(ref softArray);

                        foreach (var item in softArray)
                        {
                            softwareInformationFactory.UpdateTable(item);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Update database Learn table with learn file.
        /// </summary>
        private void UpdateToLearnTable()
        {
            try
            {
                // Runs until it first succeeds. A marker file named by
                // Constants.LEARN_TABLE_UPDATED is created after the first non-empty import, and
                // its presence skips later calls. An empty log leaves no marker, so the import is
                // tried again next time.
                if (!File.Exists(VAIOCare.Utilities.VCUtilities.VCPathManager.VCProgramDataPath + Constants.LEARN_TABLE_UPDATED))
                {
                    SoftwareLearnFile[] learnFileArray = GetSoftwareLearnFileInfo();

                    if (learnFileArray != null && learnFileArray.Length > 0)
                    {
                        foreach (SoftwareLearnFile learnItem in learnFileArray)
                        {
                            softwareInformationFactory.InsertSoftwareLearnFileInfo(learnItem);
                        }
                        // Dispose closes the handle that File.Create returns, leaving an empty
                        // marker file.
                        File.Create(VAIOCare.Utilities.VCUtilities.VCPathManager.VCProgramDataPath + Constants.LEARN_TABLE_UPDATED).Dispose();
                    }
                }
            }
            catch (Exception)
            {
                //Unable to get the records from learn install except what ever as exception
            }
        }

        private SoftwareLearnFile[] GetSoftwareLearnFileInfo()
        {
            // Reads the learn installer log and makes one record per language child of each
            // ChangeItem. SMID and Operation come from the ChangeItem attributes and the language
            // from the child's code attribute. The learn XML, content, background and movie paths
            // come from children 0 to 3. A missing file or a parse error returns what was read so
            // far.
            List<SoftwareLearnFile> lstFeatureFile = new List<SoftwareLearnFile>();
            //Read related files in there. 
            //Smid-ops
            //---language-code
            //   ----Learn.xml
            //   ----Content.txt
            //--- Move.mp4
            //--- Background.png
            try
            {
                if (File.Exists(Path.Combine(_defaultVAIOCareLearnPath, "LearnInstallerLog.xml")))
                {
                    XMLWrapper xmlWrapper = new XMLWrapper();
                    if (xmlWrapper.LoadXmlFile(Path.Combine(_defaultVAIOCareLearnPath, "LearnInstallerLog.xml")))
                    {
                        // reading outter item
                        XMLWrapper childWrapper = xmlWrapper.FindChild("ChangeItem");
                        while (true)
                        {
                            if (null == childWrapper)
                            {
                                break;
                            }
                            // Get outter 
                            string strSmid = childWrapper.GetAttrValue(SMID);
                            string strOps = childWrapper.GetAttrValue("Operation");

                            // enumerator inner language item
                            XMLWrapper grandChildItem = childWrapper.FirstChild();
                            while (true)
                            {
                                if (null == grandChildItem)
                                {
                                    break;
                                }

                                SoftwareLearnFile tempItem = new SoftwareLearnFile();
                                tempItem.SMID = strSmid;
                                tempItem.Operation = strOps;

                                //Add import for learn feature
                                tempItem.Language = grandChildItem.GetAttrValue("code");
                                tempItem.PathLearnXML = grandChildItem.GetChildContentByIndex(0);
                                tempItem.PathContent = grandChildItem.GetChildContentByIndex(1);

                                tempItem.PathBackground = grandChildItem.GetChildContentByIndex(2);

                                tempItem.PathMovie = grandChildItem.GetChildContentByIndex(3);

                                lstFeatureFile.Add(tempItem);

                                if (!grandChildItem.NextSibling2())
                                {
                                    break;
                                }

                            }

                            if (!childWrapper.NextSibling2())
                            {
                                break;
                            }

                        }
                    }
                }
            }
            catch
            {

            }
            return lstFeatureFile.ToArray();
        }

        private bool FindInstallOnByRegistry(ref SoftwareInformation[] softwareArray)
        {
            // Sets InstallOn only for independent records that have none, from the InstallDate
            // registry value. An exception anywhere stops the loop and returns false, leaving
            // later records unchanged.
            bool bRet = true;
            try
            {
                foreach (var item in softwareArray)
                {
                    if (string.IsNullOrEmpty(item.InstallOn)
                        && string.Equals(item.ReleaseType, "Independent"))
                    {
                        //process the string like {***}
                        string strPath = string.Empty;
                        string strResult = string.Empty;
                        strPath = _utilities.GetRegistUninstallPathByGUID(item.GUIDx86, item.GUIDx64);
                        if (!string.IsNullOrEmpty(strPath))
                        {
                            strResult = _utilities.GetPathRegistDataByGUID(strPath, INSTALLON);
                        }

                        string strPathSearch = "Wow6432Node";
                        // for 64POS this section is called, to improved
                        if (string.IsNullOrEmpty(strResult) && strPath.Contains(strPathSearch))
                        {
                            // When the Wow6432Node key has no value, that segment and the
                            // separator after it, 11 + 1 characters, are removed and the native
                            // key is tried. "SOFTWARE\Wow6432Node\Microsoft\..." becomes
                            // "SOFTWARE\Microsoft\...".
                            int iIndex = strPath.IndexOf(strPathSearch);
                            strPath = strPath.Remove(iIndex, strPathSearch.Length + 1);// with "/"

                            strResult = _utilities.GetPathRegistDataByGUID(strPath, INSTALLON);
                        }

                        if (!string.IsNullOrEmpty(strResult))
                        {
                            // Find the regist value and convert it into know display format.
                            if (strResult.Length >= 8)
                            {
                                // The value is read as YYYYMMDD. Inserting at 6 before 4 keeps the
                                // second index valid and gives YYYY-MM-DD, which is then parsed
                                // and printed as MM/DD/YYYY.
                                StringBuilder forTime = new StringBuilder(strResult);// "20150521");//20151211
                                forTime.Insert(6, "-");
                                forTime.Insert(4, "-");

                                string strTemp = forTime.ToString();

                                DateTime dt = new DateTime();
                                if (DateTime.TryParse(strTemp, out dt))
                                {
                                    item.InstallOn = string.Format("{0:D2}/{1:D2}/{2:D4}", dt.Month, dt.Day, dt.Year);
                                }
                                else
                                {
                                    // When parsing fails, the raw pieces are rearranged instead.
                                    // D2 and D4 apply only to numbers, so the substrings are
                                    // placed as they are.
                                    string year = strResult.Substring(0, 4);
                                    string month = strResult.Substring(4, 2);
                                    string day = strResult.Substring(6, 2);
                                    item.InstallOn = string.Format("{0:D2}/{1:D2}/{2:D4}", month,day, year);
                                }

                            }
                           
                        }
                    }
                }
            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }

		private bool FindUninstallStringByRegistry(ref SoftwareInformation[] softwareArray)
		{
			// Fills empty uninstall commands from UninstallString, with the same Wow6432Node
			// fallback as the install date. ParseUninstallCommand later splits this text into
			// executable and arguments. An exception stops the loop and returns false.
			bool bRet = true;
			try
			{
				foreach (var item in softwareArray)
				{
					if (string.IsNullOrEmpty(item.UninstallAppCommand))
					{
						//process the string like {***}
                        string strPath = string.Empty;
                        string strResult = string.Empty;
                        strPath = _utilities.GetRegistUninstallPathByGUID(item.GUIDx86, item.GUIDx64);
                        if (!string.IsNullOrEmpty(strPath))
                        {
                            strResult = _utilities.GetPathRegistDataByGUID(strPath, UNINSTALLSTRING);
                        }

                        string strPathSearch = "Wow6432Node";
                        // for 64POS this section is called, to improved
                        if (string.IsNullOrEmpty(strResult) && strPath.Contains(strPathSearch))
                        {
                            int iIndex = strPath.IndexOf(strPathSearch);
                            strPath = strPath.Remove(iIndex, strPathSearch.Length + 1);// with "/"

                            strResult = _utilities.GetPathRegistDataByGUID(strPath, UNINSTALLSTRING);
                        }


						if (!string.IsNullOrEmpty(strResult))
						{
							item.UninstallAppCommand = strResult;
						}
					}
				}
			}
			catch(Exception)
			{
				bRet = false;
			}
			return bRet;
		}

		private bool FindVendorByRegistry(ref SoftwareInformation[] softwareArray)
		{
			// Fills empty vendors from the Publisher value with the same lookup and fallback. An
			// exception stops the loop and returns false.
			bool bRet = true;
			try
			{
				foreach (var item in softwareArray)
				{
					if (string.IsNullOrEmpty(item.Vendor))
					{
						//process the string like {***}
                        string strPath = string.Empty;
                        string strResult = string.Empty;
                        strPath = _utilities.GetRegistUninstallPathByGUID(item.GUIDx86, item.GUIDx64);
                        if (!string.IsNullOrEmpty(strPath))
                        {
                            strResult = _utilities.GetPathRegistDataByGUID(strPath, PUBLISHER);
                        }

                        string strPathSearch = "Wow6432Node";
                        // for 64POS this section is called, to improved
                        if (string.IsNullOrEmpty(strResult) && strPath.Contains(strPathSearch))
                        {
                            int iIndex = strPath.IndexOf(strPathSearch);
                            strPath = strPath.Remove(iIndex, strPathSearch.Length + 1);// with "/"

                            strResult = _utilities.GetPathRegistDataByGUID(strPath, PUBLISHER);
                        }

						if (!string.IsNullOrEmpty(strResult))
						{
							item.Vendor = strResult;
						}
					}
				}
			}
			catch
			{
				bRet = false;
			}
			return bRet;
		}

		private bool FindInstalledSizeByRegistry(ref SoftwareInformation[] softwareArray)
		{
			bool bRet = true;
			try
			{
				foreach (var item in softwareArray)
				{
					if (string.IsNullOrEmpty(item.InstalledSize))
					{
						//process the string like {***}
                        string strPath = string.Empty;
                        string strResult = string.Empty;
                        strPath = _utilities.GetRegistUninstallPathByGUID(item.GUIDx86, item.GUIDx64);
                        if (!string.IsNullOrEmpty(strPath))
                        {
                            strResult = _utilities.GetPathRegistDataByGUID(strPath, ESTIMATEDSIZE);
                        }

                        string strPathSearch = "Wow6432Node";
                        // for 64POS this section is called, to improved
                        if (string.IsNullOrEmpty(strResult) && strPath.Contains(strPathSearch))
                        {
                            int iIndex = strPath.IndexOf(strPathSearch);
                            strPath = strPath.Remove(iIndex, strPathSearch.Length + 1);// with "/"

                            strResult = _utilities.GetPathRegistDataByGUID(strPath, ESTIMATEDSIZE);
                        }

						if (!string.IsNullOrEmpty(strResult))
						{
							item.InstalledSize = strResult;
						}
					}
				}
			}
			catch
			{
				bRet = false;
			}
			return bRet;
		}
#endregion

#region Init SMDF from static file
        /// <summary>
        /// To initialize the DB with SMDF files
        /// </summary>
        public void InitDatabase()
        {
            //High privilege should be handled.
            // once the db created, init and refresh the location , and the be stored in the location.
            //Handle access the xml/smdf file issue
            bool bRelease = false;
            // Under the cross-process lock, with a one-minute wait, assigns an icon to every
            // database record through ExtractIcon. Each icon path is then written back with
            // UpdateItems keyed by ICON. An invalid database or a timed-out wait does nothing.
            try
            {
                if ( _eventHandleNet != null && _eventHandleNet.WaitOne(1 * 60 * 1000))
                {
                    bRelease = true;
                    _eventHandleNet.Reset();

                    SoftwareInformationFactory factory = new SoftwareInformationFactory();

                    if (factory.ValidDatabase())
                    {

                        SoftwareInformation[] installedSoftwareList = factory.GetSoftwareList(false);
                        // Extract Icon
                       
                        ExtractIcon(ref installedSoftwareList);

                        foreach (SoftwareInformation softtemp in installedSoftwareList)
                        {
                            //update for icon path                       
                            factory.UpdateItems(softtemp, ICON);

                        }
                    }
                }
            }
            catch
            {

            }
            finally
            {
                if (bRelease && _eventHandleNet != null)
                {
                    _eventHandleNet.Set();
                }
            }
        }
#endregion


#region Copy Icon Method


      /// <summary>
      /// Picks an icon for each record that has an executable path, trying in turn: an .ico named
      /// after the executable anywhere under its folder; the executable's associated icon; the
      /// executable named by the DisplayIcon registry value; ARPPRODUCTICON.exe in the Windows
      /// Installer folder for the GUID matching the OS; and finally the default icon. Records whose
      /// path resolves to empty keep their Icon.
      /// </summary>
      private void ExtractIcon(ref SoftwareInformation[] softwareArray)
        {

            if (!Directory.Exists(DESTFOLDER))
            {
                Directory.CreateDirectory(DESTFOLDER);
            }
            
            string strFolderEXE = string.Empty; 

            foreach (var item in softwareArray)
            {
                strFolderEXE = string.Empty; 
                
                // 2nd
                strFolderEXE = GetEXEFolderPath(item.PathToApplication);

                //parse the full path to get the exe name as "mttbattmng"
                int iSplitIndex = strFolderEXE.LastIndexOf(Path.DirectorySeparatorChar);
                // For C:\A\app.exe the name is app.exe, exeToIco becomes app.ico, and strStoreIco
                // is the icon folder plus app.ico. Every "exe" in the name is replaced, not only
                // the extension.
                string strExeName = strFolderEXE.Substring(iSplitIndex + 1);
                StringBuilder exeToIco = new StringBuilder(strExeName);
                exeToIco.Replace(EXE, ICO);
                string strStoreIco = DESTFOLDER + exeToIco.ToString();

                //1st
                if (!string.IsNullOrEmpty(strFolderEXE))
                {

                    //get the folder path
                    int iFolderSplit = strFolderEXE.LastIndexOf(Path.DirectorySeparatorChar);
                    string strFolder = strFolderEXE.Substring(0, iFolderSplit + 1);

                    bool bFindIcon = false;

                    //Priority 1: Exe Folder->exename.ico
                    if (Directory.Exists(strFolder))
                    {
                        try
                        {
                            // Subfolders are searched too. When several files match, each one is
                            // copied over the same target, so the last match wins.
                            var filesAtSubFolders = Directory.EnumerateFiles(strFolder, exeToIco.ToString(), SearchOption.AllDirectories);

                          
                            {

                                foreach (string strIcon in filesAtSubFolders)
                                {
                                    File.Copy(strIcon, strStoreIco, true);
                                    bFindIcon = true;
                                    item.Icon = strStoreIco;
                                }
                            }
                        }
                        catch
                        {
                            bFindIcon = false;
                        }
                    }

                    //Priority2: extract from exe file
                    if (!bFindIcon)
                    {
                        // The extracted image is saved as PNG, with "png" in place of "ico" in the
                        // name. An empty return means this source failed.
                        item.Icon = ExtracIconFromEXE(strStoreIco, strFolderEXE);
                        if (string.Empty != item.Icon)
                        {
                            bFindIcon = true;
                        }
                    }

                    //Priority3 Regitry: {***}/Displayicon->extract from exe file
                    if (!bFindIcon)
                    {
                        //process the string like {***}
                        string strPath = string.Empty;
                        string strResult = string.Empty;
                        strPath = _utilities.GetRegistUninstallPathByGUID(item.GUIDx86, item.GUIDx64);
                        strResult = _utilities.GetPathRegistDataByGUID(strPath, DISPLAYICON);

                        strFolderEXE = GetEXEFolderPath(strResult);
                        item.Icon = ExtracIconFromEXE(strStoreIco, strFolderEXE);
                        if (string.Empty != item.Icon)
                        {
                            bFindIcon = true;
                        }
                    }

                    //Priority4 Registry: Windows installer-><GUID>->ARPPRODUCTICON
                    if (!bFindIcon)
                    {
                        //process the string like {***}
                        string strPath = string.Empty;
                        string strResult = string.Empty;
                        bool bOs64 = _utilities.IsOS64();

                        // The GUID for the running OS is wrapped in braces, so GUID G gives
                        // C:\Windows\Installer\{G}\ARPPRODUCTICON.exe.
                        strPath = bOs64 ? item.GUIDx64 : item.GUIDx86;

                        strPath = "{" + strPath + "}";
                        strFolderEXE = WINDOWSINSTALLER + strPath + @"\ARPPRODUCTICON.exe";

                        item.Icon =  ExtracIconFromEXE(strStoreIco, strFolderEXE);
                        if (string.Empty != item.Icon)
                        {
                            bFindIcon = true;
                        }
                    }

                    //use a defalut icon when no icon can be found.
                    if (!bFindIcon)
                    {
                        item.Icon = DESTFOLDER + @"Default_ico.png";
                    }


                }
            }
        }


        private string GetEXEFolderPath(string PathToApplication)
		{
			// Returns the executable path: the valid application path with any trailing
			// command-line switches cut off.
			string strFolderEXE = string.Empty;

			//The latest paramters of 64 or 32

            strFolderEXE = _utilities.GetValidAppPath(PathToApplication);

            // remove params formatter if it contains
            strFolderEXE = GetPathContainFromParam(strFolderEXE);

            return strFolderEXE;         
		}

        private string GetPathContainFromParam(string PathContant)
        {
            // Cuts the text at the first " /", or else at the first " -", so "C:\A\app.exe /s"
            // becomes "C:\A\app.exe". A path containing neither is returned unchanged.
            string strFolderEXE = PathContant;
            if (!string.IsNullOrEmpty(strFolderEXE))
            {
                if (PathContant.Contains(" /"))
                {
                    int iFirstParamSlash = strFolderEXE.IndexOf(" /");
                    strFolderEXE = strFolderEXE.Substring(0, iFirstParamSlash);
                }
                else if (PathContant.Contains(" -"))
                {
                    int iFirstParamSlash = strFolderEXE.IndexOf(" -");
                    strFolderEXE = strFolderEXE.Substring(0, iFirstParamSlash);
                }
            }
            return strFolderEXE;
        }

		/// <summary>
		/// Derives the region and two culture codes: _strCul for database lookups and
		/// _strCulForSMDF for SMDF text. After '-' becomes '_', each check runs in turn without
		/// stopping at a hit: "zh-TW" becomes "cnt_TW" for both, but "es-MX" becomes "es_lat" and
		/// then StartsWith("es") turns _strCul into "es_ES" while _strCulForSMDF stays "es_lat".
		/// Likewise "en-GB" leaves _strCulForSMDF as "en_GB" and sets _strCul to "en_US".
		/// </summary>
		private void SetLocalizationParameters()
		{
			//GET CULTURE
			// provide zh-TW->zh_TW for database compare, provide tw-ZH to parse the xml file 
           
			if (this._localizationSupport != null)
			{
				_strCul = _localizationSupport.GetCurrentCultureName();
				_strRegionForSMDF = _localizationSupport.GetCurrentRegion();
				_strCul = _strCul.Replace('-', '_');

				_strCulForSMDF = _strCul;			
				if (string.Equals(_strCul, "zh_CN"))
				{
					_strCul = "cns_CN";
					_strCulForSMDF = "cns_CN";//for soft summary parsing
				}
				if (string.Equals(_strCul, "zh_TW"))
				{
					_strCul = "cnt_TW";
					_strCulForSMDF = "cnt_TW";//for soft summary parsing
				}
				if (string.Equals(_strCul, "es_MX"))
				{
					_strCul = "es_lat";
					_strCulForSMDF = "es_lat";
				}
				if (string.Equals(_strCul, "cs_CZ"))
				{
					_strCul = "cs";
					_strCulForSMDF = "cs";
				}
				if (string.Equals(_strCul, "el_GR"))
				{
					_strCul = "el";
					_strCulForSMDF = "el";
				}
				if (string.Equals(_strCul, "hu_HU"))
				{
					_strCul = "hu";
					_strCulForSMDF = "hu";
				}
				if (string.Equals(_strCul, "pl_PL"))
				{
					_strCul = "pl";
					_strCulForSMDF = "pl";
				}
				if (string.Equals(_strCul, "sk_SK"))
				{
					//VC's version year is 2014.so the string should be sk.later on it should be provided by region
					_strCul = "sk";
					_strCulForSMDF = "sk";
				}
				if (string.Equals(_strCul, "th_TH"))
				{
					_strCul = "th";
					_strCulForSMDF = "th";
				}
				if (_strCul.StartsWith("tr"))
				{
					_strCul = "tr";
					_strCulForSMDF = "tr";
				}
				if (_strCul.StartsWith("bg"))
				{
					_strCul = "bg";
					_strCulForSMDF = "bg";
				}
				if (_strCul.StartsWith("ro"))
				{
					_strCul = "ro";
					_strCulForSMDF = "ro";
				}
				if (_strCul.StartsWith("en"))
				{
					_strCul = "en_US";
				}
				if (_strCul.StartsWith("fr"))
				{
					_strCul = "fr_FR";
				}
				if (_strCul.StartsWith("es"))
				{
					_strCul = "es_ES";
				}
			}
		}

		/// <summary>
		/// Extract Icon form Exe or DLL file to ico and convert to png
		/// </summary>
		/// <param name="strDestIcon">*.ico</param>
		/// <param name="exePath">*.exe</param>
		private string ExtracIconFromEXE(string strDestIcon, string exePath)
		{
			// default return empty
			string strRet = string.Empty;

			try
			{

				// Every "ico" in the destination becomes "png", so ...\Icon\app.ico becomes
				// ...\Icon\app.png. The folder name Icon is untouched because Replace is
				// case-sensitive.
				strDestIcon = strDestIcon.Replace(ICO, "png");
				// need to omit double quote", becasue GetPathRegistDataByGUID() may return string with double quote.
				strDestIcon = strDestIcon.Trim(new char[] { '"' });
				// Quotes are trimmed from both ends, because registry values such as DisplayIcon
				// can come back quoted.
				exePath = exePath.Trim(new char[] { '"' });

				//get icon from exe file
				System.Drawing.Icon icon;
				if (System.IO.File.Exists(exePath))
				{
				// ExtractAssociatedIcon returns the icon the shell associates with the file. It is
				// converted to a bitmap and saved as PNG, and the path is returned only after the
				// save succeeds.
				icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath);

				if (icon != null)
				{
					// Save extracted icon.
					using (System.Drawing.Bitmap bm = icon.ToBitmap())
					{
						bm.Save(strDestIcon, System.Drawing.Imaging.ImageFormat.Png);
					}
					icon.Dispose();
					// change the item info to write to db in the last.
						strRet = strDestIcon;
					}

				}
			}
			catch
			{
				// returns empty in this case
				strRet = string.Empty;
			}
			return strRet;
		}
#endregion

       #region following functions are copied from VU  

        /// <summary>
        /// Judge whether UI is open or not
        /// </summary>
        /// <returns></returns>
        private bool IsUIOpen()
        {
            // True only when the helper reports 1 for the shell process in the active session.
            bool bRet = false;
            if (VCCommonFunc.Instance.IsProcessExistsInActiveSession(VAIOSHELLNAME) == 1)
            {
                bRet = true;
            }

            return bRet;
        }


        //ParseXMEXmlFile --> can be used to know XSMDF's status
        private void On_UpdateXSMDFInfoFromVU_RefreshUI(object sender, EventArgs e)
        {
            // Forwards to OnReGetSoftwareList with new empty args when a subscriber exists.
            if (OnReGetSoftwareList != null)
            {
                EventArgs args = new EventArgs();
                OnReGetSoftwareList(this, args);
            }
        }

#endregion

        /// <summary>
        /// To compare the smdf files
        /// </summary>
        class CompareFileByDate : System.Collections.IComparer
        {
            /// <summary>
            /// Swaps the arguments to DateTime.Compare so that later dates sort first. For A
            /// earlier than B, Compare(A, B) is positive and A is placed after B.
            /// </summary>
            public int Compare(object x, object y)
            {
                FileNameData fnx = (FileNameData)x;
                FileNameData fny = (FileNameData)y;

                return DateTime.Compare(fny.DT, fnx.DT);
            }
        }

        /// <summary>
        /// The operation which is being executed.
        /// </summary>
        public enum FunctionExcuted : int
        {
            /// <summary>
            /// Unknown is 0, the default of _bFlag before any operation starts; OnFinished sends it
            /// to its default case.
            /// </summary>
            Unknown = 0,
            Install = 1,
            Uninstall = 2,
            Restore = 3,
            ContinueRestore = 4,
        }

    }
}
