/*
 * Watches an SMDF drop folder whose path comes from the registry, folds each XML file that lands
 * there into the local software database, and then moves the file to a program-data folder. Files
 * reach a shared queue either from the startup scan in BeginUpdateWhenOpenVC or from the
 * FileSystemWatcher set up by EnableFolderMonitor, and an auto-reset event lets only one
 * background worker drain that queue at a time. For each file, UpdateXSMDFInfo parses it, applies
 * each "ato-nose" or "sustaining" item through UpdateSoftwareInformationTable, refreshes the
 * category and localized-name tables, and records the outcome in an XML update log. A successful
 * file shows a progress bar until the worker finishes, and OnRefreshUI is raised afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using VAIOCare.Utilities.KeyUtilities;
using VAIOCare.Utilities.VCUtilities;
using VAIOCareToolkit.App;
using VAIOCareToolkit.Localization;
using VAIOCareToolkit.ProgressBar;
using VAIOCare.Utilities;
using ManageMySoftwareAPI;

namespace ManageMySoftwareBL
{
    /// <summary>
    /// Shared creation means one instance per MEF container, so every importer of this class or of
    /// IEventForUpdateXSMDF sees the same queue, event and handlers.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(IEventForUpdateXSMDF))]
    public class UpdateXSMDFInfoFromVU : IEventForUpdateXSMDF
    {
        #region Variable

        [Import]
        private ILocalizationSupport _localizationSupport;
        [Import]
        private IProgressData _progressBar;
        /// <summary>
        /// This is the only import without a constructor fallback; DisplayProgressBar reads it, so
        /// it relies on MEF having composed the instance before any file succeeds.
        /// </summary>
        [Import]
        private ILocalizationService _localize;
 
        /// <summary>
        /// Backing delegates for the two public events. DoUpdateWorkInThread and DisplayProgressBar
        /// invoke them from background threads, so handlers run on those threads rather than on a
        /// UI thread.
        /// </summary>
        private EventHandler _refreshUI;
        private EnableViewButtonHandler _enableViewButton;
        /// <summary>
        /// Holds the full paths of SMDF files waiting to be processed. Every access goes through
        /// _lockForQueue because the watcher callback, the startup scan and the worker thread all
        /// touch it concurrently.
        /// </summary>
        private Queue<string> _monitoredSMDFQueue = new Queue<string>();
        private object _lockForQueue = new object();
        private object _lockForThreadTask = new object();

        /// <summary>
        /// Acts as a single-worker token. It starts signaled, and a successful WaitOne consumes the
        /// signal (auto-reset) and grants the right to start DoUpdateWorkInThread. The worker's
        /// finally block calls Set to hand the token back, and DisplayProgressBar takes and
        /// immediately returns it to learn when the worker has finished.
        /// </summary>
        private EventWaitHandle _threadCompleteEvent = new EventWaitHandle(true, EventResetMode.AutoReset);
        private SoftwareInformationFactory _softInfoFactory = new SoftwareInformationFactory();
        private Utilities _utilities = new Utilities();

        private string _strRegionForSMDF = string.Empty;
        private string _updateLogFilePath = Path.Combine(VCPathManager.VCProgramDataPath, Constants.UPDATE_LOG_FILE_NAME);

        /// <summary>
        /// The accessors only forward to _refreshUI. The event fires at most once per queue drain,
        /// and only if at least one file updated the database.
        /// </summary>
        public event EventHandler OnRefreshUI
        {
            add { _refreshUI += value; }
            remove { _refreshUI -= value; }
        }

        /// <summary>
        /// Raised with Enable false when the progress bar appears and with Enable true when it is
        /// hidden again.
        /// </summary>
        public event EnableViewButtonHandler EnableViewButtonEvent
        {
            add { _enableViewButton += value; }
            remove { _enableViewButton -= value; }
        }

        #endregion

        public UpdateXSMDFInfoFromVU()
        {
            // MEF assigns field imports only after the constructor returns, so here they are null
            // and are resolved through AppCore.ApplicationService instead.
            if (null == _progressBar)
            {
                _progressBar = AppCore.ApplicationService.GetInstanceOf<IProgressData>();
            }

            if (null == _localizationSupport)
            {
                _localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            }

            // The region is fixed here for the instance's lifetime and feeds every name-summary
            // lookup in UpdateLocalizationNameSummaryTable.
            _strRegionForSMDF = _localizationSupport.GetCurrentRegion();
        }

        /// <summary>
        /// Catches up on files dropped while nothing was watching: each matching file in the folder
        /// is queued, and a worker is started if none is running. A missing registry value makes
        /// the directory check fail, so nothing happens; all exceptions are swallowed.
        /// </summary>
        public void BeginUpdateWhenOpenVC()
        {
            string monitoredSMDFDir = GetXSMDFDirFromRegistry();

            try
            {
                if (!Directory.Exists(monitoredSMDFDir))
                {
                    return;
                }

                // Only the top level of the folder is searched, using the pattern in
                // Constants.FILE_MONITER_FILTER.
                string[] strXSMDFFilePath =
                    Directory.GetFiles(monitoredSMDFDir, Constants.FILE_MONITER_FILTER);

                foreach (var path in strXSMDFFilePath)
                {
                    lock (_lockForQueue)
                    {
                        _monitoredSMDFQueue.Enqueue(path);
                    }

                    // A worker starts only if the token frees up within 200 ms. Otherwise the
                    // running worker still finds this path, because it re-reads the queue count
                    // after every file. While a worker is busy, each file in this loop can cost up
                    // to 200 ms of waiting.
                    if (_threadCompleteEvent.WaitOne(200))
                    {
                        new Thread(() =>
                        {
                            DoUpdateWorkInThread();
                        })
                        { IsBackground = true }.Start();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates the drop folder if needed and subscribes OnSMDFCopied to file creation in it. An
        /// empty or missing registry value makes CreateDirectory throw; the exception is caught,
        /// and no watcher is set up in that case.
        /// </summary>
        public void EnableFolderMonitor()
        {
            try
            {
                string monitoredSMDFDir = GetXSMDFDirFromRegistry();

                if (!Directory.Exists(monitoredSMDFDir))
                {
                    Directory.CreateDirectory(monitoredSMDFDir);
                }

                FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();
                fileSystemWatcher.Path = monitoredSMDFDir;
                // Only the Created event is handled, so a file renamed into the folder or
                // rewritten in place does not trigger processing; such files are picked up only by
                // the next BeginUpdateWhenOpenVC scan.
                fileSystemWatcher.NotifyFilter = NotifyFilters.FileName;
                fileSystemWatcher.Filter = Constants.FILE_MONITER_FILTER;
                fileSystemWatcher.Created += new FileSystemEventHandler(OnSMDFCopied);
                fileSystemWatcher.EnableRaisingEvents = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on a FileSystemWatcher callback thread and follows the same
        /// enqueue-then-try-to-start pattern as BeginUpdateWhenOpenVC.
        /// </summary>
        private void OnSMDFCopied(object sender, FileSystemEventArgs e)
        {
            try
            {
                lock (_lockForQueue)
                {
                    _monitoredSMDFQueue.Enqueue(e.FullPath);
                }
                if (_threadCompleteEvent.WaitOne(200))
                {
                    new Thread(() =>
                    {
                        DoUpdateWorkInThread();
                    })
                    { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drains the queue until it is empty, updating the database from each file that still
        /// exists and then moving that file to the program-data SMDF folder. The count is read and
        /// the item dequeued under separate lock entries; this works because this thread is the
        /// only consumer while it holds the token from _threadCompleteEvent.
        /// </summary>
        private void DoUpdateWorkInThread()
        {
            bool isValidSMDFFile = false;

            try
            {
                int queueCount = 0;
                lock (_lockForQueue)
                {
                    queueCount = _monitoredSMDFQueue.Count;
                }

                string strTempPath = string.Empty;
                // The count is refreshed at the bottom of each pass, so files enqueued by other
                // threads during the run are processed in the same drain. For example, with one
                // queued file and a second arriving during parsing, the loop runs twice and then
                // exits.
                while (queueCount > 0)
                {
                    lock (_lockForQueue)
                    {
                        strTempPath = _monitoredSMDFQueue.Dequeue();
                    }

                    // A path may be gone by the time it is dequeued, for example when the same
                    // file was queued twice and an earlier pass already moved it. Such entries are
                    // simply dropped.
                    if (File.Exists(strTempPath))
                    {
                        bool isResult = UpdateXSMDFInfo(strTempPath);
                        if (isResult)
                        {
                            isValidSMDFFile = true;
                            // A progress-bar thread is spawned for each successful file, but
                            // DisplayProgressBar does nothing while the bar is already visible, so
                            // a run of successes shows a single bar.
                            new Thread(() =>
                            {
                                DisplayProgressBar();
                            })
                            { IsBackground = true }.Start();
                        }

                        // Every existing file is moved whether or not it updated the database, so
                        // a failed file is not retried from the drop folder. Copy with overwrite
                        // replaces an older file of the same name. If the copy throws, the delete
                        // is skipped and the file stays in the drop folder.
                        string strDesPath = Path.Combine(VCPathManager.VCProgramDataPath, Constants.SMDF_FOLDER, Path.GetFileName(strTempPath));
                        try
                        {
                            File.Copy(strTempPath, strDesPath, true);
                            File.Delete(strTempPath);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    lock (_lockForQueue)
                    {
                        queueCount = _monitoredSMDFQueue.Count;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The token is returned first so that a waiting enqueue can start a new worker and
                // DisplayProgressBar's poll can see completion. Being in finally, this also runs
                // if the loop throws.
                _threadCompleteEvent.Set();

                // The refresh is raised on this background thread, and only when some file in this
                // drain succeeded.
                if (isValidSMDFFile && _refreshUI != null)
                {
                    EventArgs eArgs = new EventArgs();
                    _refreshUI(this, eArgs);
                }
            }
        }

        /// <summary>
        /// Shows an indeterminate, non-cancellable progress bar while the worker runs and disables
        /// the view button meanwhile. It keeps the bar up for at least three seconds and then polls
        /// the worker token. Because a successful WaitOne consumes the auto-reset signal, it calls
        /// Set straight away so the next enqueue can still start a worker.
        /// </summary>
        private void DisplayProgressBar()
        {
            try
            {
                //if the progress is already visible for some other call just continue.
                if (_progressBar != null && _progressBar.IsVisible == false)
                {
                    //do not display status as the progress bar will ALREADY have the status
                    _progressBar.IsIndeterminateProgress = true;
                    // Under indeterminate mode, Progress is pinned at 100 and the branding and
                    // description are blanked. The title comes from the localized resource
                    // "10.01_Heading_1".
                    _progressBar.IsVisible = true;
                    _progressBar.Progress = 100;
                    _progressBar.ToolBranding = string.Empty;
                    _progressBar.EnableCancelButton = false;
                    _progressBar.Title = (string)_localize.GetLocalizedResource("", "10.01_Heading_1");
                    _progressBar.Description = string.Empty;

                    // The view button is turned off while the bar is shown and back on once it is
                    // hidden.
                    if (_enableViewButton != null)
                    {
                        EnableViewButtonEventArgs args = new EnableViewButtonEventArgs();
                        args.Enable = false;
                        _enableViewButton(this, args);
                    }

                    // The bar stays up for at least 3 s, even if the worker has already finished.
                    Thread.Sleep(3000);
                    // Each round tries for 20 ms and then sleeps 1 s, so completion is noticed up
                    // to about a second late.
                    while (!_threadCompleteEvent.WaitOne(20))
                    {
                        Thread.Sleep(1000);
                    }
                    // Puts back the signal that the successful WaitOne above consumed. Without
                    // this, no later file would start a worker.
                    _threadCompleteEvent.Set();

                    _progressBar.Progress = 0;
                    _progressBar.IsVisible = false;

                    if (_enableViewButton != null)
                    {
                        EnableViewButtonEventArgs args = new EnableViewButtonEventArgs();
                        args.Enable = true;
                        _enableViewButton(this, args);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the drop-folder path from a value under HKEY_LOCAL_MACHINE. It returns an empty
        /// string if the key is missing or reading throws, and null if the value exists but is not
        /// a string, because of the as cast. Either result makes Directory.Exists return false in
        /// the callers.
        /// </summary>
        private string GetXSMDFDirFromRegistry()
        {
            string strXSMDFDir = string.Empty;
            try
            {
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(Constants.SMDF_RELATED_KEY);

                if (null != regkey)
                {
                    strXSMDFDir = regkey.GetValue(Constants.SMDF_RELATED_KEY_NAME) as string;
                    regkey.Close();
                }
            }
            catch (Exception)
            {
            }

            return strXSMDFDir;
        }

        #region Update XSMDF data to Database
        /// <summary>
        /// Update softwareInformationTable and category table according to the values in XSMDF.xml.
        /// </summary>
        /// <param name="XSMDFPath">XSMDF.xml path.</param>
        /// <returns>true - if update information from xsmdf file is success, otherwise, false.</returns>
        private bool UpdateXSMDFInfo(string XSMDFPath)
        {
            // Set true once any item in the file is applied and never reset, so it also decides
            // the log status written for later items of the same file.
            bool isDataUpdated = false;
            try
            {
                //Get information from XSMDF file.
                VersionSMDFFileInformation version = new VersionSMDFFileInformation();
                ParseSMDF parseSMDF = new ParseSMDF();
                SoftwareNameSummary[] localNameSummaries = null;
                // Parsing fills version and localNameSummaries through ref parameters. Version is
                // not read further here, while the summaries feed
                // UpdateLocalizationNameSummaryTable.
                SoftwareInformationSMDF[] SMDFSoftware = parseSMDF.ParseSMDFXML(XSMDFPath, ref version, ref localNameSummaries);

                string fileName = Path.GetFileName(XSMDFPath);
                // Checked once, before the loop, against every logged file name, whether it
                // succeeded or failed. A file name already in the log at this point is therefore
                // never logged again by this call.
                bool isUpdateAtoNoseItem = GetAllFileNameList(_updateLogFilePath).Contains(fileName);

                if (null != SMDFSoftware)
                {
                    foreach (var softItem in SMDFSoftware)
                    {
                        // Release types are matched case-insensitively by substring, so "Ato-Nose"
                        // and "SustainingPatch" both match. "ato-nose" is tested first, and items
                        // of any other type are left untouched.
                        if (softItem.Releasetype.ToLowerInvariant().Contains("ato-nose"))
                        {
                            // The && chain short-circuits, so UpdateSoftwareInformationTable runs
                            // only when neither the item's SMID nor its ReleaseId is in the
                            // database. That method repeats the same existence test before
                            // inserting.
                            if (!_softInfoFactory.IsExistSoftwareItem(softItem.SMID, true) && !_softInfoFactory.IsExistSoftwareItem(softItem.ReleaseId, false) && UpdateSoftwareInformationTable(new[] { softItem }))
                            {
                                ParseCategoryInfo parseCategory = new ParseCategoryInfo();
                                // Categories and localized names are re-read from the whole file
                                // and reapplied after each successful item, not only for that
                                // item.
                                SoftwareCategory[] categoryItem = parseCategory.ParseCategory(XSMDFPath);
                                UpdateCategoryInfoTable(categoryItem);
                                UpdateLocalizationNameSummaryTable(localNameSummaries);

                                isDataUpdated = true;
                            }
                        }
                        else if (softItem.Releasetype.ToLowerInvariant().Contains("sustaining"))
                        {
                            // Sustaining items get no pre-check here.
                            // UpdateSoftwareInformationTable decides from the existing rows and
                            // the installed version whether the item applies.
                            if (UpdateSoftwareInformationTable(new[] { softItem }))
                            {
                                ParseCategoryInfo parseCategory = new ParseCategoryInfo();
                                SoftwareCategory[] categoryItem = parseCategory.ParseCategory(XSMDFPath);
                                UpdateCategoryInfoTable(categoryItem);
                                UpdateLocalizationNameSummaryTable(localNameSummaries);

                                isDataUpdated = true;
                            }
                        }

                        // With several items, each pass may write the log. Each KeepLogUpdatedFile
                        // call first prunes entries whose status is not "success" in any case. An
                        // earlier entry for this file that does not read "success" is therefore
                        // replaced by one carrying the current status, while one that does read
                        // "success" stops further writes.
                        if (!isUpdateAtoNoseItem)
                        {
                            var logStutusString = isDataUpdated ? Constants.LOG_SUCCESS : Constants.LOG_FAILURE;
                            KeepLogUpdatedFile(XSMDFPath, logStutusString);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return isDataUpdated;
        }

        /// <summary>
        /// After adding an new ato-nose soft to VAIO Care. manage tool should 
        /// analysis the smdf file and add the item into VC database.
        /// </summary>
        /// <param name="softTemp">Item from smdf file</param>
        private void InsertXSMDFAtoNoseInfo(SoftwareInformationSMDF softTemp)
        {
            // Builds a fresh row from the SMDF item. Each field holding the
            // Constants.NOUPDATEVALUE marker is blanked first, so the marker itself is not stored.
            SoftwareInformation[] tmpSoftItems = new SoftwareInformation[1];

            // if the value is equals "noupdatevalue", we will insert this column is null.
            if (String.Equals(softTemp.VerificaionPath, Constants.NOUPDATEVALUE))
            {
                softTemp.VerificaionPath = String.Empty;
            }

            if (String.Equals(softTemp.InstalledSize, Constants.NOUPDATEVALUE))
            {
                softTemp.InstalledSize = String.Empty;
            }

            if (String.Equals(softTemp.PathToApplication, Constants.NOUPDATEVALUE))
            {
                softTemp.PathToApplication = String.Empty;
            }

            if (String.Equals(softTemp.UninstallRebootShutdown, Constants.NOUPDATEVALUE))
            {
                softTemp.UninstallRebootShutdown = String.Empty;
            }

            if (String.Equals(softTemp.Vendor, Constants.NOUPDATEVALUE))
            {
                softTemp.Vendor = String.Empty;
            }

            if (String.Equals(softTemp.UnistallCommand, Constants.NOUPDATEVALUE))
            {
                softTemp.UnistallCommand = String.Empty;
            }

            if (String.Equals(softTemp.ReleaseId, Constants.NOUPDATEVALUE))
            {
                softTemp.ReleaseId = String.Empty;
            }

            if (String.Equals(softTemp.SMID, Constants.NOUPDATEVALUE))
            {
                softTemp.SMID = String.Empty;
            }

            if (String.Equals(softTemp.GUIDx64, Constants.NOUPDATEVALUE))
            {
                softTemp.GUIDx64 = String.Empty;
            }

            if (String.Equals(softTemp.GUIDx86, Constants.NOUPDATEVALUE))
            {
                softTemp.GUIDx86 = String.Empty;
            }

            // ReleaseID also seeds OriginalReleaseID, which UpdateLocalizationNameSummaryTable
            // later uses to find the base name summary. InstallOn is today's date as zero-padded
            // month/day/four-digit year; for example, month 3 and day 7 give "03/07/" followed by
            // the year.
            SoftwareInformation tempSoftInfo = new SoftwareInformation()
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
                UpdateFlag = true,
                READFlag = true,
                GUIDx64 = softTemp.GUIDx64,
                GUIDx86 = softTemp.GUIDx86,
                ReleaseType = "Ato-Nose",
                InstallOn = string.Format("{0:D2}/{1:D2}/{2:D4}", DateTime.Today.Month, DateTime.Today.Day, DateTime.Today.Year)
            };

            // Only the text "true", in any case, turns these flags on. Anything else, including
            // "1" or an empty string, leaves the value the new object already has.
            if (String.Equals(softTemp.HideFromManageList.ToLowerInvariant(), "true"))
            {
                tempSoftInfo.HideForManageList = true;
            }

            if (String.Equals(softTemp.Uninstallable.ToLowerInvariant(), "true"))
            {
                tempSoftInfo.Uninstallable = true;
            }

            tmpSoftItems[0] = tempSoftInfo;

            _softInfoFactory.InsertTable(tmpSoftItems);
        }

        /// <summary>
        /// After adding an new sustaing item to VAIO Care, manage tool should 
        /// analysis the smdf file and add the basic item into VC database.
        /// </summary>
        /// <param name="softItem">Item from database</param>
        /// <param name="softTemp">Item from smdf file</param>
        private void InsertXSMDFSustaingInfo(SoftwareInformation softItem, SoftwareInformationSMDF softTemp)
        {
            // Turns the given database row into a new sustaining-patch row. The SMDF values are
            // merged onto it, date, flags, ReleaseID and ReleaseType are stamped, and the same
            // object is passed to InsertTable. OriginalReleaseID is not touched, so the new row
            // keeps pointing at the base item's original release.
            SoftwareInformation[] tmpSoftItems = new SoftwareInformation[1];

            // UpdateValue returns without changes when softItem has no ReleaseID, so in that case
            // only the fields set below are applied.
            this.UpdateValue(ref softItem, softTemp);

            softItem.InstallOn = string.Format("{0:D2}/{1:D2}/{2:D4}", DateTime.Today.Month, DateTime.Today.Day, DateTime.Today.Year);
            softItem.HasUpdate = false;
            softItem.UpdateFlag = true;
            softItem.READFlag = true;
            softItem.ReleaseID = softTemp.ReleaseId;
            softItem.ReleaseType = "SustainingPatch";

            tmpSoftItems[0] = softItem;

            _softInfoFactory.InsertTable(tmpSoftItems);
        }

        /// <summary>
        /// Update items when additional those items in smdf. Sustaing Software
        /// </summary>
        private void UpdateValue(ref SoftwareInformation softItem, SoftwareInformationSMDF softItemfromSMDF)
        {
            // Merges SMDF values onto an existing row field by field. A field equal to
            // Constants.NOUPDATEVALUE keeps the row's value, and any other value, including an
            // empty one, replaces it. Rows that are null or have no ReleaseID are left unchanged.
            if (null != softItem && !String.IsNullOrEmpty(softItem.ReleaseID))
            {
                if (!String.Equals(softItemfromSMDF.HideFromManageList, Constants.NOUPDATEVALUE))
                {
                    bool result = softItem.HideForManageList;
                    try
                    {
                        if (!String.IsNullOrEmpty(softItemfromSMDF.HideFromManageList))
                        {
                            // Convert.ToBoolean accepts "true" or "false" in any case, with
                            // surrounding spaces. Any other text throws, is caught, and the row's
                            // current value is kept; an empty string also keeps it.
                            result = Convert.ToBoolean(softItemfromSMDF.HideFromManageList);
                        }
                    }
                    catch
                    {
                    }
                    softItem.HideForManageList = result;
                }

                if (!String.Equals(softItemfromSMDF.InstalledSize, Constants.NOUPDATEVALUE))
                {
                    softItem.InstalledSize = softItemfromSMDF.InstalledSize;
                }

                if (!String.Equals(softItemfromSMDF.PathToApplication, Constants.NOUPDATEVALUE))
                {
                    softItem.PathToApplication = softItemfromSMDF.PathToApplication;
                }

                if (!String.Equals(softItemfromSMDF.SMID, Constants.NOUPDATEVALUE))
                {
                    softItem.SMID = softItemfromSMDF.SMID;
                }

                if (!String.Equals(softItemfromSMDF.GUIDx86, Constants.NOUPDATEVALUE))
                {
                    softItem.GUIDx86 = softItemfromSMDF.GUIDx86;
                }

                if (!String.Equals(softItemfromSMDF.GUIDx64, Constants.NOUPDATEVALUE))
                {
                    softItem.GUIDx64 = softItemfromSMDF.GUIDx64;
                }

                if (!String.Equals(softItemfromSMDF.Uninstallable, Constants.NOUPDATEVALUE))
                {
                    bool result = softItem.Uninstallable;
                    try
                    {
                        if (!String.IsNullOrEmpty(softItemfromSMDF.Uninstallable))
                        {
                            result = Convert.ToBoolean(softItemfromSMDF.Uninstallable);
                        }
                    }
                    catch
                    {
                    }
                    softItem.Uninstallable = result;
                }

                if (!String.Equals(softItemfromSMDF.UninstallRebootShutdown, Constants.NOUPDATEVALUE))
                {
                    softItem.UninstallRebootShutdown = softItemfromSMDF.UninstallRebootShutdown;
                }

                if (!String.Equals(softItemfromSMDF.UnistallCommand, Constants.NOUPDATEVALUE))
                {
                    softItem.UninstallAppCommand = softItemfromSMDF.UnistallCommand;
                }

                if (!String.Equals(softItemfromSMDF.Vendor, Constants.NOUPDATEVALUE))
                {
                    softItem.Vendor = softItemfromSMDF.Vendor;
                }

                if (!String.Equals(softItemfromSMDF.VerificaionPath, Constants.NOUPDATEVALUE))
                {
                    softItem.VerificationPath = softItemfromSMDF.VerificaionPath;
                }
            }
        }

        /// <summary>
        /// Appends a SMDFLogItem holding the file name and status unless the file is already logged
        /// as successful. The lookup also rewrites the log with non-success entries removed, so the
        /// load below sees the pruned file. The result is false when the file was already
        /// successful or anything throws.
        /// </summary>
        private bool KeepLogUpdatedFile(string strFilePath, string updateSutus)
        {
            bool isResult = false;

            try
            {
                List<string> strUpdatedFileList = GetSucceedUpdatedFileNameList(_updateLogFilePath);

                string fileName = Path.GetFileName(strFilePath);

                if (!strUpdatedFileList.Contains(fileName))
                {
                    XMLWrapper xmlWrapper = new XMLWrapper();
                    if (xmlWrapper.LoadXmlFile(_updateLogFilePath))
                    {
                        if (xmlWrapper != null)
                        {
                            XMLWrapper indexElement = xmlWrapper.NewChild("SMDFLogItem", string.Empty);
                            indexElement.NewChild("Filename", fileName);
                            indexElement.NewChild("Status", updateSutus);
                        }
                        else
                        {
                            isResult = false;
                        }
                    }
                    // The result is whatever SaveXml reports. This line is also reached when the
                    // load failed, in which case nothing was appended.
                    isResult = xmlWrapper.SaveXml(_updateLogFilePath);
                }
            }
            catch
            {
                isResult = false;
            }
            return isResult;
        }

        /// <summary>
        /// Returns the names of logged files whose status reads "success" in any case. As a side
        /// effect it deletes every other entry and saves the log, which is what lets
        /// KeepLogUpdatedFile re-log a file whose earlier attempt failed.
        /// </summary>
        private List<string> GetSucceedUpdatedFileNameList(string logPath)
        {
            List<string> strTempList = new List<string>();
            XMLWrapper xmlWrapper = new XMLWrapper();
            if (xmlWrapper.LoadXmlFile(logPath))
            {
                XMLWrapper indexElement = xmlWrapper.FindChild("SMDFLogItem");
                // Walks the SMDFLogItem siblings from the first one. The null check covers a log
                // with no entries at all.
                do
                {
                    if (indexElement == null)
                    {
                        break;
                    }

                    // Child 1 is the Status element and child 0 the Filename, matching the order
                    // in which KeepLogUpdatedFile writes them.
                    var itemStatus = indexElement.GetChildContentByIndex(1);
                    //List all update files that are successful.
                    if (String.Equals(itemStatus.ToLowerInvariant(), "success"))
                    {
                        string filename = indexElement.GetChildContentByIndex(0);
                        strTempList.Add(filename);
                    }
                    else //Remove all items those are failed
                    {
                        indexElement.ClearCurrentChild();
                    }
                }
                while (indexElement.NextSibling2());
                // Saved only when the load succeeded, so a missing log is not created here.
                xmlWrapper.SaveXml(logPath);
            }
            return strTempList;
        }

        /// <summary>
        /// Update information in SoftwareInformationTable
        /// </summary>
        /// <param name="softwareSMDF">item list from SMDF</param>
        /// <returns>false - Failed.
        ///          true - Succeeded.</returns>
        private bool UpdateSoftwareInformationTable(SoftwareInformationSMDF[] softwareSMDF)

        {
            // Starts as success and is cleared by any rejected item, so one failure makes the
            // whole call report false. Items of neither release type leave it true, and a null or
            // empty array reports false.
            bool isUpdate = true;
            if (null != softwareSMDF && softwareSMDF.Length > 0)
            {
                foreach (var softTemp in softwareSMDF)
                {
                    if (softTemp.Releasetype.ToLowerInvariant().Contains("ato-nose"))
                    {
                        // Rejects the item if its ReleaseId or its SMID is already recorded; only
                        // an item new on both counts is inserted.
                        if (_softInfoFactory.IsExistSoftwareItem(softTemp.ReleaseId, false) || _softInfoFactory.IsExistSoftwareItem(softTemp.SMID, true))
                        {
                            isUpdate = false;
                        }
                        else
                        {
                            InsertXSMDFAtoNoseInfo(softTemp);
                        }
                    }
                    else if (softTemp.Releasetype.ToLowerInvariant().Contains("sustaining"))
                    {
                        //Get the row where SMID matches and ReleaseType = "SustainingPatch"
                        SoftwareInformation softItemSusPatch = _softInfoFactory.GetsoftwareItemBySMIDReleaseType(softTemp.SMID, "SustainingPatch");
                        //Get the row where SMID matches and ReleaseType = ""
                        SoftwareInformation softItem = _softInfoFactory.GetsoftwareItemBySMIDReleaseType(softTemp.SMID, string.Empty);

                        // The base row, the one with an empty ReleaseType, supplies the
                        // verification path, which ParseVerificationPath reduces to one path for
                        // this OS. If no version can be read from that path, the registry is tried
                        // using the patch row.
                        string softVerificationPath = ParseVerificationPath(softItem.VerificationPath);
                        string strVersion = _utilities.ReadVersion(softVerificationPath);
                        if (String.IsNullOrEmpty(strVersion))
                        {
                            strVersion = _utilities.FindVersionByRegistry(softItemSusPatch);
                        }
                        //need to judge weather the file can pass validataion
                        if (_softInfoFactory.IsExistSoftwareItem(softTemp.ReleaseId) || String.IsNullOrEmpty(strVersion))
                        {
                            // A ReleaseId that is already known, or no version found by either
                            // route, rejects the item, so no patch row is written in those cases.
                            isUpdate = false;
                        }
                        else if (null != softItemSusPatch && !String.IsNullOrEmpty(softItemSusPatch.ReleaseID))
                        {
                            // A previous patch row exists, so it is deleted first. The new patch
                            // row is then built from the base row when the base row's UpdateFlag
                            // is set, and otherwise from the deleted patch row itself.
                            _softInfoFactory.DeleteSofteware(softItemSusPatch);

                            /*When link again from Ato-nose, Ato-nose is appear again, we should check Ato-nose's 
                              UpdateFlag, if it is false, there is no need to update it.*/
                            if (softItem.UpdateFlag)
                            {
                                /*If the item has a ReleaseID, we should update it's updateflag to false
                                 * before inserting the sustaining item*/
                                if (!string.IsNullOrEmpty(softItem.ReleaseID))
                                {
                                    // The base row is saved with UpdateFlag false before
                                    // InsertXSMDFSustaingInfo sets UpdateFlag true on the same
                                    // object. The stored base row therefore stays false while the
                                    // inserted patch row carries true; reversing these steps would
                                    // store true on the base row.
                                    softItem.UpdateFlag = false;
                                    _softInfoFactory.UpdateTable(softItem);
                                }
                                InsertXSMDFSustaingInfo(softItem, softTemp);
                            }
                            else
                            {
                                // Here the base row's UpdateFlag is already false, so the SMDF
                                // values are layered onto the old patch row instead, carrying its
                                // earlier settings into the new one.
                                InsertXSMDFSustaingInfo(softItemSusPatch, softTemp);
                            }
                        }
                        else if (!string.IsNullOrEmpty(softItem.ReleaseID) && string.IsNullOrEmpty(softItemSusPatch.ReleaseID))
                        {
                            // First patch for this SMID: the base row has a ReleaseID and no patch
                            // row with a ReleaseID exists. The base row is saved with UpdateFlag
                            // false and then copied into the new patch row, as above. Any other
                            // combination is rejected.
                            softItem.UpdateFlag = false;
                            _softInfoFactory.UpdateTable(softItem);
                            InsertXSMDFSustaingInfo(softItem, softTemp);
                        }
                        else
                        {
                            isUpdate = false;
                        }
                    }
                }
            }
            else
            {
                isUpdate = false;
            }
            return isUpdate;
        }

        /// <summary>
        /// In the xsmdf, the verification path is the format of X86;X64, we should transplant this format
        /// to correct path.
        /// </summary>
        /// <param name="strVerificationPath">Verification path from Database</param>
        /// <returns>Verification path that can be used to judge if the product is exist.</returns>
        private string ParseVerificationPath(string strVerificationPath)
        {
            // Selects one path from a "first;second" pair by OS bitness: a 64-bit OS gets the
            // first part, any other OS the second. For example, "A;B" yields "A" on a 64-bit OS
            // and "B" on a 32-bit one. A value with more than one semicolon yields an empty path,
            // and one without a semicolon is used as is. Environment references are then expanded
            // by ReplacePathEnvironment.
            string newVerificationPath = string.Empty;

            if (strVerificationPath.Contains(";"))
            {
                string[] strPathParts = strVerificationPath.Split(new char[] { ';' });
                if (null != strPathParts && 2 == strPathParts.Length)
                {
                    newVerificationPath = (Environment.Is64BitOperatingSystem) ? strPathParts[0] : strPathParts[1];
                }
            }
            else
            {
                newVerificationPath = strVerificationPath;
            }

            newVerificationPath = _utilities.ReplacePathEnvironment(newVerificationPath);

            return newVerificationPath;

        }

        /// <summary>
        /// Update softwareCategoryInfo Table.
        /// </summary>
        /// <param name="softwareCategoryInfo">new softwareCategoryInfo list</param>
        /// <returns>false - Failed.
        ///          true - Succeeded.</returns>
        private bool UpdateCategoryInfoTable(SoftwareCategory[] softwareCategoryInfo)
        {
            // Replaces the category rows for every SMID in the file. All deletions run before any
            // insertion, so when the file lists several categories for one SMID, the later ones do
            // not delete the earlier inserts. Entries without an SMID are not inserted, and the
            // method returns true whenever the array is non-null, even if it is empty.
            bool isUpdate = false;
            if (null != softwareCategoryInfo)
            {
                foreach (var category in softwareCategoryInfo)
                {
                    SoftwareCategory tempCategory = _softInfoFactory.GetSoftwareCategory(category.SMID);
                    if (null != tempCategory && !String.IsNullOrEmpty(tempCategory.SMID))
                    {
                        _softInfoFactory.DeleteCategoryInfo(tempCategory.SMID);
                    }
                }

                foreach (var category in softwareCategoryInfo)
                {
                    if (!String.IsNullOrEmpty(category.SMID))
                    {
                        _softInfoFactory.InsertCategoryInfo(category);
                    }
                }
                isUpdate = true;
            }
            else
            {
                isUpdate = false;
            }

            return isUpdate;
        }

        /// <summary>
        /// Update externalfieldinfo Table.
        /// </summary>
        /// <param name="softwareLocalInfo">new software's name on localization</param>
        /// <returns>false - Failed.
        ///          true - Succeeded.</returns>
        private bool UpdateLocalizationNameSummaryTable(SoftwareNameSummary[] softwareLocalInfo)
        {
            // For each localized name from the file, finds the software row by its ReleaseId, then
            // two name summaries for the current language and region. The base summary is keyed by
            // OriginalReleaseID, and the sustaining summary by SMID plus OriginalReleaseID. The
            // three branches below cover every combination of which of these exist.
            bool isUpdate = false;
            if (null != softwareLocalInfo)
            {
                foreach (var softinfo in softwareLocalInfo)
                {
                    SoftwareInformation relevatedSoft = _softInfoFactory.GetsoftwareByReleaseID(softinfo.ReleaseId);
                    SoftwareNameSummary softNameParent = _softInfoFactory.GetSoftwareNameSummary(relevatedSoft.OriginalReleaseID, softinfo.Language, _strRegionForSMDF);
                    SoftwareNameSummary softName = _softInfoFactory.GetSustainingSoftwareNameSummary(relevatedSoft.SMID, relevatedSoft.OriginalReleaseID, softinfo.Language, _strRegionForSMDF);

                    // Both summaries exist: the sustaining summary is deleted by its ReleaseId and
                    // reinserted with every non-marker field from the file applied over it.
                    if (!String.IsNullOrEmpty(softName.ReleaseId) && !String.IsNullOrEmpty(softNameParent.ReleaseId))
                    {
                        // Delete
                        _softInfoFactory.DeleteLocalizationData(softName.ReleaseId);
                        // update softName (with softinfo)
                        if (!String.Equals(softinfo.Name, Constants.NOUPDATEVALUE))
                        {
                            softName.Name = softinfo.Name;
                        }

                        if (!String.Equals(softinfo.SMID, Constants.NOUPDATEVALUE))
                        {
                            softName.SMID = softinfo.SMID;
                        }

                        if (!String.Equals(softinfo.ReleaseId, Constants.NOUPDATEVALUE))
                        {
                            softName.ReleaseId = softinfo.ReleaseId;
                        }

                        if (!String.Equals(softinfo.Summary, Constants.NOUPDATEVALUE))
                        {
                            softName.Summary = softinfo.Summary;
                        }

                        _softInfoFactory.InsertLocalization(softName);
                    }
                    else if (!String.IsNullOrEmpty(softNameParent.ReleaseId) && String.IsNullOrEmpty(softName.ReleaseId))
                    {
                        // update softNameParent 
                        if (!String.Equals(softinfo.Name, Constants.NOUPDATEVALUE))
                        {
                            // Only the base summary exists: the file's non-marker fields overwrite
                            // the base summary's values before it is passed to InsertLocalization.
                            softNameParent.Name = softinfo.Name;
                        }

                        if (!String.Equals(softinfo.SMID, Constants.NOUPDATEVALUE))
                        {
                            softNameParent.SMID = softinfo.SMID;
                        }

                        if (!String.Equals(softinfo.ReleaseId, Constants.NOUPDATEVALUE))
                        {
                            softNameParent.ReleaseId = softinfo.ReleaseId;
                        }

                        if (!String.Equals(softinfo.Summary, Constants.NOUPDATEVALUE))
                        {
                            softNameParent.Summary = softinfo.Summary;
                        }
                        _softInfoFactory.InsertLocalization(softNameParent);
                    }
                    else if (String.IsNullOrEmpty(softNameParent.ReleaseId))
                    {
                        // No base summary exists: the file's entry is inserted as it is, except
                        // that a marker Name or Summary becomes an empty string. A marker SMID or
                        // ReleaseId is kept.
                        if (String.Equals(softinfo.Name, Constants.NOUPDATEVALUE))
                        {
                            softinfo.Name = String.Empty;
                        }

                        if (String.Equals(softinfo.Summary, Constants.NOUPDATEVALUE))
                        {
                            softinfo.Summary = String.Empty;
                        }

                        _softInfoFactory.InsertLocalization(softinfo);
                    }
                }
            }
            else
            {
                isUpdate = false;
            }

            return isUpdate;
        }

        /// <summary>
        /// Get log items from log file.
        /// </summary>
        /// <param name="logPath"></param>
        /// <returns></returns>
        private List<string> GetAllFileNameList(string logPath)
        {
            // Returns the file name of every SMDFLogItem regardless of status. Unlike
            // GetSucceedUpdatedFileNameList, it neither modifies nor saves the log.
            List<string> strTempList = new List<string>();
            XMLWrapper xmlWrapper = new XMLWrapper();
            if (xmlWrapper.LoadXmlFile(logPath))
            {
                XMLWrapper indexElement = xmlWrapper.FindChild("SMDFLogItem");
                do
                {
                    if (indexElement == null)
                    {
                        break;
                    }

                    // Child 0 of each entry is the Filename element, written first by
                    // KeepLogUpdatedFile.
                    string filename = indexElement.GetChildContentByIndex(0);
                    strTempList.Add(filename);
                }
                while (indexElement.NextSibling2());
            }
            return strTempList;
        }
        #endregion
    }
}
