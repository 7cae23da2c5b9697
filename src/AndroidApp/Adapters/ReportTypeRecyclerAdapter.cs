/*
 * Shows a single row that either prompts the user to pick a report type or shows a chosen category
 * and type. Before the first selection the row reflects the report type given to the constructor.
 * The adapter keeps the most recently bound view holder so UpdateSelectedReportType can rewrite
 * the row in place without a rebind. It also stores the selection so a later rebind applies it on
 * top of the initial report type.
 */
using System;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters.ViewHolders;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters
{
   public class ReportTypeRecyclerAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
   {
      System.Action<string, string> _itemClickAction;
      string _selectedReportCategory;
      string _selectedReportType;
      IIssueReportType _issueReportType;

      /// <summary>
      /// Holder from the latest OnBindViewHolder. While it is still null, UpdateSelectedReportType
      /// only stores the values.
      /// </summary>
      private ReportTypeRecyclerItemViewHolder _viewHolder;

      public ReportTypeRecyclerAdapter(AppCompatActivity activity, IIssueReportType issueReportType, System.Action<string, string> itemClickAction)
      {
         _itemClickAction = itemClickAction;
         _issueReportType = issueReportType;
      }

      /// <summary>
      /// There is always exactly one row, whether or not a report type is set.
      /// </summary>
      public override int ItemCount => 1;

      public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
      {
         _viewHolder = holder as ReportTypeRecyclerItemViewHolder;

         if (_issueReportType == null)
         {
            _viewHolder.PlaceHolderTextView.Visibility = ViewStates.Visible;
            _viewHolder.ReportTypeLayout.Visibility = ViewStates.Invisible;
            _viewHolder.PlaceHolderTextView.Hint = "Select what the report is about";
         }
         else
         {
            _viewHolder.PlaceHolderTextView.Visibility = ViewStates.Invisible;
            _viewHolder.ReportTypeLayout.Visibility = ViewStates.Visible;
            _viewHolder.ReportCategoryTextView.Hint = _issueReportType.ReportTypeCategory;
            _viewHolder.ReportTypeTextView.Text = _issueReportType.ReportType;
         }

         // Runs after the branch above, so a stored selection overwrites the hint and text taken
         // from _issueReportType. Both values must be non-null; if either is null, the initial
         // values stay.
         if (_selectedReportCategory != null && _selectedReportType != null)
         {
            UpdateSelectedReportType(_selectedReportCategory, _selectedReportType);
         }
      }

      public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
      {
         View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.report_type_recycler_item_layout, parent, false);

         return new ReportTypeRecyclerItemViewHolder(
            itemView,
            _itemClickAction
            );
      }

      /// <summary>
      /// The selection is stored before the null check, so the next bind still shows it even when
      /// no holder has been bound yet.
      /// </summary>
      public void UpdateSelectedReportType(string selectedReportCategory, string selectedReportType)
      {
         _selectedReportCategory = selectedReportCategory;
         _selectedReportType = selectedReportType;

         if (_viewHolder != null)
         {
            _viewHolder.PlaceHolderTextView.Visibility = ViewStates.Invisible;
            _viewHolder.ReportTypeLayout.Visibility = ViewStates.Visible;
            // The category goes into the hint, not the text, in the same way as the bind path.
            _viewHolder.ReportCategoryTextView.Hint = _selectedReportCategory;
            _viewHolder.ReportTypeTextView.Text = _selectedReportType;
         }
      }
   }
}
