/*
 * Shows five tappable star images as a rating control whose bindable Rating decides how many stars
 * are colored. A Rating change, whether from a binding or a tap, flows through OnRatingChanged or
 * the Rating setter into SetNewRating, which writes Rating back as a whole number and repaints
 * every star. Taps only take effect while EditEnabled is true. The constructor must fill Stars
 * before anything reads it, because every repaint indexes that array.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EldeVia.Components.Rating
{
    public partial class StarRatingViewGry : Grid
    {
        /// <summary>
        /// Two-way binding means a rating chosen by tapping is pushed back to the bound source, and
        /// the change callback repaints the stars when the value comes from outside.
        /// </summary>
        public static BindableProperty RatingProperty = BindableProperty.Create(
            nameof(Rating),
            typeof(decimal),
            typeof(StarRatingView),
            default(decimal),
            BindingMode.TwoWay,
            null,
            OnRatingChanged);

        public decimal Rating
        {
            get => (decimal)GetValue(RatingProperty);
            set
            {
                // This equality check ends the cycle in which SetNewRating assigns Rating, the
                // change callback calls SetNewRating again, and that second call assigns the same
                // value and returns here.
                if (Equals(Rating, value))
                    return;
                SetValue(RatingProperty, value);
                InternalOnRatingChange(value);
                OnPropertyChanged(nameof(Rating));
            }
        }

        public static BindableProperty EditEnabledProperty = BindableProperty.Create(
            nameof(EditEnabled),
            typeof(bool),
            typeof(StarRatingView),
            default(bool),
            BindingMode.TwoWay);

        /// <summary>
        /// Only the tap handlers check this flag, so Rating set in code or by a binding still
        /// repaints the stars when editing is off.
        /// </summary>
        public bool EditEnabled
        {
            get => (bool)GetValue(EditEnabledProperty);
            set
            {
                if (EditEnabled == value)
                    return;
                SetValue(EditEnabledProperty, value);
                OnPropertyChanged(nameof(EditEnabled));
            }
        }

        private static void OnRatingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var startView = (StarRatingViewGry)bindable;
            startView.InternalOnRatingChange(startView.Rating);
        }

        /// <summary>
        /// Index i holds the star for rating i + 1, so the stars fill from star1 onward.
        /// </summary>
        Image[] _stars;
        public Image[] Stars
        {
            get => _stars;
            private set
            {
                if (object.Equals(Stars, value))
                    return;
                _stars = value;
                OnPropertyChanged(nameof(Stars));
            }
        }

        /// <summary>
        /// The cast truncates, so 3.7 becomes 3; SetNewRating then writes 3 back to Rating and
        /// colors three stars. A value of 7 colors all five and stays 7, while a negative value
        /// colors none.
        /// </summary>
        private void InternalOnRatingChange(decimal rating)
            => SetNewRating((int)rating);

        public StarRatingViewGry()
        {
            InitializeComponent();
            // This assignment has to come before the gray loop and before any tap, since both
            // index Stars.
            Stars = new[] {star1, star2, star3, star4, star5};
            star1.GestureRecognizers.Add(new TapGestureRecognizer(Start1Tapped));
            star2.GestureRecognizers.Add(new TapGestureRecognizer(Start2Tapped));
            star3.GestureRecognizers.Add(new TapGestureRecognizer(Start3Tapped));
            star4.GestureRecognizers.Add(new TapGestureRecognizer(Start4Tapped));
            star5.GestureRecognizers.Add(new TapGestureRecognizer(Start5Tapped));

            for (var i = 0; i < 5; i++)
            {
                Stars[i].BackgroundColor = Color.Gray;
            }
        }

        /// <summary>
        /// Each of the five tap handlers does the same thing: while editing is enabled, tapping
        /// star N sets the rating to N and repaints the stars; otherwise the tap is ignored.
        /// </summary>
        void Start1Tapped(View arg1, object arg2)
        {
            if (EditEnabled)
            {
                for (var i = 0; i < 5; i++)
                {
                    Stars[i].BackgroundColor = Color.Gray;
                    SetNewRating(1);
                }
            }
        }
        void Start2Tapped(View arg1, object arg2)
        {
            if (EditEnabled)
            {
                for (var i = 0; i < 5; i++)
                {
                    Stars[i].BackgroundColor = Color.Gray;
                    SetNewRating(2);
                }
            }
        }
        void Start3Tapped(View arg1, object arg2)
        {
            if (EditEnabled)
            {
                for (var i = 0; i < 5; i++)
                {
                    Stars[i].BackgroundColor = Color.Gray;
                    SetNewRating(3);
                }
            }
        }
        void Start4Tapped(View arg1, object arg2)
        {
            if (EditEnabled)
            {
                for (var i = 0; i < 5; i++)
                {
                    Stars[i].BackgroundColor = Color.Gray;
                    SetNewRating(4);
                }
            }
        }
        void Start5Tapped(View arg1, object arg2)
        {
            if (EditEnabled)
            {
                for (var i = 0; i < 5; i++)
                {
                    Stars[i].BackgroundColor = Color.Gray;
                    SetNewRating(5);
                }
            }
        }

        /// <summary>
        /// Assigning Rating first can re-enter this method through the change callback, but the
        /// final coloring always matches the rating passed in here.
        /// </summary>
        private void SetNewRating(int rating)
        {
            Rating = rating;
            for (var i = 0; i < 5; i++)
            {
                if (i < rating)
                {
                    // This line expects an application-level resource named primeColor that holds
                    // a Color.
                    Stars[i].BackgroundColor = (Color)Application.Current.Resources["primeColor"];
                }
                else
                {
                    Stars[i].BackgroundColor = Color.Gray;
                }
            }
        }
    }
}
