/*
 * Plain container of six string properties describing an SMDF file, written and read by other
 * code, with no validation or behaviour of its own.
 */
namespace ManageMySoftwareBL
{
    /// <summary>
    /// Class to hold information about SMDF censor file
    /// </summary>
    public class VersionSMDFFileInformation
    {
        /// <summary>
        /// Every field starts as the empty string, so the properties read as empty, not null, until
        /// a caller assigns null.
        /// </summary>
        string _strSMDFFormatVersion = string.Empty;
        string _strTimestamp = string.Empty;
        string _strSeries = string.Empty;
        string _strLangRegion = string.Empty;
        string _strSMSnapshotId = string.Empty;
        string _strEngineeringOrganization = string.Empty;

        /// <summary>
        /// Setters store the value exactly as given, including null or untrimmed text.
        /// </summary>
        public string SmdfFormatVersion
        {
            get
            {
                return _strSMDFFormatVersion;
            }
            set
            {
                _strSMDFFormatVersion = value;
            }
        }

        public string Timestamp
        {
            get
            {
                return _strTimestamp;
            }
            set
            {
                _strTimestamp = value;
            }
        }

        public string Series
        {
            get
            {
                return _strSeries;
            }
            set
            {
                _strSeries = value;
            }
        }

        public string LangRegion
        {
            get
            {
                return _strLangRegion;
            }
            set
            {
                _strLangRegion = value;
            }
        }

        public string SMSnapshotId
        {
            get
            {
                return _strSMSnapshotId;
            }
            set
            {
                _strSMSnapshotId = value;
            }
        }

        public string EngineeringOrganization
        {
            get
            {
                return _strEngineeringOrganization;
            }
            set
            {
                _strEngineeringOrganization = value;
            }
        }

        /// <summary>
        /// Reassigns the same empty strings that the field initializers already set, so a new
        /// instance has all six properties empty.
        /// </summary>
        public VersionSMDFFileInformation()
        {
            _strSMDFFormatVersion = string.Empty;
            _strTimestamp = string.Empty;
            _strSeries = string.Empty;
            _strLangRegion = string.Empty;
            _strSMSnapshotId = string.Empty;
            _strEngineeringOrganization = string.Empty;
        }
    }
}
