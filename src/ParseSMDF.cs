/*
 * Reads an SMDF XML file and turns each child of its Releases element into a
 * SoftwareInformationSMDF record, plus one SoftwareNameSummary for each localized entry under that
 * release. ParseSMDFXML is the entry point: it reads the SMDFFormatVersion from the Header, turns
 * it into a two-digit number and hands the same path to ParseSMDFXMLVersion1 or
 * ParseSMDFXMLVersion2. Both parsers fill the Header into the caller's VersionSMDFFileInformation
 * and walk the releases one at a time, putting each value in an instance field that the next
 * release overwrites. A value that is missing from the XML becomes Constants.NOUPDATEVALUE. An
 * "independent" release with no ReleaseId gets one built from a counter kept in the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VAIOCare.Utilities.KeyUtilities;
using System.IO;
using VAIOCare.Utilities.VCUtilities;
using VAIOCareToolkit.HighPrivilegeCommonFunc;
using static VAIOCareToolkit.App.AppCore;

namespace ManageMySoftwareBL
{
    /// <summary>
    /// Parsing from XML file to Object
    /// </summary>
    public class ParseSMDF
    {
        #region Private Class Information
        /// <summary>
        /// Holds the numeric suffix of the independent release counter after it is parsed from the
        /// registry. It is incremented before being written back.
        /// </summary>
        private int numForReleaseId;
        /// <summary>
        /// Helper used for registry writes. It is resolved in the constructor, and every write
        /// checks it for null first, so a missing service only skips those writes.
        /// </summary>
        private VAIOCareToolkit.HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc _commonFunc;
        /// <summary>
        /// Header values read by both parsers. They are copied into the caller's
        /// VersionSMDFFileInformation only when a Header element exists.
        /// </summary>
        private string strSMDFFormatVersion = string.Empty;
        private string strTimestamp = string.Empty;
        private string strSeries = string.Empty;
        private string strLangRegion = string.Empty;
        private string strSMSnapshotId = string.Empty;
        private string strEngineeringOrganization = string.Empty;
        private string strSMID = string.Empty;
        /// <summary>
        /// Per-release working fields. They are overwritten for each release element in the loop,
        /// so they only ever describe the release currently being built, and after a call they
        /// still hold the last release's values.
        /// </summary>
        private string strReleaseId = string.Empty;
        private string strVendor = string.Empty;
        private string strInstalledSize = string.Empty;
        /// <summary>
        /// In format 2 this becomes "x64;x86" when both typed VerificationPath elements have
        /// content, otherwise the one that exists, otherwise the untyped element.
        /// </summary>
        private string strVerificationPath = string.Empty;
        private string strVerificationPathx86 = string.Empty;
        private string strVerificationPathx64 = string.Empty;
        private string strHidefromManageList = string.Empty;
        /// <summary>
        /// Built by GetUninstallPath from the PathToApplication content plus its WorkingDir and
        /// Args attributes. Both typed results are joined with ';' as "x64;x86".
        /// </summary>
        private string strPathToApplication = string.Empty;
        private string strUninstallable = string.Empty;
        /// <summary>
        /// Filled in the same way as strPathToApplication, but from UninstallCommand elements. In
        /// format 1 it is the raw element text.
        /// </summary>
        private string strUninstallCommand = string.Empty;
        private string strUnistallRebootShutdown = string.Empty;
        private string strVersion = string.Empty;
        /// <summary>
        /// Both are read only by ParseSMDFXMLVersion2. When no GUID typed "x64" exists, strGUIDx64
        /// is copied from strGUIDx86.
        /// </summary>
        private string strGUIDx86 = string.Empty;
        private string strGUIDx64 = string.Empty;

        private string _strName = string.Empty;
        private string _strSummary = string.Empty;

        private string _strLangCul = string.Empty;
        /// <summary>
        /// Lock object that serializes the read, increment and write of the registry release
        /// counter, across callers that share this instance.
        /// </summary>
        private object _syncObj = new object();
        /// <summary>
        /// Asked whether a software item with a given SMID already exists. The independent release
        /// counter is advanced only for new items.
        /// </summary>
        private SoftwareInformationFactory softwareFactory = new SoftwareInformationFactory();
        #endregion

        #region Constant

        /// <summary>
        /// Element, attribute and value names matched against the SMDF XML. Lookups pass them
        /// exactly as written.
        /// </summary>
        private const string HEADER = "Header";
        private const string RELEASES = "Releases";
        private const string HIDEFORMMANAGELIST = "HidefromManageList";
        private const string SMID = "SMID";
        private const string TYPE = "Type";
        private const string RELEASEID = "ReleaseId";
        private const string VENDOR = "Vendor";
        private const string INSTALLEDSIZE = "InstalledSize";
        private const string VERIFICATIONPATH = "VerificationPath";
        private const string PATHTOAPPLICATION = "PathToApplication";
        private const string UNINSTALLABLE = "Uninstallable";
        private const string UNISTALLCOMMAND = "UninstallCommand";
        private const string UNISTALLREBOOTSHUTDOWN = "UninstallRebootShutdown";
        private const string LOCALLIZEDDATA = "LocalizedData";
        private const string CODE = "Code";
        private const string NAME = "Name";
        private const string SUMMARY = "Summary";
        private const string VERSION = "Version";
        private const string GUID = "GUID";
        /// <summary>
        /// Values of the Type attribute that pick the 32-bit or 64-bit variant of VerificationPath,
        /// GUID, PathToApplication and UninstallCommand.
        /// </summary>
        private const string STR_X86 = "x86";
        private const string STR_X64 = "x64";
        /// <summary>
        /// Attribute names on PathToApplication and UninstallCommand that GetUninstallPath combines
        /// with the element's text.
        /// </summary>
        private const string WORKINGDIR = "WorkingDir";
        private const string ARGS = "Args";
        private const string SMDFFORMATVERSION = "SMDFFormatVersion";
        private const string TIMESTAMP = "Timestamp";
        private const string SERIES = "Series";
        private const string LANGREGION = "LangRegion";
        private const string SMSNAPSHOTID = "SMSnapshotId";
        private const string ENGINEERINGORANIZATION = "EngineeringOrganization";
        private const string CNS_CN = "cns_CN";
        private const string CNT_TW = "cnt_TW";
        private const string EN_INT = "en_int";
        private const string FR_INT = "fr_int";
        private const string JA_JP = "ja_JP";
        private const string KO_KR = "ko_KR";
        private const string DE_DE = "de_DE";
        private const string EN_GB = "en_GB";
        private const string ES_ES = "es_ES";
        private const string FR_FR = "fr_FR";
        private const string IT_IT = "it_IT";
        private const string NL_NL = "nl_NL";
        private const string RU_RU = "ru_RU";
        private const string EN_CA = "en_CA";
        private const string EN_US = "en_US";
        private const string ES_LAT = "es_lat";
        private const string FR_CA = "fr_CA";
        private const string PT_BR = "pt_BR";
        private const string CS = "cs";
        private const string EL = "el";
        private const string HU = "hu";
        private const string PL = "pl";
        private const string SK = "sk";
        private const string TH = "th";
        private const string TRUE = "true";
        private const string FALSE = "false";
        /// <summary>
        /// Threshold on the digit pair built in ParseSMDFXML. For example, "2.1" gives 21, so it
        /// and higher go to ParseSMDFXMLVersion2, while "1.0" gives 10 and goes to
        /// ParseSMDFXMLVersion1.
        /// </summary>
        private const int SMDFFILEVERSION2 = 21;
        /// <summary>
        /// The lower bound is exclusive. A value of 0 (no Header, load failure or unparsable text)
        /// and -1 (text too short) both return an empty array.
        /// </summary>
        private const int SMDFFILESTARTVERSION = 0;
        #endregion

        #region PublicMethod

        /// <summary>
        /// Constructor
        /// </summary>
        public ParseSMDF()
        {
            // The field is null on a new instance, so the helper is always fetched here from
            // ApplicationService. If that yields null, registry writes are skipped later.
            if (_commonFunc == null)
            {
                 //Get common function helper
                _commonFunc = ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            }
        }

        /// <summary>
        /// Pass XMLPath to parsing XML File
        /// </summary>
        /// <param name="xmlPath"></param>
        /// <returns></returns>
        public SoftwareInformationSMDF[] ParseSMDFXML(string xmlPath, ref VersionSMDFFileInformation versionSMDF, ref SoftwareNameSummary[] softwareLocalArray)
        {
            // Stays 0 when the path is empty, the file does not load or there is no Header. That
            // value routes to the empty result in the return statement.
            int numberSmdfVersion = 0;
            string strSmdfVersion = string.Empty;
            if (!string.IsNullOrEmpty(xmlPath))
            {
                XMLWrapper parser = new XMLWrapper();
                if (parser.LoadXmlFile(xmlPath))
                {
                    XMLWrapper childRoot = parser.FindChild(HEADER);
                    if (null != childRoot)
                    {
                        // Only the format version is read here. The chosen parser loads the file
                        // again and reads the whole Header itself.
                        strSmdfVersion = childRoot.GetChildContent(SMDFFORMATVERSION);
                        if (strSmdfVersion.Length >= 3)
                        {
                            // Takes the first and third characters and skips the separator between
                            // them. For example, "1.5" gives "15", which is 15 and goes to
                            // Version1, and "2.3" gives 23, which goes to Version2. If TryParse
                            // fails, the value is 0.
                            int.TryParse(strSmdfVersion[0].ToString() + strSmdfVersion[2].ToString(), out numberSmdfVersion);
                        }
                        else
                        {
                            // Marks a version text shorter than three characters. -1 fails both
                            // range tests below, so the result is an empty array.
                            numberSmdfVersion = -1;
                        }
                    }
                }
            }

            // Picks the parser by range: 1 to 20 uses Version1, and 21 or more uses Version2.
            // Anything else returns a new empty array without touching versionSMDF or
            // softwareLocalArray, so the caller keeps whatever it passed in.
            return numberSmdfVersion > SMDFFILESTARTVERSION && numberSmdfVersion < SMDFFILEVERSION2 ? ParseSMDFXMLVersion1(xmlPath, ref versionSMDF, ref softwareLocalArray) : numberSmdfVersion >= SMDFFILEVERSION2 ? ParseSMDFXMLVersion2(xmlPath, ref versionSMDF, ref softwareLocalArray) : new SoftwareInformationSMDF[0];
        }

        /// <summary>
        /// Pass XMLPath to parsing XML File
        /// </summary>
        /// <param name="xmlPath"></param>
        /// <returns></returns>
        public SoftwareInformationSMDF[] ParseSMDFXMLVersion2(string xmlPath, ref VersionSMDFFileInformation versionSMDF, ref SoftwareNameSummary[] softwareLocalArray )
        {
            // Collects the localized name and summary entries of every release. They end up flat
            // in softwareLocalArray, and each entry carries the SMID and ReleaseId of its release
            // so it can be matched back.
            List<SoftwareNameSummary> softwareNameSummaryList = new List<SoftwareNameSummary>();
            List<SoftwareInformationSMDF> softwareInformationSMDFList = new List<SoftwareInformationSMDF>();
            if (!string.IsNullOrEmpty(xmlPath))
            {
                XMLWrapper parser = new XMLWrapper();
                if (parser.LoadXmlFile(xmlPath))
                {

                    // Parsing Header
                    XMLWrapper childRoot = parser.FindChild(HEADER);
                    // versionSMDF is replaced only when a Header exists. Otherwise the caller's
                    // object is left as it was, while the releases are still parsed.
                    if (null != childRoot)
                    {
                        strSMDFFormatVersion = childRoot.GetChildContent(SMDFFORMATVERSION);
                        strTimestamp = childRoot.GetChildContent(TIMESTAMP);
                        strSeries = childRoot.GetChildContent(SERIES);
                        strLangRegion = childRoot.GetChildContent(LANGREGION);
                        strSMSnapshotId = childRoot.GetChildContent(SMSNAPSHOTID);
                        strEngineeringOrganization = childRoot.GetChildContent(ENGINEERINGORANIZATION);
                        versionSMDF = new VersionSMDFFileInformation()
                        {
                            SmdfFormatVersion = strSMDFFormatVersion,
                            Timestamp = strTimestamp,
                            Series = strSeries,
                            LangRegion = strLangRegion,
                            SMSnapshotId = strSMSnapshotId,
                            EngineeringOrganization = strEngineeringOrganization
                        };
                    }
                    // One flag is shared by every lookup that takes it by ref, and each such call
                    // overwrites it. Each check therefore reflects only the call just before it,
                    // and the independent-release test depends on it still holding the ReleaseId
                    // result.
                    bool isSucess = false;
                    //Parsing Release information
                    childRoot = parser.FindChild(RELEASES);
                    if (null != childRoot)
                    {
                        // Moves childRoot onto the first child of Releases. The do/while then
                        // advances the same wrapper with NextSibling2, so childRoot stands for the
                        // current release element inside the loop.
                        if (childRoot.FirstChild2())
                        {
                            do
                            {
                                // The Type attribute of the release element. It is compared
                                // case-insensitively with "independent" and stored as Releasetype.
                                string type = childRoot.GetAttrValue(TYPE);
                                strSMID = childRoot.GetChildContent(SMID, ref isSucess);
                                // Keeps the SMID as read, before any substitution. The registry
                                // counter decision looks up this raw value.
                                string strTempSMID = strSMID;

                                // A missing SMID element becomes the no-update marker rather than
                                // skipping the release.
                                if (!isSucess)
                                {
                                    strSMID = Constants.NOUPDATEVALUE;
                                }

                                // A release element is turned into a record only when strSMID is
                                // non-empty at this point. For example, an SMID element that is
                                // present but empty is dropped, together with its localized data.
                                if (!string.IsNullOrEmpty(strSMID))
                                {
                                    // Each field below follows the same pattern: read the child
                                    // text, and if the ref flag reports failure, store
                                    // Constants.NOUPDATEVALUE.
                                    strHidefromManageList = childRoot.GetChildContent(HIDEFORMMANAGELIST, ref isSucess);

                                    if (!isSucess)
                                    {
                                        strHidefromManageList = Constants.NOUPDATEVALUE;
                                    }

                                    // The flag set by this call is what the independent test on
                                    // the next condition uses.
                                    strReleaseId = childRoot.GetChildContent(RELEASEID, ref isSucess);

                                    // Build Release ID for Independent (CD/DVD releaseId Format as"Ind_x", x is 3 digit number, increment;)
                                    if (!string.IsNullOrEmpty(type) && string.Equals(type.ToLowerInvariant(), "independent") && string.IsNullOrEmpty(strReleaseId) && !isSucess)
                                    {
                                        // All four conditions must hold: the type is
                                        // "independent", the ReleaseId text is empty, and the
                                        // lookup failed. In that case a release id is built from
                                        // the registry counter instead of the marker.
                                        lock (_syncObj)
                                        {
                                            try
                                            {
                                                // The stored value is the last release id handed
                                                // out, in the form prefix_number. If nothing has
                                                // been stored yet, it is seeded from
                                                // Constants.INDEPENDENT_INITIAL_VALUE just below.
                                                strReleaseId = VCCommonFunc.GetRegistryValue(Constants.INDEPENDENT_NUMBER_IN_REGISTRY);

                                                // The seed is written only when the helper exists.
                                                // strReleaseId takes the initial value only on that
                                                // path.
                                                if (string.IsNullOrEmpty(strReleaseId) && _commonFunc != null)
                                                {
                                                    _commonFunc.SetRegistryValue(Constants.INDEPENDENT_NUMBER_IN_REGISTRY, Constants.INDEPENDENT_INITIAL_VALUE);
                                                    strReleaseId = Constants.INDEPENDENT_INITIAL_VALUE;
                                                }

                                                // just modify increase scan cnt in registry if the release items not exist in Table RELEASE_ITEM
                                                if (!softwareFactory.IsExistSoftwareItem(strTempSMID, true))
                                                {
                                                    // The counter only moves when the SMID is not yet
                                                    // known. An already-known item keeps the stored id
                                                    // unchanged, so re-scanning the same disc does not
                                                    // use up a new number.
                                                    string[] releaseArray = strReleaseId.Split('_');
                                                    if (2 == releaseArray.Length)
                                                    {
                                                        // For example, a stored "X_7" splits into "X" and
                                                        // "7", giving 7. It is then incremented to 8 and
                                                        // rebuilt as "X_8". The number is written without
                                                        // padding, so "X_009" becomes "X_10". A value with
                                                        // more or fewer than one '_' is used as it is.
                                                        numForReleaseId = Convert.ToInt32(releaseArray[1]);
                                                        strReleaseId = releaseArray[0] + '_' + (++numForReleaseId).ToString();

                                                        // The new id is saved back so the next independent
                                                        // release continues from it. If no helper exists,
                                                        // the id is used for this release only.
                                                        if (_commonFunc != null)
                                                        {
                                                            _commonFunc.SetRegistryValue(Constants.INDEPENDENT_NUMBER_IN_REGISTRY, strReleaseId);
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                    else if (!isSucess)
                                    {
                                        // Reached for any release that failed the independent test
                                        // and whose ReleaseId lookup failed. An independent
                                        // release whose ReleaseId element exists but is empty
                                        // falls here too.
                                        strReleaseId = Constants.NOUPDATEVALUE;
                                    }

                                    // Vendor and InstalledSize are stored as raw text, with no
                                    // numeric check on the size.
                                    strVendor = childRoot.GetChildContent(VENDOR, ref isSucess);

                                    if (!isSucess)
                                    {
                                        strVendor = Constants.NOUPDATEVALUE;
                                    }

                                    strInstalledSize = childRoot.GetChildContent(INSTALLEDSIZE, ref isSucess);

                                    if (!isSucess)
                                    {
                                        strInstalledSize = Constants.NOUPDATEVALUE;
                                    }

                                    // These typed lookups take no flag, so isSucess still holds
                                    // the InstalledSize result until the untyped fallback below
                                    // overwrites it.
                                    strVerificationPathx86 = childRoot.GetChildContentsByAttribute(VERIFICATIONPATH, TYPE, STR_X86);
                                    strVerificationPathx64 = childRoot.GetChildContentsByAttribute(VERIFICATIONPATH, TYPE, STR_X64);

                                    // For example, x64 "C:\A" and x86 "C:\B" give "C:\A;C:\B",
                                    // with the x64 path always first.
                                    if (!string.IsNullOrEmpty(strVerificationPathx64) && !string.IsNullOrEmpty(strVerificationPathx86))
                                    {
                                        strVerificationPath = strVerificationPathx64 + ';' + strVerificationPathx86;
                                    }
                                    else if (string.IsNullOrEmpty(strVerificationPathx64) && string.IsNullOrEmpty(strVerificationPathx86))
                                    {
                                        // The untyped VerificationPath is used only when neither
                                        // typed variant had content. This call also sets the flag
                                        // used in the marker test below.
                                        strVerificationPath = childRoot.GetChildContent(VERIFICATIONPATH, ref isSucess);
                                    }
                                    else
                                    {
                                        // Exactly one typed path is non-empty here, and it is
                                        // taken as it stands.
                                        strVerificationPath = string.IsNullOrEmpty(strVerificationPathx64) ? strVerificationPathx86 : strVerificationPathx64;
                                    }

                                    // The marker is applied only when nothing was found. A
                                    // non-empty typed path is kept even if the flag was left false
                                    // by an earlier lookup.
                                    if (!isSucess && string.IsNullOrEmpty(strVerificationPath))
                                    {
                                        strVerificationPath = Constants.NOUPDATEVALUE;
                                    }

                                    // These two fields are read as raw text with the same
                                    // missing-element rule as above.
                                    strUninstallable = childRoot.GetChildContent(UNINSTALLABLE, ref isSucess);

                                    if (!isSucess)
                                    {
                                        strUninstallable = Constants.NOUPDATEVALUE;
                                    }

                                    strUnistallRebootShutdown = childRoot.GetChildContent(UNISTALLREBOOTSHUTDOWN, ref isSucess);

                                    if (!isSucess)
                                    {
                                        strUnistallRebootShutdown = Constants.NOUPDATEVALUE;
                                    }

                                    // Parsing Version
                                    strVersion = childRoot.GetChildContent(VERSION, ref isSucess);
                                    // Version is only read in format 2, and format-1 records keep
                                    // the empty default.
                                    if (!isSucess)
                                    {
                                        strVersion = Constants.NOUPDATEVALUE;
                                    }

                                    // Parsing GUIDx86
                                    strGUIDx86 = childRoot.GetChildContentsByAttribute(GUID, TYPE, STR_X86, ref isSucess);
                                    // The GUID typed "x86" is preferred. If it is missing, the
                                    // first untyped GUID element is used, and if that is missing
                                    // too, the marker.
                                    if (!isSucess)
                                    {
                                        // Parsing GUIDx86
                                        strGUIDx86 = childRoot.GetChildContent(GUID, ref isSucess);

                                        strGUIDx86 = isSucess ? strGUIDx86 : Constants.NOUPDATEVALUE;
                                    }

                                    // Parsing GUIDx64
                                    strGUIDx64 = childRoot.GetChildContentsByAttribute(GUID, TYPE, STR_X64, ref isSucess);
                                    // Same fallback for x64, so a file with a single untyped GUID
                                    // gives the same value for both architectures.
                                    if (!isSucess)
                                    {
                                        strGUIDx64 = childRoot.GetChildContent(GUID, ref isSucess);

                                        strGUIDx64 = isSucess ? strGUIDx64 : Constants.NOUPDATEVALUE;
                                    }
                                    // When x64 ends up as the marker, it copies the x86 result,
                                    // which may itself be the marker.
                                    if (strGUIDx64.Equals(Constants.NOUPDATEVALUE))
                                    {
                                        strGUIDx64 = strGUIDx86;
                                    }

                                    // These start true and are then overwritten by the typed
                                    // lookups below, which report through them whether an x86 or
                                    // x64 PathToApplication element was found.
                                    bool is64Bits = true;
                                    bool is32Bits = true;
                                    // Attributes and content of the untyped PathToApplication
                                    // element. They are used only when no typed variant was found.
                                    // The content lookup's flag decides whether the marker is
                                    // stored.
                                    string strWorkDIRApp = childRoot.GetChildAttriValueByAttributesOne(PATHTOAPPLICATION, WORKINGDIR);
                                    string strArgApp = childRoot.GetChildAttriValueByAttributesOne(PATHTOAPPLICATION, ARGS);
                                    string strApp = childRoot.GetChildContent(PATHTOAPPLICATION, ref isSucess);

                                    string strWorkDIRAppx86Byos = childRoot.GetChildAttriValueByDeffAttributes(PATHTOAPPLICATION, TYPE, STR_X86, WORKINGDIR);
                                    string strArgx86Byos = childRoot.GetChildAttriValueByDeffAttributes(PATHTOAPPLICATION, TYPE, STR_X86, ARGS);
                                    // Sets is32Bits from the x86 lookup. The matching x64 lookup
                                    // sets is64Bits.
                                    string strAppx86Byos = childRoot.GetChildContentsByAttribute(PATHTOAPPLICATION, TYPE, STR_X86, ref is32Bits);

                                    string strWorkDIRAppx64Byos = childRoot.GetChildAttriValueByDeffAttributes(PATHTOAPPLICATION, TYPE, STR_X64, WORKINGDIR);
                                    string strArgx64Byos = childRoot.GetChildAttriValueByDeffAttributes(PATHTOAPPLICATION, TYPE, STR_X64, ARGS);
                                    string strAppx64Byos = childRoot.GetChildContentsByAttribute(PATHTOAPPLICATION, TYPE, STR_X64, ref is64Bits);

                                    // Each architecture's WorkingDir, Args and text are folded
                                    // into one command line. The result is empty when there was
                                    // nothing to combine.
                                    string stringResult_appx86 = GetUninstallPath(strWorkDIRAppx86Byos, strArgx86Byos, strAppx86Byos);
                                    string stringResult_appx64 = GetUninstallPath(strWorkDIRAppx64Byos, strArgx64Byos, strAppx64Byos);
                                    // Combination rule: both non-empty gives "x64;x86", and one
                                    // non-empty gives just that one. When both are empty, the
                                    // decision falls to the flags from the typed lookups.
                                    if (!string.IsNullOrEmpty(stringResult_appx64) && !string.IsNullOrEmpty(stringResult_appx86))
                                    {
                                        strPathToApplication = stringResult_appx64 + ";" + stringResult_appx86;
                                    }
                                    else if (!string.IsNullOrEmpty(stringResult_appx64) && string.IsNullOrEmpty(stringResult_appx86))
                                    {
                                        strPathToApplication = stringResult_appx64;
                                    }
                                    else if (string.IsNullOrEmpty(stringResult_appx64) && !string.IsNullOrEmpty(stringResult_appx86))
                                    {
                                        strPathToApplication = stringResult_appx86;
                                    }
                                    else if (string.IsNullOrEmpty(stringResult_appx64) && string.IsNullOrEmpty(stringResult_appx86))
                                    {

                                        // A typed element was found but produced an empty path.
                                        // Every inner branch then stores an empty string, because
                                        // both results are empty here.
                                        if (is64Bits || is32Bits)
                                        {
                                            if (is64Bits == true && is32Bits == true)
                                            {
                                                strPathToApplication = string.Empty;
                                            }
                                            else if (is64Bits == true && is32Bits == false)
                                            {
                                                strPathToApplication = stringResult_appx64;
                                            }
                                            else if (is64Bits == false)
                                            {
                                                strPathToApplication = stringResult_appx86;
                                            }
                                        }
                                        else if (!isSucess)
                                        {
                                            // No typed element and no untyped element either, so
                                            // the record gets the no-update marker.
                                            strPathToApplication = Constants.NOUPDATEVALUE;
                                        }
                                        else
                                        {
                                            // Only an untyped PathToApplication exists. Its
                                            // content and attributes are combined the same way as
                                            // the typed ones.
                                            strPathToApplication = GetUninstallPath(strWorkDIRApp, strArgApp, strApp);
                                        }
                                    }
                                    // get Uninstall Command x86 and x64
                                    string stringArguCommand = childRoot.GetChildContent(UNISTALLCOMMAND, ref isSucess);
                                    // Same layout as PathToApplication. The flag from the
                                    // UninstallCommand content lookup on the line above decides
                                    // the marker case below.
                                    string stringArgWorkDIR = childRoot.GetChildAttriValueByAttributesOne(UNISTALLCOMMAND, WORKINGDIR);
                                    string stringArgNum = childRoot.GetChildAttriValueByAttributesOne(UNISTALLCOMMAND, ARGS);

                                    string stringArgWorkDIR_x86Byos = childRoot.GetChildAttriValueByDeffAttributes(UNISTALLCOMMAND, TYPE, STR_X86, WORKINGDIR);
                                    // is32Bits and is64Bits are reused: these calls overwrite the
                                    // PathToApplication results with the UninstallCommand ones.
                                    string stringArguContent_x86Byos = childRoot.GetChildContentsByAttribute(UNISTALLCOMMAND, TYPE, STR_X86, ref is32Bits);
                                    string stringArgNum_x86Byos = childRoot.GetChildAttriValueByDeffAttributes(UNISTALLCOMMAND, TYPE, STR_X86, ARGS);

                                    string stringArgWorkDIR_x64Byos = childRoot.GetChildAttriValueByDeffAttributes(UNISTALLCOMMAND, TYPE, STR_X64, WORKINGDIR);
                                    string stringArguContent_x64Byos = childRoot.GetChildContentsByAttribute(UNISTALLCOMMAND, TYPE, STR_X64, ref is64Bits);
                                    string stringArgNum_x64Byos = childRoot.GetChildAttriValueByDeffAttributes(UNISTALLCOMMAND, TYPE, STR_X64, ARGS);

                                    // The argument order is work dir, then Args, then element
                                    // text, which matches GetUninstallPath's signature.
                                    string stringArgsUninstall_x86 = GetUninstallPath(stringArgWorkDIR_x86Byos, stringArgNum_x86Byos, stringArguContent_x86Byos);
                                    string stringArgsUninstall_x64 = GetUninstallPath(stringArgWorkDIR_x64Byos, stringArgNum_x64Byos, stringArguContent_x64Byos);

                                    if (!string.IsNullOrEmpty(stringArgsUninstall_x64) && !string.IsNullOrEmpty(stringArgsUninstall_x86))
                                    {
                                        strUninstallCommand = stringArgsUninstall_x64 + ";" + stringArgsUninstall_x86;
                                    }
                                    else if (!string.IsNullOrEmpty(stringArgsUninstall_x64) && string.IsNullOrEmpty(stringArgsUninstall_x86))
                                    {
                                        strUninstallCommand = stringArgsUninstall_x64;
                                    }
                                    else if (string.IsNullOrEmpty(stringArgsUninstall_x64) && !string.IsNullOrEmpty(stringArgsUninstall_x86))
                                    {
                                        strUninstallCommand = stringArgsUninstall_x86;
                                    }
                                    else if (string.IsNullOrEmpty(stringArgsUninstall_x64) && string.IsNullOrEmpty(stringArgsUninstall_x86))
                                    {
                                        // A typed UninstallCommand element was found but built an
                                        // empty command, so the stored command is empty.
                                        if (is64Bits || is32Bits)
                                        {
                                            if (is64Bits == true && is32Bits == true)
                                            {
                                                strUninstallCommand = string.Empty;
                                            }
                                            else if (is64Bits == true && is32Bits == false)
                                            {
                                                strUninstallCommand = stringArgsUninstall_x64;
                                            }
                                            else if (is64Bits == false)
                                            {
                                                strUninstallCommand = stringArgsUninstall_x86;
                                            }
                                        }
                                        else if (!isSucess)
                                        {
                                            // There is no UninstallCommand element of any kind.
                                            strUninstallCommand = Constants.NOUPDATEVALUE;
                                        }
                                        else
                                        {
                                            // Untyped fallback that combines the element text with
                                            // its WorkingDir and Args attributes.
                                            strUninstallCommand = GetUninstallPath(stringArgWorkDIR, stringArgNum, stringArguCommand);
                                        }
                                    }

                                    // get Localized Data
                                    XMLWrapper localizedDatas = childRoot.GetChildWithTag(LOCALLIZEDDATA);

                                    // A release without LocalizedData adds no entries to
                                    // softwareLocalArray and is still added to the result.
                                    if (null != localizedDatas)
                                    {
                                        // The loop runs while this wrapper is non-null. It ends
                                        // early through the break when NextSibling2 reports no
                                        // further sibling, and it moves the same wrapper forward.
                                        XMLWrapper localizedData = localizedDatas.FirstChild();

                                        while (null != localizedData)
                                        {
                                            // One summary per localized child. It takes the
                                            // release's final SMID and ReleaseId, including any
                                            // substituted marker or generated independent id.
                                            SoftwareNameSummary softwareLocal = new SoftwareNameSummary();
                                            softwareLocal.SMID = strSMID;
                                            softwareLocal.ReleaseId = strReleaseId;
                                            //Get Language Code
                                            softwareLocal.Language = localizedData.GetAttrValue(CODE);

                                            // Get name for String element
                                            softwareLocal.Name = localizedData.GetChildContent(NAME, ref isSucess);

                                            if (!isSucess)
                                            {
                                                softwareLocal.Name = Constants.NOUPDATEVALUE;
                                            }

                                            // Get Summary for String element
                                            softwareLocal.Summary = localizedData.GetChildContent(SUMMARY, ref isSucess);
                                            if (!isSucess)
                                            {
                                                softwareLocal.Summary = Constants.NOUPDATEVALUE;
                                            }
                                            softwareNameSummaryList.Add(softwareLocal);

                                            // NextSibling2 returning false is the normal loop
                                            // exit. The while condition alone would not advance.
                                            if (!localizedData.NextSibling2())
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    // A new object is built per release from the working fields.
                                    // Name, Summary and SoftwareCategoryInfo are not set here, so
                                    // they keep their defaults.
                                    SoftwareInformationSMDF softwareInfo = new SoftwareInformationSMDF()
                                    {
                                        SMID = strSMID,
                                        Releasetype = type,
                                        ReleaseId = strReleaseId,
                                        Vendor = strVendor,
                                        InstalledSize = strInstalledSize,
                                        Uninstallable = strUninstallable,
                                        UnistallCommand = strUninstallCommand,
                                        UninstallRebootShutdown = strUnistallRebootShutdown,
                                        HideFromManageList = strHidefromManageList,
                                        PathToApplication = strPathToApplication,
                                        VerificaionPath = strVerificationPath,
                                        Version = strVersion,
                                        GUIDx86 = strGUIDx86,
                                        GUIDx64 = strGUIDx64
                                    };
                                    // Results keep the document order of the release elements,
                                    // skipping those dropped by the SMID check.
                                    softwareInformationSMDFList.Add(softwareInfo);
                                }
                            } while (childRoot.NextSibling2());
                        }
                    }
                }
            }
            // Always assigned, even when the path is empty or the file failed to load, in which
            // case both arrays are empty rather than null.
            softwareLocalArray = softwareNameSummaryList.ToArray();
            return softwareInformationSMDFList.ToArray();
        }

        /// <summary>
        /// Pass XMLPath to parsing XML File
        /// </summary>
        /// <param name="xmlPath"></param>
        /// <returns></returns>
        public SoftwareInformationSMDF[] ParseSMDFXMLVersion1(string xmlPath, ref VersionSMDFFileInformation versionSMDF, ref SoftwareNameSummary[] softwareLocalArray)
        {
            // Same flow as ParseSMDFXMLVersion2 for format numbers below 21. Each field here is
            // read as plain untyped child text, and Version and the GUIDs are left at their empty
            // defaults.
            List<SoftwareNameSummary> softwareNameSummaryList = new List<SoftwareNameSummary>();
            List<SoftwareInformationSMDF> softwareInformationSMDFList = new List<SoftwareInformationSMDF>();

            if (!string.IsNullOrEmpty(xmlPath))
            {
                XMLWrapper parser = new XMLWrapper();
                if (parser.LoadXmlFile(xmlPath))
                {

                    // Parsing Header
                    XMLWrapper childRoot = parser.FindChild(HEADER);
                    // As in format 2, a missing Header leaves the caller's versionSMDF untouched.
                    if (null != childRoot)
                    {
                        strSMDFFormatVersion = childRoot.GetChildContent(SMDFFORMATVERSION);
                        strTimestamp = childRoot.GetChildContent(TIMESTAMP);
                        strSeries = childRoot.GetChildContent(SERIES);
                        strLangRegion = childRoot.GetChildContent(LANGREGION);
                        strSMSnapshotId = childRoot.GetChildContent(SMSNAPSHOTID);
                        strEngineeringOrganization = childRoot.GetChildContent(ENGINEERINGORANIZATION);
                        versionSMDF = new VersionSMDFFileInformation()
                        {
                            SmdfFormatVersion = strSMDFFormatVersion,
                            Timestamp = strTimestamp,
                            Series = strSeries,
                            LangRegion = strLangRegion,
                            SMSnapshotId = strSMSnapshotId,
                            EngineeringOrganization = strEngineeringOrganization
                        };
                    }
                    // The shared ref flag reflects only the most recent lookup, so the order of
                    // reads below matters for the independent-release test.
                    bool isSucess = false;
                    //Parsing Release information
                    childRoot = parser.FindChild(RELEASES);

                    if (null != childRoot)
                    {
                        if (childRoot.FirstChild2())
                        {
                            do
                            {
                                // The release's Type attribute, matched case-insensitively against
                                // "independent" and kept as Releasetype.
                                string type = childRoot.GetAttrValue(TYPE);
                                strSMID = childRoot.GetChildContent(SMID, ref isSucess);
                                string strTempSMID = strSMID;

                                if (!isSucess)
                                {
                                    strSMID = Constants.NOUPDATEVALUE;
                                }

                                if (!string.IsNullOrEmpty(strSMID))
                                {
                                    strHidefromManageList = childRoot.GetChildContent(HIDEFORMMANAGELIST, ref isSucess);

                                    if (!isSucess)
                                    {
                                        strHidefromManageList = Constants.NOUPDATEVALUE;
                                    }

                                    strReleaseId = childRoot.GetChildContent(RELEASEID, ref isSucess);

                                    // Build Release ID for Independent (CD/DVD releaseId Format as"Ind_x", x is 3 digit number, increment;)
                                    if (!string.IsNullOrEmpty(type) && string.Equals(type.ToLowerInvariant(), "independent") && string.IsNullOrEmpty(strReleaseId) && !isSucess)
                                    {
                                        // Same registry counter as format 2, behind the same lock,
                                        // so both parsers draw ids from one sequence.
                                        lock (_syncObj)
                                        {
                                            try
                                            {
                                                strReleaseId = VCCommonFunc.GetRegistryValue(Constants.INDEPENDENT_NUMBER_IN_REGISTRY);

                                                if (string.IsNullOrEmpty(strReleaseId) && _commonFunc != null)
                                                {
                                                    _commonFunc.SetRegistryValue(Constants.INDEPENDENT_NUMBER_IN_REGISTRY, Constants.INDEPENDENT_INITIAL_VALUE);
                                                    strReleaseId = Constants.INDEPENDENT_INITIAL_VALUE;
                                                }

                                                // just modify increase scan cnt in registry if the release items not exist in Table RELEASE_ITEM
                                                if (!softwareFactory.IsExistSoftwareItem(strTempSMID, true))
                                                {
                                                    // Splits the stored "prefix_number" and increments
                                                    // the number only when there are exactly two parts.
                                                    // Any exception inside the try is swallowed, and
                                                    // strReleaseId keeps what it held at that point.
                                                    string[] releaseArray = strReleaseId.Split('_');
                                                    if (2 == releaseArray.Length)
                                                    {
                                                        // For example, a stored "X_41" gives 41, and the
                                                        // next id is "X_42", which is also written back to
                                                        // the registry.
                                                        numForReleaseId = Convert.ToInt32(releaseArray[1]);
                                                        strReleaseId = releaseArray[0] + '_' + (++numForReleaseId).ToString();

                                                        if (_commonFunc != null)
                                                        {
                                                            _commonFunc.SetRegistryValue(Constants.INDEPENDENT_NUMBER_IN_REGISTRY, strReleaseId);
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                    else if (!isSucess)
                                    {
                                        strReleaseId = Constants.NOUPDATEVALUE;
                                    }

                                    strVendor = childRoot.GetChildContent(VENDOR, ref isSucess);

                                    if (!isSucess)
                                    {
                                        strVendor = Constants.NOUPDATEVALUE;
                                    }

                                    strInstalledSize = childRoot.GetChildContent(INSTALLEDSIZE, ref isSucess);

                                    if (!isSucess)
                                    {
                                        strInstalledSize = Constants.NOUPDATEVALUE;
                                    }

                                    // Format 1 has no typed variants: the first VerificationPath
                                    // element's text is taken as it stands.
                                    strVerificationPath = childRoot.GetChildContent(VERIFICATIONPATH, ref isSucess);

                                    if (!isSucess)
                                    {
                                        strVerificationPath = Constants.NOUPDATEVALUE;
                                    }

                                    strUninstallable = childRoot.GetChildContent(UNINSTALLABLE, ref isSucess);

                                    if (!isSucess)
                                    {
                                        strUninstallable = Constants.NOUPDATEVALUE;
                                    }

                                    // The uninstall command and application path are stored as raw
                                    // element text. WorkingDir and Args attributes are not
                                    // combined in this format.
                                    strUninstallCommand = childRoot.GetChildContent(UNISTALLCOMMAND, ref isSucess);

                                    if (!isSucess)
                                    {
                                        strUninstallCommand = Constants.NOUPDATEVALUE;
                                    }

                                    strPathToApplication = childRoot.GetChildContent(PATHTOAPPLICATION, ref isSucess);

                                    if (!isSucess)
                                    {
                                        strPathToApplication = Constants.NOUPDATEVALUE;
                                    }

                                    strUnistallRebootShutdown = childRoot.GetChildContent(UNISTALLREBOOTSHUTDOWN, ref isSucess);

                                    if (!isSucess)
                                    {
                                        strUnistallRebootShutdown = Constants.NOUPDATEVALUE;
                                    }

                                    // get Localized Data
                                    XMLWrapper localizedDatas = childRoot.GetChildWithTag(LOCALLIZEDDATA);

                                    if (null != localizedDatas)
                                    {
                                        // Same walk over LocalizedData children as in format 2.
                                        // Each entry is tagged with the current release's SMID and
                                        // ReleaseId.
                                        XMLWrapper localizedData = localizedDatas.FirstChild();

                                        while (null != localizedData)
                                        {

                                            SoftwareNameSummary softwareLocal = new SoftwareNameSummary();
                                            softwareLocal.SMID = strSMID;
                                            softwareLocal.ReleaseId = strReleaseId;
                                            //Get Language Code
                                            softwareLocal.Language = localizedData.GetAttrValue(CODE);

                                            // Get name for String element
                                            softwareLocal.Name = localizedData.GetChildContent(NAME, ref isSucess);

                                            if (!isSucess)
                                            {
                                                softwareLocal.Name = Constants.NOUPDATEVALUE;
                                            }

                                            // Get Summary for String element
                                            softwareLocal.Summary = localizedData.GetChildContent(SUMMARY, ref isSucess);
                                            if (!isSucess)
                                            {
                                                softwareLocal.Summary = Constants.NOUPDATEVALUE;
                                            }
                                            softwareNameSummaryList.Add(softwareLocal);

                                            if (!localizedData.NextSibling2())
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    // Format-1 records leave Version, GUIDx86 and GUIDx64 empty.
                                    SoftwareInformationSMDF softwareInfo = new SoftwareInformationSMDF()
                                    {
                                        SMID = strSMID,
                                        Releasetype = type,
                                        ReleaseId = strReleaseId,
                                        Vendor = strVendor,
                                        InstalledSize = strInstalledSize,
                                        Uninstallable = strUninstallable,
                                        UnistallCommand = strUninstallCommand,
                                        UninstallRebootShutdown = strUnistallRebootShutdown,
                                        HideFromManageList = strHidefromManageList,
                                        PathToApplication = strPathToApplication,
                                        VerificaionPath = strVerificationPath
                                    };
                                    softwareInformationSMDFList.Add(softwareInfo);
                                }
                            } while (childRoot.NextSibling2());
                        }
                    }
                }
            }
            // Empty arrays, not null, come back when nothing could be parsed.
            softwareLocalArray = softwareNameSummaryList.ToArray();
            return softwareInformationSMDFList.ToArray();
        }

        #endregion

        /// <summary>
        /// Builds one command line from a working directory, an argument string and the element
        /// text. Quotes in WorkDIR are stripped so the combined path can be wrapped in exactly one
        /// pair. Path.Combine returns Contents unchanged when Contents is already rooted.
        /// </summary>
        private string GetUninstallPath(string WorkDIR, string Args, string Contents)
        {
            // Stays empty when WorkDIR is non-empty but both Args and Contents are empty.
            string stringResult = string.Empty;
            // Quotes are removed because the path is re-quoted below. For example, "\"C:\P\""
            // becomes C:\P.
            WorkDIR = WorkDIR.Replace("\"", "");
            if(!string.IsNullOrEmpty(Args))
            {
                Args = " " + Args;
                stringResult = "\"" + Path.Combine(WorkDIR, Contents) + "\"" + Args;
            }
            else if(string.IsNullOrEmpty(WorkDIR))
            {
                // With no arguments and no directory, the text is returned unquoted, which also
                // returns an empty Contents as empty.
                stringResult = Contents;
            }
            else if(!string.IsNullOrEmpty(Contents))
            {
                stringResult = "\"" + Path.Combine(WorkDIR, Contents) + "\"" + Args;
            }
            return stringResult;
        }
    }

    /// <summary>
    /// Store Information from parsing XML File
    /// </summary>
    public class SoftwareInformationSMDF
    {
        #region Class Info
        /// <summary>
        /// Plain data holder for one release, filled by ParseSMDF. Every string starts empty, and
        /// the category array starts null and is not set by the parser.
        /// </summary>
        private VAIOCare.Utilities.VCUtilities.SoftwareCategory[] _softwareCategoryInfo;
        #endregion

        #region Relase Information
        private string _releasetype = string.Empty;
        private string _smid = string.Empty;
        private string _releaseId = string.Empty;
        
        /// <summary>
        /// May hold Constants.NOUPDATEVALUE when the release had no SMID element.
        /// </summary>
        public string SMID
        {
            get { return _smid; }
            set { _smid = value; }
        }
        

        public string ReleaseId
        {
            get { return _releaseId; }
            set { _releaseId = value; }
        }

        private string _verificaionPath = string.Empty;

        /// <summary>
        /// In format 2, it can hold two paths joined as "x64;x86".
        /// </summary>
        public string VerificaionPath
        {
            get { return _verificaionPath; }
            set { _verificaionPath = value; }
        }

        /// <summary>
        /// Raw Type attribute of the release element, kept with its original casing.
        /// </summary>
        public string Releasetype
        {
            get { return _releasetype; }
            set { _releasetype = value; }
        }
        #endregion

        #region Localization Data
        // English information is default.
        private string _name = string.Empty;
        private string _summary = string.Empty;

        /// <summary>
        /// Not assigned by ParseSMDF. Localized names go to the separate SoftwareNameSummary array
        /// instead.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Summary
        {
            get { return _summary; }
            set { _summary = value; }
        }
        #endregion

        #region Platform Information
        private string _vendor = string.Empty;
        private string _installedSize = string.Empty;

        public string Vendor
        {
            get { return _vendor; }
            set { _vendor = value; }
        }

        public string InstalledSize
        {
            get { return _installedSize; }
            set { _installedSize = value; }
        }
        #endregion

        #region Install Information

        private string _hideFromManageList = string.Empty;
        private string _pathToApplication = string.Empty;
        private string _uninstallable = string.Empty;
        private string _unistallCommand = string.Empty;
        private string _uninstallRebootShutdown = string.Empty;

        /// <summary>
        /// All install fields are raw strings from the XML or the no-update marker, with no
        /// conversion to bool or number.
        /// </summary>
        public string HideFromManageList
        {
            get { return _hideFromManageList; }
            set { _hideFromManageList = value; }
        }

        /// <summary>
        /// Either a single command line or "x64;x86" joined with ';'. Each part is built by
        /// GetUninstallPath in format 2.
        /// </summary>
        public string PathToApplication
        {
            get { return _pathToApplication; }
            set { _pathToApplication = value; }
        }

        public string Uninstallable
        {
            get { return _uninstallable; }
            set { _uninstallable = value; }
        }

        /// <summary>
        /// Holds the uninstall command line. In format 2 it is built like PathToApplication, and in
        /// format 1 it is the raw element text.
        /// </summary>
        public string UnistallCommand
        {
            get { return _unistallCommand; }
            set { _unistallCommand = value; }
        }

        public string UninstallRebootShutdown
        {
            get { return _uninstallRebootShutdown; }
            set { _uninstallRebootShutdown = value; }
        }
        #endregion

        #region Property
        /// <summary>
        /// Starts null and is only set by callers of the parser.
        /// </summary>
        public VAIOCare.Utilities.VCUtilities.SoftwareCategory[] SoftwareCategoryInfo
        {
            get { return _softwareCategoryInfo; }
            set { _softwareCategoryInfo = value; }
        }

        // Version Support 
        private string _version = string.Empty;

        /// <summary>
        /// Set only by ParseSMDFXMLVersion2, so format-1 records keep the empty default.
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }
        #endregion

        #region GUID
        private string _guidx86 = string.Empty;
        /// <summary>
        /// Either the typed x86 GUID, the untyped GUID or the marker.
        /// </summary>
        public string GUIDx86
        {
            get { return _guidx86; }
            set { _guidx86 = value; }
        }

        private string _guidx64 = string.Empty;
        /// <summary>
        /// Falls back to the GUIDx86 value when no x64 GUID could be found.
        /// </summary>
        public string GUIDx64
        {
            get { return _guidx64; }
            set { _guidx64 = value; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SoftwareInformationSMDF()
        {
            // Repeats the field initializers, so every string is empty and the category array is
            // null on a new instance.
            _releasetype = string.Empty;
            _softwareCategoryInfo = null;
            _smid = string.Empty;
            _releaseId = string.Empty;
            _name = string.Empty;
            _summary = string.Empty;
            _vendor = string.Empty;
            _installedSize = string.Empty;
            _hideFromManageList = string.Empty;
            _pathToApplication = string.Empty;
            _uninstallable = string.Empty;
            _unistallCommand = string.Empty;
            _uninstallRebootShutdown = string.Empty;
            _verificaionPath = string.Empty;
            _version = string.Empty;
            _guidx86 = string.Empty;
            _guidx64 = string.Empty;
        }        
        #endregion

    }
}
