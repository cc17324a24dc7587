using ManageMySoftwareAPI.CrossProcessCommunication;
using VAIOCareToolkit.WcfHelper;

namespace ManageMySoftwareBL.Wcf
{
    /// <summary>
    /// ManageMySoftware WCF host
    /// </summary>
    public class SoftwareManagerHost : AbstractWcfHost<SoftwareManager, ISoftwareServiceContract>
    {
    }
}
