// Stand-in for Xamarin.Forms.GoogleMaps' Pin: a marker the map's renderer draws at Position.
namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType
    {
        Place
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        /// <summary>Caller's own value carried with the pin.</summary>
        public object Tag { get; set; }
    }
}
