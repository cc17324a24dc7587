// Example host: plays the host program that loads the module, and, through typed commands,
// the front end and the other programs that talk to it. Usage:
//   ExampleHost.exe <SystemService|BackgroundService|UserTray|SoftwareInstller> [parameters...]
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using ManageMySoftwareAPI;
using VAIOCareToolkit;
using VAIOCareToolkit.App;
using VAIOCareToolkit.PubSub;

namespace ExampleHost
{
    /// <summary>
    /// Acts as a console driver: Main loads the module and subscribes to its events, then Run
    /// carries out one typed command per input line.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Set once in Main from the container; Run depends on it, so Run must not be called before
        /// Main has assigned it.
        /// </summary>
        private static ISoftwareManager _manager;
        /// <summary>
        /// Empty until the "list" command fills it; install, uninstall and restore look up their
        /// item here, so those commands need a "list" first.
        /// </summary>
        private static ObservableCollection<SoftwareItem> _list = new ObservableCollection<SoftwareItem>();

        /// <summary>
        /// Returns 2 on a missing or unknown process name and 0 once the command loop ends; the
        /// first argument picks the process and the rest are published as its command line.
        /// </summary>
        public static int Main(string[] args)
        {
            VCHostProcess process;
            // Enum.TryParse without ignoreCase is case-sensitive, so "usertray" is rejected with
            // exit code 2; it also accepts a numeric string.
            if (args.Length == 0 || !Enum.TryParse(args[0], out process))
            {
                Console.Error.WriteLine("usage: ExampleHost.exe <SystemService|BackgroundService|UserTray|SoftwareInstller> [parameters...]");
                return 2;
            }

            // The module is loaded from the executable's own folder rather than the working
            // directory; a missing file throws here, before any command is read.
            Assembly module = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ManageMySoftwareBL.dll"));
            var container = Host.Start(process, module);
            Console.WriteLine("host: started as " + process);
            // For "ExampleHost.exe UserTray /a /b" this publishes ["/a", "/b"]; with the process
            // name alone, it publishes an empty array.
            Host.PublishCommandLine(args.Skip(1).ToArray());

            _manager = container.GetExportedValue<ISoftwareManager>();
            // The cast throws InvalidCastException if the exported manager does not also implement
            // IEvents.
            var events = (IEvents)_manager;
            events.OnReGetSoftwareList += (s, e) => Console.WriteLine("event: software list changed");
            events.OnNotifyShutdownRestartedNeededEvent += (s, e) => Console.WriteLine("event: " + e.RestartOrShutDown + " needed");
            var xsmdf = container.GetExportedValue<IEventForUpdateXSMDF>();
            xsmdf.OnRefreshUI += (s, e) => Console.WriteLine("event: refresh the view");
            xsmdf.EnableViewButtonEvent += (s, e) => Console.WriteLine("event: view button " + (e.Enable ? "enabled" : "disabled"));

            string line;
            // ReadLine returns null at the end of input, for example at the end of a redirected
            // file, which ends the loop just as "quit" does.
            while ((line = Console.ReadLine()) != null)
            {
                // The count of 2 splits only at the first space: "install ABC 1" gives the command
                // "install" and the argument "ABC 1".
                string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                // A blank or whitespace-only line gives no words and is skipped.
                if (words.Length == 0)
                {
                    continue;
                }
                // An exception from one command is printed and the loop continues, so a bad file
                // name given to "update" does not end the host.
                try
                {
                    // A command given without an argument gets "" rather than null.
                    if (!Run(words[0], words.Length > 1 ? words[1] : string.Empty, xsmdf))
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
                }
            }
            // Runs after "quit" and after the end of input alike, so the WCF hosts are closed on
            // either path.
            AppCore.WcfHosts.CloseAll();
            return 0;
        }

