/*
 * Shows the detail step of an issue report: the chosen type, an address when the drop point is
 * close enough, a description, and contact fields prefilled from the current device. The Next
 * button is driven through an Action<bool>. It is passed to the constructor, or taken in OnAttach
 * from a ReportProgressActivity host when the fragment is created through the parameterless
 * constructor. Text changes in the description, name and phone fields re-run EnableDisableNext,
 * which sets IsReportDetailsDataValid and calls that action. Email has no handler, so it never
 * affects the result. After the view exists, RetrieveLocationData reverse geocodes the coordinates
 * on a background task and retries through a debounce on failure. PopulateDetails copies the four
 * field texts into the view model and needs the views to exist.
 */
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.CoordinatorLayout.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Activities;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using Google.Android.Material.TextField;
using System;
using System.Threading.Tasks;
using static Xamarin.Essentials.Platform;

namespace Selvavan.Antenno.Mobile.AndroidApp.Fragments.Reports
{
    public class ReportDetailFragment : BaseViewModelFragment<IReportViewModel>
    {
        private CoordinatorLayout _reportDetailCoordinatorLayout;
        private LinearLayout _reportInputLayout;
        private TextView _reportDetailTypeTextView;
        private TextView _reportDetailAddressTextView;
        private TextInputLayout _reportDetailDescriptionEditTextLayout;
        private EditText _reportDetailDescriptionEditText;
        private TextView _reportDetailTypeHintTextView;
        private TextView _reportDetailContactTitleTextView;
        private TextView _reportDetailContactHintTextView;
        private TextInputLayout _reportDetailContactNameEditTextLayout;
        private EditText _reportDetailContactNameEditText;
        private TextInputLayout _reportDetailContactPhoneEditTextLayout;
        private EditText _reportDetailContactPhoneEditText;
        private TextInputLayout _reportDetailContactEmailEditTextLayout;
        private EditText _reportDetailContactEmailEditText;

        private IDeviceManager _deviceManager;
        /// <summary>
        /// Must be non-null by the time OnResume runs, because EnableDisableNext invokes it without
        /// a null check.
        /// </summary>
        private Action<bool> _enableNextButtonAction;

        /// <summary>
        /// Only one instance is used for every retry scheduled from RetrieveLocationData.
        /// </summary>
        private Debounce _retryReverseGeocodeDebounce = new Debounce(2);

        public ReportDetailFragment()
        {

        }

        /// <summary>
        /// Lets the host pass the Next button updater directly instead of relying on OnAttach.
        /// </summary>
        public ReportDetailFragment(Action<bool> enableNextButtonAction)
        {
            _enableNextButtonAction = enableNextButtonAction;
        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);

