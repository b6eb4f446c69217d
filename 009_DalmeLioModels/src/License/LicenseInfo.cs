/*
 * Plain mutable record of license state with no logic: nullable members start as null and the
 * flags start as false until a caller sets them.
 */
using System;

namespace DalmeLio.Models.License
{
    /// <summary>
    /// IsExpired drives the dialog's trial-expired state; RemainingDays may be null.
    /// </summary>
    public class LicenseInfo
    {
        public string? Key { get; set; }

        public bool IsTrial { get; set; }

        public int? RemainingDays { get; set; }

        public string? LicensedTo { get; set; }

        public string? Tier { get; set; }

        public DateTime? FreeUpdatesUntil { get; set; }

        public bool IsExpired { get; set; }

        /// <summary>
        /// TrialEndsAt and RemainingDays are stored separately, and nothing here keeps them
        /// consistent.
        /// </summary>
        public DateTime? TrialEndsAt { get; set; }

        public bool IsExtendedTrial { get; set; }

        public string? Type { get; set; }
    }
}
