// Stand-in for Mono.Android's Java.Lang / Java.IO / Java.Interop / Java.Util.Concurrent / Java.Security.Spec
// types: plain .NET objects; Java exceptions are System.Exception subclasses as in Mono.Android.
using System;

namespace Java.Lang
{
    public class Object
    {
        // A .NET value carried by a Java object made through a conversion (e.g. string[]).
        internal object Value;

        public Object() { }

        internal Object(object value) { Value = value; }

        /// <summary>
        /// A string[] value prints as its items in brackets here, whereas a Java array's toString
        /// gives its type name and hash code.
        /// </summary>
        public override string ToString() => Value is string[] array ? "[" + string.Join(", ", array) + "]" : Value?.ToString() ?? base.ToString();

        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static implicit operator Object(string[] value) => value == null ? null : new Object(value);

        public static explicit operator string(Object value) => value?.ToString();
    }

    public interface ICharSequence
    {
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value) { this.value = value ?? ""; }

        public override string ToString() => value;
    }

    public sealed class Class : Object
    {
        internal readonly Type Type;

        Class(Type type) { Type = type; }

        public static Class FromType(Type type) => new Class(type);
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }

        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }

        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }

        public RuntimeException(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException() { }

        public SecurityException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }

        /// <summary>
        /// A null parent throws here, where Java builds the file from child alone.
        /// </summary>
        public File(File parent, string child) { Path = System.IO.Path.Combine(parent.Path, child); }

        public string Path { get; }

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            // A directory that cannot be made throws here, where Java's mkdirs returns false.
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }

        public override string ToString() => Path;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
    }
}

namespace Java.Util.Concurrent
{
    public sealed class TimeUnit : Java.Lang.Object
    {
        internal readonly long Milliseconds;

        TimeUnit(long milliseconds) { Milliseconds = milliseconds; }

        public static TimeUnit Seconds { get; } = new TimeUnit(1000);

        internal TimeSpan ToTimeSpan(long amount) => TimeSpan.FromMilliseconds(amount * Milliseconds);
    }
}

namespace Java.Security.Spec
{
    // Only imported by the app; nothing in it is used.
    internal static class NamespaceAnchor { }
}
