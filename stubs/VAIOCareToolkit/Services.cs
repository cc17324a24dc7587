// Stand-ins for the services the host program gives its modules, each exported to MEF.
// Plain, but each does its work: log lines and notices are printed, programs are started,
// registry values are written. There is no Windows Task Scheduler here: a schtasks call is
// recorded (a log line and a line in Schtasks.log in the program data folder), not run.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using VAIOCare.Utilities.VCUtilities;
using VAIOCareToolkit.APIs;
using VAIOCareToolkit.SystemState;

namespace VAIOCareToolkit.Plugins
{
    /// <summary>
    /// A module's start: the host calls Initialize once it has composed the parts.
    /// </summary>
    public interface IModuleInit
    {
        void Initialize();
    }
}

namespace VAIOCareToolkit.Logger
{
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }

    public interface ILogger
    {
        void Log(string message, Category category, Priority priority);
    }

    [Export(typeof(ILogger))]
    public class ConsoleLogger : ILogger
    {
        public void Log(string message, Category category, Priority priority)
        {
            Console.Error.WriteLine("log: " + category + "/" + priority + ": " + message);
        }
    }
}

namespace VAIOCareToolkit.HighPrivilegeCommonFunc
{
    /// <summary>
    /// What the host does for a module with administrator rights.
    /// </summary>
    public interface IHighPrivilegeCommonFunc
    {
        bool LaunchProgram(string path, string arguments, string workingDirectory, bool wait);
        bool SetRegistryValue(string name, string value);
        bool DeleteRegistryValue(string name);
        bool ExecuteWinSchtasksExe(string arguments);
        int ExecuteWinSchtasksExeWithExitCode(string arguments);
    }

    [Export(typeof(IHighPrivilegeCommonFunc))]
    public class HighPrivilegeCommonFunc : IHighPrivilegeCommonFunc
    {
        public bool LaunchProgram(string path, string arguments, string workingDirectory, bool wait)
        {
            return VCCommonFunc.Instance.LaunchProgram(path, arguments, workingDirectory, wait);
        }

        public bool SetRegistryValue(string name, string value)
        {
            VCCommonFunc.SetRegistryValue(name, value);
            return true;
        }

        public bool DeleteRegistryValue(string name)
        {
            VCCommonFunc.DeleteRegistryValue(name);
            return true;
        }

        public bool ExecuteWinSchtasksExe(string arguments)
        {
            return ExecuteWinSchtasksExeWithExitCode(arguments) == 0;
        }

        public int ExecuteWinSchtasksExeWithExitCode(string arguments)
        {
            Console.Error.WriteLine("schtasks: " + arguments);
            Directory.CreateDirectory(VCPathManager.VCProgramDataPath);
            File.AppendAllText(Path.Combine(VCPathManager.VCProgramDataPath, "Schtasks.log"), arguments + Environment.NewLine);
            return 0;
        }
    }
}

namespace VAIOCareToolkit.Localization
{
    public interface ILocalizationService
    {
        object GetLocalizedResource(string module, string key);
        T GetLocalizedResource<T>(string module, string key);
    }

    public interface ILocalizationSupport
    {
        string GetCurrentCultureName();
        string GetCurrentRegion();
    }

    /// <summary>
    /// A module's strings come from Resources/&lt;module&gt;.strings beside the host program:
    /// one "key=value" a line, "\n" for a line break. Module "" looks in every module's strings.
    /// A key that is not there gives null.
    /// </summary>
    [Export(typeof(ILocalizationService))]
    [Export(typeof(ILocalizationSupport))]
    public class LocalizationService : ILocalizationService, ILocalizationSupport
    {
        private readonly Dictionary<string, Dictionary<string, string>> _modules = new Dictionary<string, Dictionary<string, string>>();

        public LocalizationService()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(folder, "*.strings"))
            {
                var strings = new Dictionary<string, string>();
                foreach (string line in File.ReadAllLines(file))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0 && !line.StartsWith("#"))
                    {
                        strings[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Replace("\\n", "\n");
                    }
                }
                _modules[Path.GetFileNameWithoutExtension(file)] = strings;
            }
        }

        public object GetLocalizedResource(string module, string key)
        {
            foreach (KeyValuePair<string, Dictionary<string, string>> strings in _modules)
            {
                string text;
                if ((module == string.Empty || strings.Key == module) && strings.Value.TryGetValue(key, out text))
                {
                    return text;
                }
            }
            return null;
        }

        public T GetLocalizedResource<T>(string module, string key)
        {
            return (T)GetLocalizedResource(module, key);
        }

        public string GetCurrentCultureName()
        {
            string name = CultureInfo.CurrentUICulture.Name;
            return string.IsNullOrEmpty(name) ? "en-US" : name;
        }

        public string GetCurrentRegion()
        {
            return new RegionInfo(GetCurrentCultureName()).TwoLetterISORegionName;
        }
    }
}

