// Stand-in for Google.Android.Material (Xamarin.Google.Android.Material): the floating action button, tabs,
// text input layout (keeps hint and error) and snackbar (printed).
using System;
using System.Linq;

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : global::Android.Widget.ImageButton
    {
        public FloatingActionButton(global::Android.Content.Context context) : base(context) { }

        public FloatingActionButton(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Snackbar
{
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        readonly string text;

        Snackbar(string text) { this.text = text; }

        /// <summary>
        /// The view and duration are ignored, so Make never fails for lack of a parent layout as
        /// the real one can.
        /// </summary>
        public static Snackbar Make(global::Android.Views.View view, string text, int duration) => new Snackbar(text);

        public void Show() => global::Android.StandIn.Host.Print("snackbar: " + text);
    }
}

namespace Google.Android.Material.Tabs
{
    public class TabLayout : global::Android.Widget.FrameLayout
    {
        public TabLayout(global::Android.Content.Context context) : base(context) { }

        public TabLayout(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        // The pager whose pages are the tabs (tapping tab N selects page N).
        internal AndroidX.ViewPager.Widget.ViewPager Pager;

        /// <summary>
        /// Only keeps the pager; no tabs are created or kept in sync, and the adapter is read
        /// afresh whenever the layout is described.
        /// </summary>
        public void SetupWithViewPager(AndroidX.ViewPager.Widget.ViewPager viewPager) => Pager = viewPager;

        internal override string Describe()
        {
            var adapter = Pager?.Adapter;
            if (adapter == null)
                return "";
            var tabs = System.Linq.Enumerable.Range(0, adapter.Count).Select(i => (i == Pager.CurrentItem ? "*" : "") + i + " " + Quote(adapter.GetPageTitleFormatted(i)?.ToString()));
            return " tabs: " + string.Join(", ", tabs);
        }
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : global::Android.Widget.LinearLayout
    {
        public TextInputLayout(global::Android.Content.Context context) : base(context) { }

        public TextInputLayout(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public string Error { get; set; }

        public string Hint { get; set; }

        internal override string Describe() =>
            (string.IsNullOrEmpty(Hint) ? "" : " hint=" + Quote(Hint)) + (string.IsNullOrEmpty(Error) ? "" : " error=" + Quote(Error));
    }
}

namespace Google.Android.Material.TextView
{
    // Only imported by the app; nothing in it is used.
    internal static class NamespaceAnchor { }
}
