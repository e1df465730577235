// Stand-in of the Android API (Mono.Android): Android.Views, Android.Views.InputMethods,
// Android.Graphics, Android.Graphics.Drawables and Android.Widget. Views keep their state in plain
// fields; the phone (Android.StandIn.Phone) reads and drives them.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
	public class View : Java.Lang.Object
	{
		internal readonly Context Ctx;
		internal ViewGroup ParentView;
		internal string Kind, Name;
		internal int Image;

		public View (Context context) { Ctx = context; }

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<ViewDetachedFromWindowEventArgs> ViewDetachedFromWindow;

		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Clickable { get; set; }
		public bool Pressed { get; internal set; }
		public Java.Lang.Object Tag { get; set; }
		public int Id { get; set; } = -1;
		/// <summary>
		/// Top, Width, Height and PaddingTop are always 0 in this stub, where Android gives the
		/// values measured in layout.
		/// </summary>
		public int Top => 0;
		public int Width => 0;
		public int Height => 0;
		public int PaddingTop => 0;
		public float TranslationX { get; set; }
		public float ScaleX { get; set; } = 1;
		public float ScaleY { get; set; } = 1;
		public float Alpha { get; set; } = 1;
		public Drawable Background { get; set; }
		public IBinder WindowToken => Sys.Token;

		/// <summary>
		/// Both setters ignore their argument here, so Background keeps its old value; Android sets
		/// the view's background.
		/// </summary>
		public void SetBackgroundColor (Color color) { }
		public void SetBackgroundResource (int resid) { }
		public View FindViewById (int id) => Find (id);
		public T FindViewById<T> (int id) where T : View => (T)Find (id);
		public bool Post (Action action) { Looper.Main.Post (action); return true; }
		/// <summary>
		/// Always true in this stub; Android returns false when the view cannot take focus.
		/// </summary>
		public bool RequestFocus () { Sys.Focus (this); return true; }

		public bool PerformClick ()
		{
			Toggle ();
			Click?.Invoke (this, EventArgs.Empty);
			return Click != null;
		}

		internal bool PerformLongClick ()
		{
			Pressed = true;
			LongClick?.Invoke (this, new LongClickEventArgs (true));
			return LongClick != null;
		}

		internal void Detach () => ViewDetachedFromWindow?.Invoke (this, new ViewDetachedFromWindowEventArgs ());
		internal virtual void Toggle () { }
		internal virtual View Find (int id) => Id == id ? this : null;
		internal virtual string Show () => null;

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs (bool handled) { Handled = handled; }
			public bool Handled { get; set; }
		}

		public class ViewDetachedFromWindowEventArgs : EventArgs
		{
			internal ViewDetachedFromWindowEventArgs () { }
		}
	}

	public class ViewGroup : View
	{
		internal readonly List<View> Children = new List<View> ();

		public ViewGroup (Context context) : base (context) { }

		public int ChildCount => Children.Count;
		/// <summary>
		/// Only stored: nothing in this stub reads it, unlike Android, where BlockDescendants keeps
		/// focus away from the children.
		/// </summary>
		public DescendantFocusability DescendantFocusability { get; set; }
		public View GetChildAt (int index) => index >= 0 && index < Children.Count ? Children [index] : null;

		public void AddView (View child)
		{
			if (child.ParentView != null)
				throw new InvalidOperationException ("The specified child already has a parent. You must call removeView() on the child's parent first.");
			Children.Add (child);
			child.ParentView = this;
		}

		public void RemoveAllViews ()
		{
			foreach (var c in Children)
				c.ParentView = null;
			Children.Clear ();
		}

		internal void RemoveView (View child)
		{
			if (Children.Remove (child))
				child.ParentView = null;
		}

		internal override View Find (int id)
		{
			if (Id == id)
				return this;
			foreach (var c in Children) {
				var v = c.Find (id);
				if (v != null)
					return v;
			}
			return null;
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;
		readonly object owner;

		internal LayoutInflater (Context context, object owner) { this.context = context; this.owner = owner; }

		public View Inflate (int resource, ViewGroup root)
		{
			var v = Res.Inflate (resource, context, owner);
			if (root == null)
				return v;
			root.AddView (v);
			return root;
		}
	}

	public class MenuInflater : Java.Lang.Object
	{
		readonly Context context;

		internal MenuInflater (Context context) { this.context = context; }

		public void Inflate (int menuRes, IMenu menu) => Res.InflateMenu (menuRes, (Menu)menu, context);
	}

	public interface IMenu
	{
		void Clear ();
		void RemoveItem (int id);
		IMenuItem FindItem (int id);
	}

	public interface IMenuItem
	{
		int ItemId { get; }
	}

	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	[Flags]
	public enum GravityFlags
	{
		CenterHorizontal = 1,
		Center = 17,
	}

	public enum DescendantFocusability
	{
		BlockDescendants = 393216,
	}

	// Its surface is there once the view has been laid out (the next turn of the UI thread).
	public class TextureView : View
	{
		public TextureView (Context context) : base (context)
		{
			Looper.Main.Post (() => {
				SurfaceTexture = new SurfaceTexture ();
				SurfaceTextureAvailable?.Invoke (this, new SurfaceTextureAvailableEventArgs ());
			});
		}

		public bool IsAvailable => SurfaceTexture != null;
		public SurfaceTexture SurfaceTexture { get; private set; }
		public event EventHandler<SurfaceTextureAvailableEventArgs> SurfaceTextureAvailable;
		internal override string Show () => "(camera preview)";

		public class SurfaceTextureAvailableEventArgs : EventArgs
		{
			internal SurfaceTextureAvailableEventArgs () { }
		}
	}

	public class Surface : Java.Lang.Object
	{
		internal readonly Android.Media.ImageReader Reader;

		/// <summary>
		/// The texture argument is ignored here, while Android's surface draws into it.
		/// </summary>
		public Surface (SurfaceTexture surfaceTexture) { }
		internal Surface (Android.Media.ImageReader reader) { Reader = reader; }
	}

	public class KeyEvent : Java.Lang.Object
	{
		internal KeyEvent (Keycode code) { KeyCode = code; }
		public Keycode KeyCode { get; }
	}

	public enum Keycode
	{
		Enter = 66,
	}
}

