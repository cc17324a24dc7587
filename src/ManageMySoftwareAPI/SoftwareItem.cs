/*
 * Holds one piece of software as a flat set of settable properties. Every string property starts
 * as "" so that unset text is empty rather than null, while bool, double and enum properties start
 * at their zero values. The class is [Serializable] so that it can pass through the WCF service
 * contract; its category properties use SoftwareCategory, which is serializable as well.
 */
using System;
using VAIOCare.Utilities.VCUtilities;

namespace ManageMySoftwareAPI
{
    /// <summary>
    /// One piece of software as the front end shows it; it also travels to the service through WCF.
    /// </summary>
    [Serializable]
    public class SoftwareItem
    {
        /// <summary>
        /// The example host finds an item for install, uninstall and restore by an exact,
        /// case-sensitive match on this value.
        /// </summary>
        public string Id { get; set; } = string.Empty;
        public string ReleaseId { get; set; } = string.Empty;
        public string OriginalReleaseId { get; set; } = string.Empty;
        public bool IsInstalled { get; set; }
        public string Name { get; set; } = string.Empty;
        public string CompanyName { get; set; } = string.Empty;
        public string PartType { get; set; } = string.Empty;
        public string ModuleType { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public bool Uninstallable { get; set; }
        /// <summary>
        /// A number here, whereas the database row SoftwareInformation keeps InstalledSize as a
        /// string.
        /// </summary>
        public double InstalledSize { get; set; }
        public string InstalledOn { get; set; } = string.Empty;
        public bool UninstallRestart { get; set; }
        public bool UninstallShutdown { get; set; }
        public bool InstallRestart { get; set; }
        public bool InstallShutDown { get; set; }
        public string CommandLineArguments { get; set; } = string.Empty;
        public string OriginalVersion { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public string NewVersion { get; set; } = string.Empty;
        public string VersionCheckAfterInstall { get; set; } = string.Empty;
        public string VersionCheckPath { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string CustmerLabel { get; set; } = string.Empty;
        public string UninstallAppCommand { get; set; } = string.Empty;
        public bool Recoverable { get; set; }
        public string PathApp { get; set; } = string.Empty;
        public bool HasUpdate { get; set; }
        public SoftwareType Type { get; set; }
        public string Category { get; set; } = string.Empty;
        /// <summary>
        /// Unlike the strings, the category properties start as null and stay null until they are
        /// assigned.
        /// </summary>
        public SoftwareCategory MainCategory { get; set; }
        public SoftwareCategory[] SubCategoryArray { get; set; }
        public string LearnCategory { get; set; } = string.Empty;
        /// <summary>
        /// The example host's "list" command prints ShowInstall, ShowUninstall, ShowRestore and
        /// ShowUpdate as install=, uninstall=, restore= and update=.
        /// </summary>
        public bool ShowInstall { get; set; }
        public bool ShowUpdate { get; set; }
        public bool ShowLearnMore { get; set; }
        public bool ShowUninstall { get; set; }
        public bool ShowRestore { get; set; }
        public SoftwareGroup Group { get; set; }
    }
}
