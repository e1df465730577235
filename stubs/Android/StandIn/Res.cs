// Part of the Android stand-in: the app's resources, read at run time from the Resources folder
// beside the app's assembly (layout, menu, values, xml) and named by the app's Resource class
// (Resource.designer.cs). Layouts become view trees; a name the XML or the class lacks is reported.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
	internal static class Res
	{
		static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
		static string dir;
		static Type[] appTypes = Type.EmptyTypes;
		static readonly Dictionary<string, Dictionary<int, string>> names = new Dictionary<string, Dictionary<int, string>> ();
		static readonly Dictionary<string, Dictionary<string, int>> values = new Dictionary<string, Dictionary<string, int>> ();
		static readonly Dictionary<string, XElement> files = new Dictionary<string, XElement> ();
		static Dictionary<string, string> strings;
		static readonly Dictionary<string, Type> ours = typeof (View).Assembly.GetTypes ()
			.Where (t => t.IsPublic && typeof (View).IsAssignableFrom (t) || t == typeof (Android.Gms.Maps.SupportMapFragment))
			.SelectMany (t => new[] { (t.Name, t), (t.FullName, t) }).GroupBy (p => p.Item1, StringComparer.OrdinalIgnoreCase)
			.ToDictionary (g => g.Key, g => g.First ().t, StringComparer.OrdinalIgnoreCase);

		internal static void Init (Assembly app, string resources)
		{
			dir = resources;
			appTypes = app.GetTypes ();
			names.Clear ();
			values.Clear ();
			files.Clear ();
			strings = null;
			Read (appTypes.FirstOrDefault (t => t.Name == "Resource" && t.DeclaringType == null && t.GetNestedType ("Id") != null), "");
			Read (typeof (Android.Resource), "android.");
		}

		static void Read (Type resource, string prefix)
		{
			if (resource == null) {
				Sys.Problem ("the app has no Resource class");
				return;
			}
			foreach (var kind in resource.GetNestedTypes ())
				foreach (var f in kind.GetFields (BindingFlags.Public | BindingFlags.Static).Where (f => f.IsLiteral && f.FieldType == typeof (int))) {
					var v = (int)f.GetRawConstantValue ();
					if (!names.TryGetValue (kind.Name, out var n))
						names [kind.Name] = n = new Dictionary<int, string> ();
					if (!values.TryGetValue (kind.Name, out var d))
						values [kind.Name] = d = new Dictionary<string, int> ();
					n.TryAdd (v, prefix + f.Name);
					d [prefix + f.Name] = v;
				}
		}

		internal static string Name (string kind, int value) => names.TryGetValue (kind, out var n) && n.TryGetValue (value, out var s) ? s : null;
		internal static string IdName (int id) => Name ("Id", id);

		/// <summary>
		/// A name that does not match exactly is looked up again ignoring case, and again with the
		/// android. prefix, so lookups succeed here that Android would not, since its resource
		/// names are case-sensitive.
		/// </summary>
		internal static int? Value (string kind, string name)
		{
			if (name == null || !values.TryGetValue (kind, out var d))
				return null;
			if (d.TryGetValue (name, out var v))
				return v;
			foreach (var p in d)
				if (string.Equals (p.Key, name, StringComparison.OrdinalIgnoreCase) || string.Equals (p.Key, "android." + name, StringComparison.OrdinalIgnoreCase))
					return p.Value;
			return null;
		}

		static Exception Missing (string what)
		{
			Sys.Problem ("missing " + what);
			// Gives an InvalidOperationException whose message carries the platform's class name,
			// where Android throws Resources.NotFoundException itself.
			return new InvalidOperationException ("Resources$NotFoundException: " + what);
		}

		// Strings

		static Dictionary<string, string> Strings {
			get {
				if (strings != null)
					return strings;
				strings = new Dictionary<string, string> ();
				// Reads only the string elements in Resources/values itself, so qualified folders
				// such as values-fr are never chosen by locale or configuration as Android does,
				// and string arrays and plurals are not read at all.
				var folder = Path.Combine (dir, "values");
				if (Directory.Exists (folder))
					foreach (var f in Directory.GetFiles (folder, "*.xml"))
						foreach (var e in XElement.Load (f).Elements ("string"))
							strings [(string)e.Attribute ("name")] = Unescape (e.Value);
				return strings;
			}
		}

		static string Unescape (string s)
		{
			s = s.Trim ();
			s = s.Length > 1 && s [0] == '"' && s [s.Length - 1] == '"' ? s.Substring (1, s.Length - 2) : Regex.Replace (s, @"\s+", " ");
			return Regex.Replace (s, @"\\(.)", m => m.Groups [1].Value == "n" ? "\n" : m.Groups [1].Value == "t" ? "\t" : m.Groups [1].Value);
		}

		internal static string String (int id)
		{
			var name = Name ("String", id);
			if (name != null && Strings.TryGetValue (name, out var s))
				return s;
			throw Missing ($"string 0x{id:x} ({name ?? "not in Resource.String"}) in Resources/values");
		}

		// "@string/x" is the string x, anything else the text itself.
		internal static string Text (string raw)
		{
			if (raw == null || !raw.StartsWith ("@string/"))
				return raw;
			var name = raw.Substring (8);
			return Strings.TryGetValue (name, out var s) ? s : throw Missing ($"string {name} in Resources/values");
		}

		// Files

		internal static XElement Load (string kind, int id)
		{
			var name = Name (kind, id) ?? throw Missing ($"{kind.ToLowerInvariant ()} 0x{id:x} in Resource.{kind}");
			var folder = Path.Combine (dir, kind.ToLowerInvariant ());
			var path = Directory.Exists (folder) ? Directory.GetFiles (folder, "*.xml").FirstOrDefault (f => string.Equals (Path.GetFileNameWithoutExtension (f), name, StringComparison.OrdinalIgnoreCase)) : null;
			if (path == null)
				throw Missing ($"Resources/{kind.ToLowerInvariant ()}/{name}.xml");
			if (!files.TryGetValue (path, out var x))
				files [path] = x = XElement.Load (path);
			return x;
		}

		static string Attr (XElement e, string name) => e.Attribute (A + name)?.Value ?? e.Attributes ().FirstOrDefault (a => a.Name.LocalName == name)?.Value;

		static int Id (string raw)
		{
			var name = raw.Substring (raw.IndexOf ('/') + 1);
			var id = Value ("Id", raw.StartsWith ("@android:") ? "android." + name : name);
			if (id == null)
				Sys.Problem ($"missing id {name} in Resource.Id");
			return id ?? -1;
		}

		// Layouts

		internal static View Inflate (int layout, Context context, object owner)
		{
			if (layout == Android.Resource.Layout.SimpleListItem1)
				return new TextView (context) { Id = Android.Resource.Id.Text1 };
			if (layout == Android.Resource.Layout.SimpleListItemMultipleChoice)
				return new CheckedTextView (context) { Id = Android.Resource.Id.Text1 };
			return Build (Load ("Layout", layout), context, owner);
		}

		static Type Find (string name) => name == null ? null :
			appTypes.FirstOrDefault (t => string.Equals (t.FullName, name, StringComparison.OrdinalIgnoreCase))
			?? (ours.TryGetValue (name.StartsWith ("com.google.") ? name.Substring (11) : name, out var t) ? t : null);

		static View Build (XElement e, Context context, object owner)
		{
			var tag = e.Name.LocalName;
			if (tag == "include") {
				var included = Build (Load ("Layout", Value ("Layout", Attr (e, "layout")?.Substring (8)) ?? 0), context, owner);
				Apply (e, included);
				return included;
			}
			if (tag == "fragment")
				return Fragment (e, context, owner);
			var type = Find (tag);
			// A tag that names no known view type becomes a plain ViewGroup, where Android's
			// inflater throws an InflateException.
			var v = type == null ? new ViewGroup (context) : Create (type, context);
			v.Kind = tag.Substring (tag.LastIndexOf ('.') + 1);
			Apply (e, v);
			if (v is ViewGroup g)
				foreach (var c in e.Elements ().Where (c => c.Name.LocalName != "requestFocus"))
					g.AddView (Build (c, context, owner));
			return v;
		}

		static View Create (Type type, Context context)
		{
			var c = type.GetConstructor (new[] { typeof (Context), typeof (IAttributeSet) });
			return (View)(c != null ? c.Invoke (new object[] { context, null }) : Activator.CreateInstance (type, context));
		}

		/// <summary>
		/// Only id, text, hint, visibility, enabled, checked and a drawable src are applied; layout
		/// parameters, styles and every other attribute are ignored, whereas Android applies them.
		/// </summary>
		static void Apply (XElement e, View v)
		{
			var s = Attr (e, "id");
			if (s != null)
				v.Id = Id (s);
			if (v is TextView t) {
				if ((s = Attr (e, "text")) != null)
					t.Text = Text (s);
				if ((s = Attr (e, "hint")) != null)
					t.Hint = Text (s);
			}
			s = Attr (e, "visibility");
			if (s != null)
				v.Visibility = s == "gone" ? ViewStates.Gone : s == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			if (Attr (e, "enabled") == "false")
				v.Enabled = false;
			if (Attr (e, "checked") == "true") {
				if (v is CompoundButton cb)
					cb.Checked = true;
				else if (v is CheckedTextView ct)
					ct.Checked = true;
			}
			if ((s = Attr (e, "src")) != null && s.StartsWith ("@drawable/"))
				v.Image = Value ("Drawable", s.Substring (10)) ?? 0;
		}

		// A <fragment> goes into the child manager of the fragment whose layout this is, else into
		// the activity's manager.
		static View Fragment (XElement e, Context context, object owner)
		{
			var name = Attr (e, "name") ?? (string)e.Attribute ("class");
			var type = Find (name) ?? throw Missing ("fragment class " + name);
			var holder = new ViewGroup (context) { Kind = "fragment" };
			Apply (e, holder);
			var host = owner is IFrag p ? p.S.Child ??= new FragHost (null, p) : ((Activity)context).Support;
			host.Add ((IFrag)Activator.CreateInstance (type), holder.Id, holder);
			return holder;
		}

		// Menus

		internal static void InflateMenu (int id, Menu menu, Context context)
		{
			var made = new Dictionary<XElement, MenuItem> ();
			foreach (var e in Load ("Menu", id).Descendants ().Where (x => x.Name.LocalName == "item")) {
				var s = Attr (e, "id");
				var item = made [e] = new MenuItem { ItemId = s == null ? 0 : Id (s), Title = Text (Attr (e, "title")), Visible = Attr (e, "visible") != "false", ShowAs = Attr (e, "showAsAction") };
				item.Parent = e.Ancestors ().Where (x => x.Name.LocalName == "item").Select (x => made [x]).FirstOrDefault ();
				if ((s = Attr (e, "actionViewClass")) != null)
					item.ActionView = Create (Find (s) ?? typeof (ViewGroup), context);
				menu.Items.Add (item);
			}
		}

		// Preference screens: each preference is a view bound to its key.
		internal static View Preferences (XElement screen, Context context)
		{
			var root = new LinearLayout (context) { Kind = "PreferenceScreen" };
			var prefs = Prefs.Default;
			foreach (var e in screen?.Descendants () ?? Enumerable.Empty<XElement> ()) {
				var key = Attr (e, "key");
				var title = Text (Attr (e, "title")) ?? key;
				var def = Attr (e, "defaultValue");
				var kind = e.Name.LocalName;
				// Only categories, check box, switch and edit text preferences get views; other
				// kinds such as ListPreference are skipped, where Android shows them.
				if (kind == "PreferenceCategory")
					root.AddView (new TextView (context) { Kind = kind, Text = title });
				else if (kind == "CheckBoxPreference" || kind == "SwitchPreference") {
					if (!prefs.Has (key) && def != null)
						prefs.Edit ().PutBoolean (key, def == "true").Commit ();
					var box = new Switch (context) { Kind = kind, Name = key, Text = title, Checked = prefs.GetBoolean (key, false) };
					box.CheckedChange += (o, a) => prefs.Edit ().PutBoolean (key, a.IsChecked).Commit ();
					root.AddView (box);
				} else if (kind == "EditTextPreference") {
					if (!prefs.Has (key) && def != null)
						prefs.Edit ().PutString (key, Text (def)).Commit ();
					root.AddView (new TextView (context) { Kind = "title", Text = title });
					var edit = new EditText (context) { Kind = kind, Name = key, Text = prefs.GetString (key, "") };
					edit.Changed = text => prefs.Edit ().PutString (key, text).Commit ();
					root.AddView (edit);
				}
			}
			return root;
		}
	}
}
