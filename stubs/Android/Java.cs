// Stand-in of the Java bindings in Mono.Android (Java.Lang, Java.IO, Java.Security) and of
// Android.Runtime: only the members the app calls.
namespace Java.Lang
{
	public class Object : Android.Runtime.IJavaObject
	{
		public static implicit operator Object (int value) => new Integer (value);
		public static explicit operator int (Object value) => ((Integer)value).IntValue ();
	}

	public abstract class Number : Object
	{
		public abstract int IntValue ();
	}

	public sealed class Integer : Number
	{
		readonly int value;
		public Integer (int value) { this.value = value; }
		public override int IntValue () => value;
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File (string path) { Path = path; }
		public string Path { get; }
	}
}

namespace Java.Security
{
	// The app imports this namespace and uses no type from it.
	internal static class NamespaceAnchor { }
}

namespace Android.Runtime
{
	public interface IJavaObject { }

	public static class Extensions
	{
		public static T JavaCast<T> (this IJavaObject instance) where T : class, IJavaObject => (T)instance;
	}
}
