/*
 * Runs wmic.exe from the system folder's wbem subfolder with the caller's argument string, hidden
 * and without the shell, blocking until it exits. The constructor resolves the path into a static
 * field, and Execute then starts, waits for and disposes the process.
 */
using System.Diagnostics;

using VAIOCareToolkit.KnownPath;

namespace WMIC
{
    public class WMICExecutor
    {
        #region Fields

        /// <summary>
        /// Static, so each constructor call rewrites the path for every instance.
        /// </summary>
        private static string WMIC_PATH = string.Empty;
        private Process _process;

        #endregion

        #region Properties

        public string Command { get; set; }

        private bool IsFree
        {
            get
            {
                if (_process == null)
                    return true;
                return _process.HasExited;
            }
        }

        #endregion

        #region Constructor

        public WMICExecutor(string Command)
        {
            KnownPathManager knownPathManager = new KnownPathManager();

            WMIC_PATH = knownPathManager.GetKnownPath(KnownPathManager.PathEnum.SystemPath) + @"\wbem\wmic.exe";

            this.Command = Command;
        }

        #endregion

        #region Public Methods

        public void Execute()
        {
            // Returns without running if a tracked process is still alive, which can only happen
            // with overlapping calls.
            if (!IsFree)
                return;
           
            _process = new Process();

            _process.StartInfo = new ProcessStartInfo(WMIC_PATH)
            {
                Arguments = Command,
                CreateNoWindow = true,
                UseShellExecute = false
            };

            _process.Start();
            _process.WaitForExit();
            // Nulling after disposal lets IsFree answer through its null check instead of querying
            // a disposed process.
            _process.Dispose();
            _process = null;
        }

        #endregion
    }
}
