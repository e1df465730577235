/*
 * Runs a Camera2 preview in a TextureView and takes one 640x480 JPEG still through an ImageReader.
 * Opening goes from OpenCamera through DeviceCallback.Opened to StartPreview, and then to
 * SessionCallback.Configured, which starts the repeating preview. A capture then moves through the
 * STATE_ constants held in mState. LockFocus sets it, and so do the public steps
 * RunPrecaptureSequence, CaptureStillPicture and UnlockFocus. OnPause closes the session, the
 * device and the reader, so OpenCamera must run again before another capture.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Media;
using Android.OS;
using Android.Views;

using DaltaRex.Fragments;
using DaltaRex.Listeners;
using PelriTra;

namespace DaltaRex
{
	/// <summary>
	/// Takes the punch photo. A tap on the picture button locks the focus; CameraCaptureListener
	/// then moves mState on to the still capture, whose JPEG becomes Utilities.PunchUserPicture
	/// before Back returns to the clock screen.
	/// </summary>
	public class Camera2BasicFragment : BaseFragment, ImageReader.IOnImageAvailableListener
	{
		/// <summary>
		/// The steps of one capture, in order; mState always holds one of them.
		/// </summary>
		public const int STATE_PREVIEW = 0;
		public const int STATE_WAITING_LOCK = 1;
		public const int STATE_WAITING_PRECAPTURE = 2;
		public const int STATE_WAITING_NON_PRECAPTURE = 3;
		public const int STATE_PICTURE_TAKEN = 4;

		/// <summary>
		/// Public because CameraCaptureListener is given this fragment (see OnCreateView) and works
		/// from its state.
		/// </summary>
		public int mState = STATE_PREVIEW;

		TextureView textureView;
		CameraDevice cameraDevice;
		CameraCaptureSession captureSession;
		CaptureRequest.Builder previewBuilder;
		CaptureRequest previewRequest;
		ImageReader imageReader;
		CameraCaptureListener captureListener;

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);
			var view = inflater.Inflate (Resource.Layout.fragment_camera2_basic, null);
			textureView = view.FindViewById<TextureView> (Resource.Id.texture);
			// The surface may not exist yet when the view is made; OnResume covers the case where
			// it already does.
			textureView.SurfaceTextureAvailable += (sender, e) => OpenCamera ();
			view.FindViewById (Resource.Id.picture).Click += (sender, e) => LockFocus ();
			captureListener = new CameraCaptureListener (this);
			AddFragmentToGoBack (typeof(TravelTimeFragment));
			return view;
		}

		public override void OnResume ()
		{
			base.OnResume ();
			if (textureView.IsAvailable)
			{
				OpenCamera ();
			}
		}

		public override void OnPause ()
		{
			// Closing the session comes before closing the device it belongs to. The nulled fields
			// make LockFocus and UnlockFocus return early until the camera is open again.
			if (captureSession != null)
			{
				captureSession.Close ();
				captureSession = null;
			}
			if (cameraDevice != null)
			{
				cameraDevice.Close ();
				cameraDevice = null;
			}
			if (imageReader != null)
			{
				imageReader.Close ();
				imageReader = null;
			}
			base.OnPause ();
		}

		void OpenCamera ()
		{
			var manager = (CameraManager)Activity.GetSystemService (Context.CameraService);
			// The reader holds at most one image, so each still must be closed (see
			// OnImageAvailable) before the next can be acquired.
			imageReader = ImageReader.NewInstance (640, 480, ImageFormatType.Jpeg, 1);
			imageReader.SetOnImageAvailableListener (this, null);
			// Uses whichever camera the device lists first. A null handler runs the callbacks on
			// the calling thread's looper.
			manager.OpenCamera (manager.GetCameraIdList () [0], new DeviceCallback { Opened = StartPreview }, null);
		}

		/// <summary>
		/// The preview repeats into the texture with captureListener, which watches the focus and
		/// exposure states.
		/// </summary>
		void StartPreview (CameraDevice camera)
		{
			cameraDevice = camera;
			var surface = new Surface (textureView.SurfaceTexture);
			previewBuilder = camera.CreateCaptureRequest (CameraTemplate.Preview);
			previewBuilder.AddTarget (surface);
			// Both surfaces must belong to the session: the texture for the preview and the reader
			// for the still capture.
			camera.CreateCaptureSession (new List<Surface> { surface, imageReader.Surface }, new SessionCallback { Configured = session =>
				{
					captureSession = session;
					// Built before any trigger is set on previewBuilder, so this saved request
					// carries none; UnlockFocus repeats it to resume a plain preview.
					previewRequest = previewBuilder.Build ();
					captureSession.SetRepeatingRequest (previewRequest, captureListener, null);
				} }, null);
		}

		void LockFocus ()
		{
			if (captureSession == null)
			{
				return;
			}
			previewBuilder.Set (CaptureRequest.ControlAfTrigger, (int)ControlAFTrigger.Start);
			mState = STATE_WAITING_LOCK;
			// A single capture; the repeating preview keeps running beside it.
			captureSession.Capture (previewBuilder.Build (), captureListener, null);
		}

		public void RunPrecaptureSequence ()
		{
			previewBuilder.Set (CaptureRequest.ControlAePrecaptureTrigger, (int)ControlAEPrecaptureTrigger.Start);
			mState = STATE_WAITING_PRECAPTURE;
			captureSession.Capture (previewBuilder.Build (), captureListener, null);
		}

		public void CaptureStillPicture ()
		{
			mState = STATE_PICTURE_TAKEN;
			var builder = cameraDevice.CreateCaptureRequest (CameraTemplate.StillCapture);
			builder.AddTarget (imageReader.Surface);
			// Stops the preview frames so that only the still request goes to the session.
			// UnlockFocus restarts them.
			captureSession.StopRepeating ();
			captureSession.Capture (builder.Build (), new CameraCaptureStillPictureSessionCallback (this), null);
		}

		/// <summary>
		/// Back to the preview, unless the camera was closed meanwhile.
		/// </summary>
		public void UnlockFocus ()
		{
			if (captureSession == null)
			{
				return;
			}
			// The cancel trigger is sent once, then the stored trigger-free previewRequest repeats
			// again.
			previewBuilder.Set (CaptureRequest.ControlAfTrigger, (int)ControlAFTrigger.Cancel);
			captureSession.Capture (previewBuilder.Build (), captureListener, null);
			mState = STATE_PREVIEW;
			captureSession.SetRepeatingRequest (previewRequest, captureListener, null);
		}

		public void OnImageAvailable (ImageReader reader)
		{
			var image = reader.AcquireLatestImage ();
			// For a JPEG image, plane 0 holds the whole compressed file, and Remaining gives its
			// length in bytes.
			var buffer = image.GetPlanes () [0].Buffer;
			var bytes = new byte [buffer.Remaining ()];
			buffer.Get (bytes);
			// Closed right after copying, since the reader allows only one image at a time.
			image.Close ();
			Utilities.PunchUserPicture = bytes;
			// The reader's callback may not be on the UI thread. The Back here shows the back
			// target set in OnCreateView.
			MyActivity.RunOnUiThread (MyActivity.OnBackPressed);
		}

		class DeviceCallback : CameraDevice.StateCallback
		{
			public Action<CameraDevice> Opened;

			public override void OnOpened (CameraDevice camera)
			{
				Opened (camera);
			}

			public override void OnDisconnected (CameraDevice camera)
			{
				camera.Close ();
			}

			public override void OnError (CameraDevice camera, CameraError error)
			{
				camera.Close ();
			}
		}

		class SessionCallback : CameraCaptureSession.StateCallback
		{
			public Action<CameraCaptureSession> Configured;

			public override void OnConfigured (CameraCaptureSession session)
			{
				Configured (session);
			}

			public override void OnConfigureFailed (CameraCaptureSession session)
			{
			}
		}
	}
}
