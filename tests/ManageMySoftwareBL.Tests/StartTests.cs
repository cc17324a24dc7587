/*
 * Checks a system-service start with -createdatabase: the status log is written and a database
 * exists afterwards.
 */
using System.IO;
using ManageMySoftwareAPI;
using VAIOCareToolkit.App;
using Xunit;

namespace ManageMySoftwareBL.Tests
{
    /// <summary>Start as the system service, -createdatabase.</summary>
    public class StartTests
    {
        [Fact]
        public void SystemServiceStartWritesTheStatusLogAndCreateDatabaseLaunchesDatabaseSetup()
        {
            // Passing false skips the host's own database creation, so ValidDatabase can only pass
            // through the command line.
            using (var host = new TestHost(VCHostProcess.SystemService, false, "-createdatabase"))
            {
                Assert.True(File.Exists(Path.Combine(host.Data, "SMDFStatusLog.xml")));
                Assert.True(host.Get<ISoftwareManager>().ValidDatabase());
            }
        }
    }
}
