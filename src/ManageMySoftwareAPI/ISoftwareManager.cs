/*
 * Declares the contract between a front end and the software module: ISoftwareManager for
 * requests, IEvents for notices, and IEventForUpdateXSMDF for updating the database from XSMDF
 * files, with the delegates, enums and event argument classes they use. In the example host, one
 * exported object serves as both ISoftwareManager and IEvents, and it is cast from one to the
 * other. Install, uninstall and restore report their outcome through an Action<bool> callback
 * rather than a return value. A needed restart or shut down arrives as
 * OnNotifyShutdownRestartedNeededEvent carrying a RestartShutDown value, and the front end answers
 * with RestartComputer, ShutdownComputer or RestartOrShutdownLater.
 */
using System;
using System.Collections.ObjectModel;

namespace ManageMySoftwareAPI
{
    /// <summary>
    /// The calls a front end makes to list, install, uninstall and restore the software of this PC.
    /// </summary>
    public interface ISoftwareManager
    {
        /// <summary>
        /// The collection is passed by ref, so the implementation may fill it or replace it;
        /// callers must read their own variable afterwards, as the example host does with _list.
        /// </summary>
        void GetSoftwareList(ref ObservableCollection<SoftwareItem> softCollection);
        /// <summary>
        /// The item is passed by ref and may be replaced; completion is reported by calling the
        /// callback with true or false, possibly after this call has returned.
        /// </summary>
        void InstallSoftwareItem(ref SoftwareItem softwareItem, Action<bool> onInstallComplete);
        void UninstallSoftwareItem(ref SoftwareItem softwareItem, Action<bool> onUninstallComplete);
        void RestoreSoftwareItem(ref SoftwareItem softwareItem, Action<bool> onRestoreComplete);
        /// <summary>
        /// RestartComputer, ShutdownComputer and RestartOrShutdownLater are the three answers a
        /// front end can give to OnNotifyShutdownRestartedNeededEvent.
        /// </summary>
        void RestartComputer();
        void ShutdownComputer();
        void RestartOrShutdownLater();
        /// <summary>
        /// The example host's "valid" command prints this result as True or False.
        /// </summary>
        bool ValidDatabase();
    }

    /// <summary>
    /// The events a software manager raises for the front end.
    /// </summary>
    public interface IEvents
    {
        event ProgressbarEventHandler OnProgressEvent;
        event NewSoftwareEventHandler OnNewSoftware;
        /// <summary>
        /// The example host subscribes here and on OnNotifyShutdownRestartedNeededEvent; the other
        /// events in this interface are not subscribed there.
        /// </summary>
        event ReGetSoftwareListEventHandler OnReGetSoftwareList;
        event RefreshUpdateButtonEventHandler OnRefreshUpdateButtton;
        event InstallCompletedEventHandler OnInstallCompletedEvent;
        event InternetConnectionEventHandler OnInternetConnectionEvent;
        /// <summary>
        /// The RestartOrShutDown property of the arguments tells which of the two actions is
        /// needed.
        /// </summary>
        event NotifyShutdownRestartedNeededEventHandler OnNotifyShutdownRestartedNeededEvent;
        event NotifyConnectedToPaygNetworkEventHandler OnNotifyConnectedToPaygNetworkEvent;
        event NotifyImportantInfoAlertEventHandler OnNotifyImportantInfoAlertEvent;
        event NotifyPlugInPowerCordEventHandler OnNotifyPlugInPowerCordEvent;
        event NotifyHDDSpaceNotEnoughEventHandler OnNotifyHDDSpaceNotEnoughEvent;
    }

    /// <summary>
    /// Marks a module template.
    /// </summary>
    public interface ITemplate
    {
    }

    /// <summary>
    /// The update of the software database from XSMDF files dropped in the watched folder.
    /// </summary>
    public interface IEventForUpdateXSMDF
    {
        event EventHandler OnRefreshUI;
        event EnableViewButtonHandler EnableViewButtonEvent;
        /// <summary>
        /// The example host calls this for its "scan" command and EnableFolderMonitor for its
        /// "watch" command.
        /// </summary>
        void BeginUpdateWhenOpenVC();
        void EnableFolderMonitor();
    }

    /// <summary>
    /// Every handler here takes (object sender, some EventArgs), so a two-parameter lambda such as
    /// (s, e) =&gt; ... can be attached to any of these events.
    /// </summary>
    public delegate void ProgressbarEventHandler(object sender, EventArgs e);
    public delegate void NewSoftwareEventHandler(object sender, EventArgs e);
    public delegate void ReGetSoftwareListEventHandler(object sender, EventArgs e);
    public delegate void RefreshUpdateButtonEventHandler(object sender, EventArgs e);
    public delegate void InstallCompletedEventHandler(object sender, InstallCompletedStatusEventArgs e);
    public delegate void InternetConnectionEventHandler(object sender, EventArgs e);
    public delegate void NotifyShutdownRestartedNeededEventHandler(object sender, ShutdownRestartedNeededEventArgs e);
    public delegate void NotifyConnectedToPaygNetworkEventHandler(object sender, EventArgs e);
    public delegate void NotifyImportantInfoAlertEventHandler(object sender, EventArgs e);
    public delegate void NotifyPlugInPowerCordEventHandler(object sender, EventArgs e);
    public delegate void NotifyHDDSpaceNotEnoughEventHandler(object sender, EventArgs e);
    public delegate void EnableViewButtonHandler(object sender, EnableViewButtonEventArgs e);

    /// <summary>
    /// With no value set, SoftwareItem.Type is normal, the zero value.
    /// </summary>
    public enum SoftwareType
    {
        normal,
        ato_nose
    }

    /// <summary>
    /// With no value set, SoftwareItem.Group is Recommended, the zero value; the example host's
    /// "list" command prints this name.
    /// </summary>
    public enum SoftwareGroup
    {
        Recommended,
        Uninstalled,
        Installed_Cat,
        Installed_NoCat
    }

    public enum RestartShutDown
    {
        Restart,
        Shutdown
    }

    /// <summary>
    /// Arguments for OnNotifyShutdownRestartedNeededEvent; defaults to Restart, the zero value,
    /// when the property is not set.
    /// </summary>
    public class ShutdownRestartedNeededEventArgs : EventArgs
    {
        public RestartShutDown RestartOrShutDown { get; set; }
    }

    /// <summary>
    /// Arguments for OnInstallCompletedEvent; IsSucceed defaults to false.
    /// </summary>
    public class InstallCompletedStatusEventArgs : EventArgs
    {
        public bool IsSucceed { get; set; }
    }

    /// <summary>
    /// Arguments for EnableViewButtonEvent; the example host prints "enabled" or "disabled" from
    /// Enable.
    /// </summary>
    public class EnableViewButtonEventArgs : EventArgs
    {
        public bool Enable { get; set; }
    }
}
