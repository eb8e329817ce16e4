// Stands in for Xamarin.Essentials' Connectivity (the phone's network state): a test or host sets NetworkAccess.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }

        public NetworkAccess NetworkAccess { get; }

        public override string ToString() => $"{nameof(NetworkAccess)}: {NetworkAccess}";
    }

    public static class Connectivity
    {
        static NetworkAccess access = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // Setting a different value raises ConnectivityChanged, as a phone going on or off line does.
        public static NetworkAccess NetworkAccess
        {
            get => access;
            set
            {
                if (value == access) return;
                access = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
            }
        }

        // Back to Internet with no listeners, without raising the event.
        public static void Reset()
        {
            access = NetworkAccess.Internet;
            ConnectivityChanged = null;
        }
    }
}
