// Stand-in of Google Play Services Maps (Android.Gms.Maps), Android.Hardware.Camera2, Xamarin.Mobile
// (Xamarin.Geolocation) and Xamarin Insights: a map records its markers and camera, the location
// is the one the phone sets, crash reporting does nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.Gms.Maps
{
	public class SupportMapFragment : Android.Support.V4.App.Fragment
	{
		readonly GoogleMap map = new GoogleMap ();

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => new MapView (Activity, map);
		public void GetMapAsync (IOnMapReadyCallback callback) => Looper.Main.Post (() => callback.OnMapReady (map));

		sealed class MapView : ViewGroup
		{
			readonly GoogleMap map;

			public MapView (Android.Content.Context context, GoogleMap map) : base (context) { this.map = map; Kind = "map"; }

			internal override string Show () => string.Format (CultureInfo.InvariantCulture, "camera {0:0.#####}, {1:0.#####} zoom {2}; {3} markers{4}",
				map.CameraPosition.Target.Latitude, map.CameraPosition.Target.Longitude, map.CameraPosition.Zoom, map.Markers.Count,
				string.Concat (map.Markers.Select (m => string.Format (CultureInfo.InvariantCulture, "; \"{0}\" at {1:0.#####}, {2:0.#####}: {3}", m.Title, m.Position.Latitude, m.Position.Longitude, m.Snippet))));
		}
	}

	public interface IOnMapReadyCallback
	{
		void OnMapReady (GoogleMap googleMap);
	}

	public sealed class GoogleMap : Java.Lang.Object
	{
		internal readonly List<Marker> Markers = new List<Marker> ();
		internal IInfoWindowAdapter InfoWindowAdapter;

		internal GoogleMap () { }

		public CameraPosition CameraPosition { get; private set; } = new CameraPosition (new LatLng (0, 0), 2);

		public Marker AddMarker (MarkerOptions options)
		{
			var m = new Marker (options);
			Markers.Add (m);
			return m;
		}

		public void AnimateCamera (CameraUpdate update) { CameraPosition = update.Position; }
		public void Clear () => Markers.Clear ();
		public void SetInfoWindowAdapter (IInfoWindowAdapter adapter) { InfoWindowAdapter = adapter; }

		public interface IInfoWindowAdapter
		{
			View GetInfoWindow (Marker marker);
			View GetInfoContents (Marker marker);
		}
	}

	public sealed class CameraUpdateFactory : Java.Lang.Object
	{
		public static CameraUpdate NewLatLngZoom (LatLng latLng, float zoom) => new CameraUpdate (new CameraPosition (latLng, zoom));
	}

	public sealed class CameraUpdate : Java.Lang.Object
	{
		internal readonly CameraPosition Position;
		internal CameraUpdate (CameraPosition position) { Position = position; }
	}
}

namespace Android.Gms.Maps.Model
{
	public sealed class MarkerOptions : Java.Lang.Object
	{
		internal string Title, Snippet;
		internal LatLng Position;

		public MarkerOptions SetTitle (string title) { Title = title; return this; }
		public MarkerOptions SetSnippet (string snippet) { Snippet = snippet; return this; }
		public MarkerOptions SetPosition (LatLng latlng) { Position = latlng; return this; }
	}

	public sealed class LatLng : Java.Lang.Object
	{
		public readonly double Latitude, Longitude;
		public LatLng (double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
	}

	public sealed class Marker : Java.Lang.Object
	{
		internal readonly LatLng Position;
		internal Marker (MarkerOptions o) { Title = o.Title; Snippet = o.Snippet; Position = o.Position; }
		public string Title { get; }
		public string Snippet { get; }
	}

	public sealed class CameraPosition : Java.Lang.Object
	{
		internal readonly float Zoom;
		internal CameraPosition (LatLng target, float zoom) { Target = target; Zoom = zoom; }
		public LatLng Target { get; }
	}
}

namespace Android.Hardware.Camera2
{
	public abstract class CameraCaptureSession : Java.Lang.Object
	{
		public abstract class CaptureCallback : Java.Lang.Object
		{
			public virtual void OnCaptureCompleted (CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result) { }
			public virtual void OnCaptureProgressed (CameraCaptureSession session, CaptureRequest request, CaptureResult partialResult) { }
		}
	}

	public sealed class CaptureRequest : Java.Lang.Object
	{
		internal CaptureRequest () { }
	}

	public class CaptureResult : Java.Lang.Object
	{
		internal readonly Dictionary<Key, Java.Lang.Object> Values = new Dictionary<Key, Java.Lang.Object> ();

		internal CaptureResult () { }

		public static Key ControlAfState { get; } = new Key ();
		public static Key ControlAeState { get; } = new Key ();
		public Java.Lang.Object Get (Key key) => Values.TryGetValue (key, out var v) ? v : null;

		public sealed class Key : Java.Lang.Object
		{
			internal Key () { }
		}
	}

	public sealed class TotalCaptureResult : CaptureResult
	{
		internal TotalCaptureResult () { }
	}

	public enum ControlAFState
	{
		FocusedLocked = 4,
		NotFocusedLocked = 5,
	}

	public enum ControlAEState
	{
		Converged = 2,
		FlashRequired = 4,
		Precapture = 5,
	}
}

namespace Xamarin.Geolocation
{
	public class Geolocator
	{
		public Geolocator (Android.Content.Context context) { }

		public double DesiredAccuracy { get; set; }
		public event EventHandler<PositionEventArgs> PositionChanged;
		public bool IsListening => false;
		public bool IsGeolocationAvailable => true;
		public bool IsGeolocationEnabled => Device.Latitude != null;
		public void StopListening () { }

		public Task<Position> GetPositionAsync (int timeout, CancellationToken cancelToken)
		{
			if (Device.Latitude is double lat && Device.Longitude is double lon)
				return Task.FromResult (new Position { Latitude = lat, Longitude = lon });
			return Task.FromException<Position> (new TaskCanceledException ());
		}
	}

	public class Position
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Altitude { get; set; }
		public double Heading { get; set; }
		public double Speed { get; set; }
	}

	public class PositionEventArgs : EventArgs
	{
		public PositionEventArgs (Position position) { Position = position; }
		public Position Position { get; }
	}
}

namespace Xamarin.Mobile
{
	// The app imports this namespace and uses no type from it.
	internal static class NamespaceAnchor { }
}

namespace Xamarin
{
	public static class Insights
	{
		public static bool IsInitialized { get; private set; }
		public static event EventHandler<bool> HasPendingCrashReport { add { } remove { } }

		public static void Initialize (string apiKey, Android.Content.Context appContext) { IsInitialized = true; }
		public static void Identify (string uid, IDictionary<string, string> table) { }
		public static Task PurgePendingCrashReports () => Task.CompletedTask;
		public static void Report (Exception exception, string key, string value, Severity warningLevel) { }

		public enum Severity
		{
			Warning = 1,
		}
	}
}
