/*
 * Tests the install, uninstall and restore operations, both on the service and through the front
 * end's completion path, along with continuing after a restart, restart and shutdown requests, the
 * database busy query, completion notices and the software hub view. The service object is called
 * directly. The front end starts an operation, and the test then calls Completed, standing in for
 * the service's answer. Setup programs and uninstallers are shell scripts: a setup writes "2.0" to
 * the release's version file and the uninstaller deletes it. Success is judged by that file and
 * the row's Version, and notices appear in host.Output as lines starting "notice: ".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using ManageMySoftwareAPI;
using ManageMySoftwareAPI.CrossProcessCommunication;
using VAIOCare.Utilities.VCUtilities;
using VAIOCareToolkit.App;
using VAIOCareToolkit.HighPrivilegeCommonFunc;
using VAIOCareToolkit.ProgressBar;
using VAIOCareToolkit.PubSub;
using Xunit;
using Service = ManageMySoftwareBL.Wcf.SoftwareManager;

namespace ManageMySoftwareBL.Tests
{
    // Install, uninstall, restore, continue after restart, restart / shut down, database busy query, completion notices,
    // software hub view. Service side: the WCF service object; front end: ISoftwareManager, whose hop to the
    // service cannot work here, so the service's answer comes in through ISoftwareManagerCompleteContract.
    public class OperationTests
    {
        private static readonly SoftwareInformationFactory Db = new SoftwareInformationFactory();
        /// <summary>
        /// InstallOn is compared in this invariant MM/dd/yyyy form.
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);

        // A release row of module "Paint"; its version file app/<release>.txt (or, named by %ProgramFiles%, Paint/<release>.txt
        // under the system root's Program Files) holds "1.0" when installed.
        private static SoftwareInformation Seed(TestHost host, string release, string original = null, bool recoverable = true,
            string type = "Independent", bool installed = true, bool shown = true, bool driver = false, bool programFiles = false)
        {
            // The file is written relative to host.Root. The verification path is either its
            // absolute path or the %ProgramFiles% form, which the service must resolve to the sys
            // folder.
            string file = programFiles ? Path.Combine("sys", "Program Files", "Paint", release + ".txt") : Path.Combine("app", release + ".txt");
            string version = programFiles ? "%ProgramFiles%/Paint/" + release + ".txt" : Path.Combine(host.Root, file);
            // SMID is "S" plus the original release, so sustaining R2 of R1 shares SMID SR1. The
            // uninstall command is the uninstaller followed by the version path it deletes. With
            // driver, the part and module types make restore use the Drivers folder.
            var row = new SoftwareInformation
            {
                SMID = "S" + (original ?? release), ReleaseID = release, OriginalReleaseID = original ?? release, ReleaseType = type,
                Type = type, CustomerLabel = "Paint", Version = "1.0", OriginalVersion = "1.0", VersionCheckAfterInstallation = "2.0",
                VerificationPath = version, UninstallAppCommand = Path.Combine(host.Root, "bin", "uninstall.exe") + " " + version,
                Recoverable = recoverable, Uninstallable = true, UpdateFlag = shown,
                PartType = driver ? "Module" : "", ModuleType = driver ? "Driver Module" : ""
            };
            // The row is inserted whether or not installed; only the version file marks a release
            // as installed.
            Assert.True(Db.InsertTable(new[] { row }));
            if (installed)
            {
                host.Write(file, "1.0");
            }
            return row;
        }

        // The item as GetSoftwareList builds it from the row (named "Paint <release>").
        private static SoftwareItem Item(SoftwareInformation row)
        {
            // Named "Paint <release>", so notices read, for example, "Paint R1 has been
            // installed."
            return new SoftwareItem
            {
                Id = row.SMID, ReleaseId = row.ReleaseID, OriginalReleaseId = row.OriginalReleaseID, Name = "Paint " + row.ReleaseID,
                CustmerLabel = row.CustomerLabel, VersionCheckPath = row.VerificationPath, Recoverable = row.Recoverable,
                UninstallAppCommand = row.UninstallAppCommand, PartType = row.PartType, ModuleType = row.ModuleType
            };
        }

        private static SoftwareInformation Row(string release)
        {
            return Db.GetsoftwareByReleaseID(release);
        }

        // setup.exe of a module on the media: writes "2.0" to the release's version file, or fails.
        private static void MediaSetup(TestHost host, string release, string folder = "Applications", string module = "Paint", bool fails = false)
        {
            // The success script creates app and writes 2.0 to app/<release>.txt, the file a
            // non-%ProgramFiles% row checks. The failing script exits with code 3.
            host.Write(Path.Combine("media", folder, module, "setup.exe"), fails ? "#!/bin/sh\nexit 3\n"
                : "#!/bin/sh\nmkdir -p '" + host.Root + "/app'\necho 2.0 > '" + host.Root + "/app/" + release + ".txt'\n", true);
        }

        // The uninstaller: deletes the file named by its first argument.
        private static string Uninstaller(TestHost host)
        {
            // Returns the script path, which tests pass as the program to launch.
            return host.Write(Path.Combine("bin", "uninstall.exe"), "#!/bin/sh\nrm -f \"$1\"\n", true);
        }

        // The front end, given an unopened proxy: opening one under Mono throws on the job's thread (Abort in the catch
        // of SoftwareManagerProxy.WaitForVCAdminEvent), ending the test process; unopened, the hop fails in its own catch.
        private static ISoftwareManager FrontEnd(TestHost host)
        {
            SoftwareManager manager = host.Get<SoftwareManager>();
            // Sets the private _softwareProxy by reflection. The callback wraps the same manager,
            // so answers delivered to it reach this front end.
            typeof(SoftwareManager).GetField("_softwareProxy", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager,
                new Wcf.SoftwareManagerProxy(new InstanceContext(new ManageMySoftwareBLCallBack(manager))));
            return manager;
        }

        private static ObservableCollection<SoftwareItem> List(TestHost host)
        {
            var list = new ObservableCollection<SoftwareItem>();
            // Builds items through the front end's own GetSoftwareList, matching what it produces.
            FrontEnd(host).GetSoftwareList(ref list);
            return list;
        }

        private static void Completed(TestHost host)
        {
            // Reports true. The front end still checks the version file itself, so an uninstall
            // whose file remains completes as false.
            host.Get<ISoftwareManagerCompleteContract>().NotifyCompletedStatus(true);
        }

        // ---- install ----

        [Fact]
        public void InstallRunsTheModuleSetupFromTheMediaThenUpdatesTheRowAndNotifies()
        {
            using (var host = new TestHost())
            {
                SoftwareInformation row = Seed(host, "R1", installed: false);
                MediaSetup(host, "R1");

                // The last argument false marks a plain install, not a restore.
                Assert.True(host.Get<Service>().InstallSoftwareItem(Item(row), false));

                Assert.Equal("2.0", File.ReadAllText(row.VerificationPath).Trim());
                Assert.Equal("2.0", Row("R1").Version);
                Assert.Equal(Today, Row("R1").InstallOn);
                Assert.Contains("notice: Paint R1 has been installed.", host.Output);
            }
        }

        [Fact]
        public void InstallOfASustainingReleaseFlagsTheOriginalRowAndClearsTheSustainingOne()
        {
            using (var host = new TestHost())
            {
                // The original R1 is hidden and absent; R2 is a sustaining release of it.
                Seed(host, "R1", shown: false, installed: false);
                SoftwareInformation sustaining = Seed(host, "R2", "R1", installed: false);
                MediaSetup(host, "R2");

                host.Get<Service>().InstallSoftwareItem(Item(sustaining), false);

                // Installing the patch shows the original again and hides the patch row, while the
                // patch row still takes the new version and date.
                Assert.True(Row("R1").UpdateFlag);
                Assert.False(Row("R2").UpdateFlag);
                Assert.Equal("2.0", Row("R2").Version);
                Assert.Equal(Today, Row("R2").InstallOn);
            }
        }

        [Fact]
        public void InstallFailsWithANoticeWhenTheMediaOrTheModuleIsMissingOrTheSetupFails()
        {
            using (var host = new TestHost())
            {
                SoftwareItem item = Item(Seed(host, "R1", installed: false));
                Service service = host.Get<Service>();

                // Three failure cases in turn: no media, media whose module folder is "Other", and
                // a setup that exits 3.
                service.InstallSoftwareItem(item, false);
                MediaSetup(host, "R1", module: "Other");
                service.InstallSoftwareItem(item, false);
                MediaSetup(host, "R1", fails: true);
                service.InstallSoftwareItem(item, false);

                string[] notices = host.Output.Split('\n').Where(l => l.StartsWith("notice: ")).ToArray();
                Assert.Equal(Enumerable.Repeat("notice: Installing Paint R1 failed.", 3), notices);
                // The failed installs leave Version and InstallOn as seeded.
                Assert.Equal("1.0", Row("R1").Version);
                Assert.Equal("", Row("R1").InstallOn);
            }
        }

        [Fact]
        public void FrontEndInstallShowsProgressAndTheServiceCompletionCallsBack()
        {
            using (var host = new TestHost())
            {
                Seed(host, "R1", installed: false);
                SoftwareItem item = List(host).Single();
                IProgressData progress = host.Get<IProgressData>();
                bool? result = null;
                RestartShutDown? needed = null;
                ((IEvents)FrontEnd(host)).OnNotifyShutdownRestartedNeededEvent += (s, e) => needed = e.RestartOrShutDown;

                // The front end shows progress and waits; Completed delivers the service's answer,
                // which runs the callback and updates the item.
                FrontEnd(host).InstallSoftwareItem(ref item, ok => result = ok);
                Assert.True(progress.IsVisible);
                Assert.Equal("Installing software", progress.Title);
                Completed(host);

                Assert.True(result);
                Assert.False(progress.IsVisible);
                Assert.False(item.ShowInstall);
                Assert.True(item.ShowUninstall);
                Assert.Equal(Today, item.InstalledOn);
                // A completed install asks for a restart.
                Assert.Equal(RestartShutDown.Restart, needed);
            }
        }

        // ---- uninstall ----

        [Fact]
        public void UninstallRunsTheUninstallerThenUpdatesTheRowAndNotifies()
        {
            using (var host = new TestHost())
            {
                SoftwareInformation row = Seed(host, "R1");

                // The arguments are the uninstaller and the version path it deletes. The last
                // false marks this as not part of a restore.
                Assert.True(host.Get<Service>().LaunchProgram(Uninstaller(host), row.VerificationPath, "", true, Item(row), false));

                Assert.False(File.Exists(row.VerificationPath));
                // The row's Version moves from the seeded 1.0 to 2.0.
                Assert.Equal("2.0", Row("R1").Version);
                Assert.False(Row("R1").HideForManageList);
                Assert.Contains("notice: Paint R1 has been uninstalled.", host.Output);
            }
        }

        [Fact]
        public void UninstallUpdatesTwoReleaseNotRecoverableAndAtoNoseRowsByTheirKind()
        {
            using (var host = new TestHost())
            {
                string uninstaller = Uninstaller(host);
                // A1 starts hidden, as an original whose sustaining release A2 is the shown one.
                Seed(host, "A1", shown: false);
                Seed(host, "B1");
                var rows = new[]
                {
                    Seed(host, "A2", "A1"),
                    Seed(host, "B2", "B1", recoverable: false),
                    Seed(host, "N1", recoverable: false),
                    Seed(host, "T1", type: "Ato-Nose"),
                };
                foreach (SoftwareInformation row in rows)
                {
                    Assert.True(host.Get<Service>().LaunchProgram(uninstaller, row.VerificationPath, "", true, Item(row), false));
                }

                // Uninstalling sustaining A2 shows original A1 again. Non-recoverable sustaining
                // B2 leaves both B rows hidden. Non-recoverable N1 is hidden from the list, and
                // Ato-Nose T1's row is deleted.
                Assert.True(Row("A1").UpdateFlag);
                Assert.False(Row("A2").UpdateFlag);
                Assert.False(Row("B1").UpdateFlag);
                Assert.False(Row("B2").UpdateFlag);
                Assert.True(Row("N1").HideForManageList);
                Assert.False(Db.IsExistSoftwareItem("T1"));
            }
        }

        [Fact]
        public void UninstallFailsWithANoticeWhileTheVersionIsStillThere()
        {
            using (var host = new TestHost())
            {
                SoftwareInformation row = Seed(host, "R1"), underProgramFiles = Seed(host, "R2", programFiles: true);
                // This script exits 0 without deleting anything, so only the remaining version
                // file makes these uninstalls fail.
                string keeps = host.Write(Path.Combine("bin", "keep.exe"), "#!/bin/sh\nexit 0\n", true);
                string resolved = Path.Combine(host.Root, "sys", "Program Files", "Paint", "R2.txt");

                Assert.False(host.Get<Service>().LaunchProgram(keeps, row.VerificationPath, "", true, Item(row), false));
                // The resolved path is passed, and the row's %ProgramFiles% verification path must
                // resolve to the same file.
                Assert.False(host.Get<Service>().LaunchProgram(keeps, resolved, "", true, Item(underProgramFiles), false));

                Assert.Contains("notice: Uninstalling Paint R1 failed.", host.Output);
                Assert.Contains("notice: Uninstalling Paint R2 failed.", host.Output);
                Assert.Equal("1.0", Row("R1").Version);
                Assert.Equal("1.0", Row("R2").Version);

                // The version path is read where %ProgramFiles% leads: once the uninstaller removes the file, it is done.
                Assert.True(host.Get<Service>().LaunchProgram(Uninstaller(host), "\"" + resolved + "\"", "", true, Item(underProgramFiles), false));
                Assert.Equal("2.0", Row("R2").Version);
            }
        }

        [Fact]
        public void UninstallWithRunFromTempRunsACopyOfTheSetupFolderAndDeletesTheCopy()
        {
            using (var host = new TestHost())
            {
                SoftwareInformation row = Seed(host, "R1");
                // The script records its own folder, its arguments and the copied data.bin, then
                // deletes its first argument as the uninstaller does.
                string ran = Path.Combine(host.Root, "ran.txt");
                host.Write(Path.Combine("prog", "Paint", "sub", "data.bin"), "x");
                string setup = host.Write(Path.Combine("prog", "Paint", "setup.exe"),
                    "#!/bin/sh\nd=$(dirname \"$0\")\necho \"$d|$*|$(cat \"$d/sub/data.bin\")\" > '" + ran + "'\nrm -f \"$1\"\n", true);

                // With -runfromtemp, the setup's whole folder is copied to a temp folder and run
                // from there.
                Assert.True(host.Get<Service>().LaunchProgram(setup, "-runfromtemp " + row.VerificationPath, "", true, Item(row), false));

                string[] seen = File.ReadAllText(ran).Trim().Split('|');
                // The run came from a temp folder, not the setup's folder. The flag was removed
                // from the arguments, the sub folder was copied along, and the copy is deleted
                // afterwards.
                Assert.StartsWith(Path.GetTempPath(), seen[0]);
                Assert.NotEqual(Path.GetDirectoryName(setup), seen[0]);
                Assert.Equal(new[] { row.VerificationPath, "x" }, seen.Skip(1));
                Assert.False(Directory.Exists(seen[0]));
                Assert.Contains("notice: Paint R1 has been uninstalled.", host.Output);

                // the flag may also stand last
                SoftwareInformation last = Seed(host, "R2");
                // The flag as the last argument is stripped too, since the script still deleted
                // the version file it received.
                Assert.True(host.Get<Service>().LaunchProgram(setup, last.VerificationPath + " -runfromtemp", "", true, Item(last), false));
                Assert.False(File.Exists(last.VerificationPath));
            }
        }

        [Fact]
        public void FrontEndUninstallCompletionMovesARecoverableItemToUninstalledAndDropsAnotherOne()
        {
            using (var host = new TestHost())
            {
                Seed(host, "R1");
                Seed(host, "N1", recoverable: false);
                // The list comes from the front end, so completion can update and remove these
                // very items.
                ObservableCollection<SoftwareItem> list = List(host);
                ISoftwareManager manager = FrontEnd(host);
                var results = new List<bool>();
                SoftwareItem recoverable = list.Single(i => i.ReleaseId == "R1");
                SoftwareItem other = list.Single(i => i.ReleaseId == "N1");

                manager.UninstallSoftwareItem(ref recoverable, results.Add);
                Assert.Equal("Uninstalling software", host.Get<IProgressData>().Title);
                Completed(host);                                // version still there: not uninstalled
                // Deleting the file stands in for the uninstaller having run, so the next
                // completion counts as success.
                File.Delete(recoverable.VersionCheckPath);
                Completed(host);
                manager.UninstallSoftwareItem(ref other, results.Add);
                File.Delete(other.VersionCheckPath);
                Completed(host);

                // One callback per completion: the first completion found the file still present.
                Assert.Equal(new[] { false, true, true }, results);
                Assert.Equal(SoftwareGroup.Uninstalled, recoverable.Group);
                Assert.True(recoverable.ShowInstall);
                Assert.False(recoverable.IsInstalled);
                // The recoverable item stays in the list as Uninstalled; the non-recoverable one
                // is removed from the collection.
                Assert.Equal(new[] { recoverable }, list);
            }
        }

        // ---- restore ----

        [Fact]
        public void RestoreUninstallsThenInstallsFromTheMediaAndNotifiesRestored()
        {
            using (var host = new TestHost())
            {
                SoftwareInformation row = Seed(host, "R1");
                MediaSetup(host, "R1");

                // The last argument true makes this a restore: uninstall first, then media setup,
                // with one "restored" notice and no "uninstalled" notice.
                Assert.True(host.Get<Service>().LaunchProgram(Uninstaller(host), row.VerificationPath, "", true, Item(row), true));

                Assert.Equal("2.0", File.ReadAllText(row.VerificationPath).Trim());
                Assert.Equal(Today, Row("R1").InstallOn);
                Assert.Contains("notice: Paint R1 has been restored.", host.Output);
                Assert.DoesNotContain("uninstalled", host.Output);
            }
        }

        [Fact]
        public void RestoreOfADriverModuleInstallsItFromTheDriversFolder()
        {
            using (var host = new TestHost())
            {
                // The driver module is absent, and its setup sits under media/Drivers instead of
                // Applications.
                SoftwareInformation row = Seed(host, "D1", installed: false, driver: true);
                MediaSetup(host, "D1", "Drivers");

                // A restore of a driver module installs it straight from the Drivers folder.
                Assert.True(host.Get<Service>().InstallSoftwareItem(Item(row), true));

                Assert.Equal("2.0", File.ReadAllText(row.VerificationPath).Trim());
                Assert.Equal(Today, Row("D1").InstallOn);
                Assert.Contains("notice: Paint D1 has been restored.", host.Output);
            }
        }

        [Fact]
        public void FrontEndRestoreInstallsADriverModuleDirectlyAndOtherItemsAfterTheirUninstall()
        {
            using (var host = new TestHost())
            {
                Seed(host, "D1", driver: true);
                Seed(host, "R1");
                ObservableCollection<SoftwareItem> list = List(host);
                ISoftwareManager manager = FrontEnd(host);
                IProgressData progress = host.Get<IProgressData>();
                var results = new List<bool>();
                SoftwareItem driver = list.Single(i => i.ReleaseId == "D1");
                SoftwareItem item = list.Single(i => i.ReleaseId == "R1");

                // A driver restore skips the uninstall step, so progress starts at installing.
                manager.RestoreSoftwareItem(ref driver, results.Add);
                Assert.Equal("Installing software", progress.Title);
                Completed(host);
                Assert.Equal(new[] { true }, results);

                // Other items uninstall first. The install step starts only after a completion
                // finds the version file gone, and a callback follows at the end of the install.
                manager.RestoreSoftwareItem(ref item, results.Add);
                Assert.Equal("Uninstalling software", progress.Title);
                File.Delete(item.VersionCheckPath);
                Completed(host);                                // uninstalled: the install part starts
                Assert.Equal("Installing software", progress.Title);
                Completed(host);
                Assert.Equal(new[] { true, true }, results);
            }
        }

        // ---- continue after restart ----

        [Fact]
        public void ContinueToInstallParameterTakesTheScheduledItemAndClearsIt()
        {
            using (var host = new TestHost(VCHostProcess.BackgroundService))
            {
                Seed(host, "R1", installed: false);
                // The value is "SMID;ReleaseID" of the scheduled item, here SR1 and R1.
                host.Get<IHighPrivilegeCommonFunc>().SetRegistryValue("MMSContinueToInstall", "SR1;R1");
                // Setting up the front end gives the continue job a proxy to use.
                FrontEnd(host);

                VAIOCareToolkit.Host.PublishCommandLine(new[] { "-mmscontinuetoinstall" });

                // The value is cleared and the scheduled task is deleted, as recorded in the
                // Schtasks.log in the data folder.
                Assert.Equal("", VCCommonFunc.GetRegistryValue("MMSContinueToInstall"));
                Assert.Contains("/Delete /TN \"Sony Corporation\\VAIO Care\\MMSInstall\"", File.ReadAllText(Path.Combine(host.Data, "Schtasks.log")));
            }
        }

        // ---- restart / shut down ----

        [Fact]
        public void RestartAndShutdownAreRequestedAndTheDialogRequestRaisesTheEvent()
        {
            using (var host = new TestHost())
            {
                var raised = new List<RestartShutDown>();
                ((IEvents)FrontEnd(host)).OnNotifyShutdownRestartedNeededEvent += (s, e) => raised.Add(e.RestartOrShutDown);

                // RestartComputer and ShutdownComputer write requests to a log, while
                // ShowRebootOrShutDownDiaglog only raises the event.
                FrontEnd(host).RestartComputer();
                FrontEnd(host).ShutdownComputer();
                host.Get<SoftwareManager>().ShowRebootOrShutDownDiaglog(RestartShutDown.Shutdown);
                host.Get<SoftwareManager>().ShowRebootOrShutDownDiaglog(RestartShutDown.Restart);

                string[] log = File.ReadAllLines(Path.Combine(host.Data, "SystemRequests.log"));
                // Each log line starts with a stamp up to the first space, which Substring drops
                // before comparing.
                Assert.Equal(new[] { "Restart requested", "Shutdown requested" }, log.Select(l => l.Substring(l.IndexOf(' ') + 1)));
                Assert.Equal(new[] { RestartShutDown.Shutdown, RestartShutDown.Restart }, raised.ToArray());
            }
        }

        // ---- database busy query ----

        [Fact]
        public void DatabaseStatusQueryIsTrueOnlyWhileTheDatabaseEventIsHeld()
        {
            using (var host = new TestHost())
            {
                // Query returns an object, boxed true or false, so the asserts compare against
                // boxed bools.
                Func<object> busy = () => CrossModuleCommunication<QueryDataBaseStatusXME>.Query("ManageMySoftwareBL",
                    new QueryDataBaseStatusXME { EventTarget = "CheckingDatabaseStatus" });
                // The database counts as busy while this event is reset, that is, not signaled.
                System.Threading.EventWaitHandle databaseEvent = host.Get<SoftwareManager>().EventHanderNet;

                Assert.Equal(false, busy());
                databaseEvent.Reset();
                try
                {
                    Assert.Equal(true, busy());
                }
                finally
                {
                    // Set again in finally so the manager is not left busy if the assert fails.
                    databaseEvent.Set();
                }
                Assert.Equal(false, busy());
            }
        }

        // ---- completion notices (NotifyCompletedStatus: the front end tests above) ----

        [Fact]
        public void RefreshUpdateButtonNoticeAsksTheFrontEndToReadTheListAgain()
        {
            using (var host = new TestHost())
            {
                int raised = 0;
                ((IEvents)FrontEnd(host)).OnReGetSoftwareList += (s, e) => raised++;

                // The notice is handled within the call, since the count is checked right after.
                host.Get<ISoftwareManagerCompleteContract>().RefeshUpdateBtn();

                Assert.Equal(1, raised);
            }
        }

        // ---- software hub view ----

        [Fact]
        public void GotoSoftwareHubViewPublishesTheSoftwareParameter()
        {
            using (var host = new TestHost())
            {
                string[] published = null;
                // published is read right after the call, so the handler must run on the
                // publishing thread before GotoSoftwareHubView returns.
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(m => published = m.CommandLineParameters, DispatchThread.Sender);

                host.Get<Service>().GotoSoftwareHubView();

                Assert.Equal(new[] { "-software" }, published);
            }
        }
    }
}
