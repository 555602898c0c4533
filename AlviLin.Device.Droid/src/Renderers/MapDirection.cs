/*
 * A named type that is a GoogleApi DirectionsResponse with nothing added.
 */
using GoogleApi.Entities.Maps.Directions.Response;

namespace AlviLin.Device.Droid.Renderers
{
    public class MapDirection : DirectionsResponse
    {
        public MapDirection() { }
    }
}
