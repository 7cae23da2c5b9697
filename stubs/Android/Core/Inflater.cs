// Stand-in for Android's layout inflation: builds view objects from the app's layout XML
// (Resources/layout/NAME.xml shipped next to the app), by tag, with ids from the app's Resource class
// and "@string/..." texts resolved. Unknown tags become a plain view group (with children) or view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    internal static class Inflater
    {
        static readonly Dictionary<string, Type> known = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            ["View"] = typeof(View),
            ["TextView"] = typeof(TextView),
            ["EditText"] = typeof(EditText),
            ["AutoCompleteTextView"] = typeof(AutoCompleteTextView),
            ["Button"] = typeof(Button),
            ["CheckBox"] = typeof(CheckBox),
            ["Switch"] = typeof(Switch),
            ["ImageView"] = typeof(ImageView),
            ["ImageButton"] = typeof(ImageButton),
            ["ProgressBar"] = typeof(ProgressBar),
            ["LinearLayout"] = typeof(LinearLayout),
            ["RelativeLayout"] = typeof(RelativeLayout),
            ["FrameLayout"] = typeof(FrameLayout),
            ["RecyclerView"] = typeof(AndroidX.RecyclerView.Widget.RecyclerView),
            ["ViewPager"] = typeof(AndroidX.ViewPager.Widget.ViewPager),
            ["CardView"] = typeof(AndroidX.CardView.Widget.CardView),
            ["CoordinatorLayout"] = typeof(AndroidX.CoordinatorLayout.Widget.CoordinatorLayout),
            ["Toolbar"] = typeof(AndroidX.AppCompat.Widget.Toolbar),
            ["TextInputLayout"] = typeof(Google.Android.Material.TextField.TextInputLayout),
            ["FloatingActionButton"] = typeof(Google.Android.Material.FloatingActionButton.FloatingActionButton),
            ["TabLayout"] = typeof(Google.Android.Material.Tabs.TabLayout),
        };

        static Dictionary<string, Type> appViews;

        internal static View Inflate(Context context, int layout, ViewGroup root, bool attach)
        {
            View view;
            if (layout == Android.Resource.Layout.SimpleListItem1)
                view = new TextView(context) { Id = Res.Text1 };
            else
                view = Build(context, Res.Xml("layout", "Layout", layout), root);
            if (root != null && attach)
            {
                if (view != root)
                    root.AddView(view);
                return root;
            }
            return view;
        }

        internal static int IdOf(string reference)
        {
            var name = reference[(reference.IndexOf('/') + 1)..];
            return reference.StartsWith("@android:id/") && name == "home" ? Android.Resource.Id.Home : Res.Id(name);
        }

        static View Build(Context context, XElement element, ViewGroup parent)
        {
            var tag = element.Name.LocalName;
            if (tag == "include")
            {
                var layout = ((string)element.Attribute("layout"))?.Split('/').Last();
                var included = Build(context, XElement.Load(Res.File("layout", layout)), parent);
                var includeId = (string)element.Attribute(Res.AndroidNs + "id");
                if (includeId != null)
                    included.Id = IdOf(includeId);
                ApplyVisibility(included, element);
                return included;
            }
            // A merge with no parent is built here as an ordinary group, and one with a parent is
            // added even when not attaching; Android throws an InflateException in both cases.
            if (tag == "merge" && parent != null)
            {
                foreach (var child in element.Elements())
                    parent.AddView(Build(context, child, parent));
                return parent;
            }
            // The fragment named by the element is never created here, whereas Android
            // instantiates it in this place.
            if (tag == "fragment")
                tag = "FrameLayout";
            var view = Create(context, tag == "view" ? (string)element.Attribute("class") ?? "View" : tag, element);
            Apply(view, element);
            if (view is ViewGroup group)
                foreach (var child in element.Elements())
                    group.AddView(Build(context, child, group));
            return view;
        }

        static View Create(Context context, string tag, XElement element)
        {
            var simple = tag.Split('.').Last();
            var type = AppView(tag) ?? (known.TryGetValue(simple, out var t) ? t : null) ?? Guess(simple, element.HasElements);
            // Android throws an InflateException for a class it cannot find; here the element
            // quietly becomes a plain view.
            if (type == null)
                return element.HasElements ? new PlainGroup(context) : new View(context);
            var attrs = new Attributes(element);
            var withAttrs = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            // Android's inflater uses only the (Context, IAttributeSet) constructor and fails
            // without it; this stub falls back to a (Context) constructor.
            if (withAttrs != null)
                return (View)Invoke(withAttrs, context, attrs);
            var plain = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context) }, null)
                ?? throw new InvalidOperationException($"View class {type.FullName} has no (Context) constructor");
            return (View)Invoke(plain, context);
        }

        static object Invoke(ConstructorInfo ctor, params object[] args)
        {
            try { return ctor.Invoke(args); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        // A view class of the app or the stand-in named by its full name, any case (e.g. ffimageloading.views.ImageViewAsync).
        static Type AppView(string tag)
        {
            if (!tag.Contains('.'))
                return null;
            lock (known)
            {
                appViews ??= AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                    .Where(x => typeof(View).IsAssignableFrom(x) && !x.IsAbstract && x.FullName != null)
                    .GroupBy(x => x.FullName, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
                return appViews.TryGetValue(tag, out var type) ? type : null;
            }
        }

        static Type Guess(string simple, bool hasChildren)
        {
            if (simple.EndsWith("EditText")) return typeof(EditText);
            if (simple.EndsWith("AutoCompleteTextView")) return typeof(AutoCompleteTextView);
            if (simple.EndsWith("TextView")) return typeof(TextView);
            if (simple.EndsWith("ImageButton")) return typeof(ImageButton);
            if (simple.EndsWith("Button")) return typeof(Button);
            if (simple.EndsWith("ImageView")) return typeof(ImageView);
            if (simple.EndsWith("CheckBox")) return typeof(CheckBox);
            if (simple.EndsWith("Switch") || simple.EndsWith("SwitchCompat")) return typeof(Switch);
            if (simple.EndsWith("ProgressBar") || simple.EndsWith("ProgressIndicator")) return typeof(ProgressBar);
            if (simple.EndsWith("LinearLayout")) return typeof(LinearLayout);
            if (simple.EndsWith("Layout") || simple.EndsWith("ScrollView") || hasChildren) return typeof(PlainGroup);
            return null;
        }

        static void Apply(View view, XElement element)
        {
            string Attr(string name) => (string)element.Attribute(Res.AndroidNs + name);
            var id = Attr("id");
            if (id != null)
                view.Id = IdOf(id);
            view.LayoutParameters = new ViewGroup.LayoutParams(Size(Attr("layout_width")), Size(Attr("layout_height")));
            ApplyVisibility(view, element);
            if (Attr("enabled") == "false")
                view.Enabled = false;
            if (view is TextView textView)
            {
                if (Attr("text") != null)
                    textView.SetTextQuietly(Res.Text(Attr("text")));
                if (Attr("hint") != null)
                    textView.Hint = Res.Text(Attr("hint"));
            }
            if (view is Google.Android.Material.TextField.TextInputLayout input && Attr("hint") != null)
                input.Hint = Res.Text(Attr("hint"));
            if (view is CompoundButton button && Attr("checked") == "true")
                button.Checked = true;
            if (view is ImageView image)
            {
                var src = Attr("src") ?? (string)element.Attributes().FirstOrDefault(a => a.Name.LocalName == "srcCompat");
                if (src != null)
                    image.Image = src.Split('/').Last();
            }
        }

        static void ApplyVisibility(View view, XElement element)
        {
            switch ((string)element.Attribute(Res.AndroidNs + "visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
                case "visible": view.Visibility = ViewStates.Visible; break;
            }
        }

        /// <summary>
        /// Dimensions keep only their leading digits, so 16dp and 16sp both give 16 with no density
        /// scaling, unlike Android, which converts them to pixels.
        /// </summary>
        static int Size(string value) => value switch
        {
            "match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
            null or "wrap_content" => ViewGroup.LayoutParams.WrapContent,
            _ => int.TryParse(new string(value.TakeWhile(char.IsDigit).ToArray()), out var n) ? n : ViewGroup.LayoutParams.WrapContent,
        };

        // A view group of a tag the stand-in has no class for.
        sealed class PlainGroup : ViewGroup
        {
            public PlainGroup(Context context) : base(context) { }
        }

        // The attributes of a layout element, handed to (Context, IAttributeSet) constructors.
        sealed class Attributes : Java.Lang.Object, IAttributeSet
        {
            internal readonly XElement Element;

            public Attributes(XElement element) { Element = element; }
        }
    }
}
