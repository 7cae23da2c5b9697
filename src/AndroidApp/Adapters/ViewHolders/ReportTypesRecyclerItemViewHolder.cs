/*
 * Holds a report type row and sends the label's current text to the listener when the row is
 * tapped.
 */
using Android.Views;
using Android.Widget;
using System;
using AndroidX.RecyclerView.Widget;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters.ViewHolders
{
   public class ReportTypesRecyclerItemViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
   {
      public TextView ReportTypeTextView { get; set; }
      public ReportTypesRecyclerItemViewHolder(View itemView, Action<string> itemClickListener) : base(itemView)
      {
         ReportTypeTextView = ItemView.FindViewById<TextView>(Resource.Id.report_type_name_text_view);

         if (itemClickListener != null)
         {
            // The text is read at tap time, so a recycled row passes the type it was last bound
            // to.
            ItemView.Click += (sender, args) => { itemClickListener(this.ReportTypeTextView.Text); };
         }
      }
   }
}
