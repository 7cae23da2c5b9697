// Stand-in for the AndroidX libraries the app uses (AppCompat, CardView, CoordinatorLayout, Core,
// Lifecycle, LocalBroadcastManager, RecyclerView, ViewPager): plain view objects and in-process
// behaviour driven by the stand-in host (rows bound per item, current page shown, broadcasts delivered
// on the UI thread, process-lifecycle resume observers called).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public abstract class ActionBar : Java.Lang.Object
    {
        internal ActionBar() { }

        public string Title { get; set; }

        public void SetTitle(int resId) => Title = Res.String(resId);

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;

        internal bool HomeAsUp;

        internal sealed class Bar : ActionBar { }
    }

    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        readonly ActionBar bar = new ActionBar.Bar();

        public ActionBar SupportActionBar => bar;

        /// <summary>
        /// The toolbar is ignored in this stub, and SupportActionBar stays a separate object; on
        /// Android this call makes the toolbar the activity's action bar.
        /// </summary>
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) { }

        internal string ActionBarTitle => bar.Title;

        internal bool HomeAsUp => bar.HomeAsUp;
    }

    public static class AppCompatDelegate
    {
        public static bool CompatVectorFromResourcesEnabled { get; set; }
    }

    public class AlertDialog : Android.App.Dialog
    {
        internal AlertDialog(Context context, Android.App.DialogSpec spec) : base(context, spec) { }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly Android.App.DialogSpec spec = new Android.App.DialogSpec();

            public Builder(Context context) { this.context = context; }

            public AlertDialog Create() => new AlertDialog(context, spec);

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }

            public Builder SetTitle(string title) { spec.Title = title; return this; }

            public Builder SetTitle(Java.Lang.ICharSequence title) { spec.Title = title?.ToString(); return this; }

            public Builder SetMessage(string message) { spec.Message = message; return this; }

            public Builder SetAdapter(Android.Widget.IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
            {
                spec.Adapter = adapter;
                spec.ItemHandler = handler;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                spec.Buttons["positive"] = (text, handler, -1);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                spec.Buttons["negative"] = (text, handler, -2);
                return this;
            }

            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { spec.CancelListener = listener; return this; }

            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { spec.DismissListener = listener; return this; }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : Android.Widget.FrameLayout
    {
        public CardView(Context context) : base(context) { }

        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context) { }

        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override ViewGroup.LayoutParams Adopt(ViewGroup.LayoutParams given) =>
            given as LayoutParams ?? new LayoutParams(given?.Width ?? WrapContent, given?.Height ?? WrapContent);

        const int WrapContent = ViewGroup.LayoutParams.WrapContent;

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Drawable GetDrawable(Context context, int id) => context.GetDrawable(id);

        /// <summary>
        /// Every permission reports as granted in this stub; on Android this gives Denied for any
        /// permission the app does not hold.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;

        public static int GetColor(Context context, int id) => Res.Color(id);
    }

    public class FileProvider : Java.Lang.Object
    {
        FileProvider() { }

        /// <summary>
        /// The authority is ignored in this stub and no path check is made; on Android the URI is
        /// built from the authority, and a file outside the provider's configured paths throws an
        /// IllegalArgumentException.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Host.ContentUri(file.Path);
    }
}

namespace AndroidX.Lifecycle
{
    public interface ILifecycleObserver { }

    public interface ILifecycleOwner
    {
        Lifecycle Lifecycle { get; }
    }

    public abstract class Lifecycle : Java.Lang.Object
    {
        internal Lifecycle() { }

        public abstract void AddObserver(ILifecycleObserver observer);

        public class Event : Java.Lang.Object
        {
            Event() { }

            [AttributeUsage(AttributeTargets.Method)]
            public sealed class OnResumeAttribute : Attribute { }
        }
    }

    public class ProcessLifecycleOwner : Java.Lang.Object, ILifecycleOwner
    {
        static readonly ProcessLifecycleOwner instance = new ProcessLifecycleOwner();
        readonly ProcessLifecycle lifecycle = new ProcessLifecycle();

        ProcessLifecycleOwner() { }

        public static ILifecycleOwner Get() => instance;

        public Lifecycle Lifecycle => lifecycle;

        // The first activity resumed: the process comes to the foreground (once; it never leaves it here).
        internal static void Resumed() => instance.lifecycle.Resume();

        sealed class ProcessLifecycle : Lifecycle
        {
            readonly List<ILifecycleObserver> observers = new List<ILifecycleObserver>();
            bool resumed;

            public override void AddObserver(ILifecycleObserver observer)
            {
                observers.Add(observer);
                // An observer added after the resume is called later on the UI thread in this
                // stub; on Android addObserver brings the new observer up to the current state
                // before it returns.
                if (resumed)
                    Ui.Post(() => CallOnResume(observer));
            }

            internal void Resume()
            {
                if (resumed)
                    return;
                resumed = true;
                foreach (var observer in observers.ToList())
                    CallOnResume(observer);
            }

            static void CallOnResume(ILifecycleObserver observer)
            {
                foreach (var method in observer.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(m => m.GetCustomAttribute<Lifecycle.Event.OnResumeAttribute>() != null && m.GetParameters().Length == 0))
                {
                    try { method.Invoke(observer, null); }
                    catch (TargetInvocationException e) { Host.Unhandled(e.InnerException); }
                }
            }
        }
    }
}

namespace AndroidX.LocalBroadcastManager.Content
{
    public class LocalBroadcastManager : Java.Lang.Object
    {
        static readonly LocalBroadcastManager instance = new LocalBroadcastManager();
        readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        LocalBroadcastManager() { }

