// Stand-in for the recovery-media installer library (VAIOREAD): AppsDriversRecovery lists the
// applications and drivers on the recovery media and runs their setups; Utility holds the
// library-wide log switch and clean-up. The recovery media is a folder on this machine holding
// "Applications" and "Drivers", each with one folder per module (module Name = folder name)
// containing that module's "setup.exe".
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using VAIOCare.Utilities.VCUtilities;

namespace VAIOREAD
{
    public class AppsDriversRecovery : INotifyPropertyChanged
    {
        /// <summary>Asks for recovery disc <paramref name="discIndex"/>; return true to have the media looked for once more.</summary>
        public delegate bool RecoveryMediaRequiredEventHandler(int discIndex);
        /// <summary>Reports a mismatch; return true to go on anyway.</summary>
        public delegate bool MismatchEventHandler(object sender, MismatchType type);

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<InstallStatusEventArgs> InstallStatusEvent;
        public event EventHandler<InstallFinishedEventArgs> InstallFinishedEvent;
        public event EventHandler<SetupFailedEventArgs> SetupFailedEvent;
        public event RecoveryMediaRequiredEventHandler RecoveryMediaRequiredEvent;
        public event MismatchEventHandler MismatchEvent;      // never raised by this stand-in
        /// <summary>true while setups run (shutdown should be blocked), false when they are done.</summary>
        public event EventHandler<bool> ShutdownBlockEvent;

        public string ClientName { get; private set; }
        public List<ModuleView> Applications { get; private set; }
        public List<ModuleView> Drivers { get; private set; }

        public AppsDriversRecovery(string name)
        {
            ClientName = name;
            Applications = new List<ModuleView>();
            Drivers = new List<ModuleView>();
        }

        private static string RecoveryMediaPath
        {
            get { return VCCommonFunc.RecoveryMediaPath; }
        }

        /// <summary>Reads the modules on the recovery media into Applications and Drivers.</summary>
        public GotAppDriverList GetAppDriverList()
        {
            string media = RecoveryMediaPath;
            while (!Directory.Exists(media))
            {
                Utility.Log(LoggingLevel.ErrorsPlus, "recovery media not found: " + media);
                RecoveryMediaRequiredEventHandler handler = RecoveryMediaRequiredEvent;
                bool lookAgain = handler != null && handler(1);
                if (!lookAgain || !Directory.Exists(media))
                {
                    Utility.Log(LoggingLevel.ErrorsOnly, "no recovery media, list not read");
                    return GotAppDriverList.GotAppDriverList_RecoveryDriveError;
                }
            }
            try
            {
                Applications = ReadModules(Path.Combine(media, "Applications"));
                Drivers = ReadModules(Path.Combine(media, "Drivers"));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Utility.Log(LoggingLevel.ErrorsOnly, "cannot read recovery media: " + ex.Message);
                return GotAppDriverList.GotAppDriverList_RecoveryDriveError;
            }
            Utility.Log(LoggingLevel.InformationPlus, string.Format("{0}: {1} applications, {2} drivers on {3}",
                ClientName, Applications.Count, Drivers.Count, media));
            OnPropertyChanged("Applications");
            OnPropertyChanged("Drivers");
            return GotAppDriverList.GotAppDriverList_Succeeded;
        }

        private static List<ModuleView> ReadModules(string folder)
        {
            if (!Directory.Exists(folder))
                return new List<ModuleView>();
            return Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.OrdinalIgnoreCase)
                .Select(d => new ModuleView { Name = Path.GetFileName(d), FolderPath = d }).ToList();
        }

        /// <summary>Runs setup.exe of every selected module, one after the other, raising the events per module.</summary>
        public void Install(InstallFilter filter)
        {
            List<ModuleView> selected = Applications.Concat(Drivers).Where(m => m != null && m.IsSelected).ToList();
            if (selected.Count == 0)
            {
                Utility.Log(LoggingLevel.ErrorsPlus, "Install: nothing selected");
                RaiseFinished(InstallStatus.Install_Finished);
                return;
            }
            ShutdownBlockEvent?.Invoke(this, true);
            try
            {
                foreach (ModuleView module in selected)
                    InstallModule(module);
            }
            finally
            {
                ShutdownBlockEvent?.Invoke(this, false);
            }
        }

        private void InstallModule(ModuleView module)
        {
            InstallStatusEvent?.Invoke(this, new InstallStatusEventArgs { Action = InstallAction.Install });
            string folder = module.FolderPath ?? Path.Combine(RecoveryMediaPath, Drivers.Contains(module) ? "Drivers" : "Applications", module.Name);
            string setup = Path.Combine(folder, "setup.exe");
            int exitCode;
            try
            {
                if (!File.Exists(setup))
                    throw new FileNotFoundException("setup not found", setup);
                var info = new ProcessStartInfo(setup)
                {
                    UseShellExecute = false,
                    WorkingDirectory = folder,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                Utility.Log(LoggingLevel.InformationPlus, "installing " + module.Name + ": " + setup);
                using (Process process = Process.Start(info))
                {
                    process.OutputDataReceived += (s, e) => { if (e.Data != null) Utility.Log(LoggingLevel.All, module.Name + ": " + e.Data); };
                    process.ErrorDataReceived += (s, e) => { if (e.Data != null) Utility.Log(LoggingLevel.ErrorsPlus, module.Name + ": " + e.Data); };
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Utility.Log(LoggingLevel.ErrorsOnly, "setup of " + module.Name + " failed to start: " + ex.Message);
                SetupFailedEvent?.Invoke(this, new SetupFailedEventArgs());
                return;
            }
            Utility.Log(exitCode == 0 ? LoggingLevel.InformationPlus : LoggingLevel.ErrorsOnly,
                "setup of " + module.Name + " exited with " + exitCode);
            RaiseFinished(exitCode == 0 ? InstallStatus.Install_ProceedingWithAnotherPackage : InstallStatus.Install_Finished);
        }

        private void RaiseFinished(InstallStatus status)
        {
            InstallFinishedEvent?.Invoke(this, new InstallFinishedEventArgs { Status = status });
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>Library-wide settings: the log level and the clean-up after an install.</summary>
    public static class Utility
    {
        private static LoggingLevel _level = LoggingLevel.Empty;

        /// <summary>Messages tagged at or above <paramref name="level"/> go to Console.Error; Empty turns logging off.</summary>
        public static void EnableLog(LoggingLevel level)
        {
            _level = level;
        }

        internal static void Log(LoggingLevel severity, string message)
        {
            if (_level != LoggingLevel.Empty && severity >= _level)
                Console.Error.WriteLine("VAIOREAD: " + message);
        }

        /// <summary>The stand-in makes no temporary files: nothing is left to remove.</summary>
        public static void Cleanup()
        {
            Log(LoggingLevel.All, "cleaned up");
        }
    }
}
