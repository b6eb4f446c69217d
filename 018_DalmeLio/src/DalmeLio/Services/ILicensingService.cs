/*
 * Declares asynchronous operations to activate a trial or key, deactivate, check and query the
 * license state.
 */
using System.Threading.Tasks;
using DalmeLio.Models.License;

namespace DalmeLio.Services
{
    public interface ILicensingService
    {
        Task ActivateTrial();

        Task Activate(string key);

        Task DeactivateCurrentLicense();

        Task Check();

        Task<LicenseInfo> GetInfo();

        Task<bool> IsActive();
    }
}
