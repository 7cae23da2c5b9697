/*
 * Makes the pager as tall as its current page. It measures the view of the adapter's current
 * fragment with no height limit. If that view exists and reports a nonzero height, the pager is
 * given exactly that height before the base measure runs. The adapter must be a
 * FragmentPagerAdapter, or the cast throws.
 */
using System.Diagnostics.CodeAnalysis;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;

namespace Selvavan.Antenno.Mobile.AndroidApp.CustomViews
{
    [SuppressMessage("ReSharper", "AccessToStaticMemberViaDerivedType")]
    public class CustomViewPager : ViewPager
    {
        public CustomViewPager(Context context, IAttributeSet attrs)
            : base(context, attrs) { }

        public CustomViewPager(Context context)
            : base(context) { }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var height = 0;

            var view = ((FragmentPagerAdapter)Adapter).GetItem(CurrentItem).View;
            if (view != null)
            {
                // An Unspecified height spec lets the page report its full natural height.
                // Otherwise it would be capped by the pager's own spec.
                view.Measure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                var h = view.MeasuredHeight;
                if (h > height) height = h;
            }

            // A zero height means no page view yet, or an empty one. In that case the original
            // height spec is kept, so the pager still lays out as the parent asked.
            if (height != 0)
                heightMeasureSpec = MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly);

            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }
    }
}
