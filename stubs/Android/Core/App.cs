// Stand-in for Android.App (Mono.Android): Application, Activity (lifecycle driven by the stand-in host:
// started by intents, paused below a new one, results handed back on finish), Service, dialogs (kept
// on screen until the device answers them), notifications and pending intents, and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    public class Application : Context
    {
        public Application() { Host.App ??= this; }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : this() { }

        public static Context Context => Host.App;

        public virtual void OnCreate() { }

        public virtual void OnTerminate() { }
    }

    public abstract class Service : Context
    {
        public Service() { }
    }

    public class Activity : Context
    {
        internal enum Lifecycle { Initial, Created, Started, Resumed, Destroyed }

        internal Lifecycle State;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal Menu Menu;
        readonly PhoneWindow window;

        public Activity() { window = new PhoneWindow(this); }

        public Application Application => Host.App;

        public Intent Intent { get; set; }

        public Window Window => window;

        internal ViewGroup ContentRoot => window.Content;

        public MenuInflater MenuInflater => new MenuInflater(this);

        public View CurrentFocus => Host.Focus != null && Host.Focus.Context == this ? Host.Focus : null;

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnStart() { }

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnStop() { }

        protected virtual void OnDestroy() { }

        protected virtual void OnNewIntent(Intent intent) { }

        protected virtual void OnSaveInstanceState(Bundle outState) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnBackPressed()
        {
            if (!PopBackStack())
                Finish();
        }

        public void InvalidateOptionsMenu() => Ui.Post(() =>
        {
            if (State != Lifecycle.Destroyed && Menu != null)
            {
                Menu = new Menu(this);
                OnCreateOptionsMenu(Menu);
            }
        });

        public void SetContentView(int layoutResID)
        {
            window.Content.RemoveAllViews();
            new LayoutInflater(this).Inflate(layoutResID, window.Content, true);
        }

        public void SetContentView(View view)
        {
            window.Content.RemoveAllViews();
            window.Content.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View => window.Content.FindViewById<T>(id);

        public View FindViewById(int id) => window.Content.FindViewById(id);

        public override void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, requestCode);

        /// <summary>
        /// The options bundle is ignored in this stub; on Android it carries launch options such as
        /// a scene transition animation.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode, Bundle options) => Host.StartActivity(this, intent, requestCode);

        public void SetResult(Result resultCode) { ResultCode = resultCode; ResultData = null; }

        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }

        public void Finish()
        {
            IsFinishing = true;
            Host.Finish(this);
        }

        public void RunOnUiThread(Action action)
        {
            if (Ui.IsUiThread)
                action();
            else
                Ui.Post(action);
        }

        // ---- driven by the host, on the UI thread ----

        internal virtual bool PopBackStack() => false;

        internal virtual void MoveFragments() { }

        internal void PerformCreate()
        {
            // savedInstanceState is always null in this stub, so nothing is restored; on Android
            // an activity that is recreated after its state was saved receives that bundle.
            OnCreate(null);
            State = Lifecycle.Created;
            MoveFragments();
            PerformStart();
        }

        internal void PerformStart()
        {
            if (State != Lifecycle.Created)
                return;
            OnStart();
            State = Lifecycle.Started;
            MoveFragments();
        }

        internal void PerformResume()
        {
            if (State != Lifecycle.Started)
                return;
            OnResume();
            State = Lifecycle.Resumed;
            MoveFragments();
            if (Menu == null)
            {
                Menu = new Menu(this);
                OnCreateOptionsMenu(Menu);
            }
        }

        internal void PerformPause()
        {
            if (State != Lifecycle.Resumed)
                return;
            State = Lifecycle.Started;
            MoveFragments();
            OnPause();
        }

        internal void PerformStop()
        {
            if (State != Lifecycle.Started)
                return;
            State = Lifecycle.Created;
            MoveFragments();
            OnStop();
        }

        internal void PerformDestroy()
        {
            PerformPause();
            PerformStop();
            State = Lifecycle.Destroyed;
            MoveFragments();
            OnDestroy();
        }

        internal void PerformNewIntent(Intent intent)
        {
            PerformPause();
            OnNewIntent(intent);
            PerformStart();
            PerformResume();
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            PerformStart();
            OnActivityResult(requestCode, resultCode, data);
        }

        internal void SelectMenuItem(string idName)
        {
            var item = idName == "home" ? new MenuItem(Android.Resource.Id.Home, "up") : Menu?.Find(idName)
                ?? throw new Refused($"No menu item '{idName}'");
            if (!item.IsEnabled)
            {
                Host.Print($"(menu item {idName} is disabled)");
                return;
            }
            OnOptionsItemSelected(item);
        }

        sealed class PhoneWindow : Window
        {
            internal readonly FrameLayout Content;
            readonly FrameLayout decor;

            public PhoneWindow(Activity activity)
            {
                decor = new FrameLayout(activity);
                Content = new FrameLayout(activity) { Id = Res.Content };
                decor.AddView(Content);
            }

            public override View DecorView => decor;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
        public string Label { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
    }

    public class ActivityOptions : Java.Lang.Object
    {
        ActivityOptions() { }

        /// <summary>
        /// Returns options with no content in this stub, and ToBundle gives an empty bundle; on
        /// Android they describe the shared-element transition for the launch.
        /// </summary>
        public static ActivityOptions MakeSceneTransitionAnimation(Activity activity) => new ActivityOptions();

        public Bundle ToBundle() => new Bundle();
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal readonly Activity Owner;
        internal readonly DialogSpec Spec;
        internal LinearLayout ContentView;
        bool showing;

        internal Dialog(Context context, DialogSpec spec)
        {
            Owner = context as Activity;
            Spec = spec;
        }

        public void Show()
        {
            if (showing)
                return;
            showing = true;
            // A dialog built from a non-activity context is shown over the application in this
            // stub; on Android showing such a dialog fails with a BadTokenException.
            ContentView = new LinearLayout((Context)Owner ?? Host.App);
            for (int i = 0; i < (Spec.Adapter?.Count ?? 0); i++)
                ContentView.AddView(Spec.Adapter.GetView(i, null, ContentView));
            Ui.Run(() => Host.Dialogs.Add(this));
            Host.Print("dialog: " + string.Join(" / ", new[] { Spec.Title, Spec.Message }.Where(t => !string.IsNullOrEmpty(t))));
        }

        public void Cancel()
        {
            if (showing)
                Spec.CancelListener?.OnCancel(this);
            Dismiss();
        }

        public void Dismiss()
        {
            if (!showing)
                return;
            showing = false;
            Ui.Run(() => Host.Dialogs.Remove(this));
            Spec.DismissListener?.OnDismiss(this);
        }

        internal bool HasButton(string name) => Spec.Buttons.ContainsKey(name);

        internal void ClickButton(string name)
        {
            var (_, handler, which) = Spec.Buttons[name];
            handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        internal void Pick(int n)
        {
            var count = Spec.Adapter?.Count ?? 0;
            if (n < 0 || n >= count)
                throw new Refused($"The dialog has {count} items");
            // A row with its own click listener takes the tap (as a clickable row does on Android);
            // otherwise the list's handler gets it and the dialog closes.
            var row = ContentView.GetChildAt(n).Walk(null).Select(p => p.View).FirstOrDefault(v => v.HasOnClickListeners);
            if (row != null)
            {
                row.PerformClick();
                return;
            }
            Spec.ItemHandler?.Invoke(this, new DialogClickEventArgs(n));
            Dismiss();
        }

        internal void Render(StringBuilder text)
        {
            text.Append("dialog");
            if (!string.IsNullOrEmpty(Spec.Title))
                text.Append(" \"").Append(Spec.Title).Append('"');
            text.AppendLine();
            if (!string.IsNullOrEmpty(Spec.Message))
                text.Append("  message \"").Append(Spec.Message).AppendLine("\"");
            for (int i = 0; i < ContentView.ChildCount; i++)
                text.Append("  item ").Append(i).Append(": ").AppendLine(ContentView.GetChildAt(i).AllText());
            foreach (var button in Spec.Buttons)
                text.Append("  ").Append(button.Key).Append(" \"").Append(button.Value.Text).AppendLine("\"");
        }
    }

    // What a dialog builder collected (shared by both AlertDialog builders).
    internal sealed class DialogSpec
    {
        internal string Title, Message;
        internal IListAdapter Adapter;
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        internal IDialogInterfaceOnCancelListener CancelListener;
        internal IDialogInterfaceOnDismissListener DismissListener;
        internal readonly Dictionary<string, (string Text, EventHandler<DialogClickEventArgs> Handler, int Which)> Buttons = new();
    }

    public class AlertDialog : Dialog
    {
        internal AlertDialog(Context context, DialogSpec spec) : base(context, spec) { }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly DialogSpec spec = new DialogSpec();

            public Builder(Context context) { this.context = context; }

            public AlertDialog Create() => new AlertDialog(context, spec);

            public Builder SetTitle(string title) { spec.Title = title; return this; }

            public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
            {
                spec.Adapter = adapter;
                spec.ItemHandler = handler;
                return this;
            }

            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { spec.CancelListener = listener; return this; }

            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { spec.DismissListener = listener; return this; }
        }
    }

    // ---- notifications ----

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        internal readonly Intent Intent;

        PendingIntent(Intent intent) { Intent = intent; }

        /// <summary>
        /// The request code and flags are ignored in this stub, so every call gives a new pending
        /// intent; on Android they decide whether an existing matching one is reused, updated or
        /// cancelled, and NoCreate gives null when none exists.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);

        internal void Send() => Host.StartActivity(Host.App, Intent.AddFlags(ActivityFlags.NewTask), -1);
    }

    public class Notification : Java.Lang.Object
    {
        internal string ChannelId, Title, Text, Group;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;

        Notification() { }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }

            public Builder SetContentText(string text) { notification.Text = text; return this; }

            /// <summary>
            /// The icon is ignored in this stub; on Android a notification without a valid small
            /// icon is rejected when it is posted.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }

            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }

            public Builder SetGroup(string groupKey) { notification.Group = groupKey; return this; }

            /// <summary>
            /// The style is ignored here, and BigText keeps no text, unlike Android, where the
            /// notification expands to show the long text.
            /// </summary>
            public Builder SetStyle(BigTextStyle style) => this;

            public Notification Build() => notification;
        }

        public class BigTextStyle : Java.Lang.Object
        {
            public BigTextStyle BigText(string text) => this;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        readonly List<Android.Service.Notification.StatusBarNotification> shown = new();
        readonly Dictionary<string, NotificationChannel> channels = new();

        NotificationManager() { }

        public static NotificationManager FromContext(Context context) => Instance;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (shown)
                channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification) => Notify(null, id, notification);

        /// <summary>
        /// The channel is not checked in this stub; on Android 8.0 and later a notification posted
        /// to a channel that was never created is not shown.
        /// </summary>
        public void Notify(string tag, int id, Notification notification)
        {
            lock (shown)
            {
                shown.RemoveAll(n => n.Tag == tag && n.Id == id);
                shown.Add(new Android.Service.Notification.StatusBarNotification(tag, id, notification));
            }
            Host.Print($"notification: {notification.Title} / {notification.Text}");
        }

        public void Cancel(int id) => Cancel(null, id);

        public void Cancel(string tag, int id)
        {
            lock (shown)
                shown.RemoveAll(n => n.Tag == tag && n.Id == id);
        }

        public void CancelAll()
        {
            lock (shown)
                shown.Clear();
        }

        public Android.Service.Notification.StatusBarNotification[] GetActiveNotifications()
        {
            lock (shown)
                return shown.ToArray();
        }

        internal string Describe()
        {
            var text = new StringBuilder();
            var list = GetActiveNotifications();
            for (int i = 0; i < list.Length; i++)
                text.Append(i).Append(": \"").Append(list[i].Notification.Title).Append("\" \"").Append(list[i].Notification.Text)
                    .Append("\" (").Append(list[i].Tag).Append(' ').Append(list[i].Id).AppendLine(")");
            return text.Length == 0 ? "(no notifications)\n" : text.ToString();
        }

        internal void Open(int n)
        {
            var list = GetActiveNotifications();
            if (n < 0 || n >= list.Length)
                throw new Refused($"There are {list.Length} notifications");
            var opened = list[n];
            if (opened.Notification.AutoCancel)
                Cancel(opened.Tag, opened.Id);
            opened.Notification.ContentIntent?.Send();
        }
    }
}

namespace Android.Service.Notification
{
    public class StatusBarNotification : Java.Lang.Object
    {
        internal StatusBarNotification(string tag, int id, Android.App.Notification notification)
        {
            Tag = tag;
            Id = id;
            Notification = notification;
        }

        public string Tag { get; }
        public int Id { get; }
        public Android.App.Notification Notification { get; }
    }
}
