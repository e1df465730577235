// Part of the Android stand-in: the app's one UI thread (the platform's main looper). Every
// post, RunOnUiThread and await of the app runs here; the phone waits until nothing is queued,
// no async-void method of the app is still running and the shown activity is not blank (an
// activity with no content that has not finished still works, as on a Task.Run of its own) and
// no web request of the app is under way (an un-awaited call still works).
using System;
using System.Collections.Concurrent;
using System.Diagnostics.Tracing;
using System.Threading;

namespace Android.StandIn
{
	internal sealed class Looper : SynchronizationContext
	{
		internal static readonly Looper Main = new Looper ();
		readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)> ();
		Thread thread;
		int pending, operations, requests;
		// When a web request last ended whose answer has not come back to this thread yet (0: none).
		long answered;
		volatile bool blank;
		readonly HttpEvents http = new HttpEvents ();

		// HttpClient's own events: a request stops once its answer is read, just before the await
		// that waits for it goes on.
		sealed class HttpEvents : EventListener
		{
			protected override void OnEventSourceCreated (EventSource source)
			{
				if (source.Name == "System.Net.Http")
					EnableEvents (source, EventLevel.Informational);
			}

			protected override void OnEventWritten (EventWrittenEventArgs e)
			{
				if (e.EventName == "RequestStart")
					Interlocked.Increment (ref Main.requests);
				else if (e.EventName == "RequestStop") {
					Volatile.Write (ref Main.answered, Environment.TickCount64);
					Interlocked.Decrement (ref Main.requests);
				}
			}
		}

		internal bool OnThread => Thread.CurrentThread == thread;
		internal bool Idle => Volatile.Read (ref pending) == (OnThread ? 1 : 0) && Volatile.Read (ref operations) == 0 && Volatile.Read (ref requests) == 0 && !blank
			&& (Volatile.Read (ref answered) is var t && (t == 0 || Environment.TickCount64 - t > 1000));

		public override void Post (SendOrPostCallback d, object state)
		{
			lock (queue)
				if (thread == null) {
					thread = new Thread (Loop) { IsBackground = true, Name = "main" };
					thread.Start ();
				}
			Interlocked.Increment (ref pending);
			Volatile.Write (ref answered, 0);
			queue.Add ((d, state));
		}

		internal void Post (Action action) => Post (_ => action (), null);

		public override void OperationStarted () => Interlocked.Increment (ref operations);
		public override void OperationCompleted () => Interlocked.Decrement (ref operations);
		public override SynchronizationContext CreateCopy () => this;

		void Loop ()
		{
			SetSynchronizationContext (this);
			foreach (var (d, state) in queue.GetConsumingEnumerable ()) {
				try {
					d (state);
				} catch (Exception e) {
					Sys.Crash (e);
				} finally {
					blank = Sys.Top is { IsFinishing: false } a && a.Decor.ChildCount == 0;
					Interlocked.Decrement (ref pending);
				}
			}
		}
	}
}
