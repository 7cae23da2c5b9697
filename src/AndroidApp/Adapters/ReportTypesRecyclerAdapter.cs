/*
 * Lists report type names with one row per string, in list order. Tapping a row sends that row's
 * shown text to the click action through the view holder. A null list shows no rows.
 */
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters.ViewHolders;
using System;
using System.Collections.Generic;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters
{
   public class ReportTypesRecyclerAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
   {
      System.Action<string> _itemClickAction;
      System.Collections.Generic.IList<string> _reportTypes;

      public ReportTypesRecyclerAdapter(AppCompatActivity activity, System.Collections.Generic.IList<string> reportTypes, System.Action<string> itemClickAction)
      {
         _reportTypes = reportTypes;
         _itemClickAction = itemClickAction;
      }

      public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
      {
         View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.report_types_recycler_item_layout, parent, false);

         return new ReportTypesRecyclerItemViewHolder(
            itemView,
            _itemClickAction
            );
      }

      public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
      {
         var viewHolder = holder as ReportTypesRecyclerItemViewHolder;

         // Only a null list skips binding. ItemCount is zero in that case, so no position is
         // requested.
         if (_reportTypes != null)
         {
            var reportType = _reportTypes[position];
            viewHolder.ReportTypeTextView.Text = reportType;
         }
      }
      
      /// <summary>
      /// A null list counts as empty rather than throwing.
      /// </summary>
      public override int ItemCount => _reportTypes == null ? 0 : _reportTypes.Count;
   }
}
