/*
 * Holds free feedback text and three optional ratings, each null until set.
 */
namespace DalmeLio.Dialogs.Extras.Models
{
    public partial class FeedbackRequestModel
    {
        public FeedbackRequestModel()
        {
        }

        public string Text { get; set; }

        public int? Design { get; set; }

        public int? Functionality { get; set; }

        public int? Stability { get; set; }
    }
}
