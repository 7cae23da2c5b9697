/*
 * Shows the user's saved places in a list, with empty-state text, a banner for offline or
 * outdated-app states, and an add button. OnCreateView inflates and wires the views. OnResume
 * rechecks connectivity on a pool thread, subscribes to the view model's change event and then
 * asks it to load, so each load ends in UpdateView, which builds or refreshes the adapter on the
 * UI thread. OnPause unsubscribes, so list updates arrive only while the fragment is resumed. The
 * device manager's online flag and config profile decide banner and button visibility and whether
 * tapping a place opens it.
 */
using System;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Activities;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Google.Android.Material.FloatingActionButton;

namespace Selvavan.Antenno.Mobile.AndroidApp.Fragments
{
    public class PlacesFragment : BaseViewModelFragment<IPlacesViewModel>
    {
        // Place List.
        private CoordinatorLayout _placeCoordinatorLayout;
        private RecyclerView _placesRecyclerView;
        private RecyclerView.LayoutManager _placesRecyclerViewLayoutManager;
        private PlaceRecyclerAdapter _placeRecyclerAdapter;
        private TextView _noPlacesTextView1;
        private TextView _noPlacesTextView2;

        private TextView _noNetworkView;

        private FloatingActionButton _addPlaceFloatingActionButton;

