// Stand-in of Google Play Services Maps (Android.Gms.Maps), Android.Hardware.Camera2, Xamarin.Mobile
// (Xamarin.Geolocation), Xamarin Insights, Android.Media and Java.Nio as the camera uses them: a map
// records its markers and camera, the camera gives a blank JPEG, the location is the one the phone
// sets, crash reporting does nothing.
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

		/// <summary>
		/// Moves the camera at once; the Maps SDK animates it over time.
		/// </summary>
		public void AnimateCamera (CameraUpdate update) { CameraPosition = update.Position; }
		public void Clear () => Markers.Clear ();
		/// <summary>
		/// The adapter is only stored; this stub never asks it for a view, unlike the Maps SDK,
		/// which calls it when a marker's info window opens.
		/// </summary>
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
	// One camera; a capture completes with the focus locked and the exposure converged, and a
	// capture into an image reader gives it a blank JPEG.
	public sealed class CameraManager : Java.Lang.Object
	{
		internal CameraManager () { }
		public string[] GetCameraIdList () => new[] { "0" };
		/// <summary>
		/// The callback always runs on the main looper, whatever handler is given, and only
		/// OnOpened is ever called.
		/// </summary>
		public void OpenCamera (string cameraId, CameraDevice.StateCallback callback, Handler handler) => Looper.Main.Post (() => callback.OnOpened (new CameraDevice ()));
	}

	public class CameraDevice : Java.Lang.Object
	{
		internal CameraDevice () { }

		/// <summary>
		/// Does nothing here; on Android it releases the camera.
		/// </summary>
		public void Close () { }
		public CaptureRequest.Builder CreateCaptureRequest (CameraTemplate templateType) => new CaptureRequest.Builder ();
		/// <summary>
		/// Always succeeds and ignores the outputs; on Android, OnConfigureFailed can be called
		/// instead.
		/// </summary>
		public void CreateCaptureSession (IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler) => Looper.Main.Post (() => callback.OnConfigured (new CameraCaptureSession ()));

		public abstract class StateCallback : Java.Lang.Object
		{
			public abstract void OnOpened (CameraDevice camera);
			public abstract void OnDisconnected (CameraDevice camera);
			public abstract void OnError (CameraDevice camera, CameraError error);
		}
	}

	public class CameraCaptureSession : Java.Lang.Object
	{
		bool closed;

		internal CameraCaptureSession () { }

		public void Close () { closed = true; }
		/// <summary>
		/// Starts nothing and returns 0; Android keeps capturing with this request and returns a
		/// sequence id.
		/// </summary>
		public int SetRepeatingRequest (CaptureRequest request, CaptureCallback listener, Handler handler) => 0;
		public void StopRepeating () { }

		public int Capture (CaptureRequest request, CaptureCallback listener, Handler handler)
		{
			Looper.Main.Post (() => {
				if (closed)
					return;
				listener?.OnCaptureCompleted (this, request, new TotalCaptureResult ());
				foreach (var s in request.Targets)
					s.Reader?.Deliver ();
			});
			return 0;
		}

		public abstract class StateCallback : Java.Lang.Object
		{
			public abstract void OnConfigured (CameraCaptureSession session);
			public abstract void OnConfigureFailed (CameraCaptureSession session);
		}

		public abstract class CaptureCallback : Java.Lang.Object
		{
			public virtual void OnCaptureCompleted (CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result) { }
			public virtual void OnCaptureProgressed (CameraCaptureSession session, CaptureRequest request, CaptureResult partialResult) { }
		}
	}

	public sealed class CaptureRequest : Java.Lang.Object
	{
		internal readonly List<Surface> Targets = new List<Surface> ();

		CaptureRequest () { }

		public static Key ControlAfTrigger { get; } = new Key ();
		public static Key ControlAePrecaptureTrigger { get; } = new Key ();

		public sealed class Key : Java.Lang.Object
		{
			internal Key () { }
		}

		public sealed class Builder : Java.Lang.Object
		{
			readonly List<Surface> targets = new List<Surface> ();

			internal Builder () { }

			public void AddTarget (Surface outputTarget) => targets.Add (outputTarget);
			/// <summary>
			/// Ignores the key and value; Android stores them in the request.
			/// </summary>
			public void Set (Key key, Java.Lang.Object value) { }

			public CaptureRequest Build ()
			{
				var r = new CaptureRequest ();
				r.Targets.AddRange (targets);
				return r;
			}
		}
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
		internal TotalCaptureResult ()
		{
			Values [ControlAfState] = (int)ControlAFState.FocusedLocked;
			Values [ControlAeState] = (int)ControlAEState.Converged;
		}
	}

	public enum CameraTemplate
	{
		Preview = 1,
		StillCapture = 2,
	}

	public enum CameraError
	{
		CameraInUse = 1,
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

	public enum ControlAFTrigger
	{
		Start = 1,
		Cancel = 2,
	}

	public enum ControlAEPrecaptureTrigger
	{
		Start = 1,
	}
}

namespace Android.Media
{
	public class ImageReader : Java.Lang.Object
	{
		IOnImageAvailableListener listener;
		bool ready;

		ImageReader () { Surface = new Surface (this); }

		/// <summary>
		/// Size, format and image count are ignored in this stub.
		/// </summary>
		public static ImageReader NewInstance (int width, int height, Android.Graphics.ImageFormatType format, int maxImages) => new ImageReader ();
		public Surface Surface { get; }
		public void SetOnImageAvailableListener (IOnImageAvailableListener listener, Handler handler) { this.listener = listener; }
		public void Close () { listener = null; }

		public Image AcquireLatestImage ()
		{
			if (!ready)
				return null;
			ready = false;
			return new Image ();
		}

		internal void Deliver ()
		{
			ready = true;
			Looper.Main.Post (() => listener?.OnImageAvailable (this));
		}

		public interface IOnImageAvailableListener
		{
			void OnImageAvailable (ImageReader reader);
		}
	}

	public class Image : Java.Lang.Object
	{
		// A blank 8x8 grey baseline JPEG.
		static readonly byte[] blank = Convert.FromBase64String ("/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQH/wAALCAAIAAgBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAAAP/EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAD8AP//Z");

		internal Image () { }

		public Plane[] GetPlanes () => new[] { new Plane () };
		public void Close () { }

		public class Plane : Java.Lang.Object
		{
			internal Plane () { }
			public Java.Nio.ByteBuffer Buffer { get; } = new Java.Nio.ByteBuffer (blank);
		}
	}
}

namespace Java.Nio
{
	public class ByteBuffer : Java.Lang.Object
	{
		readonly byte[] data;
		int position;

		internal ByteBuffer (byte[] data) { this.data = data; }

		public int Remaining () => data.Length - position;

		public ByteBuffer Get (byte[] dst)
		{
			// Too long a destination throws ArgumentException from Array.Copy here, where Java
			// throws BufferUnderflowException.
			Array.Copy (data, position, dst, 0, dst.Length);
			position += dst.Length;
			return this;
		}
	}
}

namespace Xamarin.Geolocation
{
	public class Geolocator
	{
		public Geolocator (Android.Content.Context context) { }

		/// <summary>
		/// Stored but has no effect in this stub.
		/// </summary>
		public double DesiredAccuracy { get; set; }
		public event EventHandler<PositionEventArgs> PositionChanged;
		/// <summary>
		/// Listening never starts in this stub and PositionChanged is never raised.
		/// </summary>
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
