// Stand-in for the Java runtime as Mono.Android binds it (Java.Lang, Java.IO, Java.Util).
namespace Java.Lang
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using Android.Runtime;

    public class Object : IJavaObject, System.IDisposable
    {
        private static long lastHandle;
        public Object() => Handle = new System.IntPtr(Interlocked.Increment(ref lastHandle));
        public Object(System.IntPtr handle, JniHandleOwnership transfer) => Handle = handle != System.IntPtr.Zero ? handle : new System.IntPtr(Interlocked.Increment(ref lastHandle));

        public System.IntPtr Handle { get; }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(Object[] value) => value == null ? null : new ObjectArray(value);
        public static explicit operator Object[](Object value) => value == null ? null : ((ObjectArray)value).Items;
    }

    /// <summary>A Java array carried as one object (what Object[] ↔ Object converts through).</summary>
    internal sealed class ObjectArray : Object
    {
        public ObjectArray(Object[] items) => Items = items;

        public Object[] Items { get; }
    }

    /// <summary>A .NET value carried as a Java object (Bundle.Get, Task results).</summary>
    internal sealed class Boxed : Object
    {
        public Boxed(object value) => Value = value;

        public object Value { get; }

        public override string ToString() => System.Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
        internal static Object Wrap(object value) => value == null ? null : value as Object ?? (value is string s ? new String(s) : new Boxed(value));
        internal static object Unwrap(Object value) => value is Boxed b ? b.Value : value is String s ? s.ToString() : value;
    }

    public interface ICharSequence : IJavaObject, System.IDisposable, IEnumerable<char>
    {
        int Length();

        char CharAt(int index);
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;
        public String(string value) => this.value = value ?? string.Empty;
        public int Length() => value.Length;
        public char CharAt(int index) => value[index];
        public IEnumerator<char> GetEnumerator() => value.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => value;
        public override bool Equals(object obj) => obj is String s && s.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public sealed class Class : Object
    {
        private Class(System.Type type) => Type = type;

        internal System.Type Type { get; }

        public static Class FromType(System.Type type) => new Class(type);
        public string Name => Type.FullName;
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }

        public Exception(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    public static class Math
    {
        /// <summary>
        /// Adds a half and floors like Java's Math.round, but Java returns 0 for NaN and clamps
        /// results outside the int range to its limits, and this cast does neither.
        /// </summary>
        public static int Round(float a) => (int)System.Math.Floor(a + 0.5f);
    }
}

namespace Java.IO
{
    using System.IO;

    public class File : Java.Lang.Object
    {
        public File(string pathname) => Path = pathname;
        /// <summary>
        /// A null parent throws here, unlike Java, where it acts like the one-argument constructor.
        /// </summary>
        public File(File parent, string child) => Path = System.IO.Path.Combine(parent.Path, child);

        public string Path { get; }

        /// <summary>
        /// GetFullPath also resolves . and .. segments, which Java's getAbsolutePath leaves in
        /// place.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public File AbsoluteFile => new File(AbsolutePath);
        public string Name => System.IO.Path.GetFileName(Path);

        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            var folder = directory?.Path ?? System.IO.Path.GetTempPath();
            string path;
            do
            {
                path = System.IO.Path.Combine(folder, prefix + System.Guid.NewGuid().ToString("N").Substring(0, 12) + (suffix ?? ".tmp"));
            }
            while (System.IO.File.Exists(path));
            System.IO.File.WriteAllBytes(path, new byte[0]);
            return new File(path);
        }

        /// <summary>
        /// Directory.CreateDirectory also makes any missing parent folders, so Mkdirs below can
        /// reuse this, unlike Java's mkdir, which returns false when the parent is missing.
        /// </summary>
        public bool Mkdir()
        {
            if (Exists())
            {
                return false;
            }

            Directory.CreateDirectory(Path);
            return true;
        }

        public bool Mkdirs() => Mkdir();
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public bool Delete()
        {
            if (System.IO.File.Exists(Path))
            {
                System.IO.File.Delete(Path);
                return true;
            }

            if (Directory.Exists(Path) && Directory.GetFileSystemEntries(Path).Length == 0)
            {
                Directory.Delete(Path);
                return true;
            }

            return false;
        }

        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    internal static class Placeholder
    {
    }
}
