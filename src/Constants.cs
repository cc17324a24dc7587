using System;

namespace ManageMySoftwareBL
{
    /// <summary>
    /// Constants for MMS.
    /// </summary>
    class Constants
    {
        #region Strings
        /// <summary>
        /// Name of the component.
        /// </summary>
        public const string PLUGIN_NAME = "ManageMySoftwareBL";

        public const string MMS_CONTINUETOINSTALL = "MMSContinueToInstall";
        /// <summary>
        /// Need reboot or shut down.
        /// </summary>
        public const string NEEDRESTARTORSHOTDOWN = "NeedRebootOrShutDown";

        /// <summary>
        /// Global event name.
        /// </summary>
        public const string GLOBAL_EVENT_FOR_DATABASE = "Global\\AcessDatabaseEvent";

        /// <summary>
        /// Path of Program Files.
        /// </summary>
        public const string STRING_PATH_PAROGRAMFILES = "Program Files";
        
        //Command line arguments
        /// <summary>
        /// Reboot command.
        /// </summary>
        public const string REBOOT = "Reboot";

        /// <summary>
        /// Shut down commandw
        /// </summary>
        public const string SHUTDOWN = "Shutdown";

        /// <summary>
        /// Extensions.
        /// </summary>
        public const string EXE = ".exe";
        public const string MSI = ".msi";
        public const string BAT = ".bat";

        /// <summary>
        /// Keywords of part type.
        /// </summary>
        public const string DRIVER_PART_TYPE = "driver";
        
        /// <summary>
        /// Error code index of progressing.
        /// </summary>
        public const string PROGRESS = "Progress";

        /// <summary>
        /// Default icon file path.
        /// </summary>
        public const string DEFAULT_ICON_FILE_NAME = "Icon\\Default_ico.png";

        /// <summary>
        /// VCL data folder. 
        /// </summary>
        public const string VAIOCARELEARN = "\\VAIO Care Learn\\";

        /// <summary>
        /// VCC data folder.
        /// </summary>
        public const string VAIOCARE = "\\VAIO Care\\";

        /// <summary>
        /// The path of uninstaller executable file.
        /// </summary>
        public const string MSIEXEC = "MsiExec";

        public const string PROGRAMFILES = "Program Files";

        public const string PROGRAMFILESX = "Program Files (x86)";
        /// <summary>
        /// String for marking that the score list has not update.
        /// </summary>
        public const string NOUPDATEVALUE = "noupdatevalue";

        /// <summary>
        /// Key name for the number of Independent list in registry.
        /// </summary>
        public const string INDEPENDENT_NUMBER_IN_REGISTRY = "StrForIndependent";

        /// <summary>
        /// Initial value of independent list.
        /// </summary>
        public const string INDEPENDENT_INITIAL_VALUE = "Ind_100";

        /// <summary>
        /// File path of learn install log.
        /// </summary>
        public const string LEARN_INSTALLER_LOG = @"%ProgramData%\Sony Corporation\VAIO Care Learn\LearnInstallerLog.xml";

        /// <summary>
        ///  Monitoring event when downloaded table has updated.
        /// </summary>
        public const string LEARN_TABLE_UPDATED = @"fdbcee3d-932c-4eeb-b8e3-80854827113b.dat";
        #endregion

        #region multilingual
        public const string ZH_CN = "zh_CN";
        public const string ZH_TW = "zh_TW";
        public const string ES_MX = "es_MX";
        public const string CS_CZ = "cs_CZ";
        public const string EL_GR = "el_GR";
        public const string HU_HU = "hu_HU";
        public const string PL_PL = "pl_PL";
        public const string SK_SK = "sk_SK";
        public const string TH_TH = "th_TH";
        public const string CNS_CN = "cns_CN";
        public const string CNT_TW = "cnt_TW";
        public const string EN_INT = "en_int";
        public const string FR_INT = "fr_int";
        public const string JA_JP = "ja_JP";
        public const string KO_KR = "ko_KR";
        public const string DE_DE = "de_DE";
        public const string EN_GB = "en_GB";
        public const string ES_ES = "es_ES";
        public const string FR_FR = "fr_FR";
        public const string IT_IT = "it_IT";
        public const string NL_NL = "nl_NL";
        public const string RU_RU = "ru_RU";
        public const string EN_CA = "en_CA";
        public const string EN_US = "en_US";
        public const string ES_LAT = "es_lat";
        public const string FR_CA = "fr_CA";
        public const string PT_BR = "pt_BR";

        public const string CS = "cs";
        public const string EL = "el";
        public const string HU = "hu";
        public const string PL = "pl";
        public const string SK = "sk";
        public const string TH = "th";
        public const string TR = "tr";
        public const string RO = "ro";
        public const string BG = "bg";
        #endregion

        #region SMDF
        public const string FILE_MONITER_FILTER = @"smdf-ep*.xml";
        public const string SMDF_RELATED_KEY = @"SOFTWARE\Sony Corporation\VAIO Care\SMDFRelated";
        public const string SMDF_RELATED_KEY_NAME = @"SMDFFilesDirectory";
        public const string UPDATE_LOG_FILE_NAME = @"SMDFStatusLog.xml";
        //path for smdf folder and file for SMDF related
        public const string SMDF_FOLDER = @"SMDF";
        #endregion
        #region update log
        public const string LOG_SUCCESS = @"Success";
        public const string LOG_FAILURE = @"Failed";
        #endregion
    }
}
