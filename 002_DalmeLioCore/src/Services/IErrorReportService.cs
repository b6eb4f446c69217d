using System.Threading.Tasks;

namespace DalmeLio.Core.Services
{
    /// <summary>
    /// Sends error and bug reports, with the latest log, to the service.
    /// </summary>
    public interface IErrorReportService
    {
        Task SendLatestLog(string summary);

        Task SendBugReport(string description, bool attachLog, string email);
    }
}
