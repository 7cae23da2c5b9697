/*
 * Supplies a ViewPager with fragments in the order they were added through AddFragment. Position 0
 * is titled DETAILS and every other position is titled RESPONSES, with a count when NumOfResponses
 * is positive. Because GetItemPosition returns PositionNone, NotifyDataSetChanged makes the pager
 * treat every page as changed, so titles and pages refresh.
 */
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using System;
using System.Collections.Generic;
using Java.Lang;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters
{
    class SubmittedReportViewPagerAdapter : FragmentPagerAdapter
   {
      /// <summary>
      /// The order of AddFragment calls sets the page positions. Count and GetItem both read this
      /// list.
      /// </summary>
      private List<AndroidX.Fragment.App.Fragment> mFragmentList = new List<AndroidX.Fragment.App.Fragment>();

      /// <summary>
      /// For example, 2 gives "RESPONSES (2)", while 0 or a negative value gives plain "RESPONSES".
      /// </summary>
      public int NumOfResponses { get; set; }

      public SubmittedReportViewPagerAdapter(AndroidX.Fragment.App.FragmentManager manager) : base(manager)
      {

      }

      public override int Count
      {
         get
         {
            return mFragmentList.Count;
         }
      }

      public override AndroidX.Fragment.App.Fragment GetItem(int position)
      {
         return mFragmentList[position];
      }

      //  This method return the title of the tab according to the position.
      public override ICharSequence GetPageTitleFormatted(int position)
      {
         if (position == 0)
         {
            return new Java.Lang.String("DETAILS");
         }

         return new Java.Lang.String(NumOfResponses > 0 ? $"RESPONSES ({NumOfResponses})" : "RESPONSES");
      }

      //  This method will add a fragment to the list above.
      public void AddFragment(AndroidX.Fragment.App.Fragment fragment)
      {
         mFragmentList.Add(fragment);
      }

      /// <summary>
      /// Marks every existing page as removed, so a data set change rebuilds the pages instead of
      /// keeping the old ones.
      /// </summary>
      public override int GetItemPosition(Java.Lang.Object obj)
      {
         return PositionNone;
      }
   }
}
