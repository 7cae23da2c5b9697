// Stand-in for the smaller Mono.Android namespaces the app uses: Android (Manifest, framework Resource
// ids), Android.Net (Uri), Android.Provider (MediaStore), Android.Transitions, Android.Util (Log to
// stderr), plus the namespaces that are only imported (Xamarin.Essentials.Platform and the .NET for
// Android resource designer namespace).
using System;

namespace Android
{
    public class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
        }
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        /// <summary>
        /// Null is kept here, where Android's parse throws; such a Uri then fails in GetHashCode.
        /// </summary>
        public static Uri Parse(string uriString) => new Parsed(uriString);

        public static string Encode(string s) => s == null ? null : System.Uri.EscapeDataString(s)
            .Replace("%21", "!").Replace("%2A", "*").Replace("%27", "'").Replace("%28", "(").Replace("%29", ")");

        public override string ToString() => text;

        public override bool Equals(object obj) => obj is Uri other && other.text == text;

        public override int GetHashCode() => text.GetHashCode();

        sealed class Parsed : Uri
        {
            public Parsed(string text) : base(text) { }
        }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }
}

namespace Android.Transitions
{
    public enum FadingMode
    {
        In = 1,
        Out = 2,
    }

    public abstract class Transition : Java.Lang.Object
    {
        internal Transition() { }
    }

    public class Fade : Transition
    {
        /// <summary>
        /// The mode is ignored and no animation runs.
        /// </summary>
        public Fade(FadingMode fadingMode) { }
    }

    public class Slide : Transition
    {
        public Slide() { }
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    public class DisplayMetrics : Java.Lang.Object
    {
        public DisplayMetrics() { }

        /// <summary>
        /// Always 1080, whatever display is in use.
        /// </summary>
        public int WidthPixels => 1080;
    }

    public class TypedValue : Java.Lang.Object
    {
        public TypedValue() { }

        public int ResourceId { get; internal set; }
    }

    public static class Log
    {
        static int Write(char level, string tag, string msg)
        {
            // Goes to standard error rather than logcat, and gives 0 where Android returns the
            // number of bytes written.
            Console.Error.WriteLine($"{level}/{tag}: {msg}");
            return 0;
        }

        public static int Debug(string tag, string msg) => Write('D', tag, msg);

        public static int Info(string tag, string msg) => Write('I', tag, msg);

        public static int Warn(string tag, string msg) => Write('W', tag, msg);

        public static int Error(string tag, string msg) => Write('E', tag, msg);
    }
}

namespace Xamarin.Essentials
{
    // The served netstandard Xamarin.Essentials has no Platform type; the app imports it with 'using static'.
    public static class Platform { }
}

namespace _Microsoft.Android.Resource.Designer
{
    // The .NET for Android resource designer namespace; only imported by the app.
    internal static class NamespaceAnchor { }
}
