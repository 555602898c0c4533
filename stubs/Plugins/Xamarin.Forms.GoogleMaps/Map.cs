// Stand-in for Xamarin.Forms.GoogleMaps' Map view: pins, the shown region, the user/scroll/zoom
// switches and the UI settings; a platform renderer draws it.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty HasScrollEnabledProperty =
            BindableProperty.Create(nameof(HasScrollEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty HasZoomEnabledProperty =
            BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty MyLocationEnabledProperty =
            BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty IsTrafficEnabledProperty =
            BindableProperty.Create(nameof(IsTrafficEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        MapRegion _region;

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public bool HasScrollEnabled
        {
            get => (bool)GetValue(HasScrollEnabledProperty);
            set => SetValue(HasScrollEnabledProperty, value);
        }

        public bool HasZoomEnabled
        {
            get => (bool)GetValue(HasZoomEnabledProperty);
            set => SetValue(HasZoomEnabledProperty, value);
        }

        public bool MyLocationEnabled
        {
            get => (bool)GetValue(MyLocationEnabledProperty);
            set => SetValue(MyLocationEnabledProperty, value);
        }

        public bool IsTrafficEnabled
        {
            get => (bool)GetValue(IsTrafficEnabledProperty);
            set => SetValue(IsTrafficEnabledProperty, value);
        }

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        /// <summary>The pins on the map; a renderer follows it through INotifyCollectionChanged.</summary>
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public UiSettings UiSettings { get; } = new UiSettings();

        /// <summary>The region shown, null until the map has been moved to one.</summary>
        public MapRegion Region
        {
            get => _region;
            private set
            {
                _region = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Shows span; the stand-in moves at once, so animate changes nothing.</summary>
        public void MoveToRegion(MapSpan span, bool animate = true)
        {
            if (span == null)
                return;
            // The library sets Region from the camera the platform map reports once it has moved;
            // here Region is computed straight from the span, with no renderer involved.
            Region = MapRegion.FromSpan(span);
        }
    }

    public enum MapType
    {
        Street,
        Satellite,
        Hybrid,
        Terrain,
        None
    }

    /// <summary>
    /// Only three of the library's UI switches are kept; the library's UiSettings also has others,
    /// such as CompassEnabled and ZoomControlsEnabled.
    /// </summary>
    public sealed class UiSettings
    {
        public bool MyLocationButtonEnabled { get; set; }
        public bool MapToolbarEnabled { get; set; }
        public bool IndoorLevelPickerEnabled { get; set; }
    }
}
