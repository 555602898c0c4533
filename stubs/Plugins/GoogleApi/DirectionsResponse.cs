// Stand-in for GoogleApi's directions response: the routes, legs, distance and duration of a
// Directions API JSON answer, read with Newtonsoft.Json (property names match the JSON's, case aside).
using System.Collections.Generic;
using GoogleApi.Entities.Maps.Common;

namespace GoogleApi.Entities.Maps.Directions.Response
{
    public class DirectionsResponse
    {
        public IEnumerable<Route> Routes { get; set; } = new List<Route>();
    }

    public class Route
    {
        public IEnumerable<Leg> Legs { get; set; } = new List<Leg>();
    }

    public class Leg
    {
        public Distance Distance { get; set; }
        public Duration Duration { get; set; }
    }
}
