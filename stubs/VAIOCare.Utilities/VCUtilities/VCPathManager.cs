// Stand-in for the utilities library's path manager: the product's data and program
// folders are settings (environment variables) pointing at folders on this machine.
using System;
using System.IO;

namespace VAIOCare.Utilities.VCUtilities
{
    /// <summary>
    /// The folders the program keeps its data and its programs in. Each ends in a separator.
    /// VCPROGRAMDATA: data folder (database, SMDF folder, icons, status log);
    /// VCPROGRAMFILES: program folder (DataBaseSetup64, DataBaseSetup32); default: this program's folder.
    /// </summary>
    public static class VCPathManager
    {
        public static string VCProgramDataPath
        {
            get
            {
                return Folder("VCPROGRAMDATA", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VAIO Care"));
            }
        }

        public static string VCProgramFilesPath
        {
            get { return Folder("VCPROGRAMFILES", AppDomain.CurrentDomain.BaseDirectory); }
        }

        private static string Folder(string setting, string defaultFolder)
        {
            string folder = Environment.GetEnvironmentVariable(setting);
            if (string.IsNullOrEmpty(folder))
            {
                folder = defaultFolder;
            }
            return folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
        }
    }
}
