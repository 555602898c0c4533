/*
 * Provides a clustered map that turns a collection of job locations into CustomPin entries.
 * Setting JobLocations to a non-empty collection clears CustomPins and rebuilds them from the new
 * collection. Setting it to null or empty calls RemovePins, which clears both lists. AddPin builds
 * one pin at a time, skipping locations with no coordinates and silently dropping any that throw.
 * The map can also ask the directions service for a route using one HttpClient that is created
 * lazily, and it can give a rough distance string between two positions.
 */
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using System.Net.Http;
using GoogleApi.Entities.Maps.Directions.Response;
using System.Threading.Tasks;
using AlviLin.Device.Foundation.MapClustering;
using AlviLin.Device.Models;
using System.Linq;
using System.Text;
using System.Globalization;
using Xamarin.Essentials;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.Common.Models.Abstract;

namespace AlviLin.Device.Foundation.Controls
{
    public class CustomMap : ClusteredMap
    {
        /// <summary>
        /// Each map gets its own default list.
        /// </summary>
        public static readonly BindableProperty JobLocationsProperty = BindableProperty.Create(propertyName: "JobLocations",
            returnType: typeof(ICollection<JobLocationModel>), declaringType: typeof(CustomMap), 
            defaultValueCreator: bindable => new List<JobLocationModel>(), defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Clustering is on (true) unless a binding or caller turns it off.
        /// </summary>
        public static readonly BindableProperty IsClusterEnabledProperty = BindableProperty.Create(propertyName: "IsClusterEnabled",
            returnType: typeof(bool), declaringType: typeof(CustomMap),
            defaultValue: true, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Both fields are static, so every map shares them. The URL is read only when a map first
        /// creates its HttpClient, so changing it later does not move an existing client. ApiKey is
        /// read on every query, so a change applies to the next route request.
        /// </summary>
        public static string GoogleMapDirectionsApiUrl = "https://maps.googleapis.com/maps/api/directions/";
        public static string ApiKey = "YOUR_GOOGLE_MAPS_API_KEY";
        
        public Action RefreshMarkers;
        public Action<ICollection<string>> HideJobMarkers;
        public Action<bool> GoToCurrentLocation;
        /// <summary>
        /// Starts at a fixed position until something assigns a real location.
        /// </summary>
        public Position CurrentLocation { get; set; } = new Position(-36.8621432, 174.5845995);
        private HttpClient _httpClient;
        public Action<MarkerInRangeEventArgs> IsMarkerInRange;

        public ICollection<JobLocationModel> JobLocations
        {
            get => (ICollection<JobLocationModel>)GetValue(JobLocationsProperty);
            // Bindings set the value through SetValue directly, not through this CLR setter. So
            // the pin rebuild below runs only when code assigns JobLocations itself.
            set
            {
                SetValue(JobLocationsProperty, value);

                if (value != null && value.Any())
                {
                    CustomPins.Clear();
                    // RefreshCustomPins is async void, so the setter returns before every pin has
                    // been added. Pins for the new collection appear over the following moments.
                    RefreshCustomPins();
                    return;
                }
                // With null or an empty collection this clears CustomPins. It also clears the
                // collection now stored in the property, if there is one.
                RemovePins();
            }
        }

        //Property to store all the custom pins published
        public List<CustomPin> CustomPins { get; set; }

        public bool IsClusterEnabled
        {
            get => (bool)GetValue(IsClusterEnabledProperty);
            set => SetValue(IsClusterEnabledProperty, value);
        }

        public bool Rendered { get; set; }

        public bool? FilterMarkers { get; set; }

        public CustomMap()
        {
            // CustomPins must exist before JobLocations is assigned, because both the setter and
            // AddPin use it.
            CustomPins = new List<CustomPin>();
            UiSettings.MyLocationButtonEnabled = true;
            UiSettings.MapToolbarEnabled = true;
            UiSettings.IndoorLevelPickerEnabled = true;
        }


        /// <summary>
        /// With no argument, this empties both CustomPins and JobLocations. With a list, it removes
        /// only the pins whose LocationId matches an Id in that list, and leaves JobLocations
        /// untouched. Iterating over a ToList copy lets the loop remove pins from CustomPins
        /// without changing the collection it is walking.
        /// </summary>
        public void RemovePins(ICollection<JobLocationModel> locations = null)
        {
            if (locations == null)
            {
                CustomPins.Clear();
                JobLocations?.Clear();
            }
            else
            {
                var locationIds = locations.Select(a => a.Id).ToList();

                foreach (var pin in CustomPins.ToList())
                {
                    if (locationIds.Contains(pin.LocationId))
                    {
                        CustomPins.Remove(pin);
                    }
                }
            }
        }

        /// <summary>
        /// Adds pins one after another in collection order, waiting for each to finish. Every added
        /// pin waits about 5 ms, so 100 locations take at least half a second.
        /// </summary>
        public async void RefreshCustomPins()
        {
            foreach (var item in JobLocations)
            {
                await AddPin(item);
            }
        }

        public async Task AddPin(JobLocationModel loc)
        {
            try
            {
                var lat = loc.GPS?.Latitude;
                var lng = loc.GPS?.Longitude;

                // Returns when GPS is missing or either coordinate is null. In that case no pin is
                // added and no delay happens.
                if (lat == null || lng == null)
                    return;

                var locType = loc.Location.Type;
                var locDesc = loc.Location.LocationDescription;
                if (!string.IsNullOrWhiteSpace(locDesc))
                    locDesc = locDesc ?? "";
                // The type is wrapped in brackets and joined after the description. For example,
                // description "Depot" and type "Site" give "Depot(Site)". A blank description with
                // type "Site" gives "(Site)".
                if (!string.IsNullOrWhiteSpace(locType))
                    locType = "(" + locType + ")";

                if (!string.IsNullOrWhiteSpace(locDesc) || !string.IsNullOrWhiteSpace(locType))
                    locType = locDesc + locType;

                // The label is the combined title, a blank line, the job description, then the
                // status in brackets. The address uses City if present, otherwise State, otherwise
                // Suburb.
                var pin = new Pin
                {
                    Tag = loc.Id,
                    Type = PinType.Place,
                    Position = new Position(lat.Value, lng.Value),
                    Label = locType + "\n\n" + loc.JobDescription + "\n(" + loc.JobCurrentStatus + ")",
                    Address = loc.Location.StreetNo + " " + loc.Location.StreetName + " " + (loc.Location.City ?? loc.Location.State ?? loc.Location.Suburb) + " " + loc.Location.PostCode,
                };

                // Id, LocationId and the pin Tag all take the location's Id. RemovePins depends on
                // LocationId to find pins.
                var customPin = new CustomPin(pin)
                {
                    Id = loc.Id,
                    JobId = loc.JobId,
                    Color = loc.MarkerColor,
                    LocationId = loc.Id,
                    Title = locType
                };

                CustomPins.Add(customPin);
            }
            catch (Exception)
            {
            }


            await Task.Delay(5);
        }

        /// <summary>
        /// Adds to the existing collection rather than assigning a new one. So, unlike the
        /// JobLocations setter, this keeps all current pins and appends a single pin.
        /// </summary>
        public async Task AddLocation(JobLocationModel loc)
        {
            JobLocations.Add(loc);
            await AddPin(loc);
        }


        public async Task<DirectionsResponse> CalculateRoute(Position origin, Position destination, string language = null)
        {
            try
            {
                // The client is created on the first call and reused for later calls on this map,
                // with a 5-second timeout.
                if (_httpClient == null)
                {
                    _httpClient = new HttpClient();
                    _httpClient.Timeout = TimeSpan.FromSeconds(5);
                    _httpClient.BaseAddress = new Uri(GoogleMapDirectionsApiUrl);
                }

                var queryString = BuildQueryString(origin, destination, language);

                var result = await _httpClient.GetAsync(queryString);
                // A non-success status throws here. The catch below then makes the method return
                // null, as it does for timeouts and for JSON that cannot be parsed.
                result.EnsureSuccessStatusCode();

                string content = await result.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<DirectionsResponse>(content);
            }
            catch (Exception)
            {
            }

            return null;
        }

        public string GetDistance(Position origin, Position destination)
        {
            try
            {
                var loc1 = new Xamarin.Essentials.Location(origin.Latitude, origin.Longitude);
                var loc2 = new Xamarin.Essentials.Location(destination.Latitude, destination.Longitude);
                // Returns the straight-line distance plus 2 km, formatted with grouping and at
                // most one decimal. For example, 1234.56 km becomes "1,236.6 km". Any exception
                // returns "N/A".
                var kms = Xamarin.Essentials.Location.CalculateDistance(loc1, loc2, DistanceUnits.Kilometers) + 2;
                return string.Format("{0:##,###.#} km", kms);
            }
            catch (Exception)
            {
            }

            return "N/A";
        }

        private string BuildQueryString(Position origin, Position destination, string language)
        {
            // Coordinates are formatted with the invariant culture, so the decimal separator is
            // always a dot. A comma separator from the device locale would break the "lat,lng"
            // pair. Origin (-36.5, 174.7) gives "json?origin=-36.5,174.7".
            StringBuilder queryStringBuilder = new StringBuilder("json?origin=" + string.Format(CultureInfo.InvariantCulture, "{0},{1}", origin.Latitude, origin.Longitude));
            queryStringBuilder.Append("&destination=" + string.Format(CultureInfo.InvariantCulture, "{0},{1}", destination.Latitude, destination.Longitude));
            queryStringBuilder.Append("&key=" + ApiKey);

            // The language parameter is added only when it is not blank.
            if (!string.IsNullOrWhiteSpace(language))
            {
                queryStringBuilder.AppendFormat("&language={0}", language);
            }

            return queryStringBuilder.ToString();
        }
    }
}
