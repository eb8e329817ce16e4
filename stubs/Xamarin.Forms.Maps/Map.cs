// Stand-in for the Xamarin.Forms.Maps package (not served here): only the members this app calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// A map view. Nothing is drawn: it keeps its pins and the region it shows, so the region
    /// asked for with MoveToRegion (or the constructor) is what VisibleRegion reports.
    /// </summary>
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        private readonly ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();
        private MapSpan _visibleRegion;

        public Map()
        {
        }

        public Map(MapSpan region)
        {
            MoveToRegion(region);
        }

        /// <summary>Whether the user's own location is shown on the map.</summary>
        public bool IsShowingUser
        {
            get { return (bool)GetValue(IsShowingUserProperty); }
            set { SetValue(IsShowingUserProperty, value); }
        }

        public IList<Pin> Pins
        {
            get { return _pins; }
        }

        /// <summary>The region on screen; null until a region has been set.</summary>
        public MapSpan VisibleRegion
        {
            get { return _visibleRegion; }
        }

        public void MoveToRegion(MapSpan mapSpan)
        {
            if (mapSpan == null)
                throw new System.ArgumentNullException(nameof(mapSpan));
            _visibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }
}
