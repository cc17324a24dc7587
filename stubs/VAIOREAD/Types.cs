// Stand-in for the recovery-media installer library (VAIOREAD): its enums, event-argument
// classes and the ModuleView item, as src/Wcf/SoftwareManager.cs uses them.
using System;

namespace VAIOREAD
{
    /// <summary>Result of GetAppDriverList; RecoveryDriveError: the recovery media folder is missing or unreadable.</summary>
    public enum GotAppDriverList { GotAppDriverList_Succeeded, GotAppDriverList_InProgress, GotAppDriverList_RequestPending, GotAppDriverList_RecoveryDriveError }

    public enum ListStatus { ListStatus_Succeeded, ListStatus_NoMatchesFound, ListStatus_ClockError, ListStatus_RecoveryDriveError }

    /// <summary>PELVOVANUpdateAndHDDInstall: install the selected modules from the recovery media on the hard disk.</summary>
    public enum InstallFilter { PELVOVANUpdateAndHDDInstall }

    public enum InstallAction { Identify, Install, Rollback, Dependent }

    /// <summary>
    /// Install_ProceedingWithAnotherPackage: a module's setup exited with 0 (success; the installer goes on);
    /// Install_Finished: a module's setup failed (non-zero exit code, or nothing was selected).
    /// </summary>
    public enum InstallStatus { Install_ProceedingWithAnotherPackage, Install_Finished, Install_Finished_LastPackage }

    public enum MismatchType { Model, Media }

    /// <summary>Log threshold; messages are tagged All (debug) &lt; InformationPlus &lt; ErrorsPlus (warning) &lt; ErrorsOnly (error).</summary>
    public enum LoggingLevel { Empty, All, InformationPlus, ErrorsPlus, ErrorsOnly }

    /// <summary>One application or driver on the recovery media: a folder holding setup.exe.</summary>
    public class ModuleView
    {
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        public string FolderPath { get; set; }
    }

    public class InstallStatusEventArgs : EventArgs
    {
        public InstallAction Action { get; set; }
    }

    public class InstallFinishedEventArgs : EventArgs
    {
        public InstallStatus Status { get; set; }
    }

    public class SetupFailedEventArgs : EventArgs
    {
    }
}
