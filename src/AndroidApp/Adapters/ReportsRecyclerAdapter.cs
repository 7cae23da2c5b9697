/*
 * Binds report summaries into cards showing date, type, address, draft or sent status, photo,
 * reference code, response counts and a delete button. It builds on BaseRecyclerAdapter and uses
 * its SummaryViewItems, FilteredSummaryViewItems, CurrentFilter and local click and delete
 * actions. Filter swaps the filtered list and forces a full rebind, and binding always reads the
 * filtered list by position. The photo for each row is loaded while the bind waits, and the delete
 * button is re-evaluated from device state on every bind.
 */
using Android.Content.Res;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters.ViewHolders;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters
{
   public class ReportsRecyclerAdapter : BaseRecyclerAdapter<IReportSummaryViewModel>
   {
      /// <summary>
      /// Theme colours are resolved once in the constructor, so each bind only applies them.
      /// </summary>
      Color reportStatusDraftColour;
      Color antennoPrimaryDarkColour;
      Color newResponseBackground;

      /// <summary>
      /// Passed to every new holder, which uses its context to resolve the selectable background.
      /// </summary>
      private View _fragmentView;
      AppCompatActivity _activity;

      public ReportsRecyclerAdapter(AppCompatActivity activity, View fragmentView, IList<IReportSummaryViewModel> summaryViewItems, System.Action<string> itemClickAction, System.Action<string> itemDeleteAction)
         : base(activity, summaryViewItems, itemClickAction, itemDeleteAction)
      {
         _activity = activity;
         _fragmentView = fragmentView;
         reportStatusDraftColour = new Color(ContextCompat.GetColor(activity, Resource.Color.antenno_status_draft));
         antennoPrimaryDarkColour = new Color(ContextCompat.GetColor(activity, Resource.Color.antenno_primary_dark));
         newResponseBackground = new Color(ContextCompat.GetColor(activity, Resource.Color.antenno_our_responses_bg));
      }

      /// <summary>
      /// Matching lowercases both sides and tests for a substring of Description. For example, the
      /// filter "POT" matches "Pothole near school". A null or whitespace filter makes the filtered
      /// list the same instance as SummaryViewItems.
      /// </summary>
      public override void Filter(string filter)
      {
         CurrentFilter = filter;
         FilteredSummaryViewItems = string.IsNullOrWhiteSpace(filter)
            ? SummaryViewItems
            : SummaryViewItems.Where(i => i.Description.ToLower().Contains(filter.ToLower())).ToList();
         NotifyDataSetChanged();
      }

      public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
      {
         View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.reports_recycler_item_layout, parent, false);

         // Receives the base class's local click and delete actions, not the raw actions given to
         // the constructor.
         return new ReportRecyclerItemViewHolder(
            _activity,
            _fragmentView,
            itemView,
            LocalItemClickAction,
            LocalItemDeleteAction
            );
      }

      public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
      {
         var viewHolder = holder as ReportRecyclerItemViewHolder;
         // A null filtered list, a null item or a holder of another type leaves the row as it was
         // last bound.
         var content = FilteredSummaryViewItems != null ? FilteredSummaryViewItems[position] : null;
         if (content == null || viewHolder == null) return;

         viewHolder.IssueReportId = content.IssueReportId;
         // The day is not padded but the month is, so the fifth of March gives "5/03/" plus the
         // year. The slash is replaced by the current culture's date separator.
         viewHolder.ReportListReportDate.Text = content.CreatedDate.ToString("d/MM/yyyy");
         viewHolder.ReportListReportType.Text = content.IssueReportTypeName;

         viewHolder.ReportListAddressText.Text = content.AddressText;
         // Called on every bind so recycled holders that had clicks disabled become clickable
         // again.
         viewHolder.EnableItemClick();

         // Setup our report status
         if (content.IsDraft)
         {
            viewHolder.ReportListReportStatus.Text = "Draft";
            viewHolder.ReportListReportStatus.SetBackgroundColor(reportStatusDraftColour);
         }
         else
         {
            viewHolder.ReportListReportStatus.Text = "Sent";
            viewHolder.ReportListReportStatus.SetBackgroundColor(antennoPrimaryDarkColour);
         }

         // Round images
         AndroidHelpers.RunAsBackwardCompatible(() => { viewHolder.ReportListItemFirstPhoto.ClipToOutline = true; }, null, BuildVersionCodes.Lollipop);

         // Bind the report photo if one exists
         if (content.Photo != null) {

            var imageUri = Android.Net.Uri.Parse(content.Photo.Url);
            // This blocks the binding thread until the bitmap has loaded. The bitmap is loaded on a
            // thread-pool thread and set on the UI thread.
            Task task = Task.Run(async () =>
            {
               Bitmap bitmap = await AndroidHelpers.LoadAndResizeBitmapAsync(imageUri, _activity.ContentResolver);
               _activity.RunOnUiThread(() => viewHolder.ReportListItemFirstPhoto.SetImageBitmap(bitmap));
            });
            // Wait also rethrows any failure from the load, wrapped in an AggregateException,
            // which ends this bind. When binding runs on the UI thread, the posted SetImageBitmap
            // runs only after this method returns.
            task.Wait();
         }
         else
         {
            // Bind a default image if a cover image has not been set
            int resourceImageId = _activity.Resources.GetIdentifier("no_image_default", "mipmap", _activity.ApplicationContext.PackageName);
            viewHolder.ReportListItemFirstPhoto.SetImageResource(resourceImageId);
         }

         // Setup our report code
         if (content.AntennoReportCode == null)
         {
            // Invisible keeps the space so the card layout does not shift. Clearing the text stops
            // a recycled holder from showing the previous report's code.
            viewHolder.ReportListReportCode.Visibility = ViewStates.Invisible;
            viewHolder.ReportListReportCode.TextFormatted = null;
         }
         else
         {
            viewHolder.ReportListReportCode.Visibility = ViewStates.Visible;
            // Only the code itself is bold. For a code of 42 the row reads "Ref: " in normal
            // weight followed by a bold 42.
            viewHolder.ReportListReportCode.TextFormatted = Html.FromHtml($"Ref: <b>{content.AntennoReportCode}</b>");
         }

         // Setup our response status
         if (content.NumOfIssueReportResponses > 0)
         {
            // New responses take priority over the total. With 3 responses of which 1 is new, the
            // row shows "1 new response" and hides the total line. With 3 responses and 0 new, it
            // shows "3 responses". Gone rather than Invisible means the hidden line takes no
            // space.
            if (content.NumOfNewIssueReportResponses > 0)
            {
               var responseDescription = content.NumOfNewIssueReportResponses == 1 ? "response" : "responses";
               viewHolder.ReportListReportNewResponseStatus.Text = $"{content.NumOfNewIssueReportResponses} new {responseDescription}";
               viewHolder.ReportListReportResponseStatus.Visibility = ViewStates.Gone;
               viewHolder.ReportListReportNewResponseStatus.Visibility = ViewStates.Visible;
            }
            else
            {
               var responseDescription = content.NumOfIssueReportResponses == 1 ? "response" : "responses";
               viewHolder.ReportListReportResponseStatus.Text = $"{content.NumOfIssueReportResponses} {responseDescription}";
               viewHolder.ReportListReportResponseStatus.Visibility = ViewStates.Visible;
               viewHolder.ReportListReportNewResponseStatus.Visibility = ViewStates.Gone;
            }
         }
         else
         {
            viewHolder.ReportListReportResponseStatus.Visibility = ViewStates.Gone;
            viewHolder.ReportListReportNewResponseStatus.Visibility = ViewStates.Gone;
         }

         // Resolved on every bind, so connectivity and the config profile are read fresh for each
         // row.
         var deviceManager = BootStrapper.Resolve<IDeviceManager>();

         // Delete is enabled only when the device is online and the app version is not too old.
         // Otherwise the button is disabled and dimmed to half opacity.
         if (deviceManager.IsOnline && !deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
         {
            viewHolder.DeleteReportButton.Enabled = true;
            viewHolder.DeleteReportButton.Alpha = 1.0f;
         }
         else
         {
            viewHolder.DeleteReportButton.Enabled = false;
            viewHolder.DeleteReportButton.Alpha = 0.5f;
         }
      }
   }
}
