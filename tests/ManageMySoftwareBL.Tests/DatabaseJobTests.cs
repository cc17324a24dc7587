/*
 * Tests the database jobs of SoftwareManager: applying SMDF files, filling rows from the uninstall
 * registry key, copying icons, building the software list, handling the update tool's message,
 * taking files from a watched folder, and checking that the database exists. Each test opens a
 * TestHost, seeds rows through the static Db factory with Seed and SeedName, and writes XML built
 * by Release, Category and Smdf. It then runs one entry point and reads the results back by
 * release id through Row, Name and CategoryOf. Log turns the status log that the jobs write into
 * "file=status" strings, so a test can check which files were applied.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ManageMySoftwareAPI;
using VAIOCare.Utilities.VCUtilities;
using VAIOCareToolkit;
using VAIOCareToolkit.App;
using VAIOCareToolkit.PubSub;
using Xunit;

namespace ManageMySoftwareBL.Tests
{
    /// <summary>Update from the SMDF folder, icons, list, update tool message, watched folder, database check.</summary>
    public class DatabaseJobTests
    {
        /// <summary>
        /// Used both as the uninstall registry subkey under TestHost.UninstallKey and as a row's
        /// GUIDx86, so the job can find a row's registry values by this id.
        /// </summary>
        private const string Guid = "{0D6E2D3A-1111-4222-8333-944445555666}";
        private static readonly SoftwareInformationFactory Db = new SoftwareInformationFactory();
        /// <summary>
        /// InstallOn is compared in this invariant MM/dd/yyyy form, for example 05/21/2015. It is
        /// taken once, when the type loads.
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Builds one Release element. A null releaseId leaves out ReleaseId, so the job must
        /// number the release itself, and a null name leaves out LocalizedData, so the row's name
        /// is not touched. The body goes in raw between them, for example
        /// "&lt;Vendor&gt;New&lt;/Vendor&gt;".
        /// </summary>
        private static string Release(string type, string smid, string releaseId, string name, string body = "") =>
            "<Release Type=\"" + type + "\"><SMID>" + smid + "</SMID>" + (releaseId == null ? "" : "<ReleaseId>" + releaseId + "</ReleaseId>") + body
            + (name == null ? "" : "<LocalizedData><String Code=\"en_US\"><Name>" + name + "</Name><Summary>-</Summary></String></LocalizedData>") + "</Release>";

        /// <summary>
        /// Maps one SMID to a category whose main category id is the same id; CategoryOf reads the
        /// CategoryID back.
        /// </summary>
        private static string Category(string smid, string id) =>
            "<Item><SMID>" + smid + "</SMID><CategoryList><Category><CategoryId>" + id + "</CategoryId><MainCategoryId>" + id + "</MainCategoryId></Category></CategoryList></Item>";

        // Timestamp (Header's 2nd child) orders the files
        private static string Smdf(TestHost host, string path, string year, string release, string category = "") =>
            host.Write(path, "<SoftwareManagementDataFile><Header><SMDFFormatVersion>2.1.0</SMDFFormatVersion><Timestamp>" + year + "-01-01T00:00:00Z</Timestamp></Header><Releases>"
                             + release + "</Releases><SMIDToCategoryMapping>" + category + "</SMIDToCategoryMapping></SoftwareManagementDataFile>");

        /// <summary>
        /// Writes the "1.0" version file only when installed but returns the %ProgramFiles% form
        /// either way. A row can therefore point at a program that is absent, and the job tells
        /// installed from not installed by that file.
        /// </summary>
        private static string Program(TestHost host, string folder, bool installed = true)
        {
            if (installed)
            {
                host.Write("sys/Program Files/" + folder + "/version.txt", "1.0");
            }
            return "%ProgramFiles%/" + folder + "/version.txt";
        }

        /// <summary>
        /// Builds an original release: OriginalReleaseID equals ReleaseID and UpdateFlag is true.
        /// The set callback may then change any field, for example marking the row as a patch.
        /// </summary>
        private static SoftwareInformation Sw(string smid, string releaseId, string verificationPath = "", Action<SoftwareInformation> set = null)
        {
            var row = new SoftwareInformation { SMID = smid, ReleaseID = releaseId, OriginalReleaseID = releaseId, VerificationPath = verificationPath, UpdateFlag = true };
            set?.Invoke(row);
            return row;
        }

        /// <summary>
        /// A failed insert stops the test here, before the job runs on a half-seeded table.
        /// </summary>
        private static void Seed(params SoftwareInformation[] rows) => Assert.True(Db.InsertTable(rows));
        /// <summary>
        /// Stores the en_US name that Name reads back with an empty third argument.
        /// </summary>
        private static void SeedName(string smid, string releaseId, string name) =>
            Db.InsertLocalization(new SoftwareNameSummary { SMID = smid, ReleaseId = releaseId, Language = "en_US", Name = name });
        /// <summary>
        /// The asserts treat a ReleaseID of "" as "no such row", so a missing release comes back as
        /// an empty object, not null.
        /// </summary>
        private static SoftwareInformation Row(string releaseId) => Db.GetsoftwareByReleaseID(releaseId);
        private static string Name(string releaseId) => Db.GetSoftwareNameSummary(releaseId, "en_US", "").Name;
        private static string CategoryOf(string smid) => Db.GetSoftwareCategory(smid).CategoryID;
        /// <summary>
        /// Projects each SMDFLogItem to "Filename=Status", for example "xsmdf-ind.xml=Success". If
        /// the log file is missing, XDocument.Load throws.
        /// </summary>
        private static string[] Log(TestHost host) => XDocument.Load(host.Data + "SMDFStatusLog.xml").Descendants("SMDFLogItem")
            .Select(e => (string)e.Element("Filename") + "=" + (string)e.Element("Status")).ToArray();

        // update from the SMDF folder
        [Fact]
        public void UpdateDataBaseAppliesSmdfFolderFilesLearnLogAndRaisesReGetSoftwareList()
        {
            // The database jobs run under the background-service host process.
            using (var host = new TestHost(VCHostProcess.BackgroundService))
            {
                // R-MOD keeps InstalledSize "10", which the modification file does not carry, so
                // the test can see that only the fields in the file are overwritten. R-SUS is
                // installed and has HasUpdate true, which the sustaining patch must clear.
                Seed(Sw("SM-MOD", "R-MOD", "", r => { r.Vendor = "Old"; r.InstalledSize = "10"; }),
                     Sw("SM-SUS", "R-SUS", Program(host, "Sus"), r => r.HasUpdate = true));
                SeedName("SM-MOD", "R-MOD", "Old name");
                SeedName("SM-SUS", "R-SUS", "Sus");
                // One file per release type (none, Independent, Ato-Nose, SustainingPatch), all
                // stamped 2015. Ties in the timestamp leave their order open, and the log is
                // sorted before comparing.
                Smdf(host, "data/SMDF/smdf-modification-1.xml", "2015", Release("", "SM-MOD", "R-MOD", "New name", "<Vendor>New</Vendor>"), Category("SM-MOD", "CatM"));
                Smdf(host, "data/SMDF/xsmdf-ind.xml", "2015", Release("Independent", "SM-IND", "R-IND", "Ind", "<Vendor>V</Vendor>"), Category("SM-IND", "CatI"));
                Smdf(host, "data/SMDF/xsmdf-ato.xml", "2015", Release("Ato-Nose", "SM-ATO", "R-ATO", "Ato"));
                Smdf(host, "data/SMDF/xsmdf-sus.xml", "2015", Release("SustainingPatch", "SM-SUS", "R-SUS-2", "Sus 2", "<Vendor>P</Vendor>"));
                // Adds learn content for SM-IND; the job's effect shows later as HasLearn on the
                // R-IND list row.
                host.Write("data/LearnInstallerLog.xml", "<LearnInstallerLog><ChangeItem SMID=\"SM-IND\" Operation=\"Add\"><Language code=\"en_US\">"
                    + "<LearnXML>l.xml</LearnXML><Content>c.txt</Content><Background>b.png</Background><Movie>m.mp4</Movie></Language></ChangeItem></LearnInstallerLog>");
                var manager = host.Get<SoftwareManager>();
                int raised = 0;
                // Counting the raises checks that a run over four files asks for the list once,
                // not once per file.
                manager.OnReGetSoftwareList += (s, e) => raised++;

                manager.UpdateDataBase();

                Assert.Equal(1, raised);
                // Vendor and name come from the file, InstalledSize "10" survives because the file
                // has none, and the category is set from the mapping.
                Assert.Equal(new[] { "New", "10", "New name", "CatM" }, new[] { Row("R-MOD").Vendor, Row("R-MOD").InstalledSize, Name("R-MOD"), CategoryOf("SM-MOD") });
                var ind = Row("R-IND");
                Assert.Equal(new object[] { "Independent", true, "V", "Ind", "CatI" }, new object[] { ind.ReleaseType, ind.UpdateFlag, ind.Vendor, Name("R-IND"), CategoryOf("SM-IND") });
                var ato = Row("R-ATO");
                // Type is derived from ReleaseType: "Ato-Nose" becomes "ato_nose".
                Assert.Equal(new object[] { "Ato-Nose", "ato_nose", true, "Ato" }, new object[] { ato.ReleaseType, ato.Type, ato.UpdateFlag, Name("R-ATO") });
                // Once the patch is applied, the original row is hidden from the list and its
                // HasUpdate is cleared.
                Assert.Equal(new[] { false, false }, new[] { Row("R-SUS").UpdateFlag, Row("R-SUS").HasUpdate });
                var patch = Row("R-SUS-2");
                // The patch row points back at R-SUS through OriginalReleaseID and gets today's
                // InstallOn, because the original's program is installed.
                Assert.Equal(new object[] { "SustainingPatch", true, "R-SUS", "P", Today, "Sus 2" },
                             new object[] { patch.ReleaseType, patch.UpdateFlag, patch.OriginalReleaseID, patch.Vendor, patch.InstallOn, Name("R-SUS-2") });
                Assert.Equal(new[] { "smdf-modification-1.xml=Success", "xsmdf-ato.xml=Success", "xsmdf-ind.xml=Success", "xsmdf-sus.xml=Success" }, Log(host).OrderBy(l => l));
                Assert.True(Db.GetSoftwareList(true).Single(r => r.ReleaseID == "R-IND").HasLearn);
                // The job leaves this fixed-name file in the data folder.
                Assert.True(File.Exists(host.Data + "fdbcee3d-932c-4eeb-b8e3-80854827113b.dat"));
            }
        }

        // update from the SMDF folder: registry uninstall data
        [Fact]
        public void UpdateToDataBaseByGuidFillsEmptyColumnsFromTheUninstallKey()
        {
            using (var host = new TestHost(VCHostProcess.BackgroundService))
            {
                host.SetRegistry(TestHost.UninstallKey + Guid, "UninstallString", "MsiExec.exe /X" + Guid);
                host.SetRegistry(TestHost.UninstallKey + Guid, "Publisher", "Reg Vendor");
                host.SetRegistry(TestHost.UninstallKey + Guid, "EstimatedSize", "2048");
                // The registry's yyyyMMdd date 20150521 must come out as 05/21/2015 in InstallOn.
                host.SetRegistry(TestHost.UninstallKey + Guid, "InstallDate", "20150521");
                // R-G is Independent with empty columns, so each one is filled. R-K already has a
                // Vendor, which must survive, and its InstallOn stays empty while its uninstall
                // command is still filled.
                Seed(Sw("SM-G", "R-G", "", r => { r.ReleaseType = "Independent"; r.GUIDx86 = Guid; }),
                     Sw("SM-K", "R-K", "", r => { r.GUIDx86 = Guid; r.Vendor = "Kept"; }));

                host.Get<SoftwareManager>().UpdateToDataBaseByGUID();

                var g = Row("R-G");
                Assert.Equal(new[] { "MsiExec.exe /X" + Guid, "Reg Vendor", "2048", "05/21/2015" }, new[] { g.UninstallAppCommand, g.Vendor, g.InstalledSize, g.InstallOn });
                var k = Row("R-K");
                Assert.Equal(new[] { "MsiExec.exe /X" + Guid, "Kept", "" }, new[] { k.UninstallAppCommand, k.Vendor, k.InstallOn });
            }
        }

        // update from the SMDF folder, branches: files refused (the log keeps only the last Failed line: each new line first drops the Failed ones)
        [Fact]
        public void UpdateDataBaseRefusesAtoNoseForAKnownSmidAndSustainingForAnItemNotInstalled()
        {
            using (var host = new TestHost(VCHostProcess.BackgroundService))
            {
                // SM-ATO already has a row, so an Ato-Nose file for the same SMID is refused.
                // SM-SUS's program file is not written, so its patch is refused as well.
                Seed(Sw("SM-ATO", "R-ATO-1", "", r => r.Vendor = "Mine"), Sw("SM-SUS", "R-SUS", Program(host, "Sus", false)));
                // The 2014 timestamp makes the Ato-Nose file go first, so the sustaining file's
                // Failed line is the one the log keeps.
                Smdf(host, "data/SMDF/xsmdf-ato.xml", "2014", Release("Ato-Nose", "SM-ATO", "R-ATO-2", "Ato", "<Vendor>Theirs</Vendor>"));
                Smdf(host, "data/SMDF/xsmdf-sus.xml", "2015", Release("SustainingPatch", "SM-SUS", "R-SUS-2", "Sus 2"));

                host.Get<SoftwareManager>().UpdateDataBase();

                Assert.Equal(new[] { "", "Mine", "" }, new[] { Row("R-ATO-2").ReleaseID, Row("R-ATO-1").Vendor, Row("R-SUS-2").ReleaseID });
                // The refused patch leaves the original shown.
                Assert.True(Row("R-SUS").UpdateFlag);
                Assert.DoesNotContain(Log(host), l => l.EndsWith("=Success"));
                Assert.Contains("xsmdf-sus.xml=Failed", Log(host));
            }
        }

        // update from the SMDF folder, branches: a later sustaining patch replaces the earlier one
        [Fact]
        public void UpdateDataBaseReplacesAnEarlierSustainingPatchAndMovesItsName()
        {
            using (var host = new TestHost(VCHostProcess.BackgroundService))
            {
                string program = Program(host, "Sus");
                // R-SUS is already hidden by an earlier patch R-SUS-1, whose Vendor P1 the next
                // patch must inherit.
                Seed(Sw("SM-SUS", "R-SUS", program, r => r.UpdateFlag = false),
                     Sw("SM-SUS", "R-SUS-1", program, r => { r.OriginalReleaseID = "R-SUS"; r.ReleaseType = "SustainingPatch"; r.Vendor = "P1"; }));
                SeedName("SM-SUS", "R-SUS", "Sus");
                SeedName("SM-SUS", "R-SUS-1", "Sus 1");
                // The new patch carries only InstalledSize, so a Vendor of P1 on R-SUS-2 can only
                // come from R-SUS-1.
                Smdf(host, "data/SMDF/xsmdf-sus2.xml", "2015", Release("SustainingPatch", "SM-SUS", "R-SUS-2", "Sus 2", "<InstalledSize>7</InstalledSize>"));

                host.Get<SoftwareManager>().UpdateDataBase();

                // The earlier patch row is deleted.
                Assert.Equal("", Row("R-SUS-1").ReleaseID);
                var patch = Row("R-SUS-2");
                Assert.Equal(new object[] { "SustainingPatch", true, "R-SUS", "P1", "7" }, new object[] { patch.ReleaseType, patch.UpdateFlag, patch.OriginalReleaseID, patch.Vendor, patch.InstalledSize });
                Assert.False(Row("R-SUS").UpdateFlag);
                // The earlier patch's name goes with it, while the original keeps its own.
                Assert.Equal(new[] { "Sus 2", "", "Sus" }, new[] { Name("R-SUS-2"), Name("R-SUS-1"), Name("R-SUS") });
            }
        }

        // update from the SMDF folder, branches: order by Timestamp, files done once, independent release ids
        [Fact]
        public void UpdateDataBaseAppliesFilesOldestFirstOnceAndNumbersIndependentReleases()
        {
            using (var host = new TestHost(VCHostProcess.BackgroundService))
            {
                Seed(Sw("SM-MOD", "R-MOD"));
                // File a is newer but sorts first by name. If the files were taken by name, b's
                // "Older" would be applied last, so "Newer" proves they are applied by timestamp.
                Smdf(host, "data/SMDF/smdf-modification-a.xml", "2015", Release("", "SM-MOD", "R-MOD", null, "<Vendor>Newer</Vendor>"));
                Smdf(host, "data/SMDF/smdf-modification-b.xml", "2014", Release("", "SM-MOD", "R-MOD", null, "<Vendor>Older</Vendor>"));
                // Both Independent files lack a ReleaseId for the same SMID. A single row must
                // result, numbered by the job and holding vendor B from the newer file.
                Smdf(host, "data/SMDF/xsmdf-ind-a.xml", "2015", Release("Independent", "SM-IND", null, "Ind", "<Vendor>B</Vendor>"));
                Smdf(host, "data/SMDF/xsmdf-ind-b.xml", "2014", Release("Independent", "SM-IND", null, "Ind", "<Vendor>A</Vendor>"));
                var manager = host.Get<SoftwareManager>();

                manager.UpdateDataBase();

                Assert.Equal("Newer", Row("R-MOD").Vendor);
                // Ind_101 alone; other test processes may clear SOFTWARE\VCUtilities meanwhile
                var ind = Db.GetSoftwareList(true).Single(r => r.SMID == "SM-IND");
                Assert.Matches("^Ind_1[0-9][0-9]$", ind.ReleaseID);
                Assert.Equal(new[] { "B", "Ind" }, new[] { ind.Vendor, Name(ind.ReleaseID) });

                // The row is changed by hand and the job run again. The files are already done, so
                // they are not re-applied and "Changed" stays.
                var changed = Row("R-MOD");
                changed.Vendor = "Changed";
                Db.UpdateTable(changed);
                manager.UpdateDataBase();
                Assert.Equal("Changed", Row("R-MOD").Vendor);
            }
        }

        // icons
        [Fact]
        public void CheckIconParameterCopiesTheIconBesideTheProgramOrStoresTheDefault()
        {
            using (var host = new TestHost(VCHostProcess.BackgroundService))
            {
                // The icon sits beside the executable under the resolved %ProgramFiles%.
                host.Write("sys/Program Files/App/app.exe", "MZ");
                host.Write("sys/Program Files/App/app.ico", "icon");
                // The quotes and the /start argument must be stripped to find app.exe, whose
                // app.ico is then copied into the data Icon folder. R-GONE's executable does not
                // exist, so it gets the default icon path instead.
                Seed(Sw("SM-APP", "R-APP", "", r => r.PathToApplication = "\"%ProgramFiles%/App/app.exe\" /start"),
                     Sw("SM-GONE", "R-GONE", "", r => r.PathToApplication = "%ProgramFiles%/Gone/gone.exe"));

                // Publishing the -vccheckicon command line starts the icon job, and the asserts
                // run right after, so the job completes within this call.
                Host.PublishCommandLine(new[] { "-vccheckicon" });

                Assert.Equal(host.Data + "Icon/app.ico", Row("R-APP").Icon);
                Assert.Equal("icon", File.ReadAllText(host.Data + "Icon/app.ico"));
                Assert.Equal(host.Data + "Icon/Default_ico.png", Row("R-GONE").Icon);
            }
        }

        // list
        [Fact]
        public void GetSoftwareListGivesInstalledStateGroupsAndShowFlags()
        {
            using (var host = new TestHost())
            {
                // The Cat version file holds "2.0", which becomes R-CAT's Version.
                host.Write("sys/Program Files/Cat/version.txt", "2.0");
                // R-REG has no verification path, so its version 3.1 comes from DisplayVersion
                // under its GUID's uninstall key.
                host.SetRegistry(TestHost.UninstallKey + Guid, "DisplayVersion", "3.1");
                // R-HID is hidden by HideForManageList. R-NONE is absent, not recoverable and not
                // ato_nose, and is also left out, as the first assert shows. R-REC (ato_nose) and
                // R-UNI (recoverable) are absent but still listed.
                Seed(Sw("SM-REC", "R-REC", Program(host, "Rec", false), r => r.Type = "ato_nose"),
                     Sw("SM-UNI", "R-UNI", Program(host, "Uni", false), r => r.Recoverable = true),
                     Sw("SM-CAT", "R-CAT", "%ProgramFiles%/Cat/version.txt", r => { r.Uninstallable = r.Recoverable = r.HasUpdate = true; r.UninstallAppCommand = "un.exe"; }),
                     Sw("SM-REG", "R-REG", "", r => { r.GUIDx86 = Guid; r.Uninstallable = true; }),
                     Sw("SM-HID", "R-HID", Program(host, "Hid"), r => r.HideForManageList = true),
                     Sw("SM-NONE", "R-NONE", Program(host, "None", false)));
                Db.InsertCategoryInfo(new SoftwareCategory { SMID = "SM-CAT", CategoryID = "C1", MainCategoryID = "C1", CategoryName = "Tools" });
                SeedName("SM-CAT", "R-CAT", "Cat");
                var list = new ObservableCollection<SoftwareItem>();

                // GetSoftwareList fills the collection passed by ref.
                host.Get<ISoftwareManager>().GetSoftwareList(ref list);

                Assert.Equal(new[] { "R-CAT", "R-REC", "R-REG", "R-UNI" }, list.Select(i => i.ReleaseId).OrderBy(i => i));
                Func<string, SoftwareItem> item = id => list.Single(i => i.ReleaseId == id);
                // Flags in order: IsInstalled, ShowInstall, ShowUninstall, ShowRestore,
                // ShowUpdate.
                Func<string, bool[]> flags = id => new[] { item(id).IsInstalled, item(id).ShowInstall, item(id).ShowUninstall, item(id).ShowRestore, item(id).ShowUpdate };
                // A row without an icon gets the default icon path in the data folder.
                Assert.Equal(new object[] { SoftwareGroup.Recommended, SoftwareType.ato_nose, host.Data + "Icon/Default_ico.png" }, new object[] { item("R-REC").Group, item("R-REC").Type, item("R-REC").Icon });
                Assert.Equal(new[] { false, true, false, false, false }, flags("R-REC"));
                Assert.Equal(SoftwareGroup.Uninstalled, item("R-UNI").Group);
                Assert.Equal(new[] { false, true, false, false, false }, flags("R-UNI"));
                Assert.Equal(new object[] { SoftwareGroup.Installed_Cat, "2.0", "Tools", "Cat" }, new object[] { item("R-CAT").Group, item("R-CAT").Version, item("R-CAT").Category, item("R-CAT").Name });
                // R-CAT is installed with a category, and its Uninstallable, Recoverable and
                // HasUpdate turn on the last three flags.
                Assert.Equal(new[] { true, false, true, true, true }, flags("R-CAT"));
                Assert.Equal(new object[] { SoftwareGroup.Installed_NoCat, "3.1" }, new object[] { item("R-REG").Group, item("R-REG").Version });
                // R-REG is installed through the registry and has no category; it is not
                // recoverable and has no update, so only uninstall is shown.
                Assert.Equal(new[] { true, false, true, false, false }, flags("R-REG"));
            }
        }

        /// <summary>
        /// Sends the update list the way the update tool does: a MessageInfoXME aimed at
        /// "-managemysoftware" and published through CrossModuleCommunication.
        /// </summary>
        private static void Publish(params UpdateSoftware[] updates)
        {
            var message = new MessageInfoXME { EventTarget = "-managemysoftware" };
            message.SoftwareList.AddRange(updates);
            CrossModuleCommunication<MessageInfoXME>.Publish(message);
        }

        /// <summary>
        /// UpdateFlag true offers an update and false withdraws it; the paths name files outside
        /// the data folder.
        /// </summary>
        private static UpdateSoftware Update(string smid, bool flag, string xsmdf = "", string icon = "") =>
            new UpdateSoftware { SMID = smid, XSMDFPath = xsmdf, IconPath = icon, UpdateFlag = flag };

        // update tool message
        [Fact]
        public void UpdateToolMessageCopiesFilesInsertsAtoNoseMarksUpdatesAndRollsBackWithdrawn()
        {
            using (var host = new TestHost(VCHostProcess.BackgroundService))
            {
                Seed(Sw("SM-IN", "R-IN", Program(host, "In")));
                // The Ato-Nose file and its icon sit in vu, outside the data folder; the job
                // copies both into data SMDF and data Icon.
                string ato = Smdf(host, "vu/xsmdf-an.xml", "2015", Release("Ato-Nose", "SM-AN", "R-AN", "An"), Category("SM-AN", "CatA"));
                string icon = host.Write("vu/an.png", "png");
                string patch = Smdf(host, "vu/xsmdf-in.xml", "2015", Release("SustainingPatch", "SM-IN", "R-IN-2", "In 2"));

                // The asserts follow at once, so the message is handled within Publish.
                Publish(Update("SM-AN", true, ato, icon), Update("SM-IN", true, patch));

                Assert.True(File.Exists(host.Data + "SMDF/xsmdf-an.xml") && File.Exists(host.Data + "SMDF/xsmdf-in.xml"));
                Assert.Equal("png", File.ReadAllText(host.Data + "Icon/an.png"));
                var an = Row("R-AN");
                Assert.Equal(new object[] { "Ato-Nose", "ato_nose", host.Data + "Icon/an.png", "An", "CatA" }, new object[] { an.ReleaseType, an.Type, an.Icon, Name("R-AN"), CategoryOf("SM-AN") });
                // The recorder keeps the path of the copied file under the SMID.
                Assert.Equal(host.Data + "SMDF/xsmdf-an.xml", Db.GetSMDFUpdateRecorder("SM-AN", "FilePath"));
                Assert.Contains("xsmdf-an.xml=Success", Log(host));
                // A sustaining patch from the message adds no R-IN-2 row. It marks R-IN as having
                // an update and records the file and the release type for later.
                Assert.True(Row("R-IN").HasUpdate);
                Assert.Equal(new[] { host.Data + "SMDF/xsmdf-in.xml", "SustainingPatch", "" },
                             new[] { Db.GetSMDFUpdateRecorder("SM-IN", "FilePath"), Db.GetSMDFUpdateRecorder("SM-IN", "ReleaseType"), Row("R-IN-2").ReleaseID });

                // Withdrawing clears the recorder and the row's Type, and sets InstallOn to today.
                Publish(Update("SM-AN", false, ato, icon));

                Assert.Equal(new[] { "", "", Today }, new[] { Db.GetSMDFUpdateRecorder("SM-AN", "FilePath"), Row("R-AN").Type, Row("R-AN").InstallOn });
            }
        }

        // update tool message, branches
        [Fact]
        public void UpdateToolMessageSkipsARepeatedListAndItemsNotInstalledAndWithdrawsAnUnrecordedUpdate()
        {
            using (var host = new TestHost(VCHostProcess.BackgroundService))
            {
                Seed(Sw("SM-IN", "R-IN", Program(host, "In"), r => r.HasUpdate = true), Sw("SM-OUT", "R-OUT", Program(host, "Out", false)));

                // SM-IN is withdrawn without a recorded file: HasUpdate is cleared and InstallOn
                // becomes today. SM-OUT's program is absent, so its offer is ignored.
                Publish(Update("SM-IN", false), Update("SM-OUT", true));

                Assert.Equal(new object[] { false, Today, false }, new object[] { Row("R-IN").HasUpdate, Row("R-IN").InstallOn, Row("R-OUT").HasUpdate });

                Publish(Update("SM-IN", true));
                Assert.True(Row("R-IN").HasUpdate);
                // With HasUpdate reset by hand, the same one-item list is sent again. It is
                // skipped as a repeat of the previous list, so the flag stays false.
                var reset = Row("R-IN");
                reset.HasUpdate = false;
                Db.UpdateTable(reset);
                Publish(Update("SM-IN", true));
                Assert.False(Row("R-IN").HasUpdate);
            }
        }

        /// <summary>
        /// Points the watched-folder registry value at root/watch, starts the job and waits up to
        /// 20 s for OnRefreshUI. The handler stays subscribed for the host's life.
        /// </summary>
        private static void UpdateFromWatchedFolder(TestHost host)
        {
            host.SetRegistry(@"SOFTWARE\Sony Corporation\VAIO Care\SMDFRelated", "SMDFFilesDirectory", host.Root + "/watch");
            var xsmdf = host.Get<IEventForUpdateXSMDF>();
            var refreshed = new ManualResetEvent(false);
            xsmdf.OnRefreshUI += (s, e) => refreshed.Set();
            xsmdf.BeginUpdateWhenOpenVC();
            Assert.True(refreshed.WaitOne(20000));
        }

        // watched folder
        [Fact]
        public void WatchedFolderXsmdfIsParsedMovedShownAndRefreshesTheView()
        {
            using (var host = new TestHost())
            {
                // The test starts from an empty status log with only a Header, which the job must
                // extend.
                host.Write("data/SMDFStatusLog.xml", "<SoftwareManagementDataLogFile><Header /></SoftwareManagementDataLogFile>");
                string file = Smdf(host, "watch/smdf-ep1.xml", "2015", Release("Ato-Nose", "SM-EP", "R-EP", "Ep"), Category("SM-EP", "CatE"));

                UpdateFromWatchedFolder(host);

                var ep = Row("R-EP");
                Assert.Equal(new object[] { "Ato-Nose", true, "Ep", "CatE" }, new object[] { ep.ReleaseType, ep.UpdateFlag, Name("R-EP"), CategoryOf("SM-EP") });
                // The file is moved, not copied: it is gone from watch and present in data SMDF.
                Assert.Equal(new[] { false, true }, new[] { File.Exists(file), File.Exists(host.Data + "SMDF/smdf-ep1.xml") });
                Assert.Contains("smdf-ep1.xml=Success", Log(host));
                // empty title: the runner's base folder has no Resources/*.strings
                for (int i = 0; i < 100 && !host.Output.Contains("progress: "); i++)
                {
                    // Polls up to 100 times every 100 ms, about 10 s, for the progress line the
                    // job writes.
                    Thread.Sleep(100);
                }
                Assert.Contains("progress: ", host.Output);
            }
        }

        // watched folder, branch: the watched folder's own sustaining path
        [Fact]
        public void WatchedFolderSustainingPatchReplacesTheInstalledOriginal()
        {
            using (var host = new TestHost())
            {
                // The original is installed, which the sustaining path requires.
                Seed(Sw("SM-SUS", "R-SUS", Program(host, "Sus")));
                SeedName("SM-SUS", "R-SUS", "Sus");
                Smdf(host, "watch/smdf-ep-sus.xml", "2015", Release("SustainingPatch", "SM-SUS", "R-SUS-2", "Sus 2", "<Vendor>P</Vendor>"));

                UpdateFromWatchedFolder(host);

                Assert.False(Row("R-SUS").UpdateFlag);
                var patch = Row("R-SUS-2");
                Assert.Equal(new object[] { "SustainingPatch", true, "R-SUS", "P", "Sus 2" },
                             new object[] { patch.ReleaseType, patch.UpdateFlag, patch.OriginalReleaseID, patch.Vendor, Name("R-SUS-2") });
            }
        }

        // watched folder, branch: a file whose copy in the data folder is held open stays where it is; the queue goes on
        [Fact]
        public void WatchedFolderGoesOnPastAFileItCannotMove()
        {
            using (var host = new TestHost())
            {
                string first = Smdf(host, "watch/smdf-ep1.xml", "2015", Release("Ato-Nose", "SM-EP1", "R-EP1", "Ep1"));
                Smdf(host, "watch/smdf-ep2.xml", "2015", Release("Ato-Nose", "SM-EP2", "R-EP2", "Ep2"));
                // Data copies opened with FileShare.None block moving both files into data SMDF.
                // The handles stay open for the whole run and close after it.
                using (File.Open(host.Write("data/SMDF/smdf-ep1.xml", ""), FileMode.Open, FileAccess.Read, FileShare.None))
                using (File.Open(host.Write("data/SMDF/smdf-ep2.xml", ""), FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    UpdateFromWatchedFolder(host);
                }

                // whichever file comes first, the other one is read too
                Assert.Equal(new[] { "R-EP1", "R-EP2" }, new[] { Row("R-EP1").ReleaseID, Row("R-EP2").ReleaseID });
                // The file that could not be moved stays in the watched folder.
                Assert.True(File.Exists(first));
            }
        }

        // watched folder, branch: a file that comes while the view refreshes (the folder is read again meanwhile) is taken too
        [Fact]
        public void WatchedFolderTakesAFileThatComesWhileTheViewRefreshes()
        {
            using (var host = new TestHost())
            {
                Smdf(host, "watch/smdf-ep1.xml", "2015", Release("Ato-Nose", "SM-EP1", "R-EP1", "Ep1"));
                var xsmdf = host.Get<IEventForUpdateXSMDF>();
                var second = new ManualResetEvent(false);
                int refreshes = 0;
                // On the first refresh, this handler drops a second file and starts the job again;
                // the second refresh signals. Interlocked keeps the count right if refreshes
                // arrive on different threads.
                xsmdf.OnRefreshUI += (s, e) =>
                {
                    if (Interlocked.Increment(ref refreshes) == 1)
                    {
                        Smdf(host, "watch/smdf-ep2.xml", "2015", Release("Ato-Nose", "SM-EP2", "R-EP2", "Ep2"));
                        xsmdf.BeginUpdateWhenOpenVC();
                    }
                    else
                    {
                        second.Set();
                    }
                };

                // The helper's own handler lets it return after the first refresh; the second is
                // awaited separately below.
                UpdateFromWatchedFolder(host);

                Assert.True(second.WaitOne(20000));
                Assert.Equal("R-EP2", Row("R-EP2").ReleaseID);
                Assert.True(File.Exists(host.Data + "SMDF/smdf-ep2.xml"));
            }
        }

        // database check
        [Fact]
        public void ValidDatabaseIsTrueOnlyOnceTheDatabaseExists()
        {
            // With this host the database is absent at first, as the first assert requires.
            using (var host = new TestHost(VCHostProcess.SoftwareInstller, false))
            {
                var manager = host.Get<ISoftwareManager>();
                Assert.False(manager.ValidDatabase());
                // ValidDatabase must reflect the new database at once, without a new manager.
                Db.CreateDatabase();
                Assert.True(manager.ValidDatabase());
            }
        }
    }
}
