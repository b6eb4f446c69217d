/*
 * Groups three notification rules, one for each job outcome: failure, completed with errors, and
 * success. For fills an empty slot with a new blank rule, so callers always get a rule back, and
 * changes they make to it stay in this set. CreateDefault turns on popup only for the failure and
 * errors cases. Clone returns a deep copy with no null slots.
 */
namespace DalmeLio.Core.Misc
{
    public class NotificationRuleSet
    {
        private NotificationEventRule _onFailure;
        private NotificationEventRule _onCompletedWithErrors;
        private NotificationEventRule _onSuccess;

        public NotificationRuleSet()
        {
        }

        public NotificationEventRule OnFailure
        {
            get => _onFailure;
            set => _onFailure = value;
        }

        public NotificationEventRule OnCompletedWithErrors
        {
            get => _onCompletedWithErrors;
            set => _onCompletedWithErrors = value;
        }

        public NotificationEventRule OnSuccess
        {
            get => _onSuccess;
            set => _onSuccess = value;
        }

        /// <summary>
        /// Every JobOutcome value other than CompletedWithErrors and Failure, including Success,
        /// falls through to the success rule.
        /// </summary>
        public NotificationEventRule For(JobOutcome outcome)
        {
            switch (outcome)
            {
                case JobOutcome.CompletedWithErrors:
                    // The assignment inside the null-coalescing expression stores the new blank
                    // rule, so later calls return that same instance instead of a fresh one.
                    return OnCompletedWithErrors ?? (OnCompletedWithErrors = new NotificationEventRule());
                case JobOutcome.Failure:
                    return OnFailure ?? (OnFailure = new NotificationEventRule());
                default:
                    return OnSuccess ?? (OnSuccess = new NotificationEventRule());
            }
        }

        public static NotificationRuleSet CreateDefault()
        {
            return new NotificationRuleSet
            {
                OnFailure = new NotificationEventRule { Popup = true },
                OnCompletedWithErrors = new NotificationEventRule { Popup = true },
                OnSuccess = new NotificationEventRule()
            };
        }

        /// <summary>
        /// Null slots are replaced with blank rules before cloning, so the copy never holds null
        /// even when this set does. Each rule is cloned, so edits to the copy do not reach this
        /// set.
        /// </summary>
        public NotificationRuleSet Clone()
        {
            return new NotificationRuleSet
            {
                OnFailure = (OnFailure ?? new NotificationEventRule()).Clone(),
                OnCompletedWithErrors = (OnCompletedWithErrors ?? new NotificationEventRule()).Clone(),
                OnSuccess = (OnSuccess ?? new NotificationEventRule()).Clone()
            };
        }
    }
}
