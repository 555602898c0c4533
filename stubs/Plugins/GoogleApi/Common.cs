// Stand-in for GoogleApi's common map entities: a leg's distance and duration as the JSON gives them.
namespace GoogleApi.Entities.Maps.Common
{
    public class Distance
    {
        /// <summary>Readable distance, e.g. "4.2 km".</summary>
        public string Text { get; set; }
    }

    public class Duration
    {
        /// <summary>Readable duration, e.g. "9 mins".</summary>
        public string Text { get; set; }
    }
}