namespace VAIOCareToolkit.ProgressBar
{
    public interface IProgressData
    {
        bool IsIndeterminateProgress { get; set; }
        bool IsVisible { get; set; }
        int Progress { get; set; }
        string ToolBranding { get; set; }
        bool EnableCancelButton { get; set; }
        string Title { get; set; }
        string Description { get; set; }
    }

    /// <summary>
    /// The host's progress bar: its title when it is shown, and its closing, as lines on standard output.
    /// </summary>
    [Export(typeof(IProgressData))]
    public class ProgressData : IProgressData
    {
        private bool _isVisible;
        private string _title;

        public bool IsIndeterminateProgress { get; set; }
        public int Progress { get; set; }
        public string ToolBranding { get; set; }
        public bool EnableCancelButton { get; set; }
        public string Description { get; set; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                if (_isVisible)
                {
                    Console.WriteLine("progress: " + value);
                }
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible && !value)
                {
                    Console.WriteLine("progress: closed");
                }
                _isVisible = value;
            }
        }
    }
}

namespace VAIOCareToolkit.SystemState
{
    public enum SystemStateIcon
    {
        Working,
        NotWorking
    }
}

namespace VAIOCareToolkit.APIs
{
    public enum NotificationType
    {
        restore,
        UAC
    }

    public enum ToastDuration
    {
        proj_guideline,
        Long
    }

    public enum TrayIconAnimationBehavior
    {
        Default
    }

    public interface INotification
    {
        void NotifyUserAsync(bool isModal, string message, string viewName, NotificationType type, ToastDuration duration, string parameter);
        void SetSystemTrayTooltipAsync(string text);
        void SetSytemTrayIconAnimationAsync(SystemStateIcon stateIcon, string[] icons, int interval, TrayIconAnimationBehavior behavior);
        void SetSystemTrayIconAsync(SystemStateIcon stateIcon);
    }

    /// <summary>
    /// The host's notices and tray icon: printed as lines on standard output.
    /// </summary>
    [Export(typeof(INotification))]
    public class Notification : INotification
    {
        public void NotifyUserAsync(bool isModal, string message, string viewName, NotificationType type, ToastDuration duration, string parameter)
        {
            Console.WriteLine("notice: " + message);
        }

        public void SetSystemTrayTooltipAsync(string text)
        {
            Console.WriteLine("tray: " + text);
        }

        public void SetSytemTrayIconAnimationAsync(SystemStateIcon stateIcon, string[] icons, int interval, TrayIconAnimationBehavior behavior)
        {
            Console.WriteLine("tray: " + stateIcon);
        }

        public void SetSystemTrayIconAsync(SystemStateIcon stateIcon)
        {
            Console.WriteLine("tray: " + stateIcon);
        }
    }
}

namespace VAIOCareToolkit.KnownPath
{
    /// <summary>
    /// Windows' known folders, as folders on this machine below the setting VCSYSTEMROOT
    /// (default /): Program Files, Program Files (x86), Windows/System32; Temp is this machine's.
    /// </summary>
    [Export]
    public class KnownPathManager
    {
        public enum PathEnum
        {
            System,
            SystemX64,
            SystemPath,
            Temp
        }

        public string GetKnownPath(PathEnum path)
        {
            string root = Environment.GetEnvironmentVariable("VCSYSTEMROOT");
            root = string.IsNullOrEmpty(root) ? Path.GetPathRoot(Path.GetTempPath()) : root;
            switch (path)
            {
                case PathEnum.System:
                    return Path.Combine(root, "Program Files");
                case PathEnum.SystemX64:
                    return Path.Combine(root, "Program Files (x86)");
                case PathEnum.SystemPath:
                    return Path.Combine(root, "Windows", "System32");
                default:
                    return Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
            }
        }
    }
}
