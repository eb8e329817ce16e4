// Stand-in for the Xamarin.Forms.Maps package (not served here): only the members this app calls.
namespace Xamarin.Forms.Maps
{
    /// <summary>A region of the map: a center and the radius around it.</summary>
    public sealed class MapSpan
    {
        private MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }
    }
}
