/*
 * Shows one post and the actions on it. OnCreate binds the views and reads the post id. Between
 * OnResume and OnPause the activity listens to the view model's data-changed event, and UpdateView
 * redraws from ViewModel.ContentItem on the UI thread. Thank, delete and topic opt-out pass
 * callbacks to the view model that reload, show a toast or snackbar, or finish the activity. Every
 * way out goes through FinishWithMessage, so the caller always gets the post id back.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using FFImageLoading.Views;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Selvavan.Antenno.Mobile.AndroidApp.Activities
{
    /// <summary>
    /// One post in full, opened from the list (request 998) or from its notification with the id as a
    /// string under "ContentItemIdBundleKey". Its view is tracked and its notification cleared; delete
    /// and topic opt-out close it with Result.Ok and a message for the landing screen.
    /// </summary>
    [Activity]
    public class ContentItemDetailActivity : BaseViewModelActivity<IContentItemDetailViewModel>
    {
        /// <summary>
        /// Stays 0 when no id string could be parsed. OnSaveInstanceState writes it back so that a
        /// recreated activity loads the same post.
        /// </summary>
        private long contentItemId;
        private View rootView;
        private ImageViewAsync providerLogoImageView;
        private TextView titleTextView;
        private TextView dateTextView;
        private TextView placesTextView;
        private TextView descriptionTextView;
        private TextView linkTextView;
        private Button thankButton;
        private Button unthankButton;
        private Button shareButton;
        private Button optOutButton;
        private Button deleteButton;

        /// <summary>
        /// The getter resolves the manager on each access, so IsOnline and the config profile are
        /// read fresh at every check.
        /// </summary>
        private IDeviceManager deviceManager => BootStrapper.Resolve<IDeviceManager>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_content_item_detail);

            SetSupportActionBar(FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.contentItemDetailToolbar));
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // Used only as the anchor for snackbars.
            rootView = FindViewById(Resource.Id.contentItemDetailActions);
            providerLogoImageView = FindViewById<ImageViewAsync>(Resource.Id.contentItemDetailProviderLogo);
            titleTextView = FindViewById<TextView>(Resource.Id.contentItemDetailTitle);
            dateTextView = FindViewById<TextView>(Resource.Id.contentItemDetailDate);
            placesTextView = FindViewById<TextView>(Resource.Id.contentItemDetailPlaces);
            descriptionTextView = FindViewById<TextView>(Resource.Id.contentItemDetailDescription);
            linkTextView = FindViewById<TextView>(Resource.Id.contentItemDetailLink);
            thankButton = FindViewById<Button>(Resource.Id.contentItemDetailThankButton);
            unthankButton = FindViewById<Button>(Resource.Id.contentItemDetailUnthankButton);
            shareButton = FindViewById<Button>(Resource.Id.contentItemDetailShareButton);
            optOutButton = FindViewById<Button>(Resource.Id.contentItemDetailOptOutButton);
            deleteButton = FindViewById<Button>(Resource.Id.contentItemDetailDeleteButton);

            // Saved state wins over the intent extras, so a recreated activity keeps the id it
            // saved. A missing key gives string.Empty, which fails to parse and leaves the id at
            // 0; "42" gives 42.
            long.TryParse((savedInstanceState ?? Intent.Extras)?.GetString(AndroidConstants.ContentItemIdBundleKey, string.Empty), out contentItemId);

            // The handlers are attached once here. Each action still checks its own preconditions
            // when it is tapped.
            thankButton.Click += (sender, args) => ThankContentItem(true);
            unthankButton.Click += (sender, args) => ThankContentItem(false);
            shareButton.Click += (sender, args) => ShareContentItem();
            optOutButton.Click += (sender, args) => ShowRefineTopicDialog();
            deleteButton.Click += (sender, args) => DeleteContentItem();
            linkTextView.Click += (sender, args) => OpenExternalLink();
        }

        /// <summary>
        /// The handler is subscribed before the load, so a data change raised while loading still
        /// reaches UpdateView.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            ViewModel.OnViewModelDataChanged += OnViewModelDataChanged;
            await ViewModel.LoadViewModelData(contentItemId);

            // After the await, a null item means the load found no post with this id.
            if (ViewModel.ContentItem == null)
            {
                // The post was deleted or opted out since its notification was raised.
                BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServerNoWait(TrackableObjectType.ContentItem, contentItemId, CommonConstants.TrackableAction.View_Missing);
                Toast.MakeText(this, "This post is no longer available.", ToastLength.Long).Show();
                FinishWithMessage(null);
                return;
            }

            // The view is tracked and the notification cleared only for a post that was found.
            BootStrapper.Resolve<IContentItemManager>().TrackViewAction(contentItemId);
            AndroidPlatformNotificationManager.ClearPostNotificationIfMultipleOrItemId(contentItemId);
        }

        protected override void OnPause()
        {
            base.OnPause();
            // This pairs with the subscription in OnResume, so each resume adds one handler.
            // Without it, handlers would pile up and every change would redraw the view several
            // times.
            ViewModel.OnViewModelDataChanged -= OnViewModelDataChanged;
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Stored as a string because OnCreate reads it with GetString and parses it.
            outState.PutString(AndroidConstants.ContentItemIdBundleKey, contentItemId.ToString());
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Up goes through FinishWithMessage rather than the default navigation, so the caller
            // still receives Result.Ok and the post id.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                FinishWithMessage(null);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // base is not called, because FinishWithMessage sets the result and then calls Finish
            // itself.
            FinishWithMessage(null);
        }

        private void OnViewModelDataChanged(object sender, EventArgs eventArgs)
        {
            // The event can fire on a thread-pool thread, for example after a thank. So the redraw
            // is posted to the UI thread.
            RunOnUiThread(UpdateView);
        }

        private void UpdateView()
        {
            var contentItem = ViewModel.ContentItem;
            // With no item loaded, the view keeps whatever it last showed.
            if (contentItem == null)
                return;

            SupportActionBar.Title = contentItem.TopicName;
            titleTextView.Text = contentItem.Title;
            dateTextView.Text = contentItem.NotifiedTimeInDisplay;
            placesTextView.Text = contentItem.PlaceNames;
            // A null description is turned into an empty string before the HTML conversion.
            descriptionTextView.TextFormatted = AndroidHelpers.Html_FromHtml(contentItem.Description ?? string.Empty);

            // The link is hidden without a URL. Its text is replaced only when link text is given;
            // otherwise the layout's own text stays.
            linkTextView.Visibility = string.IsNullOrEmpty(contentItem.ExternalLinkUrl) ? ViewStates.Gone : ViewStates.Visible;
            if (!string.IsNullOrEmpty(contentItem.ExternalLinkText))
                linkTextView.Text = contentItem.ExternalLinkText;

            // Exactly one of thank and unthank is visible, depending on IsThanked.
            thankButton.Visibility = contentItem.IsThanked ? ViewStates.Gone : ViewStates.Visible;
            unthankButton.Visibility = contentItem.IsThanked ? ViewStates.Visible : ViewStates.Gone;
            shareButton.Visibility = string.IsNullOrEmpty(contentItem.SharePostText) ? ViewStates.Gone : ViewStates.Visible;

            // The actions that reach the server are only offered online and with a supported app version.
            var actionsEnabled = deviceManager.IsOnline && !deviceManager.CurrentConfigProfile.AppVersionIsTooOld;
            thankButton.Enabled = actionsEnabled;
            unthankButton.Enabled = actionsEnabled;
            optOutButton.Enabled = actionsEnabled;
            deleteButton.Enabled = actionsEnabled;

            // The logo loads only when both parts are known. The URL is the logos base, a slash,
            // then the file name: base "x" and file "y.png" give "x/y.png". It is downsampled to
            // 180 by 80 dip.
            var logosUri = deviceManager.CurrentConfigProfile.LogosUri;
            if (logosUri != null && contentItem.LogoFilename != null)
                ImageService.Instance.LoadUrl(logosUri + "/" + contentItem.LogoFilename).DownSampleInDip(180, 80).Into(providerLogoImageView);
        }

        private void ThankContentItem(bool isThanked)
        {
            // Repeats the test behind the buttons' enabled state, so the action checks
            // connectivity and app version at the moment of the tap.
            if (!deviceManager.IsOnline || deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
                return;

            // Off the UI thread like the list's thank, since the view model blocks on the local read.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // The first two callbacks reload the data and show a toast. The third does both,
                // so the buttons return to whatever state the reload brings back.
                ViewModel.ThankContentItem(isThanked,
                    sMessage => ReloadData(),
                    sMessage => RunOnUiThread(() => Toast.MakeText(this, sMessage, ToastLength.Short).Show()),
                    fMessage =>
                    {
                        ReloadData();
                        RunOnUiThread(() => Toast.MakeText(this, fMessage, ToastLength.Short).Show());
                    });
            });
        }

        /// <summary>
        /// async void: nothing is redrawn here. The view changes only through the data-changed
        /// handler.
        /// </summary>
        private async void ReloadData()
        {
            await ViewModel.LoadViewModelData(contentItemId);
        }

        private void ShareContentItem()
        {
            var contentItem = ViewModel.ContentItem;
            // Nothing is shared without share text.
            if (contentItem?.SharePostText == null)
                return;

            Intent sendIntent = new Intent();
            sendIntent.SetAction(Intent.ActionSend);
            sendIntent.PutExtra(Intent.ExtraText, contentItem.SharePostText);
            sendIntent.PutExtra(Intent.ExtraSubject, contentItem.Title);
            sendIntent.SetType("text/plain");
            StartActivity(sendIntent);

            // Logged once the share intent is started, whether or not the user finishes sharing.
            ViewModel.LogContentItemShareToServer();
        }

        private void OpenExternalLink()
        {
            var contentItem = ViewModel.ContentItem;
            if (string.IsNullOrEmpty(contentItem?.ExternalLinkUrl))
                return;

            // Opened with the system's view intent; the click-through is tracked after it starts.
            StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(contentItem.ExternalLinkUrl)));
            BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServerNoWait(TrackableObjectType.ContentItem, contentItemId, CommonConstants.TrackableAction.LinkClickThrough);
        }

        private void DeleteContentItem()
        {
            if (!deviceManager.IsOnline || deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
                return;

            // The first callback closes the activity with its message. The second shows a snackbar
            // and keeps the post open. Both go through RunOnUiThread, since they can be called off
            // the UI thread.
            ViewModel.DeleteContentItem(
                message => RunOnUiThread(() => FinishWithMessage(message)),
                message => RunOnUiThread(() => AndroidHelpers.ShowSnackBar(rootView, message,
                    sourceClassName: GetType().Name,
                    sourceMethodName: nameof(DeleteContentItem))));
        }

        /// <summary>
        /// The same two choices as the list's dialog, tracked under the detail actions.
        /// </summary>
        private void ShowRefineTopicDialog()
        {
            var contentItem = ViewModel.ContentItem;
            // Opting out needs a loaded post and passes the same online and version test as the
            // other server actions.
            if (contentItem == null || !deviceManager.IsOnline || deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
                return;

            var listOfPlaces = contentItem.Places;
            // One place gives its name in quotes, as "'North Ward'". Three places give "these 3
            // places".
            string placeString = listOfPlaces.Count == 1 ? "'" + listOfPlaces[0].PlaceName + "'"
                : "these " + listOfPlaces.Count + " places";

            var adapter = new DialogItemAdapter(this, Android.Resource.Layout.SimpleListItem1);
            AlertDialog.Builder dialog = new AlertDialog.Builder(this);
            dialog.SetTitle(contentItem.TopicName);
            // The adapter's own per-item handlers do the work, so the dialog's click handler is
            // left empty. The dismiss listener receives the post's id.
            dialog.SetAdapter(adapter, (senderAlert, args) => { });
            dialog.SetOnDismissListener(new RefineTopicDialogDetailDismissListener(contentItem.ContentItemId));
            // The dialog is created before its items are added, so each item's handler can capture
            // dialogBox and cancel it.
            var dialogBox = dialog.Create();

            // The third callback is ignored.
            adapter.AddListItem("Don't send me this topic at " + placeString, Resource.Drawable.ic_action_dont_send_me_this,
                async (sender, e) => await ViewModel.AddExcludePlaceTopic(
                    message => OnTopicExcluded(dialogBox, message, CommonConstants.TrackableAction.TopicOptOutDialogDetailPlace),
                    message => OnTopicExcludeFailed(dialogBox, message),
                    _ => { }));

            adapter.AddListItem("Never send me this topic", Resource.Drawable.ic_action_dont_send_me_this_for_all_places,
                async (sender, e) => await ViewModel.AddExcludeProfileTopic(
                    message => OnTopicExcluded(dialogBox, message, CommonConstants.TrackableAction.TopicOptOutDialogDetailProfile),
                    message => OnTopicExcludeFailed(dialogBox, message),
                    _ => { }));

            // Showing the dialog is tracked before it appears.
            BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServerNoWait(TrackableObjectType.ContentItem, contentItem.ContentItemId,
                CommonConstants.TrackableAction.TopicOptOutDialogDetailShow);
            dialogBox.Show();
        }

        private void OnTopicExcluded(AlertDialog dialogBox, string message, string trackableAction)
        {
            // Which choice was taken is tracked before the dialog closes and the activity
            // finishes.
            BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServerNoWait(TrackableObjectType.ContentItem, contentItemId, trackableAction);
            RunOnUiThread(() =>
            {
                // The dialog is cancelled first, then the activity finishes and hands the message
                // to the caller.
                dialogBox.Cancel();
                FinishWithMessage(message);
            });
        }

        private void OnTopicExcludeFailed(AlertDialog dialogBox, string message)
        {
            RunOnUiThread(() =>
            {
                // On failure only the dialog closes; the post stays open and a snackbar shows the
                // message.
                dialogBox.Cancel();
                AndroidHelpers.ShowSnackBar(rootView, message,
                    sourceClassName: GetType().Name,
                    sourceMethodName: nameof(OnTopicExcludeFailed));
            });
        }

        /// <summary>
        /// Back to the landing screen with the post's id and, after a delete or an opt-out, the message to show.
        /// </summary>
        private void FinishWithMessage(string message)
        {
            var returnIntent = new Intent();
            // The id is always returned as a string. Back, Up and a missing post pass a null
            // message, so no message extra is added.
            returnIntent.PutExtra(AndroidConstants.ProcessedContentItemIdBundleKey, contentItemId.ToString());
            if (message != null)
                returnIntent.PutExtra(AndroidConstants.ActivityMessageBundleKey, message);
            SetResult(Result.Ok, returnIntent);
            Finish();
        }
    }
}