            // Only fills the callback when no constructor supplied one, so a constructor-given
            // action is never overwritten.
            if (_enableNextButtonAction == null && context is ReportProgressActivity)
            {
                _enableNextButtonAction = ((ReportProgressActivity)context).UpdateNextButton;
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _deviceManager = BootStrapper.Resolve<IDeviceManager>();

            var view = inflater.Inflate(Resource.Layout.fragment_report_detail, container, false);

            // Records in the shared view model that the detail step is the one last shown.
            ViewModel.LastIssueReportTab = IssueReportTab.Detail;
            _reportDetailCoordinatorLayout = view.FindViewById<CoordinatorLayout>(Resource.Id.reportDetailCoordinatorLayout);
            _reportInputLayout = view.FindViewById<LinearLayout>(Resource.Id.reportDetailInputLayout);
            _reportDetailTypeTextView = view.FindViewById<TextView>(Resource.Id.reportDetailTypeTextView);
            _reportDetailTypeTextView.Text = ViewModel.IssueReportTypeName;
            _reportDetailAddressTextView = view.FindViewById<TextView>(Resource.Id.reportDetailAddressTextView);
            //Only display the address when we have an address, and we are roughly similar to the drop location (20m)

            if (ViewModel.LocationDistance != null && ViewModel.LocationDistance <= CommonConstants.Validations.ReportClearAddress_MaxDistance)
            {
                _reportDetailAddressTextView.Text = ViewModel.AddressTextWithoutCountry;
                _reportDetailAddressTextView.Visibility = ViewStates.Visible;
            }
            else
                _reportDetailAddressTextView.Visibility = ViewStates.Gone;

            _reportDetailDescriptionEditTextLayout = view.FindViewById<TextInputLayout>(Resource.Id.reportDetailDescriptionEditTextLayout);
            _reportDetailDescriptionEditTextLayout.Hint = CommonConstants.Messages.ReportDetail_DetailHint;
            _reportDetailDescriptionEditText = view.FindViewById<EditText>(Resource.Id.reportDetailDescriptionEditText);
            _reportDetailDescriptionEditText.Text = ViewModel.Description;
            _reportDetailDescriptionEditText.TextChanged += MandatoryFields_OnTextChanged;

            _reportDetailTypeHintTextView = view.FindViewById<TextView>(Resource.Id.reportDetailTypeHintTextView);
            _reportDetailTypeHintTextView.Text = ViewModel.IssueReportType?.ReportTypeHint;

            _reportDetailContactTitleTextView = view.FindViewById<TextView>(Resource.Id.reportDetailContactTitleTextView);
            _reportDetailContactTitleTextView.Text = CommonConstants.Messages.ReportDetail_ContactTitle;
            _reportDetailContactHintTextView = view.FindViewById<TextView>(Resource.Id.reportDetailContactHintTextView);
            // With a provider URL, the privacy text is formatted with it as HTML.
            // LinkMovementMethod makes the link tappable, and the underline is removed. Without a
            // URL, a fixed text with no link is used.
            if (!string.IsNullOrEmpty(ViewModel.ProviderWebsiteURL))
            {
                _reportDetailContactHintTextView.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
                var textFormatted = AndroidHelpers.Html_FromHtml(string.Format(CommonConstants.Messages.ReportDetail_ContactPrivacySpiel, ViewModel.ProviderWebsiteURL));
                textFormatted = AndroidHelpers.RemoveUnderlines(textFormatted);
                _reportDetailContactHintTextView.TextFormatted = textFormatted;
            }
            else
                _reportDetailContactHintTextView.TextFormatted = AndroidHelpers.Html_FromHtml(CommonConstants.Messages.ReportDetail_ContactPrivacySpielNoURL);

            _reportDetailContactNameEditTextLayout = view.FindViewById<TextInputLayout>(Resource.Id.reportDetailContactNameEditTextLayout);
            _reportDetailContactNameEditTextLayout.Hint = CommonConstants.Messages.ReportDetail_ContactNameHint;

            //When a new report is being made, or none of the details are available, use the device details (which are populated from a login user)
            if (string.IsNullOrEmpty(ViewModel.ContactName))
            {
                ViewModel.IssueReport.ContactName = _deviceManager.CurrentDevice.ContactName;
            }

            //auto-fill the phone and email if not previously set up.  Useful for repeat or return users.
            if (String.IsNullOrEmpty(ViewModel.IssueReport.PhoneNumber))
            {
                ViewModel.IssueReport.PhoneNumber = _deviceManager.CurrentDevice.PhoneNumber;
            }

            if (String.IsNullOrEmpty(ViewModel.IssueReport.EmailAddress))
            {
                ViewModel.IssueReport.EmailAddress = _deviceManager.CurrentDevice.EmailAddress;
            }

            _reportDetailContactNameEditText = view.FindViewById<EditText>(Resource.Id.reportDetailContactNameEditText);
            _reportDetailContactNameEditText.Text = ViewModel.ContactName;
            // Name, phone and description share one handler, so editing any of them re-evaluates
            // the Next button.
            _reportDetailContactNameEditText.TextChanged += MandatoryFields_OnTextChanged;
            _reportDetailContactPhoneEditTextLayout = view.FindViewById<TextInputLayout>(Resource.Id.reportDetailContactPhoneEditTextLayout);
            _reportDetailContactPhoneEditTextLayout.Hint = CommonConstants.Messages.ReportDetail_ContactPhoneHint;
            _reportDetailContactPhoneEditText = view.FindViewById<EditText>(Resource.Id.reportDetailContactPhoneEditText);
            _reportDetailContactPhoneEditText.Text = ViewModel.PhoneNumber;
            _reportDetailContactPhoneEditText.TextChanged += MandatoryFields_OnTextChanged;
            _reportDetailContactEmailEditTextLayout = view.FindViewById<TextInputLayout>(Resource.Id.reportDetailContactEmailEditTextLayout);
            _reportDetailContactEmailEditTextLayout.Hint = CommonConstants.Messages.ReportDetail_ContactEmailHint;
            _reportDetailContactEmailEditText = view.FindViewById<EditText>(Resource.Id.reportDetailContactEmailEditText);
            _reportDetailContactEmailEditText.Text = ViewModel.EmailAddress;

            // Touching the empty area of the input layout hides the keyboard for whichever view
            // has focus.
            _reportInputLayout.Touch += ReportInputLayout_Touch;

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            //Get the address
            RetrieveLocationData();
        }

