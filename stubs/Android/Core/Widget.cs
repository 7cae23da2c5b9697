// Stand-in for Android.Widget (Mono.Android): text fields, buttons, images, layouts, adapters with
// their filters, the auto-complete drop-down and toasts. Views keep their state; the device drives them
// through the stand-in host (taps, typing, picks); toasts are printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";
        ICharSequence formatted;

        public TextView(Context context) : base(context) { }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get => text;
            set
            {
                formatted = null;
                SetTextQuietly(value);
                TextChanged?.Invoke(this, new TextChangedEventArgs(text));
            }
        }

        public ICharSequence TextFormatted
        {
            get => formatted ?? new Java.Lang.String(text);
            set
            {
                Text = value?.ToString();
                formatted = value;
            }
        }

        public string Hint { get; set; }

        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }

        /// <summary>
        /// SetTextColor and SetWidth are both no-ops here; Android applies the color and fixes the
        /// view's width in pixels.
        /// </summary>
        public void SetTextColor(Color color) { }

        public void SetWidth(int pixels) { }

        internal void SetTextQuietly(string value) => text = value ?? "";

        // The user typing TEXT in place of what is there.
        internal virtual void Type(string value) => Text = value;

        internal void RaiseEditorAction(ImeAction action) => EditorAction?.Invoke(this, new EditorActionEventArgs(action));

        internal override string Describe()
        {
            var parts = " " + Quote(text);
            if (!string.IsNullOrEmpty(Hint) && text.Length == 0)
                parts += " hint=" + Quote(Hint);
            return parts;
        }

        public class EditorActionEventArgs : EventArgs
        {
            internal EditorActionEventArgs(ImeAction actionId) { ActionId = actionId; }

            public ImeAction ActionId { get; }

            public bool Handled { get; set; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// A no-op with no range check, while Android throws IndexOutOfBoundsException when the
        /// index is past the end of the text.
        /// </summary>
        public void SetSelection(int index) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public abstract class CompoundButton : Button
    {
        protected CompoundButton(Context context) : base(context) { }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Checked { get; set; }

        internal override bool PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
            return true;
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }

        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        // What the image shows (a resource name, "bitmap WxH", "drawable", or null).
        internal string Image;

        public void SetImageBitmap(Bitmap bitmap) => Image = bitmap == null ? null : $"bitmap {bitmap.Width}x{bitmap.Height}";

        public void SetImageDrawable(Drawable drawable) => Image = drawable == null ? null : "drawable";

        public void SetImageResource(int resId) => Image = Res.Name("Drawable", resId) ?? Res.Name("Mipmap", resId) ?? resId.ToString();

        /// <summary>
        /// Sets the whole view's Alpha here, while Android's ImageView.setAlpha(int) changes only
        /// the alpha of the image and leaves the view's alpha alone.
        /// </summary>
        public void SetAlpha(int alpha) => Alpha = alpha / 255f;

        internal override string Describe() => Image == null ? "" : " image=" + Image;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text) { this.text = text; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        /// <summary>
        /// The text is printed through the host rather than shown on screen, and MakeText drops the
        /// context and duration it is given.
        /// </summary>
        public void Show() => Host.Print("toast: " + text);
    }

    // ---- adapters ----

    public interface IListAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IFilterable
    {
        Filter Filter { get; }
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public BaseAdapter() { }

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => Changed?.Invoke();

        public void NotifyDataSetInvalidated() => Changed?.Invoke();

        internal event Action Changed;
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly int resource;
        internal readonly List<object> Items = new List<object>();

        public ArrayAdapter(Context context, int resource)
        {
            Context = context;
            this.resource = resource;
        }

        public Context Context { get; }

        public override int Count => Items.Count;

        public override Java.Lang.Object GetItem(int position) => Items[position] switch
        {
            Java.Lang.Object o => o,
            string s => s,
            var other => other == null ? null : new Java.Lang.String(other.ToString()),
        };

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(Context).Inflate(resource, parent, false);
            // When the inflated view is not a TextView, this stub fills its text1 child, or
            // nothing if it has none; Android's ArrayAdapter built from a resource alone throws
            // IllegalStateException in that case.
            var text = view as TextView ?? view.FindViewById<TextView>(Res.Text1);
            if (text != null)
                text.Text = Items[position]?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource) : base(context, resource) { }

        public new T GetItem(int position) => (T)Items[position];

        public void Add(T item)
        {
            Items.Add(item);
            NotifyDataSetChanged();
        }
    }

    public abstract class Filter : Java.Lang.Object
    {
        readonly object gate = new object();

        protected abstract FilterResults PerformFiltering(ICharSequence constraint);

        protected abstract void PublishResults(ICharSequence constraint, FilterResults results);

        // Filters off the UI thread (one request at a time) and publishes on it, as Filter.filter does.
        internal void Run(string text, Action<int> completed)
        {
            var constraint = new Java.Lang.String(text);
            Host.Worker(() =>
            {
                FilterResults results;
                lock (gate)
                    results = PerformFiltering(constraint);
                Ui.Post(() =>
                {
                    PublishResults(constraint, results);
                    completed(results?.Count ?? 0);
                });
            });
        }

        public class FilterResults : Java.Lang.Object
        {
            public Java.Lang.Object Values { get; set; }

            public int Count { get; set; }
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            internal ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class AutoCompleteTextView : EditText
    {
        IListAdapter adapter;

        public AutoCompleteTextView(Context context) : base(context) { }

        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                    old.Changed -= AdapterChanged;
                adapter = value;
                if (adapter is BaseAdapter now)
                    now.Changed += AdapterChanged;
            }
        }

        public void DismissDropDown()
        {
            DropdownShown = false;
            if (Host.Dropdown == this)
                Host.Dropdown = null;
        }

        public void SetText(string text, bool filter)
        {
            Text = text;
            if (filter)
                Filter();
        }

        internal bool DropdownShown;

        internal override void Type(string value)
        {
            base.Type(value);
            Filter();
        }

        void Filter()
        {
            // Filters at any text length, even empty, and only after Type or SetText with filter
            // true; Android filters on every text change, but only once the text is at least the
            // threshold long (2 by default).
            if (adapter is IFilterable filterable)
                filterable.Filter.Run(Text, FilterCompleted);
            else
                FilterCompleted(adapter?.Count ?? 0);
        }

        // As AutoCompleteTextView.onFilterComplete: the drop-down shows when there are results.
        void FilterCompleted(int count)
        {
            if (count > 0 && adapter != null && Host.Focus == this)
            {
                DropdownShown = true;
                Host.Dropdown = this;
            }
            else
                DismissDropDown();
        }

        void AdapterChanged()
        {
            if (adapter == null || adapter.Count == 0)
                DismissDropDown();
        }

        // The user choosing drop-down item N.
        internal void Choose(int n)
        {
            if (!DropdownShown || adapter == null || n < 0 || n >= adapter.Count)
                throw new Refused($"The drop-down of {IdName} has no item {n}");
            var view = adapter.GetView(n, null, null);
            Text = adapter.GetItem(n)?.ToString();
            DismissDropDown();
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, view, n, adapter.GetItemId(n)));
        }

        internal void RenderDropdown(StringBuilder text)
        {
            text.Append("drop-down of ").Append(IdName).AppendLine(":");
            for (int i = 0; i < adapter.Count; i++)
                text.Append("  item ").Append(i).Append(": ").AppendLine(adapter.GetView(i, null, null).AllText());
        }
    }
}
