/*
 * Wraps a map Pin with the job and location ids, marker colour, optional Url and title that the
 * map needs. AllowClick defaults to true.
 */
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace AlviLin.Device.Foundation.Controls
{
    public class CustomPin
    {
        public CustomPin(Pin pin)
        {
            Pin = pin;
        }
        public bool AllowClick { get; set; } = true;
        public string Id { get; set; }
        public Pin Pin { get; set; }
        public string Url { get; set; }
        public string Color { get; set; }
        public string LocationId { get; set; }
        public string JobId { get; set; }

        public string Title { get; set; }
    }
}
