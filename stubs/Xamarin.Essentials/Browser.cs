// Stands in for Xamarin.Essentials' Browser (opening a link on the phone): records each uri in Browser.Opened.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static List<string> Opened { get; } = new List<string>();

        public static Task OpenAsync(string uri)
        {
            Opened.Add(uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri.OriginalString);
    }
}
