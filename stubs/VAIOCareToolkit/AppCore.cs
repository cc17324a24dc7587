// Stand-in for the host program's core (the program that loads this module through MEF).
// Plain: one process plays every host process; the parts live in one MEF container.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ServiceModel;
using System.Windows.Threading;
using VAIOCareToolkit.StateManager;

namespace VAIOCareToolkit.App
{
    /// <summary>
    /// The processes the host program runs as.
    /// </summary>
    public enum VCHostProcess
    {
        SystemService,
        BackgroundService,
        UserTray,
        SoftwareInstller
    }

    public static class AppCore
    {
        public static VCHostProcess HostProcess { get; set; }

        public static ApplicationService ApplicationService { get; set; }

        public static WcfHostRegistry WcfHosts { get; } = new WcfHostRegistry();

        public static UIDispatcher UIDispatcher { get; } = new UIDispatcher();

        public static LockManager StateManager { get; } = new LockManager();
    }

    /// <summary>
    /// The parts of the host and its modules, from one MEF container.
    /// </summary>
    public class ApplicationService
    {
        private readonly CompositionContainer _container;

        public ApplicationService(CompositionContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// The part exported as T, or default(T) when none is.
        /// </summary>
        public T GetInstanceOf<T>()
        {
            return _container.GetExportedValueOrDefault<T>();
        }
    }

    /// <summary>
    /// The WCF hosts the modules have opened, by name.
    /// </summary>
    public class WcfHostRegistry
    {
        private readonly Dictionary<string, ICommunicationObject> _hosts = new Dictionary<string, ICommunicationObject>();

        public void RegisterHost(string name, ICommunicationObject host)
        {
            lock (_hosts)
            {
                _hosts[name + "#" + _hosts.Count] = host;
            }
        }

        public void CloseAll()
        {
            lock (_hosts)
            {
                foreach (ICommunicationObject host in _hosts.Values)
                {
                    host.Abort();
                }
                _hosts.Clear();
            }
        }
    }

    /// <summary>
    /// The UI thread's dispatcher. The host has no UI thread of its own here, so a call runs on
    /// the calling thread; its exceptions reach the caller as they would from Dispatcher.Invoke.
    /// </summary>
    public class UIDispatcher
    {
        public object Invoke(Delegate method, DispatcherPriority priority, params object[] args)
        {
            try
            {
                return method.DynamicInvoke(args);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
