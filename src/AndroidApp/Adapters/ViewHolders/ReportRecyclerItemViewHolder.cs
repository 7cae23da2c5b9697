/*
 * Holds the views of a report list card. The delete button is wired once in the constructor with
 * IssueReportId. The row click is switched by EnableItemClick and DisableItemClick, which also set
 * or clear the card's touch feedback foreground. That foreground is resolved from the theme's
 * selectableItemBackground attribute, and the adapter sets IssueReportId on each bind.
 */
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using FFImageLoading.Views;
using System;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters.ViewHolders
{
   public class ReportRecyclerItemViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
   {
      /// <summary>
      /// The card whose Foreground gives touch feedback. It is cleared when clicks are disabled.
      /// </summary>
      private CardView _reportItemCardView;
      private View _itemView;
      private System.Action<string> _itemClickListener;
      /// <summary>
      /// Stays null unless the helper runs the lambda below, and EnableItemClick assigns it as is.
      /// </summary>
      Android.Graphics.Drawables.Drawable _foreground;

      public string IssueReportId { get; set; }
      public TextView ReportListReportDate { get; private set; }
      public TextView ReportListReportType { get; private set; }
      public TextView ReportListAddressText { get; private set; }
      public TextView ReportListReportStatus { get; private set; }
      public TextView ReportListReportNewResponseStatus { get; private set; }
      public TextView ReportListReportResponseStatus { get; private set; }
      public TextView ReportListReportCode { get; private set; }
      public ImageView ReportListItemFirstPhoto { get; private set; }
      public ImageButton DeleteReportButton { get; private set; }
      public ReportRecyclerItemViewHolder(AppCompatActivity activity, Android.Views.View fragmentView, View itemView, Action<string> itemClickListener, Action<string> itemDeleteListener) : base(itemView)
      {
         ReportListReportDate = itemView.FindViewById<TextView>(Resource.Id.reportListReportDate);
         ReportListReportType = itemView.FindViewById<TextView>(Resource.Id.reportListReportType);
         ReportListAddressText = itemView.FindViewById<TextView>(Resource.Id.reportListAddressText);
         ReportListReportStatus = itemView.FindViewById<TextView>(Resource.Id.reportListReportStatus);
         ReportListReportResponseStatus = itemView.FindViewById<TextView>(Resource.Id.reportListReportResponseStatus);
         ReportListReportNewResponseStatus = itemView.FindViewById<TextView>(Resource.Id.reportListReportNewResponseStatus);
         ReportListReportCode = itemView.FindViewById<TextView>(Resource.Id.reportListReportCode);
         ReportListItemFirstPhoto = itemView.FindViewById<ImageView>(Resource.Id.reportListItemFirstPhoto);
         DeleteReportButton = itemView.FindViewById<ImageButton>(Resource.Id.delete_report_button);

         _reportItemCardView = ItemView.FindViewById<CardView>(Resource.Id.reportListItemCard);

         _itemClickListener = itemClickListener;
         
         TypedValue foregroundResource = new TypedValue();
         // Resolving with references followed leaves ResourceId pointing at the drawable rather
         // than at another attribute.
         fragmentView.Context.Theme.ResolveAttribute(Resource.Attribute.selectableItemBackground, foregroundResource, true);

         AndroidHelpers.RunAsBackwardCompatible(() => {  _foreground = activity.GetDrawable(foregroundResource.ResourceId); }, null, BuildVersionCodes.Lollipop);

         if (itemDeleteListener != null)
         {
            DeleteReportButton.Click += (sender, args) => { itemDeleteListener(this.IssueReportId); };
         }
      }

      /// <summary>
      /// A named method rather than a lambda, so the same delegate can be detached with -=.
      /// </summary>
      private void ItemClickEventHandler(object sender, EventArgs args)
      {
         if (_itemClickListener != null)
         {
            _itemClickListener(this.IssueReportId);
         }
      }

      public void DisableItemClick()
      {
         ItemView.Click -= ItemClickEventHandler;
         _reportItemCardView.Foreground = null;
      }

      public void EnableItemClick()
      {
         // Detaching before attaching keeps at most one handler however often this is called, so
         // one tap opens the report once.
         ItemView.Click -= ItemClickEventHandler;
         ItemView.Click += ItemClickEventHandler;

         _reportItemCardView.Foreground = _foreground;
      }
   }
}
