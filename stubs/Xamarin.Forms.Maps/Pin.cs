// Stand-in for the Xamarin.Forms.Maps package (not served here): only the members this app calls.
namespace Xamarin.Forms.Maps
{
    public enum PinType
    {
        Generic,
        Place
    }

    /// <summary>A marker on the map.</summary>
    public class Pin
    {
        public PinType Type { get; set; }

        public Position Position { get; set; }

        public string Label { get; set; }

        public string Address { get; set; }
    }
}
