// Stand-in for the utilities library's system functions. A restart or shut down is recorded
// (a line on standard error and a line in SystemRequests.log in the program data folder);
// this machine is never restarted.
using System;
using System.IO;
using VAIOCare.Utilities.VCUtilities;

namespace VAIOCare.Utilities.KeyUtilities
{
    public static class SystemInformationWrapper
    {
        public static void RestartSystem()
        {
            Record("Restart");
        }

        public static void ShutdownSystem()
        {
            Record("Shutdown");
        }

        private static void Record(string request)
        {
            string line = DateTime.Now.ToString("s") + " " + request + " requested";
            Console.Error.WriteLine("system: " + line);
            Directory.CreateDirectory(VCPathManager.VCProgramDataPath);
            File.AppendAllText(Path.Combine(VCPathManager.VCProgramDataPath, "SystemRequests.log"), line + Environment.NewLine);
        }
    }
}
