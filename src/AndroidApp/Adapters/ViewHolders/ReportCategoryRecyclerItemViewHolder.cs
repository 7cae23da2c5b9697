/*
 * Holds a report category row. Tapping the row sends the label's current text to the listener, so
 * the shown text is itself the value passed on.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters.ViewHolders
{
   public class ReportCategoryRecyclerItemViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
   {
      public TextView ReportCategoryTextView { get; set; }
      public ReportCategoryRecyclerItemViewHolder(View itemView, Action<string> itemClickListener) : base(itemView)
      {
         ReportCategoryTextView = ItemView.FindViewById<TextView>(Resource.Id.report_category_text_view);

         if (itemClickListener != null)
         {
            // The text is read when tapped, so the value sent is whatever the adapter bound last.
            ItemView.Click += (sender, args) => { itemClickListener(this.ReportCategoryTextView.Text); };
         }
      }
   }
}
