using System;
using VAIOCare.Utilities.KeyUtilities;

namespace ManageMySoftwareBL
{
    /// <summary>
    /// Structure for selected files.
    /// </summary>
    public class FileNameData
    {
        /// <summary>
        /// Modified time.
        /// </summary>
        private DateTime _dt;
        /// <summary>
        /// File path.
        /// </summary>
        private string _strFilePath;
        /// <summary>
        /// Icon path.
        /// </summary>
        private string _iconPath;

        /// <summary>
        /// Time of candidate files.
        /// </summary>
        public DateTime DT
        {
            get { return _dt; }
            set { _dt = value; }
        }
        /// <summary>
        /// File paths of candidate files.
        /// </summary>
        public string FilePath
        {
            get { return _strFilePath; }
            set { _strFilePath = value; }
        }
        /// <summary>
        /// Icon Paths of candidate files.
        /// </summary>
        public string IconPath
        {
            get { return _iconPath; }
            set { _iconPath = value; }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public FileNameData()
        {
            _dt = DateTime.MinValue;
            _strFilePath = string.Empty;
            _iconPath = string.Empty;
        }
    }
}