        private IDeviceManager _deviceManager;
        /// <summary>
        /// Resolved on first read and cached in _deviceManager; later reads reuse it, because ??=
        /// assigns only while the field is null.
        /// </summary>
        private IDeviceManager deviceManager
        {
            get
            {
                _deviceManager ??= BootStrapper.Resolve<IDeviceManager>();

                return _deviceManager;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Return the load view and assign as main view.
            View retView = inflater.Inflate(Resource.Layout.fragment_placeslist, container, false);

            _placeCoordinatorLayout = retView.FindViewById<CoordinatorLayout>(Resource.Id.placeCoordinatorLayout);

            _noPlacesTextView1 = retView.FindViewById<TextView>(Resource.Id.noPlacesTextView1);
            _noPlacesTextView1.Text = Resources.GetString(Resource.String.no_places);
            _noPlacesTextView2 = retView.FindViewById<TextView>(Resource.Id.noPlacesTextView2);
            _noPlacesTextView2.Text = Resources.GetString(Resource.String.no_places_msg_2);

            _placesRecyclerView = retView.FindViewById<RecyclerView>(Resource.Id.placesRecyclerView);
            _placesRecyclerViewLayoutManager = new LinearLayoutManager(Activity);
            // A new view gets a new adapter (see UpdateView).
            _placeRecyclerAdapter = null;

            _noNetworkView = retView.FindViewById<TextView>(Resource.Id.noNetworkTextView);
            _noNetworkView.Text = Resources.GetString(Resource.String.no_network);

            // One banner covers both states: UpdateNoNetworkView shows it when offline or when the
            // app is too old, so its text is switched here for the second case.
            if (deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
            {
                _noNetworkView.Text = Resources.GetString(Resource.String.api_unavailable);
            }

            _addPlaceFloatingActionButton = retView.FindViewById<FloatingActionButton>(Resource.Id.addPlaceFloatingActionButton);

            // Opens the add/edit screen with no LocationIdBundleKey extra, unlike an item tap; the
            // result goes to the hosting activity under AddEditPlaceRequestCode, not to this
            // fragment.
            _addPlaceFloatingActionButton.Click += (sender, args) =>
            {
                Intent addEditPlaceIntent = new Intent(Activity, typeof(AddEditPlaceActivity));

                // Both branches make the same call, so the screen opens the same way on either
                // side of the Lollipop threshold.
                AndroidHelpers.RunAsBackwardCompatible(() =>
                {
                    Activity.StartActivityForResult(addEditPlaceIntent, AndroidConstants.AddEditPlaceRequestCode);
                }, () =>
                {
                    Activity.StartActivityForResult(addEditPlaceIntent, AndroidConstants.AddEditPlaceRequestCode);
                }, BuildVersionCodes.Lollipop);
            };

            // Sets banner and button visibility from the current cached state at once; OnResume
            // refreshes it again after rechecking connectivity.
            UpdateNoNetworkView();

            return retView;
        }

        public override void OnResume()
        {
            base.OnResume();

            (Activity as LandingActivity)!.SupportActionBar!.SetTitle(Resource.String.places);

            // Queued on the thread pool, so resume continues without waiting for the recheck.
            DoRecheckConnectivity();

            // Subscribing before the load means a change event raised during LoadViewModelData,
            // even synchronously, still reaches UpdateView.
            ViewModel.OnViewModelDataChanged += OnViewModelDataChanged;
            ViewModel.LoadViewModelData();
        }

        public override void OnPause()
        {
            base.OnPause();

            // Pairs with the subscribe in OnResume so each resume adds one handler; without it,
            // every resume would add another and each change would refresh the view several times.
            ViewModel.OnViewModelDataChanged -= OnViewModelDataChanged;
        }

        /// <summary>
        /// The event may arrive on any thread; UpdateView moves the work onto the UI thread.
        /// </summary>
        private void OnViewModelDataChanged(object sender, EventArgs eventArgs)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            // Must FIRST check that we are attached to a context
            // before trying to access any resources.
            if (Activity != null && IsAdded)
            {
                Activity.RunOnUiThread(() =>
                {
                    // A null or empty list hides the list and shows the two empty-state texts
                    // instead.
                    if (ViewModel.AllPlaces != null && ViewModel.AllPlaces.Count > 0)
                    {
                        // The adapter is built once per view; later updates only replace its data, so
                        // the click handler is fixed by the online state at that first build.
                        if (_placeRecyclerAdapter == null)
                        {
                            if (deviceManager.IsOnline)
                            {
                                _placeRecyclerAdapter = new PlaceRecyclerAdapter(Activity, ViewModel.AllPlaces, PlaceRecyclerViewOnItemClick, PlaceRecyclerViewOnItemDelete);
                            }
                            else
                            {
                                // Built while offline, the adapter gets no click handler, only the
                                // delete handler.
                                _placeRecyclerAdapter = new PlaceRecyclerAdapter(Activity, ViewModel.AllPlaces, null, PlaceRecyclerViewOnItemDelete);
                            }

                            _placesRecyclerView.SetAdapter(_placeRecyclerAdapter);
                            // The layout manager built in OnCreateView is attached together with
                            // the first adapter.
                            _placesRecyclerView.SetLayoutManager(_placesRecyclerViewLayoutManager);
                        }
                        else
                        {
                            _placeRecyclerAdapter.UpdateDataSet(ViewModel.AllPlaces);
                        }

                        _noPlacesTextView1.Visibility = ViewStates.Gone;
                        _noPlacesTextView2.Visibility = ViewStates.Gone;

                        _placesRecyclerView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _placesRecyclerView.Visibility = ViewStates.Gone;
                        _noPlacesTextView1.Visibility = ViewStates.Visible;
                        _noPlacesTextView2.Visibility = ViewStates.Visible;
                    }

                    // Each list refresh also re-evaluates the banner, posting a second UI-thread
                    // action.
                    UpdateNoNetworkView();
                });
            }
        }

        private void PlaceRecyclerViewOnItemClick(long placeId)
        {
            // Resolves a fresh manager into a local that shadows the cached property; taps while
            // offline or with a too-old app are ignored without feedback.
            IDeviceManager deviceManager = BootStrapper.Resolve<IDeviceManager>();
            if (deviceManager.IsOnline && !deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
            {
                Intent addEditPlaceIntent = new Intent(Activity, typeof(AddEditPlaceActivity));
                // The id is passed as text, for example 42 becomes "42".
                addEditPlaceIntent.PutExtra("LocationIdBundleKey", placeId.ToString());
                addEditPlaceIntent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop | ActivityFlags.ClearTask);

                AndroidHelpers.RunAsBackwardCompatible(() =>
                {
                    Activity.StartActivityForResult(addEditPlaceIntent, AndroidConstants.AddEditPlaceRequestCode);
                }, () =>
                {
                    Activity.StartActivityForResult(addEditPlaceIntent, AndroidConstants.AddEditPlaceRequestCode);
                }, BuildVersionCodes.Lollipop);
            }
        }

        public void DisplaySnackBar(string message)
        {
            // The coordinator layout is the snackbar's anchor; the class name and this method's
            // name, read through reflection, are passed along.
            AndroidHelpers.ShowSnackBar(_placeCoordinatorLayout, message, 0, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()!.Name);
        }

        private void PlaceRecyclerViewOnItemDelete(long placeId)
        {
            AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
            // If the view model has no place for this id, no dialog is shown.
            IPlaceSummaryViewModel place = ViewModel.GetPlace(placeId);
            if (place != null)
            {
                string title = $"Delete '{place.PlaceName}'?";
                alert.SetTitle(title);
                alert.SetPositiveButton("DELETE", (senderAlert, args) =>
                {
                    // Both outcomes do the same work: refresh the list, show the returned message,
                    // broadcast and clear notifications.
                    ViewModel.DeletePlace(placeId, (successMessage) =>
                    {
                        UpdateView();
                        DisplaySnackBar(successMessage);

                        // Broadcast within the app through LocalBroadcastManager, so only
                        // receivers registered there get the "NewPostsRetrieved" action.
                        Intent intent = new Intent("NewPostsRetrieved");
                        AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(Android.App.Application.Context).SendBroadcast(intent);
                        AndroidPlatformNotificationManager.ClearPostNotificationIfMultipleOrItemId(0L);
                    }, (failureMessage) =>
                    {
                        UpdateView();
                        DisplaySnackBar(failureMessage);

                        Intent intent = new Intent("NewPostsRetrieved");
                        AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(Android.App.Application.Context).SendBroadcast(intent);
                        AndroidPlatformNotificationManager.ClearPostNotificationIfMultipleOrItemId(0L);
                    });
                });
                alert.SetNegativeButton("CANCEL", (senderAlert, args) =>
                {
                    // Nothing to be done.
                });
                alert.Show();
            }
        }

        private void DoRecheckConnectivity()
        {
            // The recheck runs off the UI thread; by the time it finishes the fragment may be
            // detached, which UpdateNoNetworkView checks before touching views.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                deviceManager.RecheckConnectivity();
                UpdateNoNetworkView();
            });
        }

        private void UpdateNoNetworkView()
        {
            // Must FIRST check that we are attached to a context
            // before trying to access any resources.
            if (Activity != null && IsAdded)
            {
                Activity.RunOnUiThread(() =>
                {
                    // Both conditions must hold to hide the banner and show the add button; for
                    // example, online with a too-old app still shows the banner, with the
                    // api_unavailable text, and hides the button.
                    if (deviceManager.IsOnline && !deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
                    {
                        _noNetworkView.Visibility = ViewStates.Gone;
                        _addPlaceFloatingActionButton.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _noNetworkView.Visibility = ViewStates.Visible;
                        _addPlaceFloatingActionButton.Visibility = ViewStates.Gone;
                    }
                });
            }
        }
    }
}
