/*
 * Drives the still-capture state machine of Camera2BasicFragment, reading autofocus and
 * auto-exposure states from both partial and completed results and advancing owner.mState. While
 * waiting for a focus lock, it either captures at once or starts a precapture sequence. During
 * precapture the state moves on once exposure enters precapture or needs flash, and the picture is
 * taken once exposure leaves precapture.
 */
using System;
using Android.Hardware.Camera2;
using Android.OS;

namespace DaltaRex.Listeners
{
	public class CameraCaptureListener : CameraCaptureSession.CaptureCallback
	{
		readonly Camera2BasicFragment owner;
		public CameraCaptureListener(Camera2BasicFragment owner)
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
			Process(result);
		}

		public override void OnCaptureProgressed(CameraCaptureSession session, CaptureRequest request,
		                                         CaptureResult partialResult)
		{
			Process(partialResult);
		}

		void Process(CaptureResult result)
		{
			switch (owner.mState)
			{
			case Camera2BasicFragment.STATE_WAITING_LOCK:
				
				var afState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAfState);
				if (afState == null)
				{
					// When the result reports no autofocus state, the picture is taken at once and
					// mState is left unchanged.
					owner.CaptureStillPicture();
				}
				else if ((((int)ControlAFState.FocusedLocked) == afState.IntValue()) ||
					(((int)ControlAFState.NotFocusedLocked) == afState.IntValue()))
				{
					
					var aeState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);
					// Exposure counts as ready when it has converged or is not reported; otherwise
					// a precapture sequence is started.
					if (aeState == null || aeState.IntValue() == ((int)ControlAEState.Converged))
					{
						owner.mState = Camera2BasicFragment.STATE_PICTURE_TAKEN;
						owner.CaptureStillPicture();
					}
					else
					{
						owner.RunPrecaptureSequence();
					}
				}
			break;
		
		case Camera2BasicFragment.STATE_WAITING_PRECAPTURE:
			
			var aeStateNew = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);
			if (aeStateNew == null || aeStateNew.IntValue() == ((int)ControlAEState.Precapture) ||
				aeStateNew.IntValue() == ((int)ControlAEState.FlashRequired))
			{
				owner.mState = Camera2BasicFragment.STATE_WAITING_NON_PRECAPTURE;
			}
			break;

		case Camera2BasicFragment.STATE_WAITING_NON_PRECAPTURE:
			
			var aeStateNonPre = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);
			// Any exposure state other than precapture, or none at all, ends the wait and takes
			// the picture.
			if (aeStateNonPre == null || aeStateNonPre.IntValue() != ((int)ControlAEState.Precapture))
			{
				owner.mState = Camera2BasicFragment.STATE_PICTURE_TAKEN;
				owner.CaptureStillPicture();
			}
			break;
		}
	}
}
}
