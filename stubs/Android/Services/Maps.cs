// Stand-in for the Google Maps SDK (Android.Gms.Maps, Android.Gms.Maps.Model): no drawing; a
// GoogleMap keeps its camera and markers, OnMapReady is called on the UI thread, and the device
// clicks the map through Host.MapClick.
using System;
using System.Collections.Generic;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// The coordinates are stored as given, while the real LatLng clamps latitude to -90…90 and
        /// wraps longitude into -180…180.
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => $"lat/lng: ({Latitude},{Longitude})";
    }

    public class LatLngBounds : Java.Lang.Object
    {
        internal readonly LatLng Southwest;
        internal readonly LatLng Northeast;

        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        /// <summary>
        /// Bounds whose southwest longitude is above the northeast one contain no point here, while
        /// the real LatLngBounds treats them as crossing the 180th meridian.
        /// </summary>
        internal bool Contains(double latitude, double longitude) =>
            latitude >= Southwest.Latitude && latitude <= Northeast.Latitude &&
            longitude >= Southwest.Longitude && longitude <= Northeast.Longitude;
    }

    public class CameraPosition : Java.Lang.Object
    {
        internal readonly LatLng Target;
        internal readonly float Zoom;

        /// <summary>
        /// Tilt and bearing are dropped here, while the real CameraPosition keeps both.
        /// </summary>
        public CameraPosition(LatLng target, float zoom, float tilt, float bearing)
        {
            Target = target;
            Zoom = zoom;
        }
    }

    public class Marker : Java.Lang.Object
    {
        internal Marker(LatLng position) { Position = position; }

        public LatLng Position { get; set; }
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position;

        public MarkerOptions SetPosition(LatLng latlng)
        {
            Position = latlng;
            return this;
        }
    }
}

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal readonly LatLng Target;
        internal readonly float Zoom;

        internal CameraUpdate(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate(latLng, zoom);
    }

    public class GoogleMapOptions : Java.Lang.Object
    {
        internal CameraPosition Camera;

        public GoogleMapOptions InvokeCamera(CameraPosition camera)
        {
            Camera = camera;
            return this;
        }

        /// <summary>
        /// The map type is ignored here, while the real options store it for the map.
        /// </summary>
        public GoogleMapOptions InvokeMapType(int mapType) => this;
    }

    public class UiSettings : Java.Lang.Object
    {
        internal UiSettings() { }

        public bool MapToolbarEnabled { get; set; } = true;

        public bool MyLocationButtonEnabled { get; set; } = true;
    }

    public class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;

        // The map most recently handed to OnMapReady: the one the device acts on.
        internal static GoogleMap Current;

        internal LatLng CameraTarget;
        internal float CameraZoom;
        internal readonly List<Marker> Markers = new List<Marker>();

        internal GoogleMap(CameraPosition camera)
        {
            CameraTarget = camera?.Target ?? new LatLng(0, 0);
            CameraZoom = camera?.Zoom ?? 2;
        }

        public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;

        public event EventHandler<MapClickEventArgs> MapClick;

        public event EventHandler<MyLocationButtonClickEventArgs> MyLocationButtonClick;

        public UiSettings UiSettings { get; } = new UiSettings();

        public bool MyLocationEnabled { get; set; }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options.Position);
            Markers.Add(marker);
            return marker;
        }

        // A camera move made by the app reports reason 3 (REASON_DEVELOPER_ANIMATION).
        public void MoveCamera(CameraUpdate update)
        {
            CameraMoveStarted?.Invoke(this, new CameraMoveStartedEventArgs(3));
            CameraTarget = update.Target;
            CameraZoom = update.Zoom;
        }

        internal void Click(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));

        internal void ClickMyLocationButton() => MyLocationButtonClick?.Invoke(this, new MyLocationButtonClickEventArgs());

        public class CameraMoveStartedEventArgs : EventArgs
        {
            internal CameraMoveStartedEventArgs(int reason) { Reason = reason; }

            public int Reason { get; }
        }

        public class MapClickEventArgs : EventArgs
        {
            internal MapClickEventArgs(LatLng point) { Point = point; }

            public LatLng Point { get; }
        }

        public class MyLocationButtonClickEventArgs : EventArgs
        {
            internal MyLocationButtonClickEventArgs() { }
        }
    }

    public class SupportMapFragment : AndroidX.Fragment.App.Fragment
    {
        GoogleMap map;
        CameraPosition camera;

        SupportMapFragment() { }

        public static SupportMapFragment NewInstance(GoogleMapOptions options) =>
            new SupportMapFragment { camera = options?.Camera };

        // The map is handed over later on the UI thread, as the real one does.
        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            Android.StandIn.Ui.Post(() =>
            {
                map ??= new GoogleMap(camera);
                GoogleMap.Current = map;
                callback.OnMapReady(map);
            });
        }
    }
}
