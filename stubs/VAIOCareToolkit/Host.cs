// Stand-in for the host program's start of its modules: compose the parts of the host's
// services and the modules in one MEF container, then initialize each module.
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using VAIOCareToolkit.App;
using VAIOCareToolkit.Plugins;
using VAIOCareToolkit.PubSub;

namespace VAIOCareToolkit
{
    public static class Host
    {
        /// <summary>
        /// Starts the modules as the given host process.
        /// </summary>
        public static CompositionContainer Start(VCHostProcess hostProcess, params Assembly[] modules)
        {
            MessageBus.Reset();
            AppCore.WcfHosts.CloseAll();
            AppCore.HostProcess = hostProcess;
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(Host).Assembly));
            foreach (Assembly module in modules)
            {
                catalog.Catalogs.Add(new AssemblyCatalog(module));
            }
            var container = new CompositionContainer(catalog, true);
            AppCore.ApplicationService = new ApplicationService(container);
            foreach (IModuleInit module in container.GetExportedValues<IModuleInit>())
            {
                module.Initialize();
            }
            return container;
        }

        /// <summary>
        /// Hands the host's command line to the modules.
        /// </summary>
        public static void PublishCommandLine(string[] parameters)
        {
            CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = parameters });
        }
    }
}
