using System.Collections.Generic;
using System.Linq;

namespace DalmeLio.Models.Jobs
{
    /// <summary>
    /// Derives a job's health <see cref="RunHealth"/> from its run-outcome history. This
    /// is the single shared "job status indicator" logic: every scheduler (FolderNotification,
    /// ScheduledTransfer, Backup) asks this one source of truth, rather than each one
    /// re-implementing its own partial view.
    /// 
    /// The calculation is intentionally pure - no store, file system, or clock access - so
    /// each scheduler can feed it their own run history without any coupling.
    /// </summary>
    public static class RunHealthCalculator
    {
        /// <summary>
        /// How many of the most recent completed runs to consider when deciding whether the
        /// job is still <see cref="RunHealth.Warning"/>. The most recent run alone settles
        /// the hard outcomes (Failed/Interrupted/...). This window is what makes an old,
        /// since-recovered warning fade instead of nagging forever.
        /// </summary>
        public const int WarningWindow = 5;

        /// <summary>
        /// How many of the most recent finished runs the backup and scheduled-transfer cards
        /// show in their run-history bar (BackupItemVm and ScheduledTransferItemVm). Only the
        /// display is cut to this length; the stored run history is capped separately.
        /// </summary>
        public const int HistoryLength = 7;

        /// <summary>
        /// The fewest finished runs the backup and scheduled-transfer cards need before they show
        /// a run-history bar; with fewer, the bar is left empty.
        /// </summary>
        public const int MinRunsForHistory = 2;

        /// <summary>
        /// Derives the current health from run outcomes ordered most-recent-first.
        /// <paramref name="isPaused"/> short-circuits the run history and always yields
        /// <see cref="RunHealth.Paused"/>.
        /// </summary>
        public static RunHealth Calculate(IEnumerable<RunOutcome> outcomes, bool isPaused)
        {
            // Paused wins even when the history contains a failure.
            if (isPaused)
            {
                return RunHealth.Paused;
            }

            // Materialised once because it is indexed and then enumerated again below.
            var completed = CompletedOnly(outcomes).ToList();
            // A null history, or one holding only Running or None, counts as never run.
            if (completed.Count == 0)
            {
                return RunHealth.NeverRun;
            }

            // A hard, terminal outcome on the most recent run wins outright.
            switch (completed[0])
            {
                case RunOutcome.Failed:
                    return RunHealth.Failed;
                case RunOutcome.PartialSuccess:
                case RunOutcome.Interrupted:
                    // These are never bundled as a hard Failure (FolderNotification's own
                    // status dictionary lumps Unfinished/Interrupted with Failure; this is
                    // the deliberately-refined health layer), so they downgrade instead.
                    return RunHealth.Warning;
            }

            // Most recent run had no hard outcome - but is there still any run other than
            // a success recently enough to still matter? Keep showing it as a Warning if
            // so; once the job goes WarningWindow runs in a row successful, whatever it
            // had is treated as recovered and it falls through to Healthy.
            var recent = completed.Take(WarningWindow);
            // For example, the outcomes Success, Success, Failed give Warning; five Successes
            // followed by an older Failed give Healthy.
            if (recent.Any(o => o != RunOutcome.Success))
            {
                return RunHealth.Warning;
            }

            return RunHealth.Healthy;
        }

        /// <summary>
        /// Orders a rolled-up set of job health values worst-first (Failed, Warning,
        /// NeverRun, Paused, Healthy) so each scheduler can report just its most attention-
        /// worthy job rather than the first one found in whatever arbitrary store order.
        /// </summary>
        public static int Severity(RunHealth health)
        {
            // A lower number means worse, so sorting ascending puts the worst job first.
            switch (health)
            {
                case RunHealth.Failed:
                    return 0;
                case RunHealth.Warning:
                    return 1;
                case RunHealth.NeverRun:
                    return 2;
                case RunHealth.Paused:
                    return 3;
                default:
                    return 4; // Healthy and anything unknown
            }
        }

        /// <summary>
        /// Drops the states that shouldn't steer health: <see cref="RunOutcome.Running"/>
        /// (the in-flight attempt - its outcome is still in motion) and
        /// <see cref="RunOutcome.None"/> (the pre-stamp default).
        /// </summary>
        public static IEnumerable<RunOutcome> CompletedOnly(IEnumerable<RunOutcome> outcomes)
        {
            // Null input is treated as an empty history, not as an error.
            if (outcomes == null)
            {
                return Enumerable.Empty<RunOutcome>();
            }

            return outcomes.Where(o => o != RunOutcome.Running && o != RunOutcome.None);
        }
    }
}
