// Stand-in for the utilities library's common functions. Registry values live under one key
// (the same key the host's IHighPrivilegeCommonFunc writes); processes are started and found
// through System.Diagnostics.Process. Two pieces are plain stand-ins: OpenVCAdminServic (the
// Windows helper service: here the service part runs in the host process, so it is always
// there) and VerifyDigitalSignature (this machine has no Authenticode check: the file must exist).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace VAIOCare.Utilities.VCUtilities
{
    public class VCCommonFunc
    {
        /// <summary>
        /// The key under HKEY_LOCAL_MACHINE that holds the program's values.
        /// </summary>
        public const string RegistryKeyPath = @"SOFTWARE\VCUtilities";

        private static readonly VCCommonFunc _instance = new VCCommonFunc();

        public static VCCommonFunc Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The recovery media: a folder on this machine (setting VCRECOVERYMEDIA,
        /// default RecoveryMedia in the program data folder).
        /// </summary>
        public static string RecoveryMediaPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("VCRECOVERYMEDIA");
                return string.IsNullOrEmpty(path) ? Path.Combine(VCPathManager.VCProgramDataPath, "RecoveryMedia") : path;
            }
        }

        public static string GetRegistryValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath))
            {
                object value = key == null ? null : key.GetValue(name);
                return value == null ? string.Empty : value.ToString();
            }
        }

        public static void SetRegistryValue(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeyPath))
            {
                key.SetValue(name, value);
            }
        }

        public static void DeleteRegistryValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath, true))
            {
                if (key != null)
                {
                    key.DeleteValue(name, false);
                }
            }
        }

        public string CurrentCulture
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        public bool VerifyDigitalSignature(string path)
        {
            return File.Exists(path);
        }

        public bool OpenVCAdminServic()
        {
            return true;
        }

        public bool IsProcessRunning(string processName)
        {
            return Process.GetProcessesByName(processName).Length > 0;
        }

        public int IsProcessExistsInActiveSession(string processName)
        {
            return IsProcessRunning(processName) ? 1 : 0;
        }

        public bool LaunchProgram(string path, string arguments, string workingDirectory, bool wait)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(path, arguments ?? string.Empty) { UseShellExecute = false };
                if (!string.IsNullOrEmpty(workingDirectory))
                {
                    info.WorkingDirectory = workingDirectory;
                }
                using (Process process = Process.Start(info))
                {
                    if (wait)
                    {
                        process.WaitForExit();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 1 when the recovery media is there, else 0.
        /// </summary>
        public int GetWin7RecoveryPartition()
        {
            return Directory.Exists(RecoveryMediaPath) ? 1 : 0;
        }
    }
}
