// Stand-in for Android.Locations (Location, LocationManager, Geocoder, Address): reverse geocoding answers the nearest
// addresses of the address list file (AddressBook); the device sets the current position with
// Host.SetLocation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.StandIn;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        /// <summary>
        /// The provider is dropped here, while Android's Location keeps it and reports it back.
        /// </summary>
        public Location(string provider) { }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public float Accuracy { get; internal set; }

        public long Time { get; internal set; }

        /// <summary>
        /// Uses a spherical great-circle formula, so results differ slightly from Android's, which
        /// computes the distance on the WGS84 ellipsoid.
        /// </summary>
        public float DistanceTo(Location dest) => (float)AddressBook.Metres(Latitude, Longitude, dest.Latitude, dest.Longitude);
    }

    // Reached through Context.GetSystemService(Context.LocationService); the fix is the one set by
    // Host.SetLocation (null before).
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        LocationManager() { }

        /// <summary>
        /// The provider is ignored here, so every provider gives the one position set by
        /// Host.SetLocation.
        /// </summary>
        public Location GetLastKnownLocation(string provider) => Host.CurrentLocation;
    }

    public class Address : Java.Lang.Object
    {
        readonly string line;

        internal Address(AddressBook.Entry entry)
        {
            line = entry.Text;
            Latitude = entry.Latitude;
            Longitude = entry.Longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public string GetAddressLine(int index) => index == 0 ? line : null;
    }

    public class Geocoder : Java.Lang.Object
    {
        // Addresses further than this from the point are not an answer.
        const double MaxMetres = 2000;

        public Geocoder(Context context) { }

        /// <summary>
        /// Answers from the local address list, keeping only entries within 2000 m and putting the
        /// nearest first, whereas Android's Geocoder asks a platform geocoding service.
        /// </summary>
        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults) =>
            Task.Run(() => (IList<Address>)AddressBook.Entries
                .Select(e => (Entry: e, Metres: AddressBook.Metres(latitude, longitude, e.Latitude, e.Longitude)))
                .Where(x => x.Metres <= MaxMetres)
                .OrderBy(x => x.Metres)
                .Take(maxResults)
                .Select(x => new Address(x.Entry))
                .ToList());
    }
}

namespace Android.StandIn
{
    // The address list behind Places and Geocoder: lines "address;latitude;longitude" ('#' starts a
    // comment) in the file named by ANDROID_ADDRESSES, by default addresses.txt in the output folder.
    internal static class AddressBook
    {
        internal sealed class Entry
        {
            public string Id;
            public string Text;
            public double Latitude;
            public double Longitude;
        }

        static readonly Lazy<List<Entry>> entries = new Lazy<List<Entry>>(Load);

        internal static IReadOnlyList<Entry> Entries => entries.Value;

        static List<Entry> Load()
        {
            var path = Environment.GetEnvironmentVariable("ANDROID_ADDRESSES");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppContext.BaseDirectory, "addresses.txt");
            var list = new List<Entry>();
            if (!File.Exists(path))
            {
                Console.WriteLine("AddressBook: no address list at " + path);
                return list;
            }
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#'))
                    continue;
                var parts = line.Split(';');
                list.Add(new Entry
                {
                    Id = "place-" + (list.Count + 1),
                    Text = string.Join(";", parts.Take(parts.Length - 2)).Trim(),
                    Latitude = double.Parse(parts[^2], CultureInfo.InvariantCulture),
                    Longitude = double.Parse(parts[^1], CultureInfo.InvariantCulture),
                });
            }
            return list;
        }

        // Great-circle distance in metres.
        internal static double Metres(double lat1, double lng1, double lat2, double lng2)
        {
            const double r = 6371000;
            double rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) +
                    Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lng2 - lng1) / 2), 2);
            return 2 * r * Math.Asin(Math.Sqrt(a));
        }
    }
}
