using System.IO;
using ManageMySoftwareAPI;
using VAIOCareToolkit.App;
using Xunit;

namespace ManageMySoftwareBL.Tests
{
    /// <summary>J1 start as the system service, J2 -createdatabase.</summary>
    public class StartTests
    {
        [Fact]
        public void SystemServiceStartWritesTheStatusLogAndCreateDatabaseLaunchesDatabaseSetup()
        {
            using (var host = new TestHost(VCHostProcess.SystemService, false, "-createdatabase"))
            {
                Assert.True(File.Exists(Path.Combine(host.Data, "SMDFStatusLog.xml")));
                Assert.True(host.Get<ISoftwareManager>().ValidDatabase());
            }
        }
    }
}
