// Stand-in for the Xamarin.Forms.Maps package (not served here): only the members this app calls.
namespace Xamarin.Forms.Maps
{
    /// <summary>A length, held in meters.</summary>
    public struct Distance
    {
        private const double MetersPerMile = 1609.344;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * MetersPerMile);
        }

        public override string ToString()
        {
            return Meters + " m";
        }
    }
}
