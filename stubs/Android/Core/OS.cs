// Stand-in for Android.OS (Mono.Android): build facts, Bundle, external storage, and the main
// Handler/Looper, whose posts run on the stand-in's one UI thread.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public interface IParcelable { }

    public interface IBinder { }

    public enum BuildVersionCodes
    {
        JellyBeanMr1 = 17,
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        Q = 29,
    }

    public static class Build
    {
        public static string Fingerprint => "standin/standin/standin:10/QQ1A.000000.000/1:user/release-keys";

        public static string Manufacturer => "StandIn";

        public static string Model => "StandIn Phone";

        public static class VERSION
        {
            /// <summary>
            /// Fixed at Android 10 (API 29) whatever machine runs it.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;

            public static string Release => "10";
        }
    }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Bundle() { }

        internal Bundle(Bundle other)
        {
            foreach (var pair in other.Values)
                Values[pair.Key] = pair.Value;
        }

        public bool ContainsKey(string key) => Values.ContainsKey(key);

        public byte[] GetByteArray(string key) => Get<byte[]>(key, null);

        public string GetString(string key) => Get<string>(key, null);

        public string GetString(string key, string defaultValue) => Get(key, defaultValue);

        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);

        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);

        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);

        public void PutByteArray(string key, byte[] value) => Values[key] = value;

        public void PutString(string key, string value) => Values[key] = value;

        public void PutInt(string key, int value) => Values[key] = value;

        public void PutLong(string key, long value) => Values[key] = value;

        public void PutBoolean(string key, bool value) => Values[key] = value;

        internal T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;

        public override string ToString() => "Bundle[" + string.Join(", ", Android.StandIn.Host.Describe(Values)) + "]";
    }

    public static class Environment
    {
        public static string DirectoryPictures => "Pictures";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(Android.StandIn.Host.StoragePath("external", type));
    }

    public class Looper : Java.Lang.Object
    {
        Looper() { }

        public static Looper MainLooper { get; } = new Looper();
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// The looper is ignored; every post joins the single UI queue and reports true, where
        /// Android returns false once the looper has quit.
        /// </summary>
        public Handler(Looper looper) { }

        public bool Post(Action action)
        {
            Android.StandIn.Ui.Post(action);
            return true;
        }
    }
}
