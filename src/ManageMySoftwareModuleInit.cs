/*
 * Connects this plug-in to the host process, and what it sets up depends on AppCore.HostProcess.
 * The system and background services create the notification log XML if it is missing and listen
 * for command-line parameters. Every host answers database-status queries, and the tray and both
 * services pass message commands on to the shared SoftwareManager. The system service also updates
 * and initializes the database on a background thread and opens a notification WCF host, while the
 * user tray opens the SoftwareManager WCF host.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.ComponentModel.Composition;
using ManageMySoftwareBL.Wcf;
using VAIOCareToolkit.App;
using VAIOCareToolkit.Plugins;
using VAIOCareToolkit.PubSub;
using VAIOCare.Utilities.VCUtilities;
using VAIOCare.Utilities.KeyUtilities;
using VAIOCareToolkit.HighPrivilegeCommonFunc;
using ManageMySoftwareBL.VCWcf;

namespace ManageMySoftwareBL
{
    /// <summary>
    /// ManageMySoftwareModuleInit.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ManageMySoftwareModuleInit : IModuleInit
    {
        #region "folder path"
        private Utilities _utilities = new Utilities();
        /// <summary>
        /// Full path of the log file, built from the program-data folder and the log file name.
        /// </summary>
        private readonly string UpdateLogFilePath = Path.Combine(VCPathManager.VCProgramDataPath, Constants.UPDATE_LOG_FILE_NAME);
        private readonly string UpdateSMDFPATH = Path.Combine(VCPathManager.VCProgramDataPath, Constants.SMDF_FOLDER) + Path.DirectorySeparatorChar;
        #endregion
        private System.Collections.Generic.List<string> _strLocalizedData = new System.Collections.Generic.List<string>();
        private System.Collections.Generic.List<VAIOCare.Utilities.VCUtilities.SoftwareCategory> _softwareCategoryList = new System.Collections.Generic.List<VAIOCare.Utilities.VCUtilities.SoftwareCategory>();
        string _dbFilePath = VAIOCare.Utilities.VCUtilities.VCPathManager.VCProgramDataPath + @"SoftwareInformation.db";
        /// <summary>
        /// Guards the UpdateDataBase-then-InitDatabase sequence that Initialize starts on a
        /// background thread.
        /// </summary>
        private object _updateDBObj = new object();// The lock object to create/update database.
        /// <summary>
        /// Import HighPrivilegeCommonFunc for launching programs.
        /// </summary>
        [Import]
#pragma warning disable 649
        private IHighPrivilegeCommonFunc _highCommonFunc;

        /// <summary>
        /// IsInitialized
        /// </summary>
        public bool IsInitialized { get; set; }

        #region IModuleInit Members
        /// <summary>
        /// Initialize
        /// </summary>
        public void Initialize()
        {
            // This is set before any setup runs, so it reads true even if a later step throws.
            IsInitialized = true;
            #region  add SMDF NOTIFICATION LOG file
            // Only the two service processes own the log file; the tray process never creates it.
            if (AppCore.HostProcess == VCHostProcess.SystemService || AppCore.HostProcess == VCHostProcess.BackgroundService)
            {
                // An existing log is left as it is; only a missing file gets a fresh document with
                // a header.
                if (!File.Exists(UpdateLogFilePath))
                {
                    var logdoc = new XMLWrapper();
                    var culture = new CultureInfo(VCCommonFunc.Instance.CurrentCulture);
                    logdoc.Encoding = "utf-8";
                    logdoc.Standalone = true;
                    logdoc.Tag = "SoftwareManagementDataLogFile";
                    logdoc.AddAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    XMLWrapper header = logdoc.NewChild("Header", string.Empty);
                    // The timestamp is UTC, and ToString() with no format follows the current
                    // thread culture.
                    header.NewChild("Timestamp", DateTime.UtcNow.ToUniversalTime().ToString());
                    logdoc.SaveXml(UpdateLogFilePath);
                }
            }

            #endregion
            if (AppCore.HostProcess == VCHostProcess.SystemService || AppCore.HostProcess == VCHostProcess.BackgroundService)
            {
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandParametersLine, DispatchThread.Sender);
            }


            // Registered in every host process, keyed by the plug-in name, so any module can ask
            // whether the database is busy.
            CrossModuleCommunication<QueryDataBaseStatusXME>.SubscribeForQuery(Constants.PLUGIN_NAME, QueryDatabaseStatus);

            #region " For System service " 

            if (AppCore.HostProcess == VCHostProcess.UserTray || AppCore.HostProcess == VCHostProcess.BackgroundService || AppCore.HostProcess == VCHostProcess.SystemService)
            {
                //Subscribe message from SingleCommunication.
                CrossModuleCommunication<MessageInfoXME>.Subscribe(ParseCommandLine, DispatchThread.Sender);
            }

            if (AppCore.HostProcess == VCHostProcess.SystemService)
            {
                // The update runs before InitDatabase, and both hold the lock, so initialization
                // sees the updated database.
                ThreadStart threadStart = () =>
                {
                    lock (_updateDBObj)
                    {
                        SoftwareManager SMD = AppCore.ApplicationService.GetInstanceOf<SoftwareManager>();

                        SMD.UpdateDataBase();
                        SMD.InitDatabase();
                    }
                };
                Thread thread = new Thread(threadStart);
                // As a background thread it won't keep the process alive at exit, and Initialize
                // goes on to open the WCF host without waiting for the database work.
                thread.IsBackground = true;
                thread.Start();
                NotificationDataHost notifyHostSys = new NotificationDataHost();
                notifyHostSys.Open();
                AppCore.WcfHosts.RegisterHost(Constants.PLUGIN_NAME, notifyHostSys);
            }

            #endregion
            #region " UserTray "

            if (AppCore.HostProcess == VCHostProcess.UserTray)
            {
                SoftwareManagerHost serv = new SoftwareManagerHost();
                serv.Open();
                AppCore.WcfHosts.RegisterHost(Constants.PLUGIN_NAME, serv);
            }

            #endregion

        }



        /// <summary>
        /// Configure Localization
        /// </summary>/// 
        public void ConfigureLocalization()
        {
        }
        /// <summary>
        /// Walks every argument and matches it case-insensitively, since each one is lower-cased
        /// before the switch; unknown arguments are ignored.
        /// </summary>
        private void ParseCommandParametersLine(CommandLineParametersXME xme)
        {
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string command = xme.CommandLineParameters[i];
                switch (command.ToLowerInvariant())
                {
                    case "-vccheckicon":
                        //Command line will only use once. Can't remove it except that parsed done .
                        xme.CommandLineParameters[i] = string.Empty;
                        // In the system service this switch is blanked but does nothing else; only
                        // the background service re-runs InitDatabase.
                        if (AppCore.HostProcess == VCHostProcess.BackgroundService)
                        {
                            SoftwareManager SMD = AppCore.ApplicationService.GetInstanceOf<SoftwareManager>();
                            SMD.InitDatabase();
                        }
                        break;
                    case "-mmscontinuetoinstall":
                        //Command line will only use once. Can't remove it except that parsed done .
                        xme.CommandLineParameters[i] = string.Empty;
                        SoftwareManager SMDManager = AppCore.ApplicationService.GetInstanceOf<SoftwareManager>();
                        // If the container returns no SoftwareManager, the switch is dropped with
                        // no error.
                        if (SMDManager == null)
                        {
                            break;
                        }
                        SMDManager.ContinueToInstall();
                        break;
                    case "-createdatabase":
                        // Without the imported high-privilege helper the setup can't be launched,
                        // so nothing is done, not even deleting the scheduled task.
                        if (_highCommonFunc == null)
                        {
                            break;
                        }
                        // The scheduled database task is deleted first, then the setup folder is
                        // picked to match the OS bitness, for example
                        // DataBaseSetup64\DatabaseSetup.exe on a 64-bit OS.
                        _utilities.DeleteDatabaseTaskscheduler();
                        string databasepath = string.Empty;
                        if (Environment.Is64BitOperatingSystem)
                            databasepath = Path.Combine("DataBaseSetup64", "DatabaseSetup.exe");
                        else
                        {
                            databasepath = Path.Combine("DataBaseSetup32", "DatabaseSetup.exe");
                        }
                        // The relative path is appended to the program-files path with plain
                        // concatenation. The setup is launched with /install only if its digital
                        // signature checks out; otherwise nothing runs.
                        string fulldatabasefilepath = VAIOCare.Utilities.VCUtilities.VCPathManager.VCProgramFilesPath + databasepath;
                        // for security issue, check digital signature
                        if (VAIOCare.Utilities.VCUtilities.VCCommonFunc.Instance.VerifyDigitalSignature(fulldatabasefilepath))
                            _highCommonFunc.LaunchProgram(fulldatabasefilepath, @"/install", string.Empty, true);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Parse command
        /// </summary>
        /// <param name="xme">message</param>
        private void ParseCommandLine(MessageInfoXME xme)
        {
            // Every MessageInfoXME is handed to the shared SoftwareManager, which does the actual
            // parsing.
            SoftwareManager softwareManager
                = AppCore.ApplicationService.GetInstanceOf<SoftwareManager>();
            softwareManager.ParseCommandLine(xme);
        }
        #endregion

        #region Query Database Status

        /// <summary>
        /// Get database event status.
        /// </summary>
        /// <param name="config">Query condition when get database event.</param>
        /// <returns>True: Event Handle is Use Net.</returns>
        private object QueryDatabaseStatus(QueryDataBaseStatusXME config)
        {
            // Defaults to false, so any EventTarget other than "CheckingDatabaseStatus" reports
            // not busy.
            bool result = false;
            SoftwareManager softwareManager = AppCore.ApplicationService.GetInstanceOf<SoftwareManager>();
            switch (config.EventTarget)
            {
                case "CheckingDatabaseStatus":
                    try
                    {
                        // WaitOne(1) waits at most one millisecond. If the event isn't signalled
                        // in that time, another process is taken to hold the database and true is
                        // returned.
                        if (!softwareManager.EventHanderNet.WaitOne(1)) //if get the event by other processes
                        {
                            result = true;
                        }
                    }
                    catch
                    {
                        // Any exception while checking, including a missing manager, is reported
                        // as not busy.
                        result = false;
                    }
                    break;
            }

            return result;
        }

        #endregion Query Database Status 
    }
}
