using System.IO;
using ManageMySoftwareAPI;
using VAIOCareToolkit.App;
using Xunit;

namespace ManageMySoftwareBL.Tests
{
    public class StartTests
    {
        [Fact]
        public void CreateDatabaseParameterLaunchesDatabaseSetupAndTheDatabaseTurnsValid()
        {
            using (var host = new TestHost(VCHostProcess.SoftwareInstller, false))
            {
                Assert.False(host.Get<ISoftwareManager>().ValidDatabase());
            }
            using (var host = new TestHost(VCHostProcess.SystemService, false, "-createdatabase"))
            {
                Assert.True(File.Exists(Path.Combine(host.Data, "SMDFStatusLog.xml")));
                Assert.True(host.Get<ISoftwareManager>().ValidDatabase());
            }
        }
    }
}
