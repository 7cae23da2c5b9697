/*
 * Lists issue report categories in a RecyclerView, showing each category's CategoryType and giving
 * every view holder the same string click callback. The adapter keeps the list it was given, so
 * later changes to that list reach the rows only after the adapter is notified.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;

using Android.Views;
using Android.Content;
using Android.Provider;
using Java.IO;
using Environment = Android.OS.Environment;
using Android.Graphics;
using Android.Database;

using System.Timers;
using Android.Net;
using Java.Security.Spec;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;

using Selvavan.Antenno.Mobile.AndroidApp.Adapters.ViewHolders;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters
{
    public class ReportCategoryRecyclerAdapter : RecyclerView.Adapter
    {
        Action<string> _itemClickAction;

        List<IssueReportCategory> _reportCategories;

        public ReportCategoryRecyclerAdapter(AppCompatActivity activity, List<IssueReportCategory> reportCategories, Action<string> itemClickAction)
        {
            _itemClickAction = itemClickAction;

            _reportCategories = reportCategories;
        }

        public override int ItemCount
        {
            get
            {
                // A null list gives an empty view rather than an error.
                if (_reportCategories == null)
                {
                    return 0;
                }

                return _reportCategories.Count();
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as ReportCategoryRecyclerItemViewHolder;

            if (_reportCategories != null)
            {
                // The position indexes the constructor's list directly, because this adapter does
                // no filtering.
                var reportName = _reportCategories[position].CategoryType;

                viewHolder.ReportCategoryTextView.Text = reportName;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.report_category_item, parent, false);

            // Every holder receives the same string callback.
            return new ReportCategoryRecyclerItemViewHolder(itemView, _itemClickAction);
        }

    }
}
