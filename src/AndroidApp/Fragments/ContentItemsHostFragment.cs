/*
 * Shows the view model's content items as a list, or in its place either a "no content" message or
 * a "get started" prompt with an add-place button, plus a no-network banner. OnCreateView binds
 * the views and registers a local broadcast receiver. OnResume rechecks connectivity, subscribes
 * UpdateView to the view model's data-changed event, reloads data and registers the receiver
 * again; OnPause removes the subscription and the registration. The receiver calls ReloadData
 * whenever a "NewPostsRetrieved" broadcast arrives. Row actions (open, delete, refine topic,
 * thank, share) are passed to the adapter as callbacks, and the ones that need the network only
 * run when the device is online and the app version is not too old.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.RecyclerView.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Activities;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;

using System;
using System.Linq;
using System.Threading;
using Android.Text;
using AndroidX.AppCompat.App;
using System.Collections.Generic;

using Android.Widget;
using AndroidX.CoordinatorLayout.Widget;
using Android.Graphics;
using AndroidX.Core.Content;

namespace Selvavan.Antenno.Mobile.AndroidApp.Fragments
{
    public class ContentItemsHostFragment : BaseViewModelFragment<IContentItemsViewModel>
    {
        private CoordinatorLayout contentItemsHostLayout;
        private RecyclerView contentItemsRecyclerView;
        private RecyclerView.LayoutManager contentItemsRecyclerViewLayoutManager;
        private ContentItemRecyclerAdapter contentItemRecyclerAdapter;
        private TextView noContentItemsTextView1;
        private TextView noContentItemsTextView2;
        private TextView noContentItemsTextView3;
        private TextView getStartedTextView1;
        private TextView getStartedTextView2;
        private TextView getStartedTextView3;
        private TextView noNetworkView;
        private Button addPlaceButton;
        private ImageView appLogoImageView;
        /// <summary>
        /// True while dataChangeBroadcastReceiver is registered with LocalBroadcastManager.
        /// RegisterDataChangeBroadcastReceiver is called from both OnCreateView and OnResume, and
        /// this flag makes it register only once; OnPause clears it after unregistering.
        /// </summary>
        private bool isReceiverRegistered;
        private BroadcastReceiver dataChangeBroadcastReceiver;
        /// <summary>
        /// Background colour of addPlaceButton while it is enabled. UpdateNoNetworkView switches
        /// the button between this colour and light grey.
        /// </summary>
        private Color accentColour;
        private IDeviceManager _deviceManager;

        /// <summary>
        /// Resolves IDeviceManager from BootStrapper on first access and caches it in
        /// _deviceManager, so every later read reuses the same instance.
        /// </summary>
        private IDeviceManager deviceManager
        {
            get
            {
                if (_deviceManager == null)
                {
                    _deviceManager = BootStrapper.Resolve<IDeviceManager>();
                }
                return _deviceManager;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            //Create the fragment page layout
            View fragmentView = inflater.Inflate(Resource.Layout.fragment_content_items_host, container, false);

            addPlaceButton = fragmentView.FindViewById<Button>(Resource.Id.addPlaceButton);

            // Each message view gets its text from a string resource here, and UpdateView later
            // decides which of them are visible.
            noContentItemsTextView1 = fragmentView.FindViewById<TextView>(Resource.Id.noContentItemsTextView1);
            noContentItemsTextView1.Text = Resources.GetString(Resource.String.no_content_items_text_1);

            noContentItemsTextView2 = fragmentView.FindViewById<TextView>(Resource.Id.noContentItemsTextView2);
            noContentItemsTextView2.Text = Resources.GetString(Resource.String.no_content_items_text_2);

            noContentItemsTextView3 = fragmentView.FindViewById<TextView>(Resource.Id.noContentItemsTextView3);
            noContentItemsTextView3.Text = Resources.GetString(Resource.String.no_content_items_text_3);

            getStartedTextView1 = fragmentView.FindViewById<TextView>(Resource.Id.getStartedTextView1);
            getStartedTextView1.Text = Resources.GetString(Resource.String.get_started_text_1);

            getStartedTextView2 = fragmentView.FindViewById<TextView>(Resource.Id.getStartedTextView2);
            getStartedTextView2.Text = Resources.GetString(Resource.String.get_started_text_2);

            getStartedTextView3 = fragmentView.FindViewById<TextView>(Resource.Id.getStartedTextView3);
            getStartedTextView3.Text = Resources.GetString(Resource.String.get_started_text_3);

            // This default text can be replaced with the app-version-too-old message by
            // UpdateNoNetworkView. Only a new view from OnCreateView resets it.
            noNetworkView = fragmentView.FindViewById<TextView>(Resource.Id.noNetworkView);
            noNetworkView.Text = Resources.GetString(Resource.String.generic_no_network_message);

            contentItemsHostLayout = fragmentView.FindViewById<CoordinatorLayout>(Resource.Id.contentItemsHostLayout);

            // Setup filter task result recycleview
            contentItemsRecyclerView = fragmentView.FindViewById<RecyclerView>(Resource.Id.contentItemsRecyclerView);
            // The layout manager is created here but is attached to the recycler view only when
            // UpdateView first builds the adapter.
            contentItemsRecyclerViewLayoutManager = new LinearLayoutManager(Activity);

            //get the colour for when the button is active
            accentColour = new Color(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.accent));

            // Starts AddEditPlaceActivity through the host activity with AddEditPlaceRequestCode.
            // The first action, tied to BuildVersionCodes.Lollipop, adds scene-transition options;
            // the second starts it without them.
            addPlaceButton.Click += (sender, args) =>
            {
                Intent intent = new Intent(Activity, typeof(AddEditPlaceActivity));
                AndroidHelpers.RunAsBackwardCompatible(() =>
                {
                    Android.App.ActivityOptions options = Android.App.ActivityOptions.MakeSceneTransitionAnimation(Activity);
                    Activity.StartActivityForResult(intent, AndroidConstants.AddEditPlaceRequestCode, options.ToBundle());
                }, () =>
                {
                    Activity.StartActivityForResult(intent, AndroidConstants.AddEditPlaceRequestCode);
                }, BuildVersionCodes.Lollipop);
            };

            //view for broadcast listener
            dataChangeBroadcastReceiver = new DataChangeBroadcastReceiver(this);
            // Registering here as well as in OnResume is harmless, because the
            // isReceiverRegistered flag turns the second call into a no-op unless OnPause ran in
            // between.
            RegisterDataChangeBroadcastReceiver();

            return fragmentView;
        }

        public override void OnResume()
        {
            base.OnResume();

            // The cast requires the host to be LandingActivity; any other host throws
            // InvalidCastException here.
            var activity = ((LandingActivity)Activity);

            activity.SupportActionBar.SetTitle(Resource.String.title_content_items);

            // The connectivity check runs on a thread-pool thread, so the banner may update after
            // ReloadData below has already started.
            DoRecheckConnectivity();

            // Subscribed here and removed in OnPause, so repeated resume and pause cycles do not
            // stack duplicate UpdateView handlers.
            ViewModel.OnViewModelDataChanged += OnViewModelDataChanged;

            ReloadData();

            // If it's the first time that we are loading the content after launching the app, then schedule another
            // refresh from the server
            if (!AntennoApplication.Current.HasRefreshedPostsOnLaunch)
            {
                AndroidCheckPostsAndNotifyManager.SchedulePostRefreshFromServer();
            }

            // Registers again after OnPause unregistered the receiver. On the first resume after
            // OnCreateView the flag is already set, so this does nothing.
            RegisterDataChangeBroadcastReceiver();
        }

        /// <summary>
        /// Awaits the view model load. If the list is non-empty, it reports the items not yet shown
        /// on the list view to IContentItemManager. When the fragment is actually on screen, it
        /// also clears post notifications and saves the device with a post-notification count of
        /// zero.
        /// </summary>
        public async void ReloadData()
        {
            await ViewModel.LoadViewModelData();

            // If content items were loaded successfully
            if (ViewModel.AllContentItems != null && ViewModel.AllContentItems.Count > 0)
            {
                // Mark all content items that were loaded as 'for viewing event'
                var contentItemIdsToLog = ViewModel.AllContentItems.Where(x => !x.ContentItem.HasShownOnListView).Select(x => x.SummaryItemId).ToList();

                IContentItemManager contentItemManager = BootStrapper.Resolve<IContentItemManager>();

                // For example, if three items load and one already has HasShownOnListView set, the
                // ids of the other two are passed. If every item has been shown, an empty list is
                // passed.
                contentItemManager.TrackListViewAction(contentItemIdsToLog);

                // A reload triggered by the broadcast receiver while the fragment is hidden or
                // paused leaves the notifications and the device count untouched.
                if (IsAdded && IsVisible && IsResumed)
                {
                    AndroidPlatformNotificationManager.ClearPostNotificationIfMultipleOrItemId();
                    deviceManager.CurrentDevice.NotificationNumberOfPosts = 0;
                    await deviceManager.UpdateDeviceAsync(deviceManager.CurrentDevice);
                }
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            ViewModel.OnViewModelDataChanged -= OnViewModelDataChanged;
            // Unregisters the receiver and resets the flag so the next OnResume registers it
            // again.
            LocalBroadcastManager.GetInstance(Context).UnregisterReceiver(dataChangeBroadcastReceiver);
            isReceiverRegistered = false;
        }

        private void OnViewModelDataChanged(object sender, EventArgs eventArgs)
        {
            UpdateView();
        }

        /// <summary>
        /// Chooses one of three states. If there are items, the list is shown and all messages and
        /// the button are hidden. If there are no items and no place exists, the get-started texts
        /// and add button are shown. If there are no items but a place exists, the no-content texts
        /// are shown. Nothing happens while the fragment is detached.
        /// </summary>
        private void UpdateView()
        {
            // Only process UI on main thread when visible
            if (Activity != null && IsAdded)
            {
                // Refreshes the banner and button state on each update, before the list state is
                // chosen.
                UpdateNoNetworkView();

                Activity.RunOnUiThread(async () =>
                {
                    // Add and show the content items in the recyclerview
                    if (ViewModel.AllContentItems != null && ViewModel.AllContentItems.Count > 0)
                    {
                        // Setup the recycler view if it hasn't already been setup
                        if (contentItemRecyclerAdapter == null)
                        {
                            contentItemRecyclerAdapter = new ContentItemRecyclerAdapter(Activity, ViewModel.AllContentItems,
                                ContentItemRecyclerViewOnItemClick, ContentItemRecyclerViewOnItemDelete, ContentItemRecyclerViewOnItemRefineTopic, ThankContentItem, ShareContentItem);
                            contentItemsRecyclerView.SetAdapter(contentItemRecyclerAdapter);
                            contentItemsRecyclerView.SetLayoutManager(contentItemsRecyclerViewLayoutManager);
                        }
                        else
                        {
                            contentItemRecyclerAdapter.UpdateDataSet(ViewModel.AllContentItems);
                        }

                        noContentItemsTextView1.Visibility = ViewStates.Gone;
                        noContentItemsTextView2.Visibility = ViewStates.Gone;
                        noContentItemsTextView3.Visibility = ViewStates.Gone;
                        getStartedTextView1.Visibility = ViewStates.Gone;
                        getStartedTextView2.Visibility = ViewStates.Gone;
                        getStartedTextView3.Visibility = ViewStates.Gone;
                        addPlaceButton.Visibility = ViewStates.Gone;

                        contentItemsRecyclerView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        // Hide the recyclerview and show the 'no content message'
                        //change UI if it has not added any places.

                        var isAnyPlaceAdded = await ViewModel.CheckIfAnyPlaceExist();


                        // This branch runs only after the awaited place check finishes, so the
                        // empty-state views change slightly later than the list branch would.
                        if (!isAnyPlaceAdded)
                        {
                            noContentItemsTextView1.Visibility = ViewStates.Gone;
                            noContentItemsTextView2.Visibility = ViewStates.Gone;
                            noContentItemsTextView3.Visibility = ViewStates.Gone;

                            getStartedTextView1.Visibility = ViewStates.Visible;
                            getStartedTextView2.Visibility = ViewStates.Visible;
                            getStartedTextView3.Visibility = ViewStates.Visible;
                            addPlaceButton.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            noContentItemsTextView1.Visibility = ViewStates.Visible;
                            noContentItemsTextView2.Visibility = ViewStates.Visible;
                            noContentItemsTextView3.Visibility = ViewStates.Visible;

                            getStartedTextView1.Visibility = ViewStates.Gone;
                            getStartedTextView2.Visibility = ViewStates.Gone;
                            getStartedTextView3.Visibility = ViewStates.Gone;
                            addPlaceButton.Visibility = ViewStates.Gone;

                        }

                        contentItemsRecyclerView.Visibility = ViewStates.Gone;
                    }
                });
            }
        }

        /// <summary>
        /// Passes the id as a string under "ContentItemIdBundleKey". ClearTop with SingleTop brings
        /// an existing detail activity in the back stack to the front instead of stacking a new
        /// one.
        /// </summary>
        private void ContentItemRecyclerViewOnItemClick(long contentItemId)
        {
            Intent intent = new Intent(Activity, typeof(ContentItemDetailActivity));
            intent.PutExtra("ContentItemIdBundleKey", contentItemId.ToString());
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            Activity.StartActivityForResult(intent, AndroidConstants.ViewContentItemRequestCode);
        }

        /// <summary>
        /// When offline or when the app version is too old, nothing happens and no message is
        /// shown. Both callbacks refresh the view. An exception thrown by the call itself is logged
        /// with the class and method name, and a generic snackbar is shown.
        /// </summary>
        private void ContentItemRecyclerViewOnItemDelete(long contentItemId)
        {
            try
            {
                if (deviceManager.IsOnline && !deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
                {
                    ViewModel.DeleteContentItem(contentItemId, _ => UpdateView(), _ => UpdateView());
                }
            }
            catch (Exception e)
            {
                BootStrapper.Resolve<ILoggingManager>().Log("Exception caught in \"" + GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "\"", e);
                AndroidHelpers.ShowSnackBar(contentItemsHostLayout,
                    "An error occurred",
                    sourceClassName: GetType().Name,
                    sourceMethodName: System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        //when the user choose to "refine" the content.
        private void ContentItemRecyclerViewOnItemRefineTopic(long contentItemId)
        {
            // Builds a dialog titled with the topic name in bold black. It offers to exclude the
            // topic at the item's places or for the whole profile, and does nothing offline, when
            // the app version is too old, or when the adapter has no matching item.
            if (deviceManager.IsOnline && !deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
            {
                //Get Content Item
                var selectedContentSummaryItemViewModel = contentItemRecyclerAdapter.GetContentItemSummaryViewModel(contentItemId);

                if (selectedContentSummaryItemViewModel != null && selectedContentSummaryItemViewModel.ContentItem != null)
                {
                    //store the object in a variable.
                    var mContentItem = selectedContentSummaryItemViewModel.ContentItem;
                    //get the topic Name
                    string topicName = mContentItem.TopicName;

                    //get list of places.
                    IList<IPlace> listOfPlaces = mContentItem.Places;

                    //Initialise and config the dialogAdapter for a custom list. 
                    var adapter = new DialogItemAdapter(Context, Android.Resource.Layout.SimpleListItem1);

                    //create a string that will let the user know that postings will be excluded from those places.
                    string placeString = listOfPlaces.Count() == 1 ? "\'" + listOfPlaces[0].PlaceName + "\'"
                        : "these " + listOfPlaces.Count + " places";

                    AlertDialog.Builder dialog = new AlertDialog.Builder(Context);
                    dialog.SetTitle(Html.FromHtml(
                        "<b><font color='#000000'>" + topicName + "</font><b>"));
                    // The dialog's own item callback is empty; the actions are the handlers
                    // attached to each AddListItem entry below.
                    dialog.SetAdapter(adapter, (senderAlert, args) =>
                    {
                    });

                    //add onDismissListener to update the list when the cancel buttons are pressed in the middle.
                    AndroidHelpers.RunAsBackwardCompatible(() =>
                    {
                        // From JellyBeanMr1 onward a dismiss listener is used; on older versions
                        // the same listener class is set as a cancel listener instead.
                        dialog.SetOnDismissListener(new RefineTopicDialogListDismissListener(mContentItem.ContentItemId));
                    }, () =>
                    {
                        dialog.SetOnCancelListener(new RefineTopicDialogListDismissListener(mContentItem.ContentItemId));
                    }, BuildVersionCodes.JellyBeanMr1);


                    // The dialog is created before the list items are added so their handlers can
                    // capture dialogBox and cancel it once the view model reports back.
                    var dialogBox = dialog.Create();
                    // The success and failure callbacks both refresh the view, show the returned
                    // message in a snackbar and cancel the dialog. Only success sends the
                    // "TOPIC_OPT_OUT_LIST_PLACE" tracking action, and the third callback does
                    // nothing.
                    adapter.AddListItem("Don't send me this topic at " + placeString, Resource.Drawable.ic_action_dont_send_me_this,
                        async (sender, e) =>
                        {
                            await ViewModel.AddExcludePlaceTopic(mContentItem.ContentItemId,
                                    s =>
                                    {
                                        UpdateView();
                                        AndroidHelpers.ShowSnackBar(contentItemsHostLayout,
                                            s,
                                            sourceClassName: GetType().Name,
                                            sourceMethodName: System.Reflection.MethodBase.GetCurrentMethod().Name);
                                        dialogBox.Cancel();

                                        BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServerNoWait(TrackableObjectType.ContentItem, mContentItem.ContentItemId,
                                                   "TOPIC_OPT_OUT_LIST_PLACE");
                                    },
                                    s =>
                                    {
                                        UpdateView();
                                        AndroidHelpers.ShowSnackBar(contentItemsHostLayout,
                                            s,
                                            sourceClassName: GetType().Name,
                                            sourceMethodName: System.Reflection.MethodBase.GetCurrentMethod().Name);
                                        dialogBox.Cancel();
                                    },
                                    _ => { }
                                );
                        });

                    // Same pattern as the place exclusion above, but for the whole profile;
                    // success tracks "TOPIC_OPT_OUT_LIST_PROFILE".
                    adapter.AddListItem("Never send me this topic", Resource.Drawable.ic_action_dont_send_me_this_for_all_places,
                        async (sender, e) =>
                        {
                            await ViewModel.AddExcludeProfileTopic(mContentItem.ContentItemId,
                                    s =>
                                    {
                                        UpdateView();
                                        AndroidHelpers.ShowSnackBar(contentItemsHostLayout,
                                            s,
                                            sourceClassName: GetType().Name,
                                            sourceMethodName: System.Reflection.MethodBase.GetCurrentMethod().Name);
                                        dialogBox.Cancel();

                                        BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServerNoWait(TrackableObjectType.ContentItem, mContentItem.ContentItemId,
                                                   "TOPIC_OPT_OUT_LIST_PROFILE");
                                    },
                                    s =>
                                    {
                                        UpdateView();
                                        AndroidHelpers.ShowSnackBar(contentItemsHostLayout,
                                            s,
                                            sourceClassName: GetType().Name,
                                            sourceMethodName: System.Reflection.MethodBase.GetCurrentMethod().Name);
                                        dialogBox.Cancel();
                                    },
                                    _ => { }
                                );
                        });
                    // Records that the opt-out list was shown; it is sent before Show and does not
                    // wait for the server.
                    BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServerNoWait(TrackableObjectType.ContentItem, mContentItem.ContentItemId,
                                "TOPIC_OPT_OUT_LIST_SHOW");

                    dialogBox.Show();

                }
            }
        }

        /// <summary>
        /// Does nothing when offline or when the app version is too old. Of the three callbacks,
        /// the first only reloads data, the second only shows its message, and the third reloads
        /// and shows its message.
        /// </summary>
        private async void ThankContentItem(long contentItemId, bool isThanked)
        {
            if (deviceManager.IsOnline && !deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
            {
                // The view model call runs on a worker thread; the toast callbacks post back to
                // the UI thread because Toast needs it, unless the fragment was detached meanwhile.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    ViewModel.ThankContentItem(contentItemId, isThanked,
                        sMessage => ReloadData(),
                        sMessage =>
                        {
                            Activity?.RunOnUiThread(() =>
                            {
                                Toast.MakeText(Context, sMessage, ToastLength.Short).Show();
                            });
                        },
                        fMessage =>
                        {
                            ReloadData();
                            Activity?.RunOnUiThread(() =>
                            {
                                Toast.MakeText(Context, fMessage, ToastLength.Short).Show();
                            });
                        }
                    );
                });
            }
        }

        private async void ShareContentItem(long contentItemId)
        {
            // Single throws unless exactly one loaded item has this id.
            var currentContentItemViewModel = ViewModel.AllContentItems.Single(x => x.SummaryItemId == contentItemId);

            var currentContentItem = currentContentItemViewModel.ContentItem;

            var shareText = currentContentItem.SharePostText;

            // Without share text nothing is started and no share is logged.
            if (shareText != null)
            {
                //could be null during the synchrounising process.

                Intent sendIntent = new Intent();
                // A plain-text ACTION_SEND with the share text as the body and the item title as
                // the subject, so any app accepting shared text can handle it. The share is logged
                // after the activity is started.
                sendIntent.SetAction(Intent.ActionSend);
                sendIntent.PutExtra(Intent.ExtraText, shareText);
                sendIntent.PutExtra(Intent.ExtraSubject, currentContentItem.Title);
                sendIntent.SetType("text/plain");

                StartActivity(sendIntent);

                ViewModel.LogContentItemShareToServer(contentItemId);
            }
        }

        /// <summary>
        /// Listens only for the local "NewPostsRetrieved" action; other broadcasts never reach the
        /// receiver.
        /// </summary>
        private void RegisterDataChangeBroadcastReceiver()
        {
            if (!isReceiverRegistered)
            {
                // Create our intent filter tracking new posts retrieved in the background
                IntentFilter customFilter = new IntentFilter("NewPostsRetrieved");

                // Now register to receive new posts retrieved
                LocalBroadcastManager.GetInstance(Context).RegisterReceiver(dataChangeBroadcastReceiver, customFilter);
                isReceiverRegistered = true;
            }
        }

        #region connectivity handling

        /// <summary>
        /// Rechecks on a thread-pool thread so the UI thread is not blocked. UpdateNoNetworkView
        /// posts its own changes back to the UI thread.
        /// </summary>
        private void DoRecheckConnectivity()
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                deviceManager.RecheckConnectivity();
                UpdateNoNetworkView();
            });
        }

        /// <summary>
        /// When online and the app version is not too old, it hides the banner and enables the add
        /// button in the accent colour. Otherwise it shows the banner and disables the button in
        /// light grey, using the too-old message whenever the version is too old.
        /// </summary>
        private void UpdateNoNetworkView()
        {
            // Only process UI on main thread when visible
            if (Activity != null && IsAdded)
            {
                Activity.RunOnUiThread(() =>
                {
                    if (deviceManager.IsOnline && !deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
                    {
                        noNetworkView.Visibility = ViewStates.Gone;
                        addPlaceButton.Enabled = true;
                        addPlaceButton.SetBackgroundColor(accentColour);
                    }
                    else
                    {
                        if (deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
                        {
                            noNetworkView.Text = Resources.GetString(Resource.String.app_version_too_old_message);
                        }
                        noNetworkView.Visibility = ViewStates.Visible;
                        addPlaceButton.Enabled = false;
                        addPlaceButton.SetBackgroundColor(Color.LightGray);
                    }
                });
            }
        }

        #endregion

        // BroadcastReceiver subclass to receive updates from web with lastest data
        public class DataChangeBroadcastReceiver : BroadcastReceiver
        {
            /// <summary>
            /// Holds the fragment so each received broadcast reloads its data through ReloadData.
            /// </summary>
            private ContentItemsHostFragment parent;
            public DataChangeBroadcastReceiver(ContentItemsHostFragment parentFragment)
            {
                parent = parentFragment;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                parent.ReloadData();
            }
        }
    }
}
