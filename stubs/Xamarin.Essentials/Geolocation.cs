// Stands in for Xamarin.Essentials' Geolocation (the phone's GPS fix): answers with Geolocation.Current, which a test sets.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The request's accuracy and timeout, and the token below, are ignored here, unlike
    /// Xamarin.Essentials, which asks the device for a fix that meets them.
    /// </summary>
    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest() { Timeout = TimeSpan.Zero; DesiredAccuracy = GeolocationAccuracy.Default; }

        public GeolocationRequest(GeolocationAccuracy accuracy) { Timeout = TimeSpan.Zero; DesiredAccuracy = accuracy; }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { Timeout = timeout; DesiredAccuracy = accuracy; }

        public TimeSpan Timeout { get; set; }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public Location() { }

        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; Timestamp = DateTimeOffset.UtcNow; }

        public DateTimeOffset Timestamp { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public override string ToString() => $"Latitude: {Latitude}, Longitude: {Longitude}";
    }

    public static class Geolocation
    {
        // The phone's position; null means no fix (both calls then return null).
        public static Location Current { get; set; }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Current);

        public static Task<Location> GetLocationAsync() => Task.FromResult(Current);

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(Current);

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Current);
    }
}
