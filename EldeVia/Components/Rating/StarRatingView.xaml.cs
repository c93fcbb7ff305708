/*
 * Shows a five-star rating as a row of images whose background colours mark the rating. A rating
 * can come from a binding, from code, or from taps on the stars when EditEnabled is true. Each
 * path ends in SetNewRating, which truncates the value to a whole number and repaints every star.
 */
using Xamarin.Forms;

namespace EldeVia.Components.Rating
{
    public partial class StarRatingView : Grid
    {
        Image[] stars;

        /// <summary>
        /// Bindings write through SetValue rather than the CLR setter, so this callback is what
        /// repaints the stars on bound changes.
        /// </summary>
        public static BindableProperty RatingProperty = BindableProperty.Create(nameof(Rating), typeof(decimal), typeof(StarRatingView), default(decimal), BindingMode.TwoWay, propertyChanged: OnRatingChanged);
        public static BindableProperty EditEnabledProperty = BindableProperty.Create(nameof(EditEnabled), typeof(bool), typeof(StarRatingView), false, BindingMode.TwoWay, propertyChanged:null);

        public decimal Rating { get => (decimal)GetValue(RatingProperty);
            set
            {
                // Stops the loop when SetNewRating writes back the whole-number value it was
                // given.
                if (Equals(Rating, value))
                    return;
                SetValue(RatingProperty, value);
                InternalOnRatingChange(value);
                OnPropertyChanged();
            }
        }

        public bool EditEnabled { get => (bool)GetValue(EditEnabledProperty);
            set
            {
                if (EditEnabled == value)
                    return;

                SetValue(EditEnabledProperty, value);
                OnPropertyChanged();
            }
        }

        public Image[] Stars 
        { 
            get => stars;
            private set
            {
                if (Equals(Stars, value))
                    return;

                stars = value;
                OnPropertyChanged();
            }
        }

        static void OnRatingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            StarRatingView starRatingView = (StarRatingView)bindable;

            starRatingView.InternalOnRatingChange(starRatingView.Rating);
        }

        /// <summary>
        /// Casting to int drops the fraction, so 3.7 becomes 3 and Rating is then stored as 3.
        /// </summary>
        void InternalOnRatingChange(decimal rating)
        {
            SetNewRating((int)rating);
        }

        public StarRatingView()
        {
            InitializeComponent();

            // Must be filled before any rating change, since SetNewRating indexes Stars directly.
            Stars = new[] { star1, star2, star3, star4, star5 };

            star1.GestureRecognizers.Add(new TapGestureRecognizer(Start1Tapped));
            star2.GestureRecognizers.Add(new TapGestureRecognizer(Start2Tapped));
            star3.GestureRecognizers.Add(new TapGestureRecognizer(Start3Tapped));
            star4.GestureRecognizers.Add(new TapGestureRecognizer(Start4Tapped));
            star5.GestureRecognizers.Add(new TapGestureRecognizer(Start5Tapped));

            // No change callback runs for the default rating of 0, so the stars are greyed here
            // instead.
            for (int i = 0; i < 5; i++)
                Stars[i].BackgroundColor = Color.Gray;
        }

        /// <summary>
        /// Does nothing unless EditEnabled is true. The last SetNewRating call repaints every star,
        /// so the first star ends up coloured and the rest grey.
        /// </summary>
        void Start1Tapped(View arg1, object arg2)
        {
            if (EditEnabled)
            {
                for (int i = 0; i < 5; i++)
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
                for (int i = 0; i < 5; i++)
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
                for (int i = 0; i < 5; i++)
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
                for (int i = 0; i < 5; i++)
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
                for (int i = 0; i < 5; i++)
                {
                    Stars[i].BackgroundColor = Color.Gray; 
                    SetNewRating(5);
                }
            }
        }

        /// <summary>
        /// Stars at an index below rating get the app's "primeColor" resource and the others turn
        /// grey. For a rating of 3, indexes 0 to 2 are coloured and 3 to 4 grey. A rating of 0 or
        /// less greys every star, and 5 or more colours all of them. Application.Current.Resources
        /// must define "primeColor".
        /// </summary>
        void SetNewRating(int rating)
        {
            Rating = rating;
            for (int i = 0; i < 5; i++)
            {
                if (i < rating)
                {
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
