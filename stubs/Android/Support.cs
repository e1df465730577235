// Stand-in of the Android Support libraries (Xamarin.Android.Support v4, v7 AppCompat, Design):
// only the members the app calls. Fragments run through Android.StandIn.FragHost.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
	using View = Android.Views.View;

	public class Fragment : Java.Lang.Object, IFrag
	{
		readonly FragState state = new FragState ();

		public virtual View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnActivityCreated (Bundle savedInstanceState) { }
		public virtual void OnResume () { }
		public virtual void OnPause () { }
		public virtual void OnDestroy () { }
		public virtual void OnActivityResult (int requestCode, int resultCode, Intent data) { }
		public virtual void OnCreateOptionsMenu (IMenu menu, MenuInflater inflater) { }
		public virtual bool OnOptionsItemSelected (IMenuItem item) => false;

		public FragmentActivity Activity => state.Activity as FragmentActivity;
		public Context Context => state.Activity;
		public bool IsAdded => state.Added;
		/// <summary>
		/// Always false in this stub; in Android the value follows the hide and show transactions
		/// done on the fragment.
		/// </summary>
		public bool IsHidden => false;
		public bool HasOptionsMenu { get => state.HasMenu; set => state.HasMenu = value; }
		public FragmentManager ChildFragmentManager => (state.Child ??= new FragHost (null, this)).Support;
		public FragmentManager FragmentManager => state.Host?.Support;
		public string GetString (int resId) => Res.String (resId);
		public void StartActivity (Intent intent) => Sys.Start (intent, state.Activity, -1, null);
		public void StartActivityForResult (Intent intent, int requestCode) => Sys.Start (intent, state.Activity, requestCode, this);

		FragState IFrag.S => state;
		/// <summary>
		/// The saved state handed to OnCreateView is always null here, even where Android would
		/// pass back a Bundle saved before the fragment was recreated.
		/// </summary>
		View IFrag.Create (LayoutInflater inflater, ViewGroup container) => OnCreateView (inflater, container, null);
		void IFrag.Created () => OnActivityCreated (null);
		void IFrag.Resume () => OnResume ();
		void IFrag.Pause () => OnPause ();
		void IFrag.Destroy () => OnDestroy ();
		void IFrag.Menu (IMenu menu, MenuInflater inflater) => OnCreateOptionsMenu (menu, inflater);
		bool IFrag.Select (IMenuItem item) => OnOptionsItemSelected (item);
		void IFrag.Result (int requestCode, int resultCode, Intent data) => OnActivityResult (requestCode, resultCode, data);
	}

	public class FragmentActivity : Android.App.Activity
	{
		public FragmentManager SupportFragmentManager => Support.Support;
		public void SupportInvalidateOptionsMenu () => Sys.QueueMenu (this);
	}

	public class FragmentManager : Java.Lang.Object
	{
		internal readonly FragHost Host;

		internal FragmentManager (FragHost host) { Host = host; }

		public FragmentTransaction BeginTransaction () => new FragmentTransaction (Host);
		public Fragment FindFragmentById (int id) => Host.FindById (id) as Fragment;
		public void PopBackStack () => Looper.Main.Post (() => Host.Pop ());
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragHost host;
		readonly List<FragOp> ops = new List<FragOp> ();

		internal FragmentTransaction (FragHost host) { this.host = host; }

		public FragmentTransaction Replace (int containerViewId, Fragment fragment) { ops.Add (new FragOp ('r', fragment, containerViewId)); return this; }
		public int Commit () => host.Commit (ops, false);
	}

	public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
	{
		internal readonly FragmentManager Manager;

		public FragmentPagerAdapter (FragmentManager fm) { Manager = fm; }

		public abstract Fragment GetItem (int position);
	}
}

namespace Android.Support.V4.View
{
	using View = Android.Views.View;

