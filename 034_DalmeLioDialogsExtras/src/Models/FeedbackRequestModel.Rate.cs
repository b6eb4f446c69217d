namespace DalmeLio.Dialogs.Extras.Models
{
    public partial class FeedbackRequestModel
    {
        /// <summary>
        /// The overall rating given with the feedback.
        /// </summary>
        public int Rate { get; set; }
    }
}
