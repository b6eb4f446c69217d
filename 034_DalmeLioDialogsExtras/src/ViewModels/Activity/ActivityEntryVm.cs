/*
 * Wraps an ActivityEntry for display, passing its fields through and turning its timestamp and
 * source into localized strings. Every property reads the wrapped model on each access, so nothing
 * is cached. The wrapper raises no property-change notifications of its own.
 */
using System;
using GalaSoft.MvvmLight;
using DalmeLio.Models.Activity;
using DalmeLio.Core.Localization;

namespace DalmeLio.Dialogs.Extras.ViewModels.Activity
{
    /// <summary>
    /// Display wrapper around an <see cref="ActivityEntry"/>.
    /// </summary>
    public class ActivityEntryVm : ViewModelBase
    {
        private readonly ActivityEntry _model;

        public ActivityEntryVm(ActivityEntry model)
        {
            // The model is not null-checked here, so a null model only fails when a property is
            // first read.
            _model = model;
        }

        public ActivityEntry Model => _model;

        public ActivitySeverity Severity => Model.Severity;

        public string Title => Model.Title;
        public string Message => Model.Message;
        public string Detail => Model.Detail;
        /// <summary>
        /// Whitespace-only detail counts as none, though Detail still returns it unchanged.
        /// </summary>
        public bool HasDetail => !string.IsNullOrWhiteSpace(Model.Detail);
        public string CorrelationId => Model.CorrelationId;

        /// <summary>Just the time-of-day, e.g. "20:42:17".</summary>
        public string TimeStr => Model.Timestamp.ToString("HH:mm:ss");

        /// <summary>"Today" or the short date — decided per-culture so full-date
        /// entries respect the current locale's ordering.</summary>
        public string DateStr
        {
            get
            {
                // Only the date parts are compared, so any time earlier today still counts as
                // today.
                if (Model.Timestamp.Date == DateTime.Today) return Loc.Get("Activity.Date.Today");
                return Model.Timestamp.ToString("d", Loc.Culture);
            }
        }

        /// <summary>What to show in the source column: explicit SourceName wins,
        /// otherwise fall back to the SourceKind label.</summary>
        public string SourceStr
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Model.SourceName)) return Model.SourceName;
                return SourceKindStr;
            }
        }

        public string SourceKindStr => SourceLabel(Model.Source);

        /// <summary>
        /// Needs no instance. Any value not listed in the switch gets the Unknown label.
        /// </summary>
        public static string SourceLabel(ActivitySource source)
        {
            switch (source)
            {
                case ActivitySource.Transfer:  return Loc.Get("Activity.Source.Transfer");
                case ActivitySource.App:       return Loc.Get("Activity.Source.App");
                case ActivitySource.JobRename: return Loc.Get("Activity.Source.JobRename");
                case ActivitySource.Worker:    return Loc.Get("Activity.Source.Worker");
                case ActivitySource.PackWorker: return Loc.Get("Activity.Source.PackWorker");
                default:                        return Loc.Get("Activity.Source.Unknown");
            }
        }
    }
}
