/*
 * Only looks up the four views of a response row. The adapter fills them, and no click handling is
 * attached.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using FFImageLoading.Views;
using Xamarin.Essentials;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters.ViewHolders
{
   public class ResponseRecyclerItemViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
      {
      public TextView ReportResponseDateTime { get; set; }
      public TextView ReportResponseStatus { get; set; }
      public TextView ReportResponseMessage { get; set; }
      /// <summary>
      /// Treated as the card. The adapter sets its background to white for the top row only.
      /// </summary>
      public RelativeLayout ReportResponseCard { get; set; }

      public ResponseRecyclerItemViewHolder(View itemView) : base(itemView)
      {
         ReportResponseDateTime = itemView.FindViewById<TextView>(Resource.Id.reportResponseDateTime);
         ReportResponseStatus = itemView.FindViewById<TextView>(Resource.Id.reportResponseStatus);
         ReportResponseMessage = itemView.FindViewById<TextView>(Resource.Id.reportResponseMessage);
         ReportResponseCard = itemView.FindViewById<RelativeLayout>(Resource.Id.reportResponseCard);
      }
   }
}