        /// <summary>
        /// Returns false only for "quit". Command names are matched exactly and are case-sensitive.
        /// </summary>
        private static bool Run(string command, string argument, IEventForUpdateXSMDF xsmdf)
        {
            switch (command)
            {
                case "list":
                    // _list is passed by ref because the manager may replace the collection; the
                    // loop below prints whatever _list refers to afterwards.
                    _manager.GetSoftwareList(ref _list);
                    foreach (SoftwareItem item in _list)
                    {
                        Console.WriteLine(string.Format("{0} {1} \"{2}\" version {3} installed={4} group={5} install={6} uninstall={7} restore={8} update={9} icon={10}",
                            item.Id, item.ReleaseId, item.Name, item.Version, item.IsInstalled, item.Group,
                            item.ShowInstall, item.ShowUninstall, item.ShowRestore, item.ShowUpdate, item.Icon));
                    }
                    Console.WriteLine("list: " + _list.Count + " items");
                    break;
                case "install":
                case "uninstall":
                case "restore":
                    // Takes the first item whose Id equals the argument exactly; with no argument,
                    // the lookup is for "".
                    SoftwareItem software = _list.FirstOrDefault(i => i.Id == argument);
                    if (software == null)
                    {
                        Console.WriteLine("no " + argument + " in the list: run list first");
                        break;
                    }
                    // The callback captures command and argument and may run after Run has
                    // returned, printing the outcome at that point.
                    Action<bool> done = ok => Console.WriteLine(command + " " + argument + ": " + (ok ? "succeeded" : "failed"));
                    // software is a local passed by ref; if the manager replaces it, the entry in
                    // _list still refers to the old object.
                    if (command == "install")
                        _manager.InstallSoftwareItem(ref software, done);
                    else if (command == "uninstall")
                        _manager.UninstallSoftwareItem(ref software, done);
                    else
                        _manager.RestoreSoftwareItem(ref software, done);
                    break;
                case "restart":
                    _manager.RestartComputer();
                    break;
                case "shutdown":
                    _manager.ShutdownComputer();
                    break;
                case "later":
                    _manager.RestartOrShutdownLater();
                    break;
                case "valid":
                    Console.WriteLine("valid: " + _manager.ValidDatabase());
                    break;
                case "query":
                    // The query is addressed to "ManageMySoftwareBL", the same name as the module
                    // assembly loaded in Main.
                    Console.WriteLine("query: database busy = " + CrossModuleCommunication<QueryDataBaseStatusXME>.Query("ManageMySoftwareBL",
                        new QueryDataBaseStatusXME { EventTarget = "CheckingDatabaseStatus" }));
                    break;
                case "update":
                    // One update a line: SMID|XSMDF path|icon path|true or false
                    var message = new MessageInfoXME { EventTarget = "-managemysoftware" };
                    // Lines without '|' are skipped and fields after the fourth are ignored. A
                    // line with fewer than four fields throws IndexOutOfRangeException, and a
                    // fourth field other than true or false (in any case) makes bool.Parse throw;
                    // either way nothing is published. For example "A1|C:\a.xsmdf|C:\a.ico|true"
                    // adds one entry with UpdateFlag true.
                    foreach (string[] field in File.ReadAllLines(argument).Where(l => l.Contains("|")).Select(l => l.Split('|')))
                    {
                        message.SoftwareList.Add(new UpdateSoftware { SMID = field[0], XSMDFPath = field[1], IconPath = field[2], UpdateFlag = bool.Parse(field[3]) });
                    }
                    // Published once with every entry from the file; a file with no '|' lines
                    // sends a message with 0 entries.
                    CrossModuleCommunication<MessageInfoXME>.Publish(message);
                    Console.WriteLine("update: sent " + message.SoftwareList.Count);
                    break;
                case "scan":
                    xsmdf.BeginUpdateWhenOpenVC();
                    break;
                case "watch":
                    xsmdf.EnableFolderMonitor();
                    break;
                case "quit":
                    return false;
                default:
                    // Any command not matched above, including a misspelled one, prints this list
                    // and keeps the loop running.
                    Console.WriteLine("commands: list, install|uninstall|restore <SMID>, restart, shutdown, later, valid, query, update <file>, scan, watch, quit");
                    break;
            }
            return true;
        }
    }
}
