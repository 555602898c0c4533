// Stands in for Telerik UI for Xamarin (RadBusyIndicator), written from this app's callers: a view that
// shows a running activity indicator while IsBusy is set.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    /// <summary>The animation the busy indicator plays; only the name is kept.</summary>
    public enum AnimationType
    {
        Animation1,
        Animation2,
        Animation3,
        Animation4,
        Animation5,
        Animation6,
        Animation7,
        Animation8,
        Animation9,
        Animation10,
        Custom
    }

    public class RadBusyIndicator : ContentView
    {
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(RadBusyIndicator), false, propertyChanged: Update);

        /// <summary>
        /// AnimationType is stored but never read here: this stub always shows a platform
        /// ActivityIndicator, unlike Telerik, which plays the chosen animation.
        /// </summary>
        public static readonly BindableProperty AnimationTypeProperty =
            BindableProperty.Create(nameof(AnimationType), typeof(AnimationType), typeof(RadBusyIndicator), AnimationType.Animation1);

        public static readonly BindableProperty AnimationContentColorProperty =
            BindableProperty.Create(nameof(AnimationContentColor), typeof(Color), typeof(RadBusyIndicator), Color.Default, propertyChanged: Update);

        public static readonly BindableProperty AnimationContentWidthRequestProperty =
            BindableProperty.Create(nameof(AnimationContentWidthRequest), typeof(double), typeof(RadBusyIndicator), -1d, propertyChanged: Update);

        public static readonly BindableProperty AnimationContentHeightRequestProperty =
            BindableProperty.Create(nameof(AnimationContentHeightRequest), typeof(double), typeof(RadBusyIndicator), -1d, propertyChanged: Update);

        /// <summary>
        /// The indicator is the view's Content, so content set by a caller replaces it, unlike
        /// Telerik, which keeps such content and shows the animation over it while busy.
        /// </summary>
        readonly ActivityIndicator _animation = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };

        public RadBusyIndicator()
        {
            Content = _animation;
            Update(this, null, null);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public AnimationType AnimationType
        {
            get => (AnimationType)GetValue(AnimationTypeProperty);
            set => SetValue(AnimationTypeProperty, value);
        }

        public Color AnimationContentColor
        {
            get => (Color)GetValue(AnimationContentColorProperty);
            set => SetValue(AnimationContentColorProperty, value);
        }

        public double AnimationContentWidthRequest
        {
            get => (double)GetValue(AnimationContentWidthRequestProperty);
            set => SetValue(AnimationContentWidthRequestProperty, value);
        }

        public double AnimationContentHeightRequest
        {
            get => (double)GetValue(AnimationContentHeightRequestProperty);
            set => SetValue(AnimationContentHeightRequestProperty, value);
        }

        static void Update(BindableObject bindable, object oldValue, object newValue)
        {
            var indicator = (RadBusyIndicator)bindable;
            var animation = indicator._animation;
            animation.IsRunning = indicator.IsBusy;
            animation.IsVisible = indicator.IsBusy;
            animation.Color = indicator.AnimationContentColor;
            animation.WidthRequest = indicator.AnimationContentWidthRequest;
            animation.HeightRequest = indicator.AnimationContentHeightRequest;
        }
    }
}
