/*
 * Shows a star rating through the ToggleButtons in RatingPanel, each tagged with its rating
 * number. A click stores the clicked star's Tag in RatingValue. Hovering checks stars up to the
 * hovered one, and leaving restores them from RatingValue. Every RatingValue change, whether from
 * a click or a binding, re-checks the stars through OnPropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DalmeLio.Dialogs.Extras.Controls
{
    /// <summary>
    /// Interaction logic for RatingStars.xaml
    /// </summary>
    public partial class RatingStars
    {
        public RatingStars()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty RatingValueProperty = DependencyProperty.Register("RatingValue", typeof(int), typeof(RatingStars));

        public int RatingValue
        {
            get => (int)GetValue(RatingValueProperty);
            set => SetValue(RatingValueProperty, value);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == RatingValueProperty)
            {
                SetProperRatingStars(RatingValue);
            }

            base.OnPropertyChanged(e);
        }

        private void OnClicked(object sender, RoutedEventArgs e)
        {
            RatingValue = GetRatingByTag(sender);
        }

        private void StarMouseEnter(object sender, MouseEventArgs e)
        {
            // on enter show as much stars as hovered
            int rating = GetRatingByTag(sender);
            SetProperRatingStars(rating);
        }

        private void StarMouseLeave(object sender, MouseEventArgs e)
        {
            // if leave, use rating value
            SetProperRatingStars(RatingValue);
        }

        private static int GetRatingByTag(object sender)
        {
            // The sender must be a ToggleButton whose Tag reads as an integer; anything else
            // throws.
            return int.Parse((sender as ToggleButton).Tag.ToString());
        }

        private void SetProperRatingStars(int rating)
        {
            var buttons = RatingPanel.Children;

            // Position, not Tag, decides which stars are checked: a rating of 3 checks children 0
            // to 2 and unchecks the rest.
            for (int i = 0; i < buttons.Count; i++)
            {
                (buttons[i] as ToggleButton).IsChecked = (i < rating);
            }
        }
    }
}
