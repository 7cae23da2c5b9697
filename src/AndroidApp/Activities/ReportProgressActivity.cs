using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Work;
using comhub.Shared.Domain.Exceptions;
using Selvavan.Antenno.Mobile.AndroidApp.Fragments.Reports;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.AndroidApp.Workers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using Selvavan.Antenno.Mobile.Shared.Utilities.Extensions;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Selvavan.Antenno.Mobile.AndroidApp.Activities
{
    /// <summary>
    /// The report wizard: type, photos, location, details, then a summary to send, one step at a
    /// time in reportProgressFrameLayout. It starts a new report, or the draft named by
    /// IssueReportIdBundleKey at the step it was left on; the report types arrive serialized under
    /// AvailableIssueReportTypesBundleKey. Leaving asks to save a draft or discard; sending while
    /// offline saves a draft. It closes with Result.Ok and a message under ActivityMessageBundleKey.
    /// </summary>
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Icon = "@mipmap/ic_launcher")]
    public class ReportProgressActivity : BaseViewModelActivity<IReportViewModel>
    {
        private const int NumberOfSteps = 5;

        private IDeviceManager _deviceManager;
        private ITrackingService _trackingService;
        private TextView _stepTextView;
        private Button _backButton;
        private Button _nextButton;
        private AndroidX.Fragment.App.Fragment _currentFragment;
        private IssueReportTab _currentTab;
        /// <summary>
        /// True when the wizard was opened on a saved draft rather than a new report.
        /// </summary>
        private bool _isDraft;
        /// <summary>
        /// Guards the buttons while a step change, save or send is awaited, so a second tap is
        /// dropped.
        /// </summary>
        private bool _isBusy;
        private readonly List<TrackableActivity> _trackableActivities = new List<TrackableActivity>();

        /// <summary>
        /// Set by SendReportFragment while the summary shows; Next then sends.
        /// </summary>
        public bool _isSendReportFragmentActive;

        /// <summary>
        /// The file the camera writes the new photo to; kept here because the result comes back to
        /// this activity, not to the photo fragment.
        /// </summary>
        public Java.IO.File PhotoFragmentFile { get; set; }

        /// <summary>
        /// The device's last known position, or null when there is none.
        /// </summary>
        public Android.Locations.Location DeviceLocation =>
            ((Android.Locations.LocationManager)GetSystemService(LocationService))?.GetLastKnownLocation(Android.Locations.LocationManager.GpsProvider);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_report_progress);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.reportProgressToolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.Title = CommonConstants.Messages.AddReport_Title;

            _deviceManager = BootStrapper.Resolve<IDeviceManager>();
            _trackingService = BootStrapper.Resolve<ITrackingService>();

            _stepTextView = FindViewById<TextView>(Resource.Id.reportProgressStepTextView);
            _backButton = FindViewById<Button>(Resource.Id.reportProgressBackButton);
            _nextButton = FindViewById<Button>(Resource.Id.reportProgressNextButton);
            _backButton.Click += BackButton_Click;
            _nextButton.Click += NextButton_Click;

            var extras = Intent.Extras;
            var issueReportId = extras?.GetString(AndroidConstants.IssueReportIdBundleKey, null);
            _isDraft = !string.IsNullOrEmpty(issueReportId);

            // The types are set before and after the load: the load may look the report's type up
            // among them, and a new report starts from an empty view model.
            var issueReportTypes = extras?.GetByteArray(AndroidConstants.AvailableIssueReportTypesBundleKey)?.ToObject() as IList<IIssueReportType>;
            ViewModel.IssueReportTypes = issueReportTypes;
            Task.Run(async () => await ViewModel.LoadViewModelData(issueReportId)).Wait();
            ViewModel.IssueReportTypes = issueReportTypes;

            AddTrackableActivity(new TrackableActivity { Activity = _isDraft ? CommonConstants.TrackableAction.Report_Edit : CommonConstants.TrackableAction.Report_Add });

            // The council a draft left on the summary goes to is not stored, so it is asked again.
            if (_isDraft && ViewModel.LastIssueReportTab == IssueReportTab.SendReport && _deviceManager.IsOnline)
                Task.Run(async () => await CheckTypeAgainstLocation()).Wait();

            // A draft reopens at the step it was left on.
            ShowTab(_isDraft ? ViewModel.LastIssueReportTab : IssueReportTab.ReportType);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                ConfirmExit();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            ConfirmExit();
        }

        /// <summary>
        /// Takes the report type chosen in ReportTypeSelectionActivity (996) and the photo taken
        /// (994) or picked (995); the photo fragment started those from this activity.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode != Result.Ok)
                return;

            try
            {
                switch (requestCode)
                {
                    case AndroidConstants.ReportTypeSelectionRequestCode:
                        var reportCategory = data.Extras.GetString(AndroidConstants.SelectedReportCategoryBundleKey);
                        var reportType = data.Extras.GetString(AndroidConstants.SelectedReportTypeBundleKey);
                        ViewModel.PopulateIssueReportType(reportCategory, reportType);
                        (_currentFragment as ReportTypeFragment)?.UpdateReportType(reportCategory, reportType);
                        AddTrackableActivity(new TrackableActivity
                        {
                            Activity = CommonConstants.TrackableAction.Report_UpdateReportType,
                            ObjectType2 = TrackableObjectType.IssueReportType,
                            ObjectId2 = ViewModel.IssueReport.IssueReportTypeId
                        });
                        UpdateNextButton(ViewModel.IsReportTypeDataValid);
                        break;
                    case AndroidConstants.TakePhotoRequestCode:
                        var photoUri = FileProvider.GetUriForFile(ApplicationContext, AndroidConstants.ImageFileProviderAuthorityName, PhotoFragmentFile);
                        AddTrackableActivity(new TrackableActivity { Activity = CommonConstants.TrackableAction.Report_Add_Photo_Camera });
                        await ((ReportPhotoFragment)_currentFragment).AddImage(photoUri, false, true);
                        break;
                    case AndroidConstants.SelectImageRequestCode:
                        AddTrackableActivity(new TrackableActivity { Activity = CommonConstants.TrackableAction.Report_Add_Photo_Device });
                        await ((ReportPhotoFragment)_currentFragment).AddImage(data.Data, false, true);
                        break;
                }
            }
            catch (Exception e)
            {
                BootStrapper.Resolve<ILoggingManager>().LogExceptionWithToast("An error occurred - please try again.", "ReportProgressActivity.OnActivityResult", e, "Handling result " + requestCode, TrackEventType.IssueReportUpload);
            }
        }

        /// <summary>
        /// Called by the steps to allow or block moving on.
        /// </summary>
        public void UpdateNextButton(bool enable)
        {
            RunOnUiThread(() =>
            {
                _nextButton.Enabled = enable;
                _nextButton.Alpha = enable ? AndroidConstants.TextAlphaEnabled : AndroidConstants.TextAlphaDisabledOnWhite;
            });
        }

        /// <summary>
        /// Collects what the user did in the wizard; it is sent as one batch when the wizard closes.
        /// </summary>
        public void AddTrackableActivity(TrackableActivity trackableActivity)
        {
            _trackableActivities.Add(trackableActivity);
        }

        private void ShowTab(IssueReportTab tab)
        {
            _currentTab = tab;
            switch (tab)
            {
                case IssueReportTab.Photo:
                    _currentFragment = new ReportPhotoFragment();
                    break;
                case IssueReportTab.Location:
                    _currentFragment = new ReportLocationFragment(UpdateNextButton);
                    break;
                case IssueReportTab.Detail:
                    _currentFragment = new ReportDetailFragment(UpdateNextButton);
                    break;
                case IssueReportTab.SendReport:
                    _currentFragment = new SendReportFragment();
                    break;
                default:
                    _currentFragment = new ReportTypeFragment();
                    // The type step has no say over the button itself.
                    UpdateNextButton(ViewModel.IsReportTypeDataValid);
                    break;
            }

            var transaction = SupportFragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.reportProgressFrameLayout, _currentFragment, TabFragmentTag(tab));
            transaction.Commit();

            _stepTextView.Text = $"Step {(int)tab + 1} of {NumberOfSteps}";
            _nextButton.Text = tab == IssueReportTab.SendReport ? "Send" : Resources.GetString(Resource.String.next);

            AddTrackableActivity(new TrackableActivity
            {
                Activity = CommonConstants.TrackableAction.Report_Open_Tab,
                ObjectType2 = TrackableObjectType.IssueReport_ReportTypeTab + (int)tab
            });
        }

        private static string TabFragmentTag(IssueReportTab tab)
        {
            switch (tab)
            {
                case IssueReportTab.Photo:
                    return AndroidConstants.ReportPhotoFragmentTag;
                case IssueReportTab.Location:
                    return AndroidConstants.ReportLocationFragmentTag;
                case IssueReportTab.Detail:
                    return AndroidConstants.ReportDetailFragmentTag;
                case IssueReportTab.SendReport:
                    return AndroidConstants.SendReportFragmentTag;
                default:
                    return AndroidConstants.ReportTypeFragmentTag;
            }
        }

        private async void NextButton_Click(object sender, EventArgs e)
        {
            if (_isBusy)
                return;

            _isBusy = true;
            try
            {
                await MoveNext();
            }
            catch (Exception ex)
            {
                BootStrapper.Resolve<ILoggingManager>().LogExceptionWithToast("An error occurred - please try again.", "ReportProgressActivity.NextButton_Click", ex, "Moving on from " + _currentTab, TrackEventType.IssueReportUpload);
            }
            finally
            {
                _isBusy = false;
            }
        }

        /// <summary>
        /// Checks the step shown and moves to the next one; the last step sends.
        /// </summary>
        private async Task MoveNext()
        {
            if (_isSendReportFragmentActive)
            {
                await SendReport();
                return;
            }

            await CollectStepData();

            switch (_currentTab)
            {
                case IssueReportTab.ReportType:
                    if (ViewModel.ValidateReportType())
                        ShowTab(IssueReportTab.Photo);
                    break;
                case IssueReportTab.Photo:
                    if (ViewModel.ValidatePhotos())
                        ShowTab(IssueReportTab.Location);
                    break;
                case IssueReportTab.Location:
                    // Offline the council can't be asked; sending asks it later.
                    if (!_deviceManager.IsOnline || await CheckTypeAgainstLocation())
                        ShowTab(IssueReportTab.Detail);
                    break;
                case IssueReportTab.Detail:
                    if (!ViewModel.ValidateReportDetail())
                        break;
                    if (!_deviceManager.IsOnline)
                        ShowOfflineDialog();
                    else if (await CheckTypeAgainstLocation())
                        ShowTab(IssueReportTab.SendReport);
                    break;
            }
        }

        private async void BackButton_Click(object sender, EventArgs e)
        {
            if (_isBusy)
                return;

            if (_currentTab == IssueReportTab.ReportType)
            {
                ConfirmExit();
                return;
            }

            await CollectStepData();
            ShowTab(_currentTab - 1);
        }

        /// <summary>
        /// Copies what the photo and detail steps hold into the view model before the step is left.
        /// </summary>
        private async Task CollectStepData()
        {
            if (_currentFragment is ReportPhotoFragment photoFragment && photoFragment.IsAdded)
            {
                await photoFragment.PopulatePhotos();
            }
            else if (_currentFragment is ReportDetailFragment detailFragment && detailFragment.IsAdded)
            {
                detailFragment.PopulateDetails();
            }
        }

        /// <summary>
        /// Asks the council service whether a council at the report's location takes its type; on
        /// a refusal the report can only be discarded. Passes when the check was already made or
        /// the server can't be reached (sending checks again).
        /// </summary>
        private async Task<bool> CheckTypeAgainstLocation()
        {
            if (ViewModel.IsTypeAndLocationChecked)
                return true;

            try
            {
                if (await ViewModel.ValidateReportTypeAgainstLocation())
                    return true;
            }
            catch (ApiConnectionException)
            {
                return true;
            }

            RunOnUiThread(() =>
            {
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle(CommonConstants.Messages.ReportLocationInvalidTypeTitle);
                alert.SetMessage(CommonConstants.Messages.ReportLocationInvalidTypeDetail);
                alert.SetPositiveButton("OK", async (senderAlert, args) =>
                {
                    // A draft is removed as well, since it could never be sent.
                    if (_isDraft)
                        await ViewModel.DeleteReport(message => { }, message => { });
                    AddTrackableActivity(new TrackableActivity { Activity = CommonConstants.TrackableAction.Report_Exit_Discard });
                    FinishWithMessage(CommonConstants.Messages.SuccessAction_ReportDiscarded);
                });
                alert.Create().Show();
            });
            return false;
        }

        private async Task SendReport()
        {
            if (!_deviceManager.IsOnline)
            {
                ShowOfflineDialog();
                return;
            }

            if (!await CheckTypeAgainstLocation())
                return;

            UpdateNextButton(false);
            bool submitted;
            try
            {
                submitted = await ViewModel.InitialSubmit();
            }
            catch (ApiConnectionException)
            {
                UpdateNextButton(true);
                ShowOfflineDialog();
                return;
            }

            if (!submitted)
            {
                // Kept as a draft, so the user can open it and send again.
                await SaveDraftAndFinish(CommonConstants.Messages.FailAction_ReportSubmitted);
                return;
            }

            // The photos are uploaded and the report completed in the background, retried until
            // the server has them.
            var issueReportId = ViewModel.IssueReport.IssueReportId;
            var parameters = new Data.Builder()
                .PutString("LocalIssueReportId", issueReportId)
                .Build();

            var workRequest = new OneTimeWorkRequest.Builder(typeof(UploadIssueReportListenableWorker))
                .AddTag(UploadIssueReportListenableWorker.TAG)
                .SetInputData(parameters)
                .SetBackoffCriteria(BackoffPolicy.Linear, 10, Java.Util.Concurrent.TimeUnit.Seconds)
                .Build();

            WorkManager.GetInstance(ApplicationContext).BeginUniqueWork(UploadIssueReportListenableWorker.TAG + issueReportId, ExistingWorkPolicy.Keep, workRequest).Enqueue();

            AddTrackableActivity(new TrackableActivity { Activity = CommonConstants.TrackableAction.Report_Send });
            FinishWithMessage(CommonConstants.Messages.SuccessAction_ReportSubmitted);
        }

        private void ShowOfflineDialog()
        {
            var alert = new AlertDialog.Builder(this);
            alert.SetTitle(CommonConstants.Messages.ReportNotSentOfflineTitle);
            alert.SetMessage(CommonConstants.Messages.ReportNotSentOfflineDetail);
            alert.SetPositiveButton("OK", async (senderAlert, args) => await SaveDraftAndFinish(CommonConstants.Messages.SuccessAction_DraftReportSaved));
            alert.Create().Show();
        }

        /// <summary>
        /// Leaving the wizard: save the report as a draft, or discard what was entered.
        /// </summary>
        private void ConfirmExit()
        {
            if (_isBusy)
                return;

            var alert = new AlertDialog.Builder(this);
            alert.SetMessage(CommonConstants.Messages.Save_Draft_Report_Confirmation_Text);
            alert.SetPositiveButton("SAVE", async (senderAlert, args) => await SaveDraftAndFinish(CommonConstants.Messages.SuccessAction_DraftReportSaved));
            alert.SetNegativeButton("DISCARD", (senderAlert, args) =>
            {
                AddTrackableActivity(new TrackableActivity { Activity = CommonConstants.TrackableAction.Report_Exit_Discard });
                // A draft stays as it was saved.
                FinishWithMessage(_isDraft ? null : CommonConstants.Messages.SuccessAction_ReportDiscarded);
            });
            alert.Create().Show();
        }

        private async Task SaveDraftAndFinish(string successMessage)
        {
            _isBusy = true;
            await CollectStepData();
            var saved = await ViewModel.Save();
            AddTrackableActivity(new TrackableActivity { Activity = CommonConstants.TrackableAction.Report_Exit_Save });
            FinishWithMessage(saved ? successMessage : CommonConstants.Messages.FailAction_CouldNotSaveChanges);
        }

        private void FinishWithMessage(string message)
        {
            _trackingService.SendTrackableActionsToServerNoWait(TrackableObjectType.IssueReportTrackingId, ViewModel.IssueReport.TrackingId, _trackableActivities);

            RunOnUiThread(() =>
            {
                var returnIntent = new Intent();
                returnIntent.PutExtra(AndroidConstants.ActivityMessageBundleKey, message);
                SetResult(Result.Ok, returnIntent);
                Finish();
            });
        }
    }
}
