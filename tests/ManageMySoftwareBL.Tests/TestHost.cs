using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using ManageMySoftwareBL;
using Microsoft.Win32;
using VAIOCare.Utilities.VCUtilities;
using VAIOCareToolkit;
using VAIOCareToolkit.App;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ManageMySoftwareBL.Tests
{
    /// <summary>
    /// The module started in the host stand-in, as the example host starts it, on settings that
    /// point at a new temporary folder: data (VCPROGRAMDATA), system root (VCSYSTEMROOT) and
    /// recovery media (VCRECOVERYMEDIA). What the host prints (notices, progress) is captured.
    /// The program's registry keys, and those the test sets, are removed before and after.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _output = new StringWriter();

        public readonly string Root = Path.Combine(Path.GetTempPath(), "mms-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> RegistryKeys = new List<string> { VCCommonFunc.RegistryKeyPath, @"SOFTWARE\Sony Corporation\VAIO Care\SMDFRelated" };
        public CompositionContainer Container;

        public TestHost(VCHostProcess process = VCHostProcess.SoftwareInstller, bool database = true, params string[] commandLine)
        {
            DeleteRegistryKeys();
            Directory.CreateDirectory(Path.Combine(Data, "SMDF"));
            Directory.CreateDirectory(Path.Combine(Data, "Icon"));
            Environment.SetEnvironmentVariable("VCPROGRAMDATA", Data);
            Environment.SetEnvironmentVariable("VCSYSTEMROOT", Path.Combine(Root, "sys"));
            Environment.SetEnvironmentVariable("VCRECOVERYMEDIA", Path.Combine(Root, "media"));
            if (database)
            {
                new SoftwareInformationFactory().CreateDatabase();
            }
            Console.SetOut(TextWriter.Synchronized(_output));
            Container = Host.Start(process, typeof(SoftwareManager).Assembly);
            Host.PublishCommandLine(commandLine);
        }

        public string Data
        {
            get { return Path.Combine(Root, "data") + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// What the host printed so far.
        /// </summary>
        public string Output
        {
            get { return _output.ToString(); }
        }

        public T Get<T>()
        {
            return Container.GetExportedValue<T>();
        }

        /// <summary>
        /// Writes a file below the temporary folder and gives its full path.
        /// </summary>
        public string Write(string relativePath, string text, bool executable = false)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            if (executable)
            {
                System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            }
            return path;
        }

        /// <summary>
        /// Sets a value under HKEY_LOCAL_MACHINE; the key is removed on Dispose.
        /// </summary>
        public void SetRegistry(string key, string name, string value)
        {
            RegistryKeys.Add(key);
            using (RegistryKey opened = Registry.LocalMachine.CreateSubKey(key))
            {
                opened.SetValue(name, value);
            }
        }

        private void DeleteRegistryKeys()
        {
            foreach (string key in RegistryKeys)
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        public void Dispose()
        {
            AppCore.WcfHosts.CloseAll();
            Console.SetOut(_console);
            DeleteRegistryKeys();
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
