/*
 * Shows content item summaries as cards in a RecyclerView and passes click, delete, topic opt-out,
 * thank and share callbacks through to each view holder. Filter narrows the list by title.
 * OnBindViewHolder fills a recycled card from the filtered item, dims its action buttons when the
 * device is offline or the app version is too old, and toggles the thank and unthank pair. Sharing
 * is shown only for items with a public link. Each bind also rebuilds the place-name labels within
 * a width budget and sets the provider logo from the device manager's logo cache, a file on disk,
 * or a download whose result is recorded back into that cache.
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
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Java.Lang;
using FFImageLoading;
using FFImageLoading.Work;

using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Android.Net;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters
{
    public class ContentItemRecyclerAdapter : BaseRecyclerAdapter<IContentItemSummaryViewModel>
    {
        /// <summary>
        /// Resolved in the constructor body, which runs after the base constructor's first Filter
        /// call, so Filter must not use it.
        /// </summary>
        private IDeviceManager _deviceManager;

        protected Action<long> ItemOptOutTopicAction { get; private set; }
        protected Action<long, bool> ItemThankAction { get; private set; }
        protected Action<long> SharePostAction { get; private set; }
        private AppCompatActivity currentActivity { get; set; }

        public ContentItemRecyclerAdapter(AppCompatActivity activity, IList<IContentItemSummaryViewModel> summaryViewItems, Action<long> itemClickAction, Action<long> itemDeleteAction, Action<long> itemOptOutTopicAction, Action<long, bool> itemThankAction, Action<long> sharePostAction) : base(activity, summaryViewItems, itemClickAction, itemDeleteAction)
        {
            currentActivity = activity;
            ItemOptOutTopicAction = itemOptOutTopicAction;
            ItemThankAction = itemThankAction;
            SharePostAction = sharePostAction;

            _deviceManager = BootStrapper.Resolve<IDeviceManager>();
        }

        /// <summary>
        /// Case-insensitive substring match on the title using ToLower. Blank filter text shows the
        /// whole list as the same instance, not a copy, and every call refreshes all rows.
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
                FilteredSummaryViewItems = SummaryViewItems.Where(i => i.ContentItemTitle.ToLower().Contains(filter.ToLower())).ToList();
            }

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Searches the full list, not the filtered one, so an item hidden by the filter is still
        /// found. Returns null when no id matches.
        /// </summary>
        public IContentItemSummaryViewModel GetContentItemSummaryViewModel(long contentItemId)
        {
            return SummaryViewItems.Where(i => i.SummaryItemId == contentItemId).FirstOrDefault();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as ContentItemRecyclerItemViewHolder;
            // Holders are recycled, so every text, alpha and visibility below is set on each bind
            // rather than only where it differs from the layout.
            var summaryViewItem = FilteredSummaryViewItems?[position];

            if (summaryViewItem != null && viewHolder != null)
            {
                // The holder keeps the content item's id rather than SummaryItemId.
                viewHolder.ContentItemId = summaryViewItem.ContentItem.ContentItemId;
                viewHolder.TitleTextView.Text = summaryViewItem.ContentItemTitle;
                viewHolder.SummaryTextView.Text = summaryViewItem.ContentItemShortDescription;
                viewHolder.TimeStampTextView.Text = summaryViewItem.ContentItemNotifiedTime;

                ShowPlaceNames(summaryViewItem, viewHolder);
                RetrieveProviderLogo(summaryViewItem, viewHolder);

                var alpha = AndroidConstants.AlphaEnabled;
                var textAlpha = AndroidConstants.TextAlphaEnabled;

                // Only alpha changes here; this method does not change whether the buttons
                // respond.
                if ((!_deviceManager.IsOnline) || (_deviceManager.CurrentConfigProfile.AppVersionIsTooOld))
                {
                    alpha = AndroidConstants.AlphaDisabledOnWhite;
                    textAlpha = AndroidConstants.TextAlphaDisabledOnWhite;
                }

                viewHolder.DeleteButton.SetAlpha(alpha);
                viewHolder.OptOutTopicButton.SetAlpha(alpha);

                viewHolder.ThankButton.SetAlpha(alpha);
                viewHolder.UnThankButton.SetAlpha(alpha);

                viewHolder.ThankTextView.Alpha = textAlpha;
                viewHolder.UnthankTextView.Alpha = textAlpha;

                // A null ContentItem falls to the branch that shows Thank.
                if (summaryViewItem.ContentItem != null && summaryViewItem.ContentItem.IsThanked)
                {
                    viewHolder.UnthankTextView.Visibility = ViewStates.Visible;
                    viewHolder.ThankTextView.Visibility = ViewStates.Gone;

                    viewHolder.UnThankButton.Visibility = ViewStates.Visible;
                    viewHolder.ThankButton.Visibility = ViewStates.Gone;
                }
                else
                {
                    viewHolder.ThankTextView.Visibility = ViewStates.Visible;
                    viewHolder.UnthankTextView.Visibility = ViewStates.Gone;

                    viewHolder.ThankButton.Visibility = ViewStates.Visible;
                    viewHolder.UnThankButton.Visibility = ViewStates.Gone;
                }

                // Sharing appears only when the item has a public post link.
                if (string.IsNullOrEmpty(summaryViewItem.ContentItem.PublicPostURL))
                {
                    viewHolder.ShareTextView.Visibility = ViewStates.Gone;
                    viewHolder.ShareButton.Visibility = ViewStates.Gone;
                }
                else
                {
                    viewHolder.ShareTextView.Visibility = ViewStates.Visible;
                    viewHolder.ShareButton.Visibility = ViewStates.Visible;
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.content_summary_view_item, parent, false);

            return new ContentItemRecyclerItemViewHolder(itemView, ItemClickAction, ItemDeleteAction, ItemOptOutTopicAction, ItemThankAction, SharePostAction);
        }

        /// <summary>
        /// Adds one upper-cased label per place until the labels exceed 75% of the screen width,
        /// then replaces the overflowing label with a "+N" count of the places left. For example,
        /// on a 1080 px wide screen the budget is 810 px. With five places, if the third label
        /// pushes the measured width past 810 px, that label is removed and "+3" is shown.
        /// </summary>
        private void ShowPlaceNames(IContentItemSummaryViewModel contentItemSummary, ContentItemRecyclerItemViewHolder viewHolder)
        {
            // Clears the labels a recycled holder kept from its previous item.
            viewHolder.PlacesLinearLayout.RemoveAllViews();

            var context = viewHolder.PlacesLinearLayout.Context;
            var layoutInflater = LayoutInflater.From(context);

            var displayMetrics = context.Resources.DisplayMetrics;
            double maxLabelWidth = 0.75; // 75%                
            int maxLabelWidthPixels = (int)(displayMetrics.WidthPixels * maxLabelWidth);

            int i = 0;
            foreach (var place in contentItemSummary.ContentItemPlaces)
            {
                // Given a root, Inflate attaches the new label to PlacesLinearLayout and returns
                // that layout, so child i is the label just added.
                var viewGroup = (ViewGroup)layoutInflater.Inflate(Resource.Layout.place_display_name_item, viewHolder.PlacesLinearLayout);
                TextView textView = (TextView)viewGroup.GetChildAt(i);
                textView.Text = place.ToUpper();

                // Measures the whole places layout with every label added so far, so the width
                // checked is the running total, not this label alone.
                viewGroup.Measure(maxLabelWidthPixels, (int)MeasureSpecMode.Unspecified);

                var width = viewGroup.MeasuredWidth;

                if (width > maxLabelWidthPixels)
                {
                    viewGroup.RemoveViewAt(i);
                    // Counts the removed place and all places after it.
                    var remainingCount = contentItemSummary.ContentItemPlaces.Count - i;

                    viewGroup = (ViewGroup)layoutInflater.Inflate(Resource.Layout.place_display_name_item_max, viewHolder.PlacesLinearLayout);
                    textView = (TextView)viewGroup.GetChildAt(i);
                    textView.Text = $"+{remainingCount}";

                    break;
                }

                i++;
            }
        }

        /// <summary>
        /// Tries the cached bitmap first, then decodes the cached file path and stores the
        /// resulting bitmap in the same entry. Only if neither yields an image does it download the
        /// logo from LogosUri.
        /// </summary>
        private void RetrieveProviderLogo(IContentItemSummaryViewModel contentItemSummary, ContentItemRecyclerItemViewHolder viewHolder)
        {
            // The file name is both the cache key and the last segment of the download URL.
            var logoFileName = contentItemSummary.ContentItem.LogoFilename;

            bool logoIsLoaded = false;

            if (_deviceManager.ProviderLogoDictionary.ContainsKey(logoFileName))
            {
                if (_deviceManager.ProviderLogoDictionary[logoFileName].ImageBitMap != null)
                {
                    logoIsLoaded = true;

                    viewHolder.ProviderLogoImageView.SetImageBitmap(_deviceManager.ProviderLogoDictionary[logoFileName].ImageBitMap);
                }
                else
                {
                    if (_deviceManager.ProviderLogoDictionary[logoFileName] != null && !string.IsNullOrEmpty(_deviceManager.ProviderLogoDictionary[logoFileName].PathToFile))
                    {
                        Bitmap bitmap = BitmapFactory.DecodeFile(_deviceManager.ProviderLogoDictionary[logoFileName].PathToFile);
                        if (bitmap != null)
                        {
                            logoIsLoaded = true;
                            _deviceManager.ProviderLogoDictionary[logoFileName].ImageBitMap = bitmap;

                            viewHolder.ProviderLogoImageView.SetImageBitmap(bitmap);
                        }
                    }
                }
            }

            // The cleared image keeps a recycled holder from showing the previous item's logo
            // while the download runs, and it stays cleared when no URL can be built.
            if (!logoIsLoaded)
            {
                var providerLogoUri = _deviceManager.CurrentConfigProfile.LogosUri;

                if (providerLogoUri != null && logoFileName != null)
                {
                    providerLogoUri = providerLogoUri + "/" + logoFileName;

                    // set empty logo image
                    viewHolder.ProviderLogoImageView.SetImageResource(0);

                    // The downloaded image is downsampled to 180 by 80 dip before display.
                    ImageService.Instance.LoadUrl(providerLogoUri).DownSampleInDip(180, 80, false).Success((imageInfo, loadingResult) =>
                    {
                        // The entry records only the cached file path, with no bitmap, so a later
                        // bind that finds this entry decodes the file.
                        var providerLogo = new ProviderLogo()
                        {
                            ProviderCode = contentItemSummary.ContentItem.ProviderCode,
                            LogoFilename = logoFileName,
                            PathToFile = imageInfo.FilePath,
                            ImageBitMap = null
                        };

                        _deviceManager.UpdateProviderLogoTable(providerLogo);
                    }).Into(viewHolder.ProviderLogoImageView);
                }
                else
                {
                    viewHolder.ProviderLogoImageView.SetImageResource(0);
                }
            }
        }
    }
}
