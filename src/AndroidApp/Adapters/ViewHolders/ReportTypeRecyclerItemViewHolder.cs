/*
 * Holds the placeholder and the category and type views of the single report type row. The adapter
 * shows either the placeholder or ReportTypeLayout, never both. A tap on the row calls the
 * listener with two nulls, so it only learns that the row was tapped.
 */
using Android.Views;
using Android.Widget;
using System;
using AndroidX.RecyclerView.Widget;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters.ViewHolders
{
   public class ReportTypeRecyclerItemViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
   {
      /// <summary>
      /// This should be the unique report type id
      /// </summary>
      public long? IssueReportTypeId { get; set; }
      public TextView PlaceHolderTextView { get; set; }
      public TextView ReportCategoryTextView { get; set; }
      public TextView ReportTypeTextView { get; set; }
      /// <summary>
      /// The adapter toggles this against PlaceHolderTextView so exactly one of them is visible.
      /// </summary>
      public LinearLayout ReportTypeLayout { get; set; }

      public ReportTypeRecyclerItemViewHolder(View itemView, Action<string,string> itemClickListener) : base(itemView)
      {
         PlaceHolderTextView = ItemView.FindViewById<TextView>(Resource.Id.reportTypePlaceHolderTextView);
         ReportCategoryTextView = ItemView.FindViewById<TextView>(Resource.Id.report_category_text_view);
         ReportTypeTextView = ItemView.FindViewById<TextView>(Resource.Id.report_type_text_view);
         ReportTypeLayout = ItemView.FindViewById<LinearLayout>(Resource.Id.report_type_linear_layout);

         if (itemClickListener != null)
         {
            // Passes nulls whatever the row currently shows.
            ItemView.Click += (sender, args) => { itemClickListener(null, null); };
         }
      }
   }
}
