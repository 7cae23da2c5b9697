// Stand-in for Android.Views, Android.Views.InputMethods and Android.Views.Animations (Mono.Android):
// view objects that keep their state (no drawing), view groups, layout inflation from the app's layout
// XML, options menus from its menu XML, and the soft keyboard (a no-op).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = int.MinValue,
    }

    public class View : Java.Lang.Object
    {
        EventHandler click;
        ViewTreeObserver observer;

        public View(Context context) { Context = context; }

        public View(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }

        /// <summary>
        /// Starts at 0 here, while Android reports View.NO_ID, which is -1, for a view that has no
        /// id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// A new view already has wrap-content params here, while Android gives null until the view
        /// is added to a parent or its params are set.
        /// </summary>
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public float Alpha { get; set; } = 1;

        public bool ClipToOutline { get; set; }

        public bool NestedScrollingEnabled { get; set; }

        public Drawable Foreground { get; set; }

        /// <summary>
        /// This stub always returns the same shared token, even for a view not attached to a
        /// window, where Android returns null.
        /// </summary>
        public IBinder WindowToken => Binder.Instance;

        public ViewTreeObserver ViewTreeObserver => observer ??= new ViewTreeObserver();

        /// <summary>
        /// No layout pass runs here, so Width, Height and both measured sizes are always 0; on
        /// Android they come from measuring and layout.
        /// </summary>
        public int Width => 0;

        public int Height => 0;

        public int MeasuredWidth => 0;

        public int MeasuredHeight => 0;

        public bool HasOnClickListeners => click != null;

        public event EventHandler Click
        {
            add => click += value;
            remove => click -= value;
        }

        public event EventHandler<TouchEventArgs> Touch;

        public T FindViewById<T>(int id) where T : View
        {
            var view = FindViewById(id);
            if (view == null || view is T)
                return (T)view;
            throw new InvalidCastException($"View {Res.IdName(id)} is a {view.GetType().Name}, not a {typeof(T).Name}");
        }

        public View FindViewById(int id) => id == Id ? this : Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        /// <summary>
        /// Always takes focus and returns true, with no check that the view is focusable or
        /// visible; Android returns false when the view can't take focus.
        /// </summary>
        public bool RequestFocus()
        {
            Host.Focus = this;
            return true;
        }

        /// <summary>
        /// Does nothing and keeps no background, while Android sets a color drawable as the view's
        /// background.
        /// </summary>
        public void SetBackgroundColor(Color color) { }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { }

        /// <summary>
        /// A no-op here; Android schedules a layout pass, but no layout runs in this stub, so sizes
        /// stay 0.
        /// </summary>
        public void RequestLayout() { }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
        }

        public class TouchEventArgs : EventArgs
        {
            internal TouchEventArgs() { }

            public bool Handled { get; set; }
        }

        // ---- stand-in internals ----

        internal ViewGroup ParentGroup;

        internal string IdName => Res.IdName(Id);

        // Child views (all of them, for lookups).
        internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        // Child views as they show on screen, with the list row each one is (null: not a row).
        internal virtual IEnumerable<(View View, int? Row)> ShownChildren => Children.Select(c => (c, (int?)null));

        // A tap's touch, as a finger's: false when no handler takes it (Handled starts true).
        internal bool PerformTouch()
        {
            if (Touch == null)
                return false;
            var args = new TouchEventArgs { Handled = true };
            Touch(this, args);
            return args.Handled;
        }

        internal virtual bool PerformClick()
        {
            if (click == null)
                return false;
            click(this, EventArgs.Empty);
            return true;
        }

        // What the screen shows of this view beyond its id and type (text, hint, image...).
        internal virtual string Describe() => "";

        internal bool Shown => Visibility == ViewStates.Visible;

        // The visible views of this subtree with the list row they are in.
        internal IEnumerable<(View View, int? Row)> Walk(int? row)
        {
            if (!Shown)
                yield break;
            yield return (this, row);
            foreach (var (child, childRow) in ShownChildren)
                foreach (var pair in child.Walk(childRow ?? row))
                    yield return pair;
        }

        // All texts of this subtree, joined (a row or dialog item as one line).
        internal string AllText() => string.Join(" | ", Walk(null).Select(p => p.View).OfType<Android.Widget.TextView>().Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t)));

        internal void Render(StringBuilder text, int depth)
        {
            var id = IdName;
            var description = Describe();
            var state = new List<string>();
            if (Visibility == ViewStates.Gone) state.Add("gone");
            if (Visibility == ViewStates.Invisible) state.Add("invisible");
            if (!Enabled) state.Add("disabled");
            if (this is Android.Widget.CompoundButton { Checked: true }) state.Add("checked");
            if (this is Android.Widget.CompoundButton { Checked: false }) state.Add("unchecked");
            var plain = id == null && description.Length == 0 && state.Count == 0;
            if (!plain)
            {
                text.Append(' ', depth * 2).Append(id ?? "-").Append(' ').Append(GetType().Name).Append(description);
                if (state.Count > 0)
                    text.Append(" (").Append(string.Join(", ", state)).Append(')');
                text.AppendLine();
            }
            if (!Shown)
                return;
            var childDepth = plain ? depth : depth + 1;
            foreach (var (child, row) in ShownChildren)
            {
                if (row != null)
                {
                    text.Append(' ', childDepth * 2).Append("row ").Append(row).AppendLine(":");
                    child.Render(text, childDepth + 1);
                }
                else
                    child.Render(text, childDepth);
            }
        }

        internal static string Quote(string text) => text == null ? "null" : "\"" + text.Replace("\n", "\\n") + "\"";

        sealed class Binder : Java.Lang.Object, IBinder
        {
            internal static readonly Binder Instance = new Binder();
        }
    }

    public abstract class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child) => AddView(child, -1);

        public void AddView(View child, int index)
        {
            // Android throws IllegalStateException with this message; this stub throws
            // InvalidOperationException, so a catch for the Java type won't see it.
            if (child.ParentGroup != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
            child.ParentGroup = this;
            child.LayoutParameters = Adopt(child.LayoutParameters);
            // An index past the end appends the child here, while Android throws
            // IndexOutOfBoundsException; on Android only a negative index appends.
            if (index < 0 || index > children.Count)
                children.Add(child);
            else
                children.Insert(index, child);
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
                child.ParentGroup = null;
        }

        public void RemoveViewAt(int index) => RemoveView(children[index]);

        public void RemoveAllViews()
        {
            foreach (var child in children)
                child.ParentGroup = null;
            children.Clear();
        }

        internal override IEnumerable<View> Children => children.ToList();

        // The layout params a child gets in this group (CoordinatorLayout gives its own kind).
        internal virtual LayoutParams Adopt(LayoutParams given) => given is MarginLayoutParams ? given : new MarginLayoutParams(given?.Width ?? LayoutParams.WrapContent, given?.Height ?? LayoutParams.WrapContent);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            internal int LeftMargin, TopMargin, RightMargin, BottomMargin;

            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        EventHandler globalLayout;

        internal ViewTreeObserver() { }

        public bool IsAlive => true;

        // A layout pass follows each subscription (posted), as one follows attaching a view.
        public event EventHandler GlobalLayout
        {
            add
            {
                globalLayout += value;
                Ui.Post(() => globalLayout?.Invoke(this, EventArgs.Empty));
            }
            remove => globalLayout -= value;
        }
    }

    public abstract class Window : Java.Lang.Object
    {
        internal Window() { }

        public abstract View DecorView { get; }

        public Android.Transitions.Transition EnterTransition { get; set; }

        public Android.Transitions.Transition ExitTransition { get; set; }

        public bool AllowEnterTransitionOverlap { get; set; }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        Drawable Icon { get; }
        IMenuItem SetEnabled(bool enabled);
    }

    // An options menu (what IMenu stands for).
    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        readonly Android.App.Activity activity;
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        internal Menu(Android.App.Activity activity) { this.activity = activity; }

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

        internal MenuItem Find(string idName) => Items.FirstOrDefault(i => Res.IdName(i.ItemId) == idName && i.Visible);

        internal string Describe()
        {
            var parts = new List<string>();
            if (activity is AndroidX.AppCompat.App.AppCompatActivity { HomeAsUp: true })
                parts.Add("home");
            parts.AddRange(Items.Where(i => i.Visible).Select(i => Res.IdName(i.ItemId) + " " + View.Quote(i.Title) + (i.IsEnabled ? "" : " (disabled)")));
            return string.Join(", ", parts);
        }
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal readonly string Title;
        internal bool IsEnabled = true, Visible = true;

        internal MenuItem(int id, string title)
        {
            ItemId = id;
            Title = title;
        }

        public int ItemId { get; }

        /// <summary>
        /// Each item gets a placeholder drawable whatever its menu XML says, while Android returns
        /// null for an item declared without an icon.
        /// </summary>
        public Drawable Icon { get; } = new Drawable();

        public IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return this;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        internal MenuInflater(Context context) { }

        public void Inflate(int menuRes, IMenu menu)
        {
            var items = ((Menu)menu).Items;
            foreach (var item in Res.Xml("menu", "Menu", menuRes).Descendants().Where(e => e.Name.LocalName == "item"))
            {
                var id = (string)item.Attribute(Res.AndroidNs + "id");
                items.Add(new MenuItem(id == null ? 0 : Inflater.IdOf(id), Res.Text((string)item.Attribute(Res.AndroidNs + "title")))
                {
                    IsEnabled = (string)item.Attribute(Res.AndroidNs + "enabled") != "false",
                    Visible = (string)item.Attribute(Res.AndroidNs + "visible") != "false",
                });
            }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        internal LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Inflater.Inflate(context, resource, root, attachToRoot);
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }

    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();

        InputMethodManager() { }

        /// <summary>
        /// Does nothing and returns true whatever the token or flags; Android hides the soft
        /// keyboard of the window holding the token.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Views.Animations
{
    // Only imported by the app; nothing in it is used.
    internal static class NamespaceAnchor { }
}