	public abstract class PagerAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
	}

	// Shows the fragment of the current page only (the adapter's GetItem), in place of the last one.
	public class ViewPager : ViewGroup
	{
		PagerAdapter adapter;
		IPageTransformer transformer;
		IFrag page;
		bool queued;
		internal int Current;

		public ViewPager (Context context) : base (context) { }

		public PagerAdapter Adapter {
			get => adapter;
			set { adapter = value; Current = 0; Queue (); }
		}

		public event EventHandler<PageSelectedEventArgs> PageSelected;

		public void SetCurrentItem (int item, bool smoothScroll)
		{
			if (adapter == null)
				return;
			item = Math.Max (0, Math.Min (item, adapter.Count - 1));
			if (item == Current)
				return;
			Current = item;
			PageSelected?.Invoke (this, new PageSelectedEventArgs (item));
			Queue ();
		}

		/// <summary>
		/// Only the transformer is kept: reverseDrawingOrder is ignored, and Populate calls it once
		/// with position 0 for the first child, where Android calls it for every page as the pages
		/// scroll.
		/// </summary>
		public void SetPageTransformer (bool reverseDrawingOrder, IPageTransformer transformer) { this.transformer = transformer; }

		void Queue ()
		{
			if (queued)
				return;
			queued = true;
			Looper.Main.Post (Populate);
		}

		void Populate ()
		{
			queued = false;
			if (!(adapter is Android.Support.V4.App.FragmentPagerAdapter a) || !a.Manager.Host.Alive)
				return;
			if (page != null)
				a.Manager.Host.Remove (page);
			page = a.GetItem (Current);
			a.Manager.Host.Add (page, Id, this);
			if (transformer != null && ChildCount > 0)
				transformer.TransformPage (GetChildAt (0), 0);
		}

		internal override string Show () => $"page {Current} of {adapter?.Count ?? 0}";

		public class PageSelectedEventArgs : EventArgs
		{
			public PageSelectedEventArgs (int position) { Position = position; }
			public int Position { get; }
		}

		public interface IPageTransformer
		{
			void TransformPage (Android.Views.View page, float position);
		}
	}

	public sealed class MenuItemCompat : Java.Lang.Object
	{
		public static Android.Views.View GetActionView (IMenuItem item) => ((MenuItem)item).ActionView;
	}

	public class ViewCompat : Java.Lang.Object
	{
		/// <summary>
		/// Answers true only for a ListView scrolled past its first row with a negative direction;
		/// Android answers for any view and for both directions.
		/// </summary>
		public static bool CanScrollVertically (Android.Views.View v, int direction) => direction < 0 && v is ListView l && l.FirstVisiblePosition > 0;
	}
}

namespace Android.Support.V4.Widget
{
	using View = Android.Views.View;

	public class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout (Context context) : base (context) { }
		public SwipeRefreshLayout (Context context, IAttributeSet attrs) : base (context) { }

		/// <summary>
		/// Always false in this stub, so Pull always starts a refresh; Android's version asks
		/// whether the child can still scroll up.
		/// </summary>
		public virtual bool CanChildScrollUp () => false;
		public void SetColorSchemeResources (params int[] colorResIds) { }
		public event EventHandler Refresh;
		public bool Refreshing { get; set; }

		internal void Pull ()
		{
			if (CanChildScrollUp ())
				return;
			Refreshing = true;
			Refresh?.Invoke (this, EventArgs.Empty);
		}
	}

	public class DrawerLayout : ViewGroup
	{
		public DrawerLayout (Context context) : base (context) { }
		/// <summary>
		/// Does nothing in this stub; Android closes any open drawer.
		/// </summary>
		public void CloseDrawers () { }
	}
}

namespace Android.Support.V4.Content
{
	// The app imports this namespace and uses no type from it.
	internal static class NamespaceAnchor { }
}

namespace Android.Support.V7.App
{
	public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
	{
		internal ActionBar Bar;

		public void SetSupportActionBar (Android.Support.V7.Widget.Toolbar toolbar)
		{
			HasActionBar = toolbar != null;
			Sys.QueueMenu (this);
		}

		public ActionBar SupportActionBar => Bar ??= new ActionBar (this);
	}

	public class ActionBar : Java.Lang.Object
	{
		readonly Android.App.Activity activity;
		internal bool Up;

		internal ActionBar (Android.App.Activity activity) { this.activity = activity; }

		public void SetDisplayHomeAsUpEnabled (bool showHomeAsUp) { Up = showHomeAsUp; }
		public void SetTitle (int resId) { activity.Title = Res.String (resId); }
		public string Title { get => activity.Title; set => activity.Title = value; }
	}
}

namespace Android.Support.V7.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar (Context context) : base (context) { }
	}

	public class SearchView : LinearLayout
	{
		public SearchView (Context context) : base (context) { }

		public string QueryHint { get; set; }
		public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

		internal void Submit (string query) => QueryTextSubmit?.Invoke (this, new QueryTextSubmitEventArgs (false, query));

		public class QueryTextSubmitEventArgs : EventArgs
		{
			public QueryTextSubmitEventArgs (bool handled, string query) { Handled = handled; Query = query; }
			public bool Handled { get; set; }
			public string Query { get; }
		}
	}
}

namespace Android.Support.Design.Widget
{
	public sealed class Snackbar : Java.Lang.Object
	{
		internal string Text, ActionText;
		internal Action<View> Action;

		Snackbar () { }

		public static Snackbar Make (View view, string text, int duration)
		{
			if (view == null)
				throw new ArgumentException ("No suitable parent found from the given view. Please provide a valid view.");
			// Here only a null view throws and the duration is ignored; Android looks up a
			// suitable parent layout from the view and throws when it finds none.
			return new Snackbar { Text = text, View = new ViewGroup (view.Ctx) };
		}

		public Snackbar SetAction (string text, Action<View> listener) { ActionText = text; Action = listener; return this; }
		public View View { get; private set; }
		public void Show () { Sys.Snack = this; }
	}
}
