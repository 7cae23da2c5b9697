/*
 * Lists the responses to an issue report, each row showing a formatted date, an unread marker and
 * the message. Rows map by index into the list passed to the constructor, and no click handling is
 * attached.
 */
using AndroidX.RecyclerView.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters.ViewHolders;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Android.OS;
using System.Collections.Generic;
using Android.Views;
using Android.Views.Animations;
using AndroidX.AppCompat.App;
using Xamarin.Essentials;
using AndroidX.Core.Content;
using Android.Widget;
using Java.Lang;
using Android.Content.Res;
using Android.Content;
using Android.Util;
using Android.Graphics;
using Android.App;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters
{
    class ResponsesRecyclerAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
   {
      private List<IIssueReportResponse> _issueReportResponses;
      
      public ResponsesRecyclerAdapter(List<IIssueReportResponse> issueReportResponses)
      {
         _issueReportResponses = issueReportResponses;
      }

      /// <summary>
      /// Reads Count from the constructor's list each time, so rows follow that list's current
      /// size.
      /// </summary>
      public override int ItemCount => _issueReportResponses.Count;

      public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
      {
         var viewHolder = holder as ResponseRecyclerItemViewHolder;

         // The top item gets a white background
         if (position == 0)
         {
            viewHolder.ReportResponseCard.SetBackgroundColor(Color.White);
         }

         // Bind the report response information
         viewHolder.ReportResponseDateTime.Text = _issueReportResponses[position].ResponseDateFormatted;
         // The unread marker shows while HasResponseRead is false. Gone removes its space once the
         // response has been read.
         viewHolder.ReportResponseStatus.Visibility = _issueReportResponses[position].HasResponseRead ? ViewStates.Gone : ViewStates.Visible;
         viewHolder.ReportResponseMessage.Text = _issueReportResponses[position].ResponseMessage;
      }

      public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
      {
         View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.report_response_recycler_view_item_layout, parent, false);

         return new ResponseRecyclerItemViewHolder(itemView);
      }
   }
}
