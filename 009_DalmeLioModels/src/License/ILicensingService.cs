// ILicensingService carries the namespace DalmeLio.Core.Services, but its members use LicenseInfo,
// LicenseTier and LicenseFeature of this project, which itself references DalmeLio.Core: the file
// stands here so that the two projects form no cycle.
using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Models.License;

namespace DalmeLio.Core.Services
{
    /// <summary>
    /// The licence state of this installation (implemented by LicensingService): trial, activation,
    /// the current plan and the plan each feature needs.
    /// </summary>
    public interface ILicensingService
    {
        Task ActivateTrial();

        /// <summary>Starts the trial at first start when it is still pending and unused.</summary>
        Task TryAutoStartTrial();

        bool IsTrialUsed();

        Task<bool> CanExtendTrial();

        Task Activate(string key);

        Task DeactivateCurrentLicense();

        Task Check();

        /// <summary>
        /// Returns the current license details, or null without a valid licence.
        /// </summary>
        Task<LicenseInfo> GetInfo();

        Task<bool> IsActive();

        bool IsFree();

        LicenseTier GetTier();

        bool CanUse(LicenseFeature feature);

        bool MeetsTier(LicenseTier requiredTier);

        LicenseTier GetRequiredTier(LicenseFeature feature);

        /// <summary>Forgets the stored licence.</summary>
        void Clear();

        Task ValidateOnServer();

        /// <summary>Asks the server to mail a trial extension code; returns the days it would add.</summary>
        Task<int> RequestTrialExtension(string email, bool marketingOptIn);

        Task ConfirmTrialExtension(string code);

        Task ExpireCurrentTrial();

        Task SetToExpiredLicense();

        Task ResetCurrentTrial();

        Task SwitchToFree();

        /// <summary>Switches to the free plan keeping only the accounts with these ids.</summary>
        Task SwitchToFree(IReadOnlyCollection<int> ids);
    }
}
