/*
 * Calls UnlockFocus on the owning Camera2BasicFragment when a still-picture capture completes; the
 * constructor rejects a null owner.
 */
using System;
using Android.Hardware.Camera2;
using Android.Util;

namespace DaltaRex.Listeners
{
	public class CameraCaptureStillPictureSessionCallback : 
	CameraCaptureSession.CaptureCallback
	{
		readonly Camera2BasicFragment owner;

		public CameraCaptureStillPictureSessionCallback(Camera2BasicFragment owner)
		{
			if (owner == null)
			{
				throw new ArgumentNullException("owner");
			}
			this.owner = owner;
		}

		public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request,
		                                        TotalCaptureResult result)
		{
			owner.UnlockFocus();
		}

		static readonly string TAG = "CameraCaptureStillPictureSessionCallback";
	}
}
