/*
 * Tests the SMDF and category XML parsers and the path, version and uninstall helpers. Each test
 * runs in its own TestHost, so files go under a fresh temporary folder and registry keys are
 * removed afterwards. Parse wraps release markup in a full SMDF document and returns the parsed
 * releases plus flattened localized names. Fields puts thirteen release fields in a fixed order,
 * so a whole record is checked with one array.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ManageMySoftwareAPI;
using VAIOCare.Utilities.VCUtilities;
using Xunit;

namespace ManageMySoftwareBL.Tests;

public class RuleTests
{
    /// <summary>
    /// The value the parser stores for a field, name or summary whose element is absent.
    /// </summary>
    private const string No = "noupdatevalue";

    /// <summary>
    /// Writes an SMDF document with a fixed Timestamp and Series around the release markup, parses
    /// it, and flattens each localized name into SMID|ReleaseId|Language|Name|Summary.
    /// </summary>
    private static SoftwareInformationSMDF[] Parse(TestHost host, string version, string releases, out string[] names, out VersionSMDFFileInformation header)
    {
        string path = host.Write(Guid.NewGuid() + ".xml", "<SMDF><Header><SMDFFormatVersion>" + version
            + "</SMDFFormatVersion><Timestamp>2026-01-10</Timestamp><Series>S1</Series></Header><Releases>" + releases + "</Releases></SMDF>");
        SoftwareNameSummary[] summaries = null;
        // Both ref arguments start null, so a header still null afterwards shows the parser
        // rejected the document.
        header = null;
        var result = new ParseSMDF().ParseSMDFXML(path, ref header, ref summaries);
        // Null summaries become an empty array so tests can use Assert.Empty.
        names = (summaries ?? new SoftwareNameSummary[0]).Select(n => string.Join("|", n.SMID, n.ReleaseId, n.Language, n.Name, n.Summary)).ToArray();
        return result;
    }

    /// <summary>
    /// Thirteen fields in a fixed order; the tests compare whole releases against arrays in this
    /// order.
    /// </summary>
    private static string[] Fields(SoftwareInformationSMDF s) => new[] { s.SMID, s.ReleaseId, s.HideFromManageList, s.Vendor, s.InstalledSize, s.VerificaionPath, s.Uninstallable,
        s.UninstallRebootShutdown, s.Version, s.PathToApplication, s.UnistallCommand, s.GUIDx86, s.GUIDx64 };

    [Fact]
    public void Version2JoinsX64AndX86AndBuildsPathsFromWorkingDirAndArgs()
    {
        using var host = new TestHost();
        var r = Parse(host, "2.1.0",
            "<Release Type='U'><SMID>SM-A</SMID><HidefromManageList>false</HidefromManageList><ReleaseId>R1</ReleaseId><Vendor>Acme</Vendor>"
            + "<InstalledSize>12</InstalledSize><VerificationPath Type='x86'>%ProgramFiles(x86)%/A/v.txt</VerificationPath>"
            + "<VerificationPath Type='x64'>%ProgramFiles%/A/v.txt</VerificationPath><Uninstallable>true</Uninstallable>"
            + "<UninstallRebootShutdown>Reboot</UninstallRebootShutdown><Version>1.2</Version>"
            + "<PathToApplication Type='x86' WorkingDir='%ProgramFiles(x86)%/A'>a32.exe</PathToApplication>"
            + "<PathToApplication Type='x64' WorkingDir='\"%ProgramFiles%/A\"' Args='-run'>a64.exe</PathToApplication>"
            + "<UninstallCommand Type='x86'>u32.exe</UninstallCommand><UninstallCommand Type='x64' WorkingDir='/opt/a' Args='/quiet'>u64.exe</UninstallCommand>"
            + "<GUID Type='x86'>G86</GUID><GUID Type='x64'>G64</GUID><LocalizedData><String Code='en_US'><Name>Acme</Name><Summary>Does A.</Summary></String>"
            + "<String Code='ja_JP'><Name>Acme JP</Name></String></LocalizedData></Release>"
            + "<Release Type='U'><SMID>SM-B</SMID><ReleaseId>R2</ReleaseId><InstalledSize>3</InstalledSize><VerificationPath>%ProgramFiles%/B/v.txt</VerificationPath>"
            + "<PathToApplication WorkingDir='%ProgramFiles%/B' Args='/s'>b.exe</PathToApplication><UninstallCommand>MsiExec.exe /X{B}</UninstallCommand><GUID>GB</GUID></Release>"
            + "<Release Type='U'><SMID>SM-C</SMID><ReleaseId>R3</ReleaseId><VerificationPath Type='x86'>c86.txt</VerificationPath>"
            + "<PathToApplication Type='x64'>c64.exe</PathToApplication><UninstallCommand Type='x86' WorkingDir='/opt/c'>u.exe</UninstallCommand><GUID Type='x64'>GC</GUID></Release>",
            out var names, out var header);

        Assert.Equal(new[] { "2.1.0", "2026-01-10", "S1" }, new[] { header.SmdfFormatVersion, header.Timestamp, header.Series });
        Assert.Equal(3, r.Length);
        // Typed x64 and x86 values are joined as x64;x86. A WorkingDir loses its quotes and is
        // joined to the file with a slash. The result is quoted, with Args after a space:
        // '"%ProgramFiles%/A"' plus a64.exe and -run gives "%ProgramFiles%/A/a64.exe" -run.
        // Without a WorkingDir, u32.exe stays bare.
        Assert.Equal(new[] { "SM-A", "R1", "false", "Acme", "12", "%ProgramFiles%/A/v.txt;%ProgramFiles(x86)%/A/v.txt", "true", "Reboot", "1.2",
            "\"%ProgramFiles%/A/a64.exe\" -run;\"%ProgramFiles(x86)%/A/a32.exe\"", "\"/opt/a/u64.exe\" /quiet;u32.exe", "G86", "G64" }, Fields(r[0]));
        Assert.Equal("U", r[0].Releasetype);
        // Untyped elements give single values, and one untyped GUID fills both GUIDx86 and
        // GUIDx64.
        Assert.Equal(new[] { "%ProgramFiles%/B/v.txt", "\"%ProgramFiles%/B/b.exe\" /s", "MsiExec.exe /X{B}", "GB", "GB" },
            new[] { r[1].VerificaionPath, r[1].PathToApplication, r[1].UnistallCommand, r[1].GUIDx86, r[1].GUIDx64 });
        // With only one typed variant nothing is joined, and a WorkingDir without Args still
        // yields a quoted path.
        Assert.Equal(new[] { "c86.txt", "c64.exe", "\"/opt/c/u.exe\"", "GC" }, new[] { r[2].VerificaionPath, r[2].PathToApplication, r[2].UnistallCommand, r[2].GUIDx64 });
        // Only release A has LocalizedData; the ja_JP string lacks Summary, so its summary is No.
        Assert.Equal(new[] { "SM-A|R1|en_US|Acme|Does A.", "SM-A|R1|ja_JP|Acme JP|" + No }, names);
    }

    [Fact]
    public void MissingFieldsGiveNoUpdateValueAndAnEmptySmidDropsTheRelease()
    {
        using var host = new TestHost();
        // The first release has an empty SMID element; the second has no elements at all.
        var r = Parse(host, "2.1.0", "<Release Type='U'><SMID></SMID><Vendor>X</Vendor></Release><Release Type='U'></Release>", out var names, out var header);
        // The survivor has Vendor No, so it is the element-less release: a missing SMID is kept as
        // No, while an empty one drops the release.
        Assert.Equal(Enumerable.Repeat(No, 13), Fields(Assert.Single(r)));
        Assert.Empty(names);
    }

    [Fact]
    public void IndependentReleaseWithoutIdTakesTheNextRegistryCounterOnlyForNewSoftware()
    {
        using var host = new TestHost();
        // Seeds the database with SM-KNOWN before parsing; its release is not asserted, but it
        // takes no counter number.
        new SoftwareInformationFactory().InsertTable(new[] { new SoftwareInformation { SMID = "SM-KNOWN", ReleaseID = "Ind_050" } });
        var r = Parse(host, "2.1.0",
            "<Release Type='Independent'><SMID>SM-I1</SMID><LocalizedData><String Code='en_US'><Name>I</Name><Summary>S</Summary></String></LocalizedData></Release>"
            + "<Release Type='Independent'><SMID>SM-KNOWN</SMID></Release><Release Type='independent'><SMID>SM-I2</SMID></Release>"
            + "<Release Type='Independent'><SMID>SM-I3</SMID><ReleaseId>Ind_7</ReleaseId></Release>", out var names, out var header);
        // SM-I1 and SM-I2 get consecutive values, so SM-KNOWN between them used none. The
        // lower-case Type still counts as independent, and an explicit ReleaseId such as Ind_7 is
        // kept.
        Assert.Equal(new[] { "Ind_101", "Ind_102", "Ind_7" }, new[] { r[0].ReleaseId, r[2].ReleaseId, r[3].ReleaseId });
        Assert.Equal(new[] { "SM-I1|Ind_101|en_US|I|S" }, names);
        // The counter persists in the StrForIndependent registry value as the last id handed out;
        // Ind_7 did not advance it.
        Assert.Equal("Ind_102", VCCommonFunc.GetRegistryValue("StrForIndependent"));
    }

    [Fact]
    public void FormatVersionOneTakesRawContentsAndAnUnknownVersionGivesNothing()
    {
        using var host = new TestHost();
        const string release = "<Release Type='U'><SMID>SM-1</SMID><ReleaseId>R1</ReleaseId><VerificationPath>v.txt</VerificationPath>"
            + "<PathToApplication WorkingDir='/opt/a' Args='/s'>a.exe</PathToApplication><UninstallCommand WorkingDir='/opt/a'>u.exe</UninstallCommand>"
            + "<Version>1.0</Version><GUID>G</GUID><LocalizedData><String Code='en_US'><Name>One</Name></String></LocalizedData></Release>";
        var r = Parse(host, "1.0.0", release, out var names, out var header);
        // Format 1.0.0 takes element text only, ignoring WorkingDir and Args. Version and both
        // GUIDs come back as empty strings, not No, although Version and GUID elements are
        // present.
        Assert.Equal(new[] { "SM-1", "R1", No, No, No, "v.txt", No, No, "", "a.exe", "u.exe", "", "" }, Fields(Assert.Single(r)));
        Assert.Equal("1.0.0", header.SmdfFormatVersion);
        Assert.Equal(new[] { "SM-1|R1|en_US|One|" + No }, names);

        // An unrecognised format version yields no releases and leaves the header null.
        Assert.Empty(Parse(host, "3", release, out names, out header));
        Assert.Null(header);
    }

    [Fact]
    public void ParseCategoryListsCategoriesOfEachSmid()
    {
        using var host = new TestHost();
        string path = host.Write("cat.xml", "<SMDF><SMIDToCategoryMapping>"
            + "<SMIDToCategory><SMID>SM-A</SMID><CategoryList><Category><CategoryId>Paint</CategoryId><MainCategoryId>Media</MainCategoryId></Category>"
            + "<Category><CategoryId>Photo</CategoryId><MainCategoryId>Media</MainCategoryId></Category></CategoryList></SMIDToCategory>"
            + "<SMIDToCategory><SMID>SM-X</SMID></SMIDToCategory>"
            + "<SMIDToCategory><SMID>SM-B</SMID><CategoryList><Category><CategoryId>Office</CategoryId></Category></CategoryList></SMIDToCategory>"
            + "</SMIDToCategoryMapping></SMDF>");
        // An SMID without CategoryList adds nothing, each Category gives one entry, and a missing
        // MainCategoryId ends up empty or null.
        Assert.Equal(new[] { "SM-A/Paint/Media", "SM-A/Photo/Media", "SM-B/Office/" },
            new ParseCategoryInfo().ParseCategory(path).Select(c => c.SMID + "/" + c.CategoryID + "/" + c.MainCategoryID));
        // A missing file gives an empty result rather than an exception.
        Assert.Empty(new ParseCategoryInfo().ParseCategory(Path.Combine(host.Root, "missing.xml")));
    }

    [Fact]
    public void ValidAppPathDropsQuotesAndParamsAndResolvesProgramFilesFolders()
    {
        using var host = new TestHost();
        // The assertions below expect both Program Files folders under VCSYSTEMROOT, so the test
        // first requires a 64-bit OS.
        Assert.True(Environment.Is64BitOperatingSystem);
        string pf = Path.Combine(host.Root, "sys", "Program Files"), pf86 = pf + " (x86)";
        host.Write("sys/Program Files/Acme/app.exe", "");
        var u = new Utilities();
        foreach (string p in new[] { "\"%ProgramFiles%/Acme/app.exe\" /run", "%ProgramFiles%/Acme/app.exe /run x", "%ProgramFiles%/Acme/app.exe -run",
            "\"%ProgramFiles%/Acme/app.exe\" /a;%ProgramFiles(x86)%/Acme/app.exe -b", "%ProgramFiles(x86)%/Acme/app.exe -b;\"%ProgramFiles%/Acme/app.exe\" /a" })
        {
            // Quotes and everything after the program's extension are removed and %ProgramFiles%
            // is expanded. For a semicolon list, either order gives the Program Files copy, the
            // only one written.
            Assert.Equal(pf + "/Acme/app.exe", u.GetValidAppPath(p));
        }
        Assert.Equal(pf86 + "/Acme/app32.exe", u.ReplacePathEnvironment("%ProgramFiles(x86)%/Acme/app32.exe"));
        // For a file in neither folder, both a %ProgramFiles% path and an already expanded Program
        // Files path come back under the (x86) folder.
        Assert.Equal(pf86 + "/Gone/app.exe", u.ReplacePathEnvironment("%ProgramFiles%/Gone/app.exe"));
        Assert.Equal(pf86 + "/Gone/app.exe", u.ReplacePathEnvironment(pf + "/Gone/app.exe"));
    }

    [Fact]
    public void ReadVersionTakesTextFileFirstLineTheOtherProgramFilesFolderOrRegistryValue()
    {
        using var host = new TestHost();
        string pf = Path.Combine(host.Root, "sys", "Program Files");
        host.Write("sys/Program Files/Acme/version.txt", "1.2.3\n9.9.9\n");
        host.Write("sys/Program Files (x86)/Old/version.txt", "0.9\n");
        host.SetRegistry(@"SOFTWARE\MMSRuleTest", "DisplayVersion", "5.6");
        var u = new Utilities();
        Assert.Equal("1.2.3", u.ReadVersion(pf + "/Acme/version.txt"));
        // Each path names a file missing from its own folder, so the copy in the other Program
        // Files folder is read. A file missing from both gives an empty string.
        Assert.Equal("1.2.3", u.ReadVersion(pf + " (x86)/Acme/version.txt"));
        Assert.Equal("0.9", u.ReadVersion(pf + "/Old/version.txt"));
        Assert.Equal("", u.ReadVersion(pf + "/Gone/version.txt"));
        // A path starting HKEY_LOCAL_MACHINE is read as key plus value name. The Wow6432Node form
        // also returns 5.6, though only the plain key was set.
        Assert.Equal("5.6", u.ReadVersion(@"HKEY_LOCAL_MACHINE\SOFTWARE\MMSRuleTest\DisplayVersion"));
        Assert.Equal("5.6", u.ReadVersion(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\MMSRuleTest\DisplayVersion"));
    }

    [Fact]
    public void FindVersionByRegistryReadsDisplayVersionOfTheGuidPreferringX64()
    {
        using var host = new TestHost();
        string g64 = Guid.NewGuid().ToString(), g86 = Guid.NewGuid().ToString();
        host.SetRegistry(TestHost.UninstallKey + "{" + g64 + "}", "DisplayVersion", "6.4");
        host.SetRegistry(TestHost.UninstallKey + "{" + g86 + "}", "DisplayVersion", "8.6");
        var u = new Utilities();
        // With both GUIDs set, the x64 key wins.
        Assert.Equal("6.4", u.FindVersionByRegistry(new SoftwareInformation { GUIDx86 = g86, GUIDx64 = g64 }));
        // A GUID that already carries braces is still found.
        Assert.Equal("8.6", u.FindVersionByRegistry(new SoftwareInformation { GUIDx86 = "{" + g86 + "}" }));
        // A set VerificationPath gives an empty result even though the x64 key exists.
        Assert.Equal("", u.FindVersionByRegistry(new SoftwareInformation { GUIDx64 = g64, VerificationPath = "v.txt" }));
    }

    /// <summary>
    /// Quoted programs may contain spaces. Unquoted ones split after .exe, .msi or .bat, with null
    /// when there are no arguments. A ';' list keeps its first entry without trailing \r and \n.
    /// Wmic commands stay whole. {pf} is replaced with the temporary Program Files folder.
    /// </summary>
    [Theory]
    [InlineData("\"/opt/a/un install.exe\" /quiet /norestart", "/opt/a/un install.exe", "/quiet /norestart")]
    [InlineData("\"%ProgramFiles%/Acme/setup.exe\" -uninstall", "{pf}/Acme/setup.exe", "-uninstall")]
    [InlineData("/opt/a/uninst.exe /x", "/opt/a/uninst.exe", "/x")]
    [InlineData("/opt/a/pkg.msi /uninstall", "/opt/a/pkg.msi", "/uninstall")]
    [InlineData("/opt/a/remove.bat", "/opt/a/remove.bat", null)]
    [InlineData("/opt/a/u64.exe /s\r\r\n;/opt/a/u32.exe /t", "/opt/a/u64.exe", "/s")]
    [InlineData("wmic product where name='A' call uninstall", "wmic product where name='A' call uninstall", null)]
    [InlineData("wmic product where name='A64' call uninstall;wmic x86", "wmic product where name='A64' call uninstall", null)]
    public void UninstallCommandSplitsIntoProgramAndArguments(string command, string program, string arguments)
    {
        using var host = new TestHost();
        // Written so the %ProgramFiles% row has an existing target.
        host.Write("sys/Program Files/Acme/setup.exe", "");
        object manager = host.Get<ISoftwareManager>();
        // ParseUninstallCommand is a private instance method reached by reflection. If it is
        // renamed or made static, GetMethod returns null and the Invoke call fails.
        var parse = manager.GetType().GetMethod("ParseUninstallCommand", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Equal(new[] { program.Replace("{pf}", Path.Combine(host.Root, "sys", "Program Files")), arguments },
            (string[])parse.Invoke(manager, new object[] { command }));
    }
}
