// Stand-in for the utilities library's software data classes: the rows of the software database.
using System;

namespace VAIOCare.Utilities.VCUtilities
{
    /// <summary>One release of a piece of software (a row of the release table plus its looked-up name and categories).</summary>
    public class SoftwareInformation
    {
        public string SMID { get; set; } = "";
        public string ReleaseID { get; set; } = "";
        public string OriginalReleaseID { get; set; } = "";
        public string ReleaseType { get; set; } = "";
        public string Type { get; set; } = "";
        public string Name { get; set; } = "";
        public string Summary { get; set; } = "";
        public string Vendor { get; set; } = "";
        public string PartType { get; set; } = "";
        public string ModuleType { get; set; } = "";
        public string Icon { get; set; } = "";
        public string InstalledSize { get; set; } = "";
        public string InstallOn { get; set; } = "";
        public string UninstallRebootShutdown { get; set; } = "";
        public string CommandLineArguments { get; set; } = "";
        public string Version { get; set; } = "";
        public string OriginalVersion { get; set; } = "";
        public string VersionCheckAfterInstallation { get; set; } = "";
        public string CustomerLabel { get; set; } = "";
        public string UninstallAppCommand { get; set; } = "";
        public string PathToApplication { get; set; } = "";
        public string VerificationPath { get; set; } = "";
        public string GUIDx86 { get; set; } = "";
        public string GUIDx64 { get; set; } = "";

        public bool Uninstallable { get; set; }
        public bool Reboot { get; set; }
        public bool Recoverable { get; set; }
        public bool HasUpdate { get; set; }
        public bool HasLearn { get; set; }
        public bool HideForManageList { get; set; }
        public bool UpdateFlag { get; set; }
        public bool READFlag { get; set; }

        /// <summary>The main category; null when the software has none (or categories were not loaded).</summary>
        public SoftwareCategory MainCategory { get; set; }
        /// <summary>All category rows of the SMID; null when categories were not loaded.</summary>
        public SoftwareCategory[] SubCategoryArray { get; set; }
        /// <summary>The category rows, or one "Unknown" category; null when categories were not loaded.</summary>
        public SoftwareCategory[] CategoryInfo { get; set; }
    }

    /// <summary>One category of a piece of software. Serializable: it travels through WCF inside another type.</summary>
    [Serializable]
    public class SoftwareCategory
    {
        // Named fields keep the serialized member names readable.
        private string smid = "";
        private string categoryID = "";
        private string mainCategoryID = "";
        private string categoryName = "";

        public string SMID { get { return smid; } set { smid = value ?? ""; } }
        public string CategoryID { get { return categoryID; } set { categoryID = value ?? ""; } }
        public string MainCategoryID { get { return mainCategoryID; } set { mainCategoryID = value ?? ""; } }
        public string CategoryName { get { return categoryName; } set { categoryName = value ?? ""; } }
    }

    /// <summary>The name and summary of one release in one language.</summary>
    public class SoftwareNameSummary
    {
        public string SMID { get; set; } = "";
        public string ReleaseId { get; set; } = "";
        public string Language { get; set; } = "";
        public string Name { get; set; } = "";
        public string Summary { get; set; } = "";
    }

    /// <summary>The learning material of one piece of software in one language.</summary>
    public class SoftwareLearnFile
    {
        public string SMID { get; set; } = "";
        public string Operation { get; set; } = "";
        public string Language { get; set; } = "";
        public string PathLearnXML { get; set; } = "";
        public string PathContent { get; set; } = "";
        public string PathBackground { get; set; } = "";
        public string PathMovie { get; set; } = "";
    }
}
