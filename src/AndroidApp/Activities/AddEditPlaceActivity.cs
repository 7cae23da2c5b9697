/*
 * Lets the user add a new place by picking an address from Google Places autocomplete, or rename
 * an existing place whose id arrives under "LocationIdBundleKey" in the saved state or the launch
 * extras. OnCreate sets up the views and picks the mode from that id. It also sets up the
 * autocomplete adapter with bounds from the device manager, plus a Places client and session token
 * that the adapter shares with the fetch made when the user picks an address. Between OnResume and
 * OnPause the activity listens to the view model, which holds the place name and address,
 * validates them and exposes error strings for the input layouts. Saving from the menu or the
 * keyboard Done key goes through addPlaceThrottle to SaveAndFinish. That path, like back and up,
 * hands the view model's message back to the caller in the result intent.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared.Interfaces;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using Google.Android.Material.TextField;
using Google.Android.Material.TextView;
using System.Collections.Generic;
using Android.Gms.Tasks;
using Android.Transitions;
using Google.Places;

namespace Selvavan.Antenno.Mobile.AndroidApp.Activities
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Icon = "@mipmap/ic_launcher")]
    public class AddEditPlaceActivity : BaseViewModelActivity<IAddEditPlaceViewModel>
    {
        private AddressAutoCompleteAdapter addressAutoCompleteAdapter;
        /// <summary>
        /// Created in OnCreate and used for every place-details fetch; the autocomplete adapter
        /// receives the same client.
        /// </summary>
        private IPlacesClient? placesClient;
        /// <summary>
        /// Shared with the adapter so its predictions and the next fetch use one session; it is
        /// replaced after each fetch request is built.
        /// </summary>
        private AutocompleteSessionToken sessionToken;
        private TextInputLayout placeNameTextInputLayout;
        private EditText placeNameEditText;
        private TextInputLayout addressTextInputLayout;
        private AutoCompleteTextView addressAutoCompleteText;
        private TextView addressDisplayText;
        private TextInputLayout addressDisplayTextInputLayout;
        /// <summary>
        /// Zero means add mode; a positive value parsed from the extras means rename mode and is
        /// written back to saved state.
        /// </summary>
        private long placeId;
        /// <summary>
        /// Assigned only once OnCreateOptionsMenu runs, so it can be null before then;
        /// EnableDisableSaveButton checks for that.
        /// </summary>
        private IMenuItem savePlaceMenuItem;

        /// <summary>
        /// Enforces the return of the when the back button is pressed
        /// </summary>
        public override void OnBackPressed()
        {
            // Back goes through the view model's cancel so the caller still receives a message in
            // the result intent.
            CancelAndFinish();
        }

        /// <summary>
        /// Creates the option menu(save button on action bar)
        /// </summary>
        /// <param name="menu"></param>
        /// <returns></returns>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.add_edit_place_menu, menu);
            // Kept so the save button can be disabled while a save is in progress and re-enabled
            // after it fails or after errors are reported.
            savePlaceMenuItem = menu.FindItem(Resource.Id.menu_action_save_place);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Items selected from the action bar
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The tapped item is disabled and dimmed at once so a second tap cannot start the same
            // action again.
            item.SetEnabled(false);
            item.Icon?.SetAlpha(AndroidConstants.AlphaDisabled);

            switch (item.ItemId)
            {
                // back button in action bar
                case Android.Resource.Id.Home:
                    // Up cancels the same way as back; the item is re-enabled here because the
                    // cancel path never touches the menu state.
                    CancelAndFinish();
                    item.SetEnabled(true);
                    item.Icon?.SetAlpha(AndroidConstants.AlphaEnabled);
                    return true;
                // save button in action bar
                case Resource.Id.menu_action_save_place:
                    // Save stays disabled until the device check or the save fails, or until the
                    // view model reports changed errors.
                    EnableDisableSaveButton(false);
                    // The menu save and the keyboard Done key both run through this throttle,
                    // which is set up with a 500 ms window.
                    addPlaceThrottle.Execute(SaveAndFinish);
                    return true;
            }

            // Any other item is left to the base handling.
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        ///  Bind event handlers, set up options menu etc...
        /// </summary>
        protected override void OnCreate(Bundle? bundle)
        {
            base.OnCreate(bundle);

            // Window transitions arrived in Lollipop (API 21), so the slide-in and fade-out are
            // applied through a helper keyed to that version.
            AndroidHelpers.RunAsBackwardCompatible(() => { this.Window.EnterTransition = new Slide();
                this.Window.ExitTransition = new Fade(FadingMode.Out);
                this.Window.AllowEnterTransitionOverlap = true; }, null,
                BuildVersionCodes.Lollipop);

            SetContentView(Resource.Layout.add_edit_place_layout);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.add_edit_place_action_bar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            placeNameEditText = FindViewById<EditText>(Resource.Id.placeNameEditText);
            addressAutoCompleteText = FindViewById<AutoCompleteTextView>(Resource.Id.addressAutoCompleteText);
            addressDisplayText = FindViewById<TextView>(Resource.Id.addessDisplayText);
            addressDisplayTextInputLayout = FindViewById<TextInputLayout>(Resource.Id.addressDisplayTextInputLayout);

            // Saved state wins over the launch intent, so after recreation the id comes from
            // OnSaveInstanceState rather than the original extras.
            var extras = bundle ?? Intent.Extras;

            placeNameTextInputLayout = FindViewById<TextInputLayout>(Resource.Id.placeNameTextInputLayout);
            placeNameTextInputLayout.Hint = ApplicationContext.Resources.GetString(Resource.String.text_input_layout_hint_place);
            addressTextInputLayout = FindViewById<TextInputLayout>(Resource.Id.addressTextInputLayout);
            addressTextInputLayout.Hint = ApplicationContext.Resources.GetString(Resource.String.text_input_layout_hint_address);
            // Add mode is the default: the read-only address display stays hidden and the
            // autocomplete field is shown.
            addressDisplayText.Visibility = ViewStates.Gone;
            addressDisplayTextInputLayout.Visibility = ViewStates.Gone;

            if (extras != null && extras.ContainsKey("LocationIdBundleKey"))
            {
                var sPlaceId = extras.GetString("LocationIdBundleKey", string.Empty);

                // Only a parsable id switches to rename mode, e.g. "42" gives placeId 42 and shows
                // the address as read-only text; a failed parse leaves placeId at 0, so add mode
                // stays.
                if (long.TryParse(sPlaceId, out placeId))
                {
                    addressAutoCompleteText.Visibility = ViewStates.Gone;
                    addressTextInputLayout.Visibility = ViewStates.Gone;
                    addressDisplayText.Visibility = ViewStates.Visible;
                    addressDisplayTextInputLayout.Visibility = ViewStates.Visible;

                    placeNameEditText.RequestFocus();

                    // The hints change to rename wording only once the id has parsed.
                    placeNameTextInputLayout.Hint = ApplicationContext.Resources.GetString(Resource.String.text_input_layout_hint_place_renamed);
                    addressTextInputLayout.Hint = ApplicationContext.Resources.GetString(Resource.String.text_input_layout_hint_address_renamed);
                }
            }

            // set up the address auto complete
            var latLngBounds = BootStrapper.Resolve<IDeviceManager>().GetAutoCompleteLatLngBounds();
            // The bounds from the device manager are copied corner by corner into the Maps
            // LatLngBounds type that the adapter takes, to bias its predictions.
            var latLngBoundsLocal = new LatLngBounds(
                new LatLng(latLngBounds.SouthWest.Latitude, latLngBounds.SouthWest.Longitude),
                new LatLng(latLngBounds.NorthEast.Latitude, latLngBounds.NorthEast.Longitude));

            addressAutoCompleteAdapter = new AddressAutoCompleteAdapter(this, latLngBoundsLocal);
            addressAutoCompleteText.Adapter = addressAutoCompleteAdapter;

            // The Places SDK is set up once per process; later launches of this screen skip setup
            // and only create a client.
            if (!PlacesApi.IsInitialized)
            {
                PlacesApi.Initialize(Android.App.Application.Context, "YOUR_GOOGLE_PLACES_API_KEY");
            }
            // Create Google Places Client to be used for all calls to Places
            placesClient = PlacesApi.CreateClient(this);
            // A fresh token starts the autocomplete session that the adapter's prediction requests
            // and the later fetch share.
            sessionToken = AutocompleteSessionToken.NewInstance();

            addressAutoCompleteAdapter.SetGooglePlacesClient(placesClient);
            addressAutoCompleteAdapter.SetAutocompleteSessionToken(sessionToken);

            // The title follows the mode: a positive placeId gives the rename title, otherwise the
            // add title.
            SupportActionBar.Title = placeId > 0 ? Resources.GetString(Resource.String.locations_rename_place_title) : Resources.GetString(Resource.String.add_edit_place_title);
            // Pressing Done on the keyboard in the name field saves.
            placeNameEditText.EditorAction += OnEditorAction;
        }

        /// <summary>
        /// Bind view model events, data retreival..
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            // Subscribed here and unsubscribed in OnPause, so a paused activity gets no updates;
            // data reloads on every resume, and placeId is 0 in add mode.
            ViewModel.OnViewModelDataChanged += OnViewModelDataChanged;
            ViewModel.OnViewModelErrorsChanged += OnViewModelErrorsChanged;

            ViewModel.LoadViewModelData(placeId);
        }

        /// <summary>
        /// Unbinds View model events
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.OnViewModelDataChanged -= OnViewModelDataChanged;
            ViewModel.OnViewModelErrorsChanged -= OnViewModelErrorsChanged;
        }

        /// <summary>
        /// Save state in the event of orientation change
        /// </summary>
        /// <param name="outState"></param>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Only rename mode is persisted; in add mode the key is left out, so a recreated
            // activity stays in add mode.
            if (placeId != 0)
                outState.PutString("LocationIdBundleKey", placeId.ToString());
        }

        /// <summary>
        /// UI worker thread
        /// Triggered once data has been returned from the view model
        /// </summary>
        private void OnViewModelDataChanged(object sender, EventArgs eventArgs)
        {
            // The event may fire off the UI thread, so the views are updated through
            // RunOnUiThread.
            RunOnUiThread(() =>
            {
                // The handlers are detached while the fields are filled from code, so setting Text
                // neither feeds the view model nor revalidates it. Removing them before adding
                // them back also keeps repeated data events from stacking handlers.
                placeNameEditText.TextChanged -= PlaceNameEditTextOnTextChanged;
                addressAutoCompleteText.ItemClick -= OnAddressAutoCompleteTextItemClick;

                placeNameEditText.Text = ViewModel.PlaceName;
                // Puts the cursor at the end of the loaded name.
                placeNameEditText.SetSelection(placeNameEditText.Text.Length);
                addressAutoCompleteText.Text = ViewModel.AddressText;
                addressDisplayText.Text = ViewModel.AddressText;

                placeNameEditText.TextChanged += PlaceNameEditTextOnTextChanged;
                addressAutoCompleteText.ItemClick += OnAddressAutoCompleteTextItemClick;
            });
        }

        /// <summary>
        /// Handles the click event of the address auto-complete
        /// </summary>
        private void OnAddressAutoCompleteTextItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The clicked position indexes the adapter's ResultDictionary, and that entry's Key is
            // the place id sent to the details fetch.
            var key = addressAutoCompleteAdapter.ResultDictionary[e.Position].Key;
            // Only the fields that OnSuccess reads are requested.
            var placeFields = new List<Place.Field>()
            {
                Place.Field.Id,
                Place.Field.Address,
                Place.Field.LatLng,
            };

            var request = FetchPlaceRequest.InvokeBuilder(key, placeFields)
                .SetSessionToken(sessionToken)
                .Build();

            // we clear the session token, a new one must be created for each FetchPlaceRequest call
            sessionToken = AutocompleteSessionToken.NewInstance();
            // The delegate holds the view model and the address layout so it can fill in the
            // address and show errors when the fetch finishes.
            var fetchPlaceDelegate = new FetchPlaceDelegate(ViewModel, addressTextInputLayout);
            // The result arrives through the listeners on the returned task, not as a return
            // value.
            placesClient.FetchPlace(request)
                .AddOnSuccessListener(fetchPlaceDelegate)
                .AddOnFailureListener(fetchPlaceDelegate);
        }

        /// <summary>
        ///  UI worker thread
        ///  Handles the click event of the soft keyboard action key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Only the Done action saves; other IME actions are ignored.
            if (e.ActionId != ImeAction.Done) return;

            // handle the click event of the soft keyboard action key
            savePlaceMenuItem.SetEnabled(false);
            // Follows the same disable-then-throttle path as the menu save button.
            EnableDisableSaveButton(false);
            addPlaceThrottle.Execute(SaveAndFinish);
        }

        /// <summary>
        /// UI worker thread
        /// Handles the text changed event of the place name text field
        /// </summary>
        private void PlaceNameEditTextOnTextChanged(object sender, Android.Text.TextChangedEventArgs textChangedEventArgs)
        {
            try
            {
                // Every text change sends the full text to the view model and revalidates it; a
                // null PlaceNameError clears the error shown on the layout.
                ViewModel.PopulatePlaceName(textChangedEventArgs.Text.ToString());
                ViewModel.ValidatePlaceName();
                placeNameTextInputLayout.Error = ViewModel.PlaceNameError;
            }
            catch (Exception e)
            {
                // Exceptions are caught so a failed update shows a toast and a log entry instead
                // of ending the activity.
                Toast.MakeText(Android.App.Application.Context, "An error occurred - please try again.", ToastLength.Long)!.Show();
                BootStrapper.Resolve<ILoggingManager>().Log("AddEditPlaceActivity.PlaceNameEditTextOnTextChanged", "Exception *handled*: " + e, LogLevel.Error, TrackEventType.LogMessage);
            }
        }

        /// <summary>
        /// UI worker thread
        /// Triggered when validation errors are bubbled from the viewmodel
        /// </summary>
        private void OnViewModelErrorsChanged(object sender, EventArgs eventArgs)
        {
            // Both errors are refreshed on the UI thread; the save button is then re-enabled so a
            // save rejected by validation can be tried again.
            RunOnUiThread(() =>
            {
                placeNameTextInputLayout.Error = ViewModel.PlaceNameError;
                addressTextInputLayout.Error = ViewModel.AddressTextError;
            });
            EnableDisableSaveButton(true);
        }

        /// <summary>
        /// Saves the ViewModel and exits the Activity
        /// </summary>
        private void SaveAndFinish()
        {
            // When the device id is the default value, saving stops here: the keyboard hides, a
            // toast shows and the button is re-enabled.
            if (BootStrapper.Resolve<IDeviceManager>().CurrentDevice.DeviceId == default)
            {
                AndroidHelpers.HideSoftKeyboard(this);

                Toast.MakeText(Android.App.Application.Context, "An error occurred saving changes.", ToastLength.Long)!.Show();
                EnableDisableSaveButton(true);
                return;
            }

            // On success the view model's message goes back to the caller with Result.Ok and the
            // activity finishes; on failure the user stays here with a toast.
            ViewModel.SavePlace(successMessage =>
            {
                AndroidHelpers.HideSoftKeyboard(this);

                // we are passing back the placeName
                var returnIntent = new Intent();
                // The caller reads the success message from the result intent under
                // "ActivityMessageBundleKey".
                returnIntent.PutExtra("ActivityMessageBundleKey", successMessage);
                SetResult(Result.Ok, returnIntent);
                EnableDisableSaveButton(true);
                Finish();
            }, failMessage =>
            {
                // The failure callback posts its keyboard, toast and button work to the UI thread.
                RunOnUiThread(() =>
                {
                    AndroidHelpers.HideSoftKeyboard(this);
                    Toast.MakeText(Android.App.Application.Context, "An error occurred saving changes.", ToastLength.Long)!.Show();
                    EnableDisableSaveButton(true);
                });
            });
        }

        /// <summary>
        /// The menu change is posted to the UI thread, and with a null menu item only the keyboard
        /// part runs; disabling also hides the keyboard.
        /// </summary>
        private void EnableDisableSaveButton(bool enable)
        {
            if (savePlaceMenuItem != null)
            {
                RunOnUiThread(() =>
                {
                    savePlaceMenuItem.SetEnabled(enable);

                    // A disabled save button is dimmed as a tapped menu item is.
                    savePlaceMenuItem.Icon?.SetAlpha(enable ? AndroidConstants.AlphaEnabled : AndroidConstants.AlphaDisabled);
                });
            }

            if (!enable)
            {
                AndroidHelpers.HideSoftKeyboard(this);
            }
        }

        /// <summary>
        /// Cancels ViewModel changes, and exits activity
        /// </summary>
        private void CancelAndFinish()
        {
            // Cancelling also returns Result.Ok, so the caller tells cancel from save only by the
            // message under "ActivityMessageBundleKey".
            ViewModel.CancelAddEditPlace(message =>
            {
                var returnIntent = new Intent();
                returnIntent.PutExtra("ActivityMessageBundleKey", message);
                SetResult(Result.Ok, returnIntent);
                Finish();
            });
        }

        public void OnConnectionSuspended(int cause)
        {
        }

        /// <summary>
        /// Both save triggers share this single throttle instance, set up with a 500 ms window.
        /// </summary>
        private FirstOnlyThrottle addPlaceThrottle = new FirstOnlyThrottle(milliseconds: 500);

        /// <summary>
        /// One Java-backed object serves as both the success and the failure listener of a
        /// place-details fetch.
        /// </summary>
        public class FetchPlaceDelegate : Java.Lang.Object, IOnSuccessListener, IOnFailureListener
        {
            private IAddEditPlaceViewModel ViewModel;
            private TextInputLayout addressTextInputLayout;

            public FetchPlaceDelegate(IAddEditPlaceViewModel viewModel, TextInputLayout addressTextInputLayout)
            {
                ViewModel = viewModel;
                this.addressTextInputLayout = addressTextInputLayout;
            }

            public void OnFailure(Java.Lang.Exception e)
            {
                // A failed fetch only logs and shows a toast; the view model's address stays as it
                // was.
                BootStrapper.Resolve<ILoggingManager>().LogExceptionWithToast("Error retrieving the place", "AddEditPlaceActivity.FetchPlaceDelegate.OnFailure", e, "Failed to Retreive place details", TrackEventType.GooglePlayServiceCall);
            }

            public void OnSuccess(Java.Lang.Object result)
            {
                // A null response is ignored and nothing changes.
                var response = (FetchPlaceResponse)result;
                if (response != null)
                {
                    // The fetched address, coordinates and id go to the view model, which
                    // validates them, and its error text is shown on the address layout.
                    ViewModel.PopulateAddressDetail(response.Place.Address, response.Place.LatLng.Latitude, response.Place.LatLng.Longitude, response.Place.Id);
                    // validate the address
                    ViewModel.ValidateAddressDetail();
                    // set the validation message
                    addressTextInputLayout.Error = ViewModel.AddressTextError;
                }
            }
        }
    }
}
