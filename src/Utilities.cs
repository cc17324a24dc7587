/*
 * Finds installed software and reads its version, and registers or removes scheduled tasks.
 * Version lookup runs from ReadVersion through GetVersion and GetVersionfromFile for file paths,
 * and falls back to ReadRegistry for registry-style paths. FindVersionByRegistry builds an
 * uninstall key from a software record's GUIDs and reads its DisplayVersion value. GetValidAppPath
 * turns a raw command line, possibly a semicolon list, into one executable path by stripping
 * quotes or switches and expanding a %-delimited variable through ReplacePathEnvironment. The task
 * methods run schtasks and write registry values through the injected IHighPrivilegeCommonFunc.
 * Most methods swallow every exception and return an empty or partial result rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel.Design;

using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;
using ManageMySoftwareAPI;
using VAIOCareToolkit.KnownPath;
using VAIOCareToolkit.App;
using VAIOCareToolkit;
using VAIOCareToolkit.HighPrivilegeCommonFunc;

using VAIOCare.Utilities;
using VAIOCare.Utilities.VCUtilities;
using VAIOCare.Utilities.VCUtilities.FileSecurity;

namespace ManageMySoftwareBL
{
    /// <summary>
    /// Define many kinds of common supporting functions for BL of Manage My Software.
    /// </summary>
    public class Utilities
    {

        #region Private Variables
        /// <summary>
        /// Name of the value read under an uninstall key to get the installed version.
        /// </summary>
        private const string DISPLAYVERSION = "DisplayVersion";
        /// <summary>
        /// These hive names are compared exactly, and case-sensitively, against the first segment
        /// of a path in ReadRegistry; HKLM is the only short form accepted.
        /// </summary>
        private const string HKLM = "HKLM";
        private const string HKEY_LOCAL_MACHINE = "HKEY_LOCAL_MACHINE";
        private const string HKEY_USERS = "HKEY_USERS";
        private const string HKEY_CURRENT_USERS = "HKEY_CURRENT_USERS";
        private const string HKEY_CLASSES_ROOT = "HKEY_CLASSES_ROOT";
        private const string HKEY_CURRENT_CONFIG = "HKEY_CURRENT_CONFIG";
        /// <summary>
        /// Null when the parameterless constructor is used; every task scheduler method checks for
        /// null and then skips its schtasks and registry calls.
        /// </summary>
        private IHighPrivilegeCommonFunc _commonFunc;
        /// <summary>
        /// Overwritten by each Create method with the XML path it is about to use; no other method
        /// reads it, so it holds no state between calls.
        /// </summary>
        private string _taskFile = string.Empty;
        /// <summary>
        /// Base of every uninstall key that GetRegistUninstallPathByGUID builds, even on 32-bit
        /// Windows; the trailing backslash lets a GUID be appended directly.
        /// </summary>
        private string REGISTRYUNINSTALLWOW6432NODE = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
        #endregion

        #region Public Functions
        /// <summary>
        /// Init
        /// </summary>
        public Utilities(IHighPrivilegeCommonFunc commonFunc)
        {
            _commonFunc = commonFunc;
        }

        /// <summary>
        /// Leaves _commonFunc null, which is enough for the version and path helpers, but the task
        /// methods then only create and delete the decrypted XML copy.
        /// </summary>
        public Utilities()
        {
        }

        /// <summary>
        /// Check current OS is 32bit or 64bit operation 
        /// </summary>
        /// <returns></returns>
        public bool IsOS64()
        {
            // Reports the bitness of the operating system, not of the process, so a 32-bit process
            // on 64-bit Windows still gets true.
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Get path data by GUID from registry
        /// </summary>
        /// <param name="strRegPath"></param>
        /// <param name="strSubKey"></param>
        /// <returns></returns>
        public string GetPathRegistDataByGUID(string strRegPath, string strSubKey)
        {
            string keyValue = string.Empty;
            try
            {
                // Only HKEY_LOCAL_MACHINE is searched, read-only; a missing key leaves the result
                // empty instead of throwing.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(strRegPath);

                if (key != null)
                {
                    object oTemp = key.GetValue(strSubKey);
                    // A value of any registry type is turned into text with ToString; a missing
                    // value leaves the empty string.
                    if (oTemp != null)
                        keyValue = oTemp.ToString();

                    key.Close();
                }
            }
            catch
            {

            }
            // Any exception, such as being denied access to the key, is swallowed and the empty
            // string returned.
            return keyValue;
        }

        /// <summary>
        /// Get registry uninstall path by GUID
        /// </summary>
        /// <param name="strGUIDx86"></param>
        /// <param name="strGUIDx64"></param>
        /// <returns></returns>
        public string GetRegistUninstallPathByGUID(string strGUIDx86, string strGUIDx64)
        {
            string strGUID = string.Empty;
            string strPath = string.Empty;
            try
            {
                bool bOS64 = IsOS64();

                if (bOS64)
                {
                    // On 64-bit Windows the x64 GUID is used, with the x86 one as the fallback; on
                    // 32-bit Windows only the x86 GUID is used, so an empty one there yields an
                    // empty path.
                    strGUID = string.IsNullOrEmpty(strGUIDx64) ? strGUIDx86 : strGUIDx64;
                }
                else
                    strGUID = strGUIDx86;

                if (!string.IsNullOrEmpty(strGUID))
                {
                    Guid outputGuid;
                    // Text that parses as a GUID is wrapped in braces unless it already has one,
                    // so a bare hyphenated GUID becomes {GUID}; anything else is appended
                    // unchanged.
                    if (Guid.TryParse(strGUID, out outputGuid))
                    {
                        strGUID = strGUID.Contains("{") || strGUID.Contains("}") ? strGUID : "{" + strGUID + "}";
                    }
                    // The result is relative to HKEY_LOCAL_MACHINE, which is where
                    // GetPathRegistDataByGUID opens it.
                    strPath = this.REGISTRYUNINSTALLWOW6432NODE + strGUID;
                }
            }
            catch
            {
                ;
            }
            // Empty when no GUID applies or on any exception.
            return strPath;
        }

        /// <summary>
        /// Find version by registry
        /// </summary>
        /// <param name="soft"></param>
        /// <returns></returns>
        public string FindVersionByRegistry(SoftwareInformation soft)
        {
            string strVersion = string.Empty;

            try
            {
                // The registry is read only when the record has no VerificationPath; otherwise the
                // empty string is returned without touching the registry.
                if (string.IsNullOrEmpty(soft.VerificationPath))
                {
                    string strRegPath = string.Empty;
                    string strRegData = string.Empty;

                    //Get path of registry
                    strRegPath = GetRegistUninstallPathByGUID(soft.GUIDx86, soft.GUIDx64);

                    //Get data in registry
                    if (!string.IsNullOrEmpty(strRegPath))
                    {
                        strRegData = GetPathRegistDataByGUID(strRegPath, DISPLAYVERSION);
                    }
                    // If software is 32 bit and installed in 32bit OS then strRegPath obtain "SOFTWARE\Wow6432Node\"
                    // -> getting the version failes becz software is 32bit but os 64bit finally.  
                    const string wow = "Wow6432Node";
                    if (string.IsNullOrEmpty(strRegData) && strRegPath.Contains(wow))
                    {
                        int index = strRegPath.IndexOf(wow);
                        // Removes the segment and the backslash after it, so
                        // SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{G}
                        // becomes SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{G}. Every
                        // built path contains the segment, so this retry runs whenever the first
                        // read is empty.
                        strRegPath = strRegPath.Remove(index, wow.Length + 1);
                        strRegData = GetPathRegistDataByGUID(strRegPath, DISPLAYVERSION);
                    }
                    if (!string.IsNullOrEmpty(strRegData))
                    {
                        strVersion = strRegData;
                    }
                }
            }
            catch
            {
                // A null soft, or any other failure, ends up here and yields the empty string.
                strVersion = string.Empty;
            }
            return strVersion;
        }
        /// <summary>
        /// Get valid application path
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public string GetValidAppPath(string strPath)
        {
            string strValidPath = string.Empty;
            try
            {
                // Null or empty input returns the empty string.
                if (!string.IsNullOrEmpty(strPath))
                {
                    if (strPath.Contains(";"))
                    {
                        // Each entry is reduced to a bare path in turn, and the branches below
                        // decide whether it becomes the fallback or ends the scan.
                        string[] split = strPath.Split(';');

                        if (split != null)
                        {
                            string strContainPath;
                            foreach (string s in split)
                            {
                                strContainPath = string.Empty;
                                // A quoted entry keeps only the quoted text; otherwise any
                                // switches after " /" or " -" are cut off.
                                if (s.Contains("\""))
                                {
                                    strContainPath = this.GetPathContainFromMarks(s);
                                }
                                else
                                {
                                    strContainPath = this.GetPathContainFromParam(s);
                                }
                                // an entry of the other architecture is kept only until the matching one is found
                                if (Environment.Is64BitOperatingSystem && strContainPath.Contains("x86"))
                                {
                                    // On 64-bit Windows only the first entry containing "x86"
                                    // (case-sensitive, anywhere in the path) is kept, as a
                                    // fallback. For C:\x86\a.exe;C:\App\a.exe the first entry
                                    // becomes the fallback and the second wins at the break below.
                                    strValidPath = string.IsNullOrEmpty(strValidPath) ? this.ReplacePathEnvironment(strContainPath) : strValidPath;
                                }
                                else if (!Environment.Is64BitOperatingSystem && !strContainPath.Contains("x86"))
                                {
                                    // On 32-bit Windows the roles swap, and the first entry
                                    // without "x86" is the fallback.
                                    strValidPath = string.IsNullOrEmpty(strValidPath) ? this.ReplacePathEnvironment(strContainPath) : strValidPath;
                                }
                                else if (Environment.Is64BitOperatingSystem && !strContainPath.Contains("x86"))
                                {
                                    // On 64-bit Windows an entry without "x86" replaces any
                                    // fallback and ends the scan.
                                    strValidPath = this.ReplacePathEnvironment(strContainPath);
                                    break;
                                }
                                else if (!Environment.Is64BitOperatingSystem && strContainPath.Contains("x86"))
                                {
                                    // On 32-bit Windows an entry containing "x86" is the one that
                                    // replaces the fallback and stops the scan.
                                    strValidPath = this.ReplacePathEnvironment(strContainPath);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A single entry gets the same quote-or-switch stripping and variable
                        // expansion, with no architecture check.
                        if (strPath.Contains("\""))
                        {
                            strPath = this.GetPathContainFromMarks(strPath);
                        }
                        else
                        {
                            strPath = this.GetPathContainFromParam(strPath);
                        }
                        strValidPath = this.ReplacePathEnvironment(strPath);
                    }
                }
            }
            catch
            {
                ;
            }
            // Empty if no entry produced a path or an exception was swallowed.
            return strValidPath;
        }

        /// <summary>
        /// Get path contain from marks
        /// </summary>
        /// <param name="PathContant"></param>
        /// <returns></returns>
        public string GetPathContainFromMarks(string PathContant)
        {
            string strPathContain = string.Empty;
            if (!string.IsNullOrEmpty(PathContant))
            {
                // Uses the first and last double quote, so text after the closing quote is
                // dropped: "C:\App\a.exe" /s gives C:\App\a.exe. Callers must pass text that
                // contains a quote, because with none both indices are -1 and Remove throws.
                int firstIndex = PathContant.IndexOf("\"");
                int lastIndex = PathContant.LastIndexOf("\"");
                if (firstIndex == lastIndex)
                {
                    // A lone quote is simply deleted, so C:\App\a.exe" becomes C:\App\a.exe.
                    strPathContain = PathContant.Remove(firstIndex, 1);
                }
                if (lastIndex > firstIndex)
                {
                    strPathContain = PathContant.Substring(firstIndex + 1, lastIndex - firstIndex - 1);
                }
            }
            return strPathContain;
        }

        /// <summary>
        /// Get path contain from param
        /// </summary>
        /// <param name="PathContant"></param>
        /// <returns></returns>
        public string GetPathContainFromParam(string PathContant)
        {
            string strPathContain = PathContant;
            if (!string.IsNullOrEmpty(strPathContain))
            {
                // Cuts at the first " /" if there is one anywhere, else at the first " -":
                // C:\App\setup.exe /silent -x gives C:\App\setup.exe. Text with neither comes back
                // unchanged, and null stays null.
                if (PathContant.Contains(@" /"))
                {
                    int firstIndex = strPathContain.IndexOf(@" /");
                    strPathContain = strPathContain.Substring(0, firstIndex);
                }
                else if (PathContant.Contains(@" -"))
                {
                    int firstIndex = strPathContain.IndexOf(@" -");
                    strPathContain = strPathContain.Substring(0, firstIndex);
                }
            }
            return strPathContain;
        }

        /// <summary>
        /// Get parameter to update
        /// </summary>
        /// <param name="PathContant"></param>
        /// <returns></returns>
        public string GetParam(string PathContant)
        {
            string strParameter = PathContant;
            if (!string.IsNullOrEmpty(strParameter))
            {
                // Counterpart of GetPathContainFromParam that returns everything after the space,
                // so setup.exe /s /v gives /s /v. With no switch the whole input comes back, and
                // null stays null.
                if (PathContant.Contains(@" /"))
                {
                    int firstIndex = PathContant.IndexOf(@" /");
                    // The length runs to the end of the string because strParameter still equals
                    // PathContant at this point.
                    strParameter = PathContant.Substring(firstIndex + 1, strParameter.Length - firstIndex - 1);
                }
                else if (PathContant.Contains(@" -"))
                {
                    int firstIndex = PathContant.IndexOf(@" -");
                    strParameter = PathContant.Substring(firstIndex + 1, strParameter.Length - firstIndex - 1);
                }
            }
            return strParameter;
        }

        /// <summary>
        /// Replace directory path from environment variables
        /// </summary>
        /// <param name="strPathApplication"></param>
        /// <returns></returns>
        public string ReplacePathEnvironment(string strPathApplication)
        {
            string strReplacedPath = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(strPathApplication))
                {
                    // Only the text between the first and last percent sign is treated as one
                    // variable; for %ProgramFiles(x86)%\App\a.exe that is ProgramFiles(x86). With
                    // a single percent sign the computed length is -1, Substring throws, and the
                    // catch leaves the result empty.
                    if (strPathApplication.Contains("%"))
                    {
                        int index_start = strPathApplication.IndexOf('%');
                        int index_last = strPathApplication.LastIndexOf('%');
                        string strEnVar = string.Empty;
                        if (index_start != -1 && index_last != -1)
                        {
                            strEnVar = strPathApplication.Substring(index_start + 1, index_last - index_start - 1);
                        }

                        string strEnVarVal = string.Empty;

                        // Resolved from the application service container, so AppCore must be
                        // initialised before this branch runs.
                        KnownPathManager kp = AppCore.ApplicationService.GetInstanceOf<KnownPathManager>();

                        // The variable's name is never looked up. A name containing "(x86)" maps
                        // to the SystemX64 known path on 64-bit Windows, and every other case maps
                        // to the System known path.
                        if (strEnVar.Contains("(x86)"))
                        {
                            if (Environment.Is64BitOperatingSystem)
                            {
                                strEnVarVal = kp.GetKnownPath(KnownPathManager.PathEnum.SystemX64);
                            }
                            else
                            {
                                strEnVarVal = kp.GetKnownPath(KnownPathManager.PathEnum.System);
                            }
                        }
                        else
                        {
                            strEnVarVal = kp.GetKnownPath(KnownPathManager.PathEnum.System);
                        }

                        strReplacedPath = strPathApplication.Replace("%" + strEnVar + "%", strEnVarVal);


                        // If the expanded file is missing and the path has Constants.PROGRAMFILES
                        // but not Constants.PROGRAMFILESX, the first is swapped for the second;
                        // the swapped path is returned without checking that it exists.
                        if (!File.Exists(strReplacedPath) && strReplacedPath.Contains(Constants.PROGRAMFILES) && !strReplacedPath.Contains(Constants.PROGRAMFILESX))
                        {
                            strReplacedPath = strReplacedPath.Replace(Constants.PROGRAMFILES, Constants.PROGRAMFILESX);
                        }

                    }
                    else
                    {
                        // Without a variable on 32-bit Windows, the first " (x86)" is removed, so
                        // C:\Program Files (x86)\App\a.exe becomes C:\Program Files\App\a.exe; on
                        // 64-bit Windows the path is kept as is.
                        string str = " (x86)";
                        if (!Environment.Is64BitOperatingSystem && strPathApplication.Contains(str))
                        {
                            int index = strPathApplication.IndexOf(str);
                            strReplacedPath = strPathApplication.Remove(index, str.Length);
                        }
                        else
                        {
                            strReplacedPath = strPathApplication;
                        }

                        // Same missing-file fallback as in the variable branch.
                        if (!File.Exists(strReplacedPath) && strReplacedPath.Contains(Constants.PROGRAMFILES) && !strReplacedPath.Contains(Constants.PROGRAMFILESX))
                        {
                            strReplacedPath = strReplacedPath.Replace(Constants.PROGRAMFILES, Constants.PROGRAMFILESX);
                        }
                    }
                }
            }
            catch
            {
                ;
            }
            // Empty for null or empty input and after any exception.
            return strReplacedPath;
        }

        /// <summary>
        /// Read version from registry or get version from path
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public string ReadVersion(string strPath)
        {
            string strVersion = string.Empty;

            try
            {
                string strPathOrig = Constants.PROGRAMFILES;
                string strPathReplace = Constants.PROGRAMFILESX;

                if (!string.IsNullOrEmpty(strPath))
                {
                    // The path is tried as given first; only an empty result triggers the
                    // fallbacks below.
                    strVersion = GetVersion(strPath);
                    if (string.IsNullOrEmpty(strVersion))
                    {
                        // The fallbacks swap Constants.PROGRAMFILES and Constants.PROGRAMFILESX in
                        // either direction and try once more. Only a path containing neither is
                        // handed to ReadRegistry, as hive\key\value.
                        if (strPath.Contains(strPathOrig) && !strPath.Contains(strPathReplace))
                        {
                            int index = strPath.IndexOf(strPathOrig);
                            if (index != -1)
                            {
                                // Replace changes every occurrence in the path, not only the one
                                // at index.
                                strPath = strPath.Replace(strPathOrig, strPathReplace);
                            }
                            strVersion = GetVersion(strPath);
                        }
                        else if (strPath.Contains(strPathReplace))
                        {
                            int index = strPath.IndexOf(strPathReplace);
                            if (index != -1)
                            {
                                strPath = strPath.Replace(strPathReplace, strPathOrig);
                            }
                            strVersion = GetVersion(strPath);
                        }
                        else
                        {
                            // ReadRegistry's bool result is ignored; only its out value is used.
                            ReadRegistry(strPath, out strVersion);
                        }
                    }
                }
            }
            catch 
            {
                ;
            }
            return strVersion;
        }

        /// <summary>
        /// Get version either from registry or from file 
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        private string GetVersion(string strPath)
        {
            string version = string.Empty;
            try
            {
                // An existing file is read directly. Otherwise a System32 segment, matched
                // case-insensitively, is rewritten to syswow64 and that path tried, so
                // C:\Windows\System32\a.dll becomes C:\Windows\syswow64\a.dll.
                if (File.Exists(strPath))
                {
                    version = GetVersionfromFile(strPath);
                }
                else
                {
                    const string system32 = "system32";
                    if (strPath.ToLowerInvariant().Contains(system32))
                    {
                        const string sysWOW64 = "syswow64";
                        // The index is found in the lowercased copy and applied to the original,
                        // which works because invariant lowercasing keeps every character in
                        // place.
                        var index = strPath.ToLowerInvariant().IndexOf(system32);
                        var sb = new StringBuilder(strPath);
                        sb.Remove(index, system32.Length);
                        sb.Insert(index, sysWOW64);
                        strPath = sb.ToString();
                    }

                    // A path without System32 is tried again unchanged, which returns empty when
                    // the file is missing.
                    version = GetVersionfromFile(strPath);
                }
            }
            catch
            {
                ;
            }
            return version;
        }

        /// <summary>
        /// Get version from fiel
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        private string GetVersionfromFile(string strPath)
        {
            string strVersion = string.Empty;

            if (File.Exists(strPath))
            {
                try
                {
                    // A path ending in lowercase ".txt" is read as text, and its first line is the
                    // version; an empty file yields null, which callers' IsNullOrEmpty checks
                    // treat as no version.
                    if (strPath.EndsWith(".txt"))
                    {
                        FileStream aFile = File.OpenRead(strPath);
                        StreamReader afileReader = new StreamReader(aFile);
                        strVersion = afileReader.ReadLine();
                        afileReader.Close();
                    }
                    else
                    {
                        // Any other file's version resource is used, taking ProductVersion and
                        // falling back to FileVersion only when ProductVersion is null or empty.
                        FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(strPath);
                        strVersion = myFileVersionInfo.ProductVersion;
                        // Fix for WUJML000011512
                        if (string.IsNullOrEmpty(strVersion))
                        {
                            strVersion = myFileVersionInfo.FileVersion;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // Empty when the file is missing or reading fails.
            return strVersion;
        }

        /// <summary>
        /// Reads the registry.
        /// </summary>
        /// <param name="strPath">The string path.</param>
        /// <param name="keyValue">The key value.</param>
        /// <returns></returns>
        public bool ReadRegistry(string strPath, out string keyValue)
        {
            bool flag = false;
            keyValue = string.Empty;
            RegistryKey rTemp = null;
            RegistryHive hiveKey = RegistryHive.LocalMachine;
            string strSubKey = string.Empty;
            string strKeyName = string.Empty;

            try
            {
                // Expects hive\subkey...\valueName with at least four segments, for example
                // HKLM\SOFTWARE\Vendor\App\Version; shorter paths read nothing.
                string[] splitReg = strPath.Split('\\');
                if (splitReg != null && splitReg.Length > 3)
                {
                    // An unrecognised first segment leaves rTemp null, so no key is opened.
                    if (splitReg[0] == HKLM || splitReg[0] == HKEY_LOCAL_MACHINE)
                    {
                        rTemp = Registry.LocalMachine;
                        hiveKey = RegistryHive.LocalMachine;
                    }
                    else if (splitReg[0] == HKEY_USERS)
                    {
                        rTemp = Registry.Users;
                        hiveKey = RegistryHive.Users;
                    }
                    else if (splitReg[0] == HKEY_CURRENT_CONFIG)
                    {
                        rTemp = Registry.CurrentConfig;
                        hiveKey = RegistryHive.CurrentConfig;
                    }
                    else if (splitReg[0] == HKEY_CURRENT_USERS)
                    {
                        rTemp = Registry.CurrentUser;
                        hiveKey = RegistryHive.CurrentUser;
                    }
                    else if (splitReg[0] == HKEY_CLASSES_ROOT)
                    {
                        rTemp = Registry.ClassesRoot;
                        hiveKey = RegistryHive.ClassesRoot;
                    }
                    int length = splitReg.Length;
                    StringBuilder sb = new StringBuilder(strPath);
                    // Drops the hive name and its backslash from the front.
                    sb.Remove(0, splitReg[0].Length + 1);
                    // The last segment names the value and is cut from the end, which leaves the
                    // subkey with a trailing backslash: the example gives value Version and subkey
                    // SOFTWARE\Vendor\App\. A path ending in a backslash has an empty last
                    // segment, so the segment before it becomes the value name and is removed
                    // together with its backslash, giving the same split.
                    if (!string.IsNullOrEmpty(splitReg[length - 1]))
                    {
                        strKeyName = splitReg[length - 1];
                        int lastIndex = sb.ToString().LastIndexOf(strKeyName);
                        sb.Remove(lastIndex, strKeyName.Length);
                    }
                    else
                    {
                        strKeyName = splitReg[length - 2];
                        int lastIndex = sb.ToString().LastIndexOf(strKeyName);
                        sb.Remove(lastIndex, strKeyName.Length + 1);
                    }
                    strSubKey = sb.ToString();
                }

                if (rTemp != null && !string.IsNullOrEmpty(strSubKey) && !string.IsNullOrEmpty(strKeyName))
                {
                    // Opens read-only in the process's default registry view first.
                    RegistryKey clonedKey = rTemp.OpenSubKey(strSubKey);
                    if (clonedKey != null)
                    {
                        // The as string cast yields null for non-string data such as DWORD values,
                        // so only string values come back.
                        keyValue = clonedKey.GetValue(strKeyName) as string;
                        clonedKey.Close();
                    }
                    else
                    {
                        // If the default view lacks the key, the 32-bit view of the same hive is
                        // tried, which on 64-bit Windows is where keys of 32-bit software are
                        // redirected.
                        RegistryKey bkey = RegistryKey.OpenBaseKey(hiveKey, RegistryView.Registry32);
                        clonedKey = bkey.OpenSubKey(strSubKey);
                        if (clonedKey != null)
                        {
                            keyValue = clonedKey.GetValue(strKeyName) as string;
                            clonedKey.Close();
                        }
                        bkey.Close();
                    }
                }
                // If software is 32 bit and installed in 32bit OS then strPath obtain "SOFTWARE\Wow6432Node\"
                // -> getting the version failes because software is 32bit but os 64bit finally.  
                const string wow6432Node = "wow6432node";
                if (string.IsNullOrEmpty(keyValue) && strSubKey.ToLowerInvariant().Contains(wow6432Node))
                {
                    int index = strSubKey.ToLowerInvariant().IndexOf(wow6432Node);
                    if (index != -1)
                    {
                        // Only the segment name is removed and its backslashes stay; the retry
                        // uses the hive's default view.
                        strSubKey = strSubKey.Remove(index, wow6432Node.Length);
                    }

                    var nKey = rTemp.OpenSubKey(strSubKey);
                    if (nKey != null)
                    {
                        keyValue = nKey.GetValue(strKeyName) as string;
                        nKey.Close();
                    }
                }

            }
            catch
            {
                ;
            }

            return flag;
        }
        #endregion

        #region Task Scheduler Functions
        /// <summary>
        /// Continue installing SM even after reboot of the system 
        /// </summary>
        public void CreateTaskscheduler(string smid)
        {
            try
            {
                //Delete first
                string args = "/Delete /TN \"Sony Corporation\\VAIO Care\\MMSInstall\" /F";
                // Deleting the task first, with /F, lets the /Create below succeed even when a
                // task of that name already exists.
                if (_commonFunc != null)
                {
                    _commonFunc.ExecuteWinSchtasksExe(args);
                }

                // The task definition is an XML file in the application's base directory; without
                // it nothing is created and no registry value is written.
                string runtimeDirectory = AppDomain.CurrentDomain.BaseDirectory;

                string sourcePath = runtimeDirectory + "MMSInstall.xml";

                _taskFile = sourcePath;
                if (File.Exists(_taskFile))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("/Create /TN \"Sony Corporation\\VAIO Care\\MMSInstall\" /xml ");
                    int ret = -1;

                    var fileSecurityManager = new FileSecurityManager();
                    // schtasks gets the path returned by FileSecurityManager.GetDecryptFilePath,
                    // not the stored XML, and that path goes to DeleteDecryptFile once schtasks
                    // has run; an empty path skips creation.
                    string decryptedAppPath = fileSecurityManager.GetDecryptFilePath(_taskFile);
                    if (!string.IsNullOrEmpty(decryptedAppPath))
                    {
                        string args2 = sb.Append("\"").Append(decryptedAppPath).Append("\"").ToString();
                        if (_commonFunc != null)
                        {
                            ret = _commonFunc.ExecuteWinSchtasksExeWithExitCode(args2);

                            // Exit codes 0 and 1 both count as success, and only then is smid
                            // stored under Constants.MMS_CONTINUETOINSTALL, which
                            // DeleteTaskscheduler later removes.
                            if (ret == 0 || ret == 1)
                            {
                                _commonFunc.SetRegistryValue(Constants.MMS_CONTINUETOINSTALL, smid);
                            }
                        }

                        fileSecurityManager.DeleteDecryptFile(decryptedAppPath);
                    }
                }
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Registers a second task from ClearRegistry.xml in the same way as CreateTaskscheduler,
        /// without deleting an existing task first. On exit code 0 or 1 it stores the enum name of
        /// flag under Constants.NEEDRESTARTORSHOTDOWN.
        /// </summary>
        public void CreateClearRegistryTaskscheduler(RestartShutDown flag)
        {
            try
            {
                string runtimeDirectory = AppDomain.CurrentDomain.BaseDirectory;

                string sourcePath = runtimeDirectory + "ClearRegistry.xml";

                _taskFile = sourcePath;

                if (File.Exists(_taskFile))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("/Create /TN \"Sony Corporation\\VAIO Care\\ClearRegistry\" /xml ");

                    var fileSecurityManager = new FileSecurityManager();
                    string decryptedAppPath = fileSecurityManager.GetDecryptFilePath(_taskFile);
                    if (!string.IsNullOrEmpty(decryptedAppPath))
                    {
                        string args = sb.Append("\"").Append(decryptedAppPath).Append("\"").ToString();

                        if (_commonFunc != null)
                        {
                            int ret = _commonFunc.ExecuteWinSchtasksExeWithExitCode(args);
                            if (ret == 1 || ret == 0)
                            {
                                _commonFunc.SetRegistryValue(Constants.NEEDRESTARTORSHOTDOWN, flag.ToString());
                            }
                        }

                        fileSecurityManager.DeleteDecryptFile(decryptedAppPath);

                    }
                }
            }
            catch
            {
                ;
            }

        }

        /// <summary>
        /// Clears both registry values written by the two Create methods, then deletes the install
        /// task; the clear-registry task is not removed here. Without _commonFunc nothing happens.
        /// </summary>
        public void DeleteTaskscheduler()
        {
            try
            {
                string args = "/Delete /TN \"Sony Corporation\\VAIO Care\\MMSInstall\" /F";
                if (_commonFunc != null)
                {
                    _commonFunc.DeleteRegistryValue(Constants.MMS_CONTINUETOINSTALL);
                    _commonFunc.DeleteRegistryValue(Constants.NEEDRESTARTORSHOTDOWN);

                    _commonFunc.ExecuteWinSchtasksExe(args);
                }
            }
            catch
            {
                ;
            }

        }

        /// <summary>
        /// Deletes a separate database task by name, forcing with /F; without _commonFunc this does
        /// nothing.
        /// </summary>
        public void DeleteDatabaseTaskscheduler()
        {
            try
            {
                string args = "/Delete /TN \"Sony Corporation\\VAIO Care\\CreateDatabase\" /F";
                if(_commonFunc != null) {
                   _commonFunc.ExecuteWinSchtasksExe(args);
                }
            }
            catch
            {
                ;
            }
        }

        #endregion
    }
}
