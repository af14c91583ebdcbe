// Stand-in for Xamarin.Forms.Maps: the map view, its pins and the geometry types the app calls.
// No tiles are drawn; the stand-in phone's screen lists the pins and taps them.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum PinType { Place }

    public enum MapType { Street }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        public static Distance FromMiles(double miles)
        {
            return new Distance();
        }
    }

    public class MapSpan
    {
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan();
        }
    }

    public class Pin : Element
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }

        public event EventHandler Clicked;

        /// <summary>Called by the platform when the user taps the pin's marker.</summary>
        public bool SendMarkerClick()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }

    public class Map : View
    {
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public bool IsShowingUser { get; set; }
        public MapType MapType { get; set; }

        /// <summary>No map is drawn, so there is no region to move to.</summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
        }
    }

    public class Geocoder
    {
    }
}
