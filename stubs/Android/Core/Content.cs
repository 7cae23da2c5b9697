// Stand-in for Android.Content, Android.Content.PM, Android.Content.Res and Android.Database
// (Mono.Android): Context services, intents and their extras, local content (file: and content: URIs),
// the app's resources read from the Resources folder shipped next to the app, and the package facts
// read from its AndroidManifest.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ClearTask = 0x00008000,
        GrantPersistableUriPermission = 0x00000040,
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException() { }

        public ActivityNotFoundException(string message) : base(message) { }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string ClipboardService = "clipboard";
        public const string NotificationService = "notification";
        public const string LocationService = "location";

        public Context ApplicationContext => Host.App;

        public ContentResolver ContentResolver => ContentResolver.Instance;

        public PackageManager PackageManager => PackageManager.Instance;

        public Resources Resources => Resources.Instance;

        public Resources.Theme Theme => Resources.Theme.Instance;

        public string PackageName => AppManifest.Package;

        /// <summary>
        /// This stub ignores the id and always returns a new empty Drawable, unlike Android, where
        /// an id with no matching resource throws Resources.NotFoundException.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable();

        public string GetString(int resId) => Resources.GetString(resId);

        public Java.IO.File GetExternalFilesDir(string type) => new Java.IO.File(Host.StoragePath("external-files", type ?? ""));

        /// <summary>
        /// Every permission reports Granted in this stub, unlike Android, which returns Denied for
        /// any runtime permission the user has not granted.
        /// </summary>
        public Permission CheckSelfPermission(string permission) => Permission.Granted;

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            LayoutInflaterService => new LayoutInflater(this),
            InputMethodService => InputMethodManager.Instance,
            ClipboardService => ClipboardManager.Instance,
            NotificationService => Android.App.NotificationManager.Instance,
            LocationService => Host.LocationManager(),
            _ => null,
        };

        public virtual void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ClipData : Java.Lang.Object
    {
        internal readonly string Label, Text;

        ClipData(string label, string text) { Label = label; Text = text; }

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
    }

    public class ClipboardManager : Java.Lang.Object
    {
        internal static readonly ClipboardManager Instance = new ClipboardManager();
        ClipData clip;

        ClipboardManager() { }

        public ClipData PrimaryClip
        {
            get => clip;
            set
            {
                clip = value;
                Host.Print($"clipboard: {value?.Text}");
            }
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        ContentResolver() { }

        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(Host.PathOf(uri));

        /// <summary>
        /// In this stub the projection, selection and sortOrder arguments are ignored and the
        /// columns are fixed, unlike Android, where the provider applies them to choose the
        /// columns, filter the rows and order them.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var text = uri.ToString();
            var paths = Host.ContentPaths();
            if (text == Android.Provider.MediaStore.Images.Media.ExternalContentUri.ToString())
            {
                // "_id = ?" with the id part of a document id.
                var rows = paths.Select((path, n) => new[] { (n + 1).ToString(), path, Path.GetFileName(path) })
                    .Where(row => selectionArgs == null || selectionArgs.Contains(row[0]));
                return new Cursor(new[] { "_id", "_data", "_display_name" }, rows.ToList());
            }
            var file = Host.PathOf(uri);
            var id = paths.IndexOf(file) + 1;
            return new Cursor(new[] { "document_id", "_data", "_display_name" }, new List<string[]> { new[] { "image:" + id, file, Path.GetFileName(file) } });
        }

        sealed class Cursor : Java.Lang.Object, ICursor
        {
            readonly string[] columns;
            readonly List<string[]> rows;
            int row = -1;

            public Cursor(string[] columns, List<string[]> rows) { this.columns = columns; this.rows = rows; }

            public bool MoveToFirst() { row = 0; return rows.Count > 0; }

            public int GetColumnIndex(string name) => Array.IndexOf(columns, name);

            public string GetString(int column) => rows[row][column];

            public void Close() { }
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs(int which) { Which = which; }

        public int Which { get; }
    }

    public interface IDialogInterface { }

    public interface IDialogInterfaceOnCancelListener
    {
        void OnCancel(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnDismissListener
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        internal const string ActionChooser = "android.intent.action.CHOOSER";
        internal const string ExtraIntent = "android.intent.extra.INTENT";

        internal Type Component;
        internal string MimeType;
        internal ActivityFlags Flags;
        Bundle extras;

        public Intent() { }

        public Intent(Context packageContext, Type type) { Component = type; }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        public Bundle Extras => extras == null ? null : new Bundle(extras);

        Bundle Put(string name, object value)
        {
            (extras ??= new Bundle()).Values[name] = value;
            return extras;
        }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent PutExtra(string name, string value) { Put(name, value); return this; }

        public Intent PutExtra(string name, byte[] value) { Put(name, value); return this; }

        public Intent PutExtra(string name, IParcelable value) { Put(name, value); return this; }

        public Intent PutExtra(string name, int value) { Put(name, value); return this; }

        public Intent PutExtra(string name, long value) { Put(name, value); return this; }

        public Intent PutExtra(string name, bool value) { Put(name, value); return this; }

        public string GetStringExtra(string name) => extras?.Get<string>(name, null);

        public byte[] GetByteArrayExtra(string name) => extras?.Get<byte[]>(name, null);

        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.Get(name, defaultValue);

        public long GetLongExtra(string name, long defaultValue) => extras == null ? defaultValue : extras.Get(name, defaultValue);

        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.Get(name, defaultValue);

        public bool HasExtra(string name) => extras != null && extras.ContainsKey(name);

        internal object GetExtra(string name) => extras != null && extras.Values.TryGetValue(name, out var value) ? value : null;

        public Intent SetAction(string action) { Action = action; return this; }

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }

        public Intent SetType(string type) { MimeType = type; return this; }

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, new IntentParcel(target)).PutExtra("android.intent.extra.TITLE", title);

        // The chooser's target (the intent itself when it is no chooser).
        internal Intent Target => GetExtra(ExtraIntent) is IntentParcel parcel ? parcel.Intent : this;

        internal sealed class IntentParcel : Java.Lang.Object, IParcelable
        {
            internal readonly Intent Intent;

            public IntentParcel(Intent intent) { Intent = intent; }
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Component != null) parts.Add("class=" + Component.Name);
            if (Action != null) parts.Add("action=" + Action);
            if (Data != null) parts.Add("data=" + Data);
            if (MimeType != null) parts.Add("type=" + MimeType);
            if (Flags != 0) parts.Add("flags=" + Flags);
            if (extras != null) parts.AddRange(Host.Describe(extras.Values));
            return "Intent { " + string.Join(", ", parts) + " }";
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();

        public IntentFilter(string action) { Actions.Add(action); }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x10000,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo() { }

        public string VersionName => AppManifest.VersionName;
    }

    public class ResolveInfo : Java.Lang.Object
    {
        internal ResolveInfo() { }
    }

    public abstract class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new Manager();

        internal PackageManager() { }

        // Every intent has an app that answers it (the device does, see Host.ExternalActivity).
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo> { new ResolveInfo() };

        /// <summary>
        /// In this stub the package name is ignored and a PackageInfo is always returned, unlike
        /// Android, which throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo();

        sealed class Manager : PackageManager { }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        Resources() { }

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string GetString(int id) => Android.StandIn.Res.String(id);

        /// <summary>
        /// This stub ignores defPackage, whereas Android uses it to pick which package's resources
        /// to search when the name carries no package.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => Android.StandIn.Res.Find(defType, name) ?? 0;

        public class Theme : Java.Lang.Object
        {
            internal static readonly Theme Instance = new Theme();

            Theme() { }

            /// <summary>
            /// This stub always returns true and copies the given id into ResourceId as is, unlike
            /// Android, which returns false when the theme does not define the attribute and
            /// otherwise fills in the attribute's resolved value.
            /// </summary>
            public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs)
            {
                outValue.ResourceId = resid;
                return true;
            }
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }
}
