// Stand-in for the Java classes of Mono.Android (Java.Lang, Java.Util, Java.IO) that the app calls.
// No Java VM here: Object is a plain disposable base, UUID parses and compares, File names a real path.
using System;
using System.IO;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public IntPtr Handle { get; protected set; }

		public Object() { }

		public Object(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) { Handle = handle; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) { }
	}

	public class Throwable : System.Exception
	{
		public Throwable() { }

		public Throwable(string message) : base(message) { }

		public Throwable(string message, System.Exception inner) : base(message, inner) { }
	}

	public class Thread : Object
	{
		public interface IUncaughtExceptionHandler
		{
			void UncaughtException(Thread thread, Throwable ex);
		}

		/// <summary>No Java thread raises here; the handler is kept as Android keeps it.</summary>
		public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }
	}
}

namespace Java.Util
{
	/// <summary>A 128-bit UUID in its text form 8-4-4-4-12, compared as Java compares them.</summary>
	public class UUID : Java.Lang.Object, IComparable<UUID>
	{
		readonly Guid value;

		UUID(Guid g) { value = g; }

		public static UUID FromString(string name)
		{
			return new UUID(Guid.Parse(name));
		}

		public int CompareTo(UUID other)
		{
			if (other == null) return 1;
			return string.CompareOrdinal(ToString(), other.ToString());
		}

		public override bool Equals(object obj)
		{
			return obj is UUID u && u.value == value;
		}

		public override int GetHashCode() { return value.GetHashCode(); }

		public override string ToString() { return value.ToString("D"); }
	}
}

namespace Java.IO
{
	/// <summary>A path on this machine's file system.</summary>
	public class File : Java.Lang.Object
	{
		public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }

		public string AbsolutePath { get; }

		public override string ToString() { return AbsolutePath; }
	}

	public class IOException : Java.Lang.Throwable
	{
		public IOException(string message) : base(message) { }
	}
}