        private void ReportInputLayout_Touch(object sender, View.TouchEventArgs e)
        {
            var currentFocus = Activity.CurrentFocus;

            if (currentFocus != null)
            {
                var imm = (Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Android.Content.Context.InputMethodService);
                imm.HideSoftInputFromWindow(currentFocus.WindowToken, 0);
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // Re-validates on every resume so the Next button matches the current field text after
            // returning to this step.
            EnableDisableNext();
        }

        public override void OnPause()
        {
            base.OnPause();

            //When the fragment is suspended, hide the keyboard for now
            var imm = (Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Android.Content.Context.InputMethodService);
            // Each field's window token is used in turn, so the keyboard is hidden whichever field
            // opened it.
            imm.HideSoftInputFromWindow(_reportDetailDescriptionEditText.WindowToken, 0);
            imm.HideSoftInputFromWindow(_reportDetailContactNameEditText.WindowToken, 0);
            imm.HideSoftInputFromWindow(_reportDetailContactPhoneEditText.WindowToken, 0);
            imm.HideSoftInputFromWindow(_reportDetailContactEmailEditText.WindowToken, 0);
        }

        private void EnableDisableNext()
        {
            //Make sure text is entered for all mandatory fields.
            var hasDescription = !string.IsNullOrWhiteSpace(_reportDetailDescriptionEditText.Text);
            var hasContactName = !string.IsNullOrWhiteSpace(_reportDetailContactNameEditText.Text);
            var hasContactPhone = !string.IsNullOrWhiteSpace(_reportDetailContactPhoneEditText.Text);

            //Update if validation required. Can be used to prevent the ViewModel updating upon the process going to the next item.
            if (hasDescription && hasContactName && hasContactPhone)
            {
                ViewModel.IssueReport.IsReportDetailsDataValid = true;
            }
            else
            {
                ViewModel.IssueReport.IsReportDetailsDataValid = false;
            }

            // The button state and IsReportDetailsDataValid always get the same value in one call.
            _enableNextButtonAction(hasDescription && hasContactName && hasContactPhone);
        }

        /// <summary>
        /// Fires when any change in text for the page happens.
        /// </summary>
        private void MandatoryFields_OnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            // Exceptions from validation while typing are logged instead of escaping the text
            // change event.
            try
            {
                EnableDisableNext();
            }
            catch (Exception exception)
            {
                BootStrapper.Resolve<ILoggingManager>().Log($"{nameof(ReportDetailFragment)}.{nameof(MandatoryFields_OnTextChanged)}",
                        $"Exception caught: {exception}", LogLevel.Error, TrackEventType.LogMessage);
            }
        }

        public void PopulateDetails()
        {
            // Reads the live edit text values, so it must be called while the view is still
            // created. Email is passed even though validation ignores it.
            ViewModel.PopulateDetail(_reportDetailDescriptionEditText.Text, _reportDetailContactNameEditText.Text, _reportDetailContactPhoneEditText.Text, _reportDetailContactEmailEditText.Text);
        }

        /// <summary>
        /// Get the location description from address data received in the background, including the map view
        /// </summary>
        private void RetrieveLocationData()
        {
            //Run the location retrieval in the background thread
            if (string.IsNullOrEmpty(ViewModel.AddressText))
                if (ViewModel.Lat.HasValue)
                    if (ViewModel.Lng.HasValue)
                        Task.Run(async () =>
                        {
                            try
                            {
                                // The address text view and the view model are handed to the
                                // helper, which receives the result on this background task.
                                AndroidHelpers.ReverseGeocodeCoords(Activity, _reportDetailAddressTextView, false, ViewModel);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Exception in GeoLocation: " + e.Message);
                                //Try again in a few seconds
                                if (Activity != null && IsAdded)
                                {
                                    _retryReverseGeocodeDebounce.Execute(() => RetrieveLocationData());
                                }
                                else
                                {
                                    Console.WriteLine("Fragment is no longer added, abandoning attempt");
                                }
                            }
                        });
        }
    }
}