        public static LocalBroadcastManager GetInstance(Context context) => instance;

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
                receivers.Add((receiver, filter));
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
                receivers.RemoveAll(r => r.Receiver == receiver);
        }

        // Delivered on the UI thread after the sender returns, as the real manager does.
        public bool SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> matching;
            lock (receivers)
                matching = receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).Select(r => r.Receiver).ToList();
            foreach (var receiver in matching)
                Ui.Post(() =>
                {
                    bool still;
                    lock (receivers)
                        still = receivers.Any(r => r.Receiver == receiver);
                    if (still)
                        receiver.OnReceive(Host.App, intent);
                });
            return matching.Count > 0;
        }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        Adapter adapter;
        bool scheduled;

        public RecyclerView(Context context) : base(context) { }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool HasFixedSize { get; set; }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter?.Views.Remove(this);
            this.adapter = adapter;
            adapter?.Views.Add(this);
            Schedule();
        }

        /// <summary>
        /// The layout manager is ignored in this stub, and Schedule lays out rows without one; on
        /// Android a RecyclerView with no layout manager shows no items.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) { }

        // The rows on screen (one per item, bound at the last layout pass).
        internal List<View> Rows => Children.ToList();

        internal override IEnumerable<(View View, int? Row)> ShownChildren => Children.Select((c, i) => (c, (int?)i));

        // A layout pass: every item gets a fresh row, created and bound by the adapter.
        internal void Schedule()
        {
            if (scheduled)
                return;
            scheduled = true;
            Ui.Post(() =>
            {
                scheduled = false;
                RemoveAllViews();
                if (adapter == null)
                    return;
                // One view holder is created and bound per item on every pass in this stub, with
                // no recycling; on Android only the rows near the screen are created, and holders
                // are reused as items scroll.
                for (int i = 0; i < adapter.ItemCount; i++)
                {
                    var holder = adapter.OnCreateViewHolder(this, 0);
                    adapter.OnBindViewHolder(holder, i);
                    holder.ItemView.ParentGroup?.RemoveView(holder.ItemView);
                    AddView(holder.ItemView);
                }
            });
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Views = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public void NotifyDataSetChanged()
            {
                foreach (var view in Views.ToList())
                    view.Schedule();
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            public ViewHolder(View itemView) { ItemView = itemView; }

            public View ItemView { get; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal LayoutManager() { }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) { }

        /// <summary>
        /// Orientation and reverseLayout are ignored in this stub, unlike Android, where they set
        /// the scroll direction and the item order.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        internal readonly List<ViewPager> Views = new List<ViewPager>();

        public abstract int Count { get; }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

        public virtual int GetItemPosition(Java.Lang.Object item) => PositionUnchanged;

        public void NotifyDataSetChanged()
        {
            // Pagers refresh later on the UI thread in this stub; on Android notifyDataSetChanged
            // updates the pager's pages before it returns.
            foreach (var pager in Views.ToList())
                Ui.Post(() => pager.Refresh(true));
        }
    }

    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        int current;
        readonly Dictionary<int, AndroidX.Fragment.App.Fragment> pages = new Dictionary<int, AndroidX.Fragment.App.Fragment>();

        public ViewPager(Context context) : base(context) { }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter?.Views.Remove(this);
                foreach (var page in pages.Values)
                    (adapter as AndroidX.Fragment.App.FragmentPagerAdapter)?.Destroy(page);
                pages.Clear();
                adapter = value;
                adapter?.Views.Add(this);
                current = 0;
                Refresh(false);
            }
        }

        public int CurrentItem
        {
            get => current;
            set
            {
                var before = current;
                current = Math.Max(0, Math.Min(value, (adapter?.Count ?? 1) - 1));
                Refresh(false);
                if (current != before)
                    PageSelected?.Invoke(this, new PageSelectedEventArgs(current));
            }
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public class PageSelectedEventArgs : EventArgs
        {
            internal PageSelectedEventArgs(int position) { Position = position; }

            public int Position { get; }
        }

        // Pages within one of the current one exist (as on Android); only the current one is visible.
        internal void Refresh(bool changed)
        {
            if (adapter is not AndroidX.Fragment.App.FragmentPagerAdapter fragments)
                return;
            foreach (var (position, page) in pages.ToList())
            {
                var moved = changed ? fragments.GetItemPosition(page) : PagerAdapter.PositionUnchanged;
                if (Math.Abs(position - current) > 1 || position >= fragments.Count || moved == PagerAdapter.PositionNone)
                {
                    fragments.Destroy(page);
                    pages.Remove(position);
                }
            }
            for (int position = Math.Max(0, current - 1); position <= Math.Min(fragments.Count - 1, current + 1); position++)
                if (!pages.ContainsKey(position))
                    pages[position] = fragments.Instantiate(this, position);
            foreach (var (position, page) in pages)
                page.UserVisibleHint = position == current;
        }

        internal override IEnumerable<(View View, int? Row)> ShownChildren =>
            pages.TryGetValue(current, out var page) && page.View != null ? new[] { (page.View, (int?)null) } : Enumerable.Empty<(View, int?)>();

        internal override string Describe()
        {
            if (adapter == null)
                return "";
            var titles = Enumerable.Range(0, adapter.Count).Select(i => (i == current ? "*" : "") + i + " " + Quote(adapter.GetPageTitleFormatted(i)?.ToString()));
            return " pages: " + string.Join(", ", titles);
        }
    }
}
