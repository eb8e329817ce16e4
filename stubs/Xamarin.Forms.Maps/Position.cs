// Stand-in for the Xamarin.Forms.Maps package (not served here): only the members this app calls.
using System;

namespace Xamarin.Forms.Maps
{
    /// <summary>A point on the earth in degrees. Latitude is kept within ±90 and longitude within ±180.</summary>
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString()
        {
            return "(" + Latitude + ", " + Longitude + ")";
        }
    }
}