namespace Android.Views.InputMethods
{
	public sealed class InputMethodManager : Java.Lang.Object
	{
		internal InputMethodManager () { }
		public bool HideSoftInputFromWindow (IBinder windowToken, HideSoftInputFlags flags) => true;
	}

	public enum HideSoftInputFlags
	{
		NotAlways = 2,
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color (int argb) { this.argb = argb; }
		public Color (int r, int g, int b) : this (Argb (255, r, g, b).argb) { }

		public static Color Rgb (int red, int green, int blue) => Argb (255, red, green, blue);
		public static Color Argb (int alpha, int red, int green, int blue) => new Color (alpha << 24 | (red & 255) << 16 | (green & 255) << 8 | blue & 255);
		public static Color Black => new Color (unchecked((int)0xff000000));
		public static Color Gray => new Color (unchecked((int)0xff888888));
		public static Color LightGray => new Color (unchecked((int)0xffd3d3d3));
		public static Color White => new Color (-1);
	}

	public class SurfaceTexture : Java.Lang.Object
	{
		internal SurfaceTexture () { }
	}

	public enum ImageFormatType
	{
		Jpeg = 256,
	}

	public enum TypefaceStyle
	{
		Bold = 1,
	}

	public class Typeface : Java.Lang.Object
	{
		internal Typeface () { }
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		internal Drawable () { }
	}
}

namespace Android.Widget
{
	using Android.Views;

	public class TextView : View
	{
		string text = "";
		internal string Hint;
		internal Action<string> Changed;

		public TextView (Context context) : base (context) { }

		public string Text {
			get => text;
			set { text = value ?? ""; Changed?.Invoke (text); }
		}

		public GravityFlags Gravity { get; set; }
		public event EventHandler<EditorActionEventArgs> EditorAction;

