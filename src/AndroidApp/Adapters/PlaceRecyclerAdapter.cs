/*
 * Lists saved places in a RecyclerView with click and delete callbacks. Filter narrows the list by
 * name. Each bind fills a recycled row from the filtered item and enables its delete button only
 * when the device is online and the app version is not too old.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using AndroidX.AppCompat.App;
using AndroidX.CardView.Widget;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView;
using AndroidX.RecyclerView.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters.ViewHolders;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Java.Lang;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters
{
    public class PlaceRecyclerAdapter : BaseRecyclerAdapter<IPlaceSummaryViewModel>
    {
        public PlaceRecyclerAdapter(AppCompatActivity activity, IList<IPlaceSummaryViewModel> summaryViewItems, Action<long> itemClickAction, Action<long> itemDeleteAction) : base(activity, summaryViewItems, itemClickAction, itemDeleteAction)
        {
        }

        /// <summary>
        /// Case-insensitive substring match on the place name. Blank filter text shows the full
        /// list instance unfiltered, and every call refreshes all rows.
        /// </summary>
        public override void Filter(string filter)
        {
            CurrentFilter = filter;

            if (string.IsNullOrWhiteSpace(filter))
            {
                FilteredSummaryViewItems = SummaryViewItems;
            }
            else
            {
                FilteredSummaryViewItems = SummaryViewItems.Where(i => i.PlaceName.ToLower().Contains(filter.ToLower())).ToList();
            }

            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.place_summary_view_item, parent, false);

            return new PlaceRecyclerItemViewHolder(itemView, ItemClickAction, ItemDeleteAction);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as PlaceRecyclerItemViewHolder;
            var summaryViewItem = FilteredSummaryViewItems?[position];

            if (summaryViewItem != null && viewHolder != null)
            {
                // Place rows are keyed by SummaryItemId, while content item cards use the content
                // item's own id.
                viewHolder.PlaceId = summaryViewItem.SummaryItemId;
                viewHolder.NameTextView.Text = summaryViewItem.PlaceName.ToUpper();
                viewHolder.AddressTextView.Text = summaryViewItem.PlaceAddress;
               
                // Connectivity and version state are read at bind time, so rows already on screen
                // change only when they are rebound.
                var deviceManager = BootStrapper.Resolve<IDeviceManager>();
                if ((deviceManager.IsOnline) && (deviceManager.CurrentConfigProfile.AppVersionIsTooOld == false))
                {
                    viewHolder.DeleteButton.Enabled = true;
                    viewHolder.DeleteButton.Alpha = 1.0f;
                }
                else
                {
                    // Disabled and half transparent, whereas the content item adapter's bind only
                    // dims its buttons.
                    viewHolder.DeleteButton.Enabled = false;
                    viewHolder.DeleteButton.Alpha = 0.5f;
                }
            }
        }
    }
}