		/// <summary>
		/// The color, size and typeface setters keep nothing in this stub, and TextColors is always
		/// the same object; Android applies the values and reports the current colors.
		/// </summary>
		public void SetTextColor (Color color) { }
		public void SetTextColor (Android.Content.Res.ColorStateList colors) { }
		public Android.Content.Res.ColorStateList TextColors { get; } = new Android.Content.Res.ColorStateList ();
		public void SetTextSize (ComplexUnitType unit, float size) { }
		public void SetTypeface (Typeface tf, TypefaceStyle style) { }

		internal void Enter () => EditorAction?.Invoke (this, new EditorActionEventArgs (false, new KeyEvent (Keycode.Enter)));
		internal override string Show () => text.Length == 0 && Hint != null ? $"\"\" hint \"{Hint}\"" : $"\"{text}\"";

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs (bool handled, KeyEvent e) { Handled = handled; Event = e; }
			public KeyEvent Event { get; }
			public bool Handled { get; set; }
		}
	}

	public class EditText : TextView
	{
		public EditText (Context context) : base (context) { }
	}

	public class Button : TextView
	{
		public Button (Context context) : base (context) { }
	}

	public class ImageView : View
	{
		public ImageView (Context context) : base (context) { }
		/// <summary>
		/// Stores only the resource id; Android loads the image and shows it.
		/// </summary>
		public void SetImageResource (int resId) { Image = resId; }
	}

	public class ImageButton : ImageView
	{
		public ImageButton (Context context) : base (context) { }
	}

	public class CheckedTextView : TextView
	{
		public CheckedTextView (Context context) : base (context) { }
		public bool Checked { get; set; }
		internal override string Show () => (Checked ? "[x] " : "[ ] ") + base.Show ();
	}

	public class CompoundButton : Button
	{
		bool check;

		public CompoundButton (Context context) : base (context) { }

		public bool Checked {
			get => check;
			set {
				if (check == value)
					return;
				check = value;
				CheckedChange?.Invoke (this, new CheckedChangeEventArgs (value));
			}
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		internal override void Toggle () => Checked = !Checked;
		internal override string Show () => (Checked ? "[x] " : "[ ] ") + base.Show ();

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs (bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	public class Switch : CompoundButton
	{
		public Switch (Context context) : base (context) { }
	}

	public class ProgressBar : View
	{
		public ProgressBar (Context context) : base (context) { }
		public int Progress { get; set; }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout (Context context) : base (context) { }
		public Orientation Orientation { get; set; }
	}

	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout (Context context) : base (context) { }
	}

	public class NumberPicker : LinearLayout
	{
		public NumberPicker (Context context) : base (context) { }
		/// <summary>
		/// Value is not kept within MinValue..MaxValue in this stub; Android clamps it, or wraps it
		/// when the selector wheel wraps.
		/// </summary>
		public int MinValue { get; set; }
		public int MaxValue { get; set; }
		public int Value { get; set; }
		internal override string Show () => $"{Value} ({MinValue}..{MaxValue})";
	}

	public class DatePicker : ViewGroup
	{
		public DatePicker (Context context) : base (context) { }
		public System.DateTime DateTime { get; set; } = System.DateTime.Today;
		/// <summary>
		/// MinDate is only stored, so DateTime can still be set earlier; Android keeps the date at
		/// or after the minimum.
		/// </summary>
		public long MinDate { get; set; }
		internal override string Show () => DateTime.ToString ("yyyy-MM-dd");
	}

	public class AdapterView : ViewGroup
	{
		public AdapterView (Context context) : base (context) { }

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		internal void Fire (View row, int position, long id, bool longClick)
		{
			if (longClick)
				ItemLongClick?.Invoke (this, new ItemLongClickEventArgs (true, this, row, position, id));
			else
				ItemClick?.Invoke (this, new ItemClickEventArgs (this, row, position, id));
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs (AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs (bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
			public bool Handled { get; set; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	public class AbsListView : AdapterView
	{
		public AbsListView (Context context) : base (context) { }

		public interface IOnScrollListener
		{
			void OnScroll (AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
			void OnScrollStateChanged (AbsListView view, ScrollState scrollState);
		}
	}

	public enum ScrollState
	{
		Idle = 0,
	}

	public enum ChoiceMode
	{
		None = 0,
		Single = 1,
		Multiple = 2,
	}

	// Every row is made (the adapter's GetView) when the list is laid out; ten rows are on screen
	// at a time, from FirstVisiblePosition. Footers show once there is an adapter.
	public class ListView : AbsListView
	{
		internal const int Screen = 10;
		IListAdapter adapter;
		IOnScrollListener scroll;
		bool dirty;
		readonly List<View> footers = new List<View> ();
		readonly HashSet<int> chosen = new HashSet<int> ();
		internal readonly List<View> Rows = new List<View> ();

		public ListView (Context context) : base (context) { }

		public IListAdapter Adapter {
			get => adapter;
			set {
				(adapter as BaseAdapter)?.Lists.Remove (this);
				adapter = value;
				(adapter as BaseAdapter)?.Lists.Add (this);
				chosen.Clear ();
				FirstVisiblePosition = 0;
				Invalidate ();
			}
		}

		public ChoiceMode ChoiceMode { get; set; }
		public int FirstVisiblePosition { get; private set; }

		public void SetOnScrollListener (IOnScrollListener l) { scroll = l; Report (); }
		public void AddFooterView (View v) { footers.Add (v); Invalidate (); }
		public bool RemoveFooterView (View v) { var r = footers.Remove (v); Invalidate (); return r; }
		/// <summary>
		/// The y offset is ignored here; Android places the row y pixels below the top of the list.
		/// </summary>
		public void SetSelectionFromTop (int position, int y) { FirstVisiblePosition = Math.Max (0, position); Invalidate (); }

		public void SetItemChecked (int position, bool value)
		{
			if (value)
				chosen.Add (position);
			else
				chosen.Remove (position);
			if (position < Rows.Count && Rows [position] is CheckedTextView c)
				c.Checked = value;
		}

		internal void Invalidate ()
		{
			if (dirty)
				return;
			dirty = true;
			Looper.Main.Post (Layout);
		}

		internal void Layout ()
		{
			if (!dirty)
				return;
			dirty = false;
			RemoveAllViews ();
			Rows.Clear ();
			if (adapter == null)
				return;
			for (int i = 0, n = adapter.Count; i < n; i++) {
				var row = adapter.GetView (i, null, this);
				Rows.Add (row);
				AddView (row);
				if (row is CheckedTextView c)
					c.Checked = chosen.Contains (i);
			}
			foreach (var f in footers)
				AddView (f);
			FirstVisiblePosition = Math.Max (0, Math.Min (FirstVisiblePosition, ChildCount - Screen));
			Report ();
		}

		void Report () => scroll?.OnScroll (this, FirstVisiblePosition, Math.Max (0, Math.Min (Screen, ChildCount - FirstVisiblePosition)), ChildCount);

		internal void Pick (int position, bool longClick)
		{
			Layout ();
			if (position < 0 || position >= Rows.Count)
				throw new PhoneException ($"the list has {Rows.Count} rows, no row {position}");
			if (position < FirstVisiblePosition || position >= FirstVisiblePosition + Screen) {
				FirstVisiblePosition = Math.Max (0, position - Screen + 1);
				Report ();
			}
			if (!longClick && ChoiceMode == ChoiceMode.Single) {
				foreach (var i in chosen)
					SetItemChecked (i, false);
				SetItemChecked (position, true);
			} else if (!longClick && ChoiceMode == ChoiceMode.Multiple)
				SetItemChecked (position, !chosen.Contains (position));
			Fire (Rows [position], position, adapter.GetItemId (position), longClick);
		}
	}

	public interface IListAdapter
	{
		int Count { get; }
		long GetItemId (int position);
		View GetView (int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		internal readonly List<ListView> Lists = new List<ListView> ();

		public abstract int Count { get; }
		public abstract long GetItemId (int position);
		public abstract View GetView (int position, View convertView, ViewGroup parent);

		public void NotifyDataSetChanged ()
		{
			foreach (var l in Lists.ToArray ())
				l.Invalidate ();
		}
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this [int position] { get; }
	}
}
