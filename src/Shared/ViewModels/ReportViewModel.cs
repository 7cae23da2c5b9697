using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using comhub.Shared.Domain.Exceptions;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;

namespace Selvavan.Antenno.Mobile.Shared.ViewModels
{
    /// <summary>
    /// One issue report being written, sent or viewed. LoadViewModelData must run before anything
    /// else, since the other members read IssueReport.
    /// </summary>
    public class ReportViewModel : BaseViewModel, IReportViewModel
    {
        private IList<ReportPhotoViewModel> _photoAssets = new List<ReportPhotoViewModel>();

        public ReportViewModel(IDeviceManager deviceManager, IAntennoRepository antennoRepository, ILoggingManager loggingManager)
            : base(deviceManager, antennoRepository, loggingManager)
        {
        }

        /// <summary>
        /// A separate view model on the same report and report types, without the listeners.
        /// </summary>
        public IReportViewModel Clone()
        {
            return new ReportViewModel(DeviceManager, AntennoRepository, LoggingManager)
            {
                IssueReport = IssueReport,
                IssueReportTypes = IssueReportTypes,
                _photoAssets = new List<ReportPhotoViewModel>(_photoAssets)
            };
        }

        public IIssueReport IssueReport { get; private set; }
        public IList<IIssueReportType> IssueReportTypes { get; set; }
        public List<IIssueReportResponse> IssueReportResponses { get; private set; } = new List<IIssueReportResponse>();

        public IssueReportTab LastIssueReportTab { get => IssueReport.LastIssueReportTab; set => IssueReport.LastIssueReportTab = value; }
        public string Description => IssueReport.Description;
        public IIssueReportType IssueReportType => IssueReport.IssueReportType;
        public string IssueReportTypeName => IssueReport.IssueReportTypeName;
        public IList<IPhoto> Photos => IssueReport.Photos;
        public string AddressText => IssueReport.AddressText;
        public string AddressTextWithoutCountry => StringHelpers.AddressTextWithoutCountry(IssueReport.AddressText);
        public string AddressTextByLocationDistance => IssueReport.AddressTextByLocationDistance;
        public string ProviderCode => IssueReport.ProviderCode;
        public string LogoFileName => IssueReport.LogoFileName;
        public string ProviderWebsiteURL => IssueReport.ProviderWebsiteURL;
        public double? Lat => IssueReport.Lat;
        public double? Lng => IssueReport.Lng;
        public double? LocationDistance => IssueReport.LocationDistance;
        public LocationSource LocationSource => IssueReport.LocationSource;
        public string ContactName => IssueReport.ContactName;
        public string PhoneNumber => IssueReport.PhoneNumber;
        public string EmailAddress => IssueReport.EmailAddress;
        public bool RememberContactDetails => IssueReport.RememberContactDetails;
        public bool IsReportTypeDataValid => IssueReport.IsReportTypeDataValid;
        public bool IsLocationDataValid => IssueReport.IsLocationDataValid;
        public bool IsReportDetailsDataValid => IssueReport.IsReportDetailsDataValid;
        public bool IsTypeAndLocationChecked => IssueReport.IsTypeAndLocationChecked;

        public bool ResponsesEnabledOrPresent => IssueReport.IssueReportResponseEnabled || NumberOfResponses > 0;
        public int NumberOfResponses => IssueReportResponses.Count;
        public int NumberOfNewResponses => IssueReportResponses.Count(x => !x.HasResponseRead);

        public event EventHandler OnViewModelDataChanged;

        /// <summary>
        /// Replaces any listener set before, so the one shared view model keeps a single listener.
        /// </summary>
        public void SetOnViewModelDataChanged(EventHandler onViewModelDataChanged)
        {
            OnViewModelDataChanged = onViewModelDataChanged;
        }

        /// <summary>
        /// A null or unknown id starts a new report. With skipIssueReportType the stored type is
        /// not looked up, so the provider details stored with a sent report stay as they are.
        /// </summary>
        public async Task LoadViewModelData(string issueReportId, bool skipIssueReportType = false)
        {
            _photoAssets = new List<ReportPhotoViewModel>();
            IssueReportResponses = new List<IIssueReportResponse>();

            var issueReport = string.IsNullOrEmpty(issueReportId) ? null : await AntennoRepository.GetIssueReportById(issueReportId);
            if (issueReport == null)
                issueReport = BootStrapper.Resolve<IIssueReport>();
            else if (!skipIssueReportType && issueReport.IssueReportTypeId != 0)
                issueReport.IssueReportType = await AntennoRepository.GetIssueReportTypeById(issueReport.IssueReportTypeId);

            IssueReport = issueReport;
            OnViewModelDataChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Stores the report, with its photos, as it is now.
        /// </summary>
        public async Task<bool> Save()
        {
            try
            {
                await AntennoRepository.InsertOrUpdateReport(IssueReport);
                return true;
            }
            catch (Exception e)
            {
                LoggingManager.Log(nameof(ReportViewModel), e, "Exception in Save");
                return false;
            }
        }

        /// <summary>
        /// Validates and sends the report. False when a step is not valid, including a council at
        /// the location that does not take this type. An ApiConnectionException (offline) reaches
        /// the caller. The report is stored in every case: as a draft when it was not sent, or with
        /// its ServerId and report code for CompleteSubmission.
        /// </summary>
        public async Task<bool> InitialSubmit()
        {
            try
            {
                if (!ValidateReportType() || !ValidatePhotos() || !ValidateReportDetail() || !await ValidateReportTypeAgainstLocation())
                    return false;

                IssueReport.DeviceId = DeviceManager.CurrentDevice.DeviceId;
                IssueReport.ProfileId = DeviceManager.CurrentConfigProfile.ConfigProfileId;

                var submittedReport = await BootStrapper.Resolve<IIssueReportManager>().SubmitIssueReport(IssueReport);
                IssueReport.ServerId = submittedReport.ServerId;
                IssueReport.AntennoReportCode = submittedReport.AntennoReportCode;
                IssueReport.IssueReportResponseEnabled = submittedReport.IssueReportResponseEnabled;

                // Kept on the device so the next report starts with the same contact details.
                var device = DeviceManager.CurrentDevice;
                device.ContactName = IssueReport.ContactName;
                device.PhoneNumber = IssueReport.PhoneNumber;
                device.EmailAddress = IssueReport.EmailAddress;
                await DeviceManager.UpdateDeviceAsync(device);

                return true;
            }
            finally
            {
                await Save();
            }
        }

        /// <summary>
        /// Uploads each photo that has a stream from UpdatePhotoAssets, then completes the report on
        /// the server. Errors are logged, and passed on only when rethrowAnyException is set.
        /// </summary>
        public async Task CompleteSubmission(bool rethrowAnyException = false)
        {
            try
            {
                var issueReportManager = BootStrapper.Resolve<IIssueReportManager>();
                foreach (var photo in Photos)
                {
                    var photoAsset = _photoAssets.FirstOrDefault(x => x.ImageURL == photo.Url);
                    if (photoAsset?.FileStream != null)
                        await issueReportManager.UploadFile(IssueReport.ServerId, photo, photoAsset.FileStream);
                }

                await issueReportManager.CompleteIssueReportSubmission(IssueReport.ServerId);
            }
            catch (Exception e)
            {
                if (!(e is ApiConnectionException))
                    LoggingManager.Log(nameof(ReportViewModel), e, "Exception in CompleteSubmission");

                if (rethrowAnyException)
                    throw;
            }
        }

        /// <summary>
        /// Picks the type by category and name from IssueReportTypes; no match clears the type.
        /// </summary>
        public void PopulateIssueReportType(string reportCategory, string reportType)
        {
            IssueReport.IssueReportType = IssueReportTypes?.FirstOrDefault(x => x.ReportTypeCategory == reportCategory && x.ReportType == reportType);
        }

        public void PopulateLocationDetail(string addressText, double? addressLat, double? addressLng, double? lat, double? lng, double? locationDistance, LocationSource locationSource)
        {
            IssueReport.SetLocationDetail(lat, lng, addressText, addressLat, addressLng, locationDistance, locationSource);
        }

        public void PopulateDetail(string description, string contactName, string phoneNumber, string emailAddress)
        {
            IssueReport.Description = description;
            IssueReport.ContactName = contactName;
            IssueReport.PhoneNumber = phoneNumber;
            IssueReport.EmailAddress = emailAddress;
        }

        /// <summary>
        /// The report's photos become these, in this order.
        /// </summary>
        public void PopulatePhotos(IList<ReportPhotoViewModel> photoAssets)
        {
            _photoAssets = photoAssets;
            IssueReport.Photos = photoAssets.Select(x => (IPhoto)new Photo { Url = x.ImageURL, Location = x.Location, IssueReportId = IssueReport.IssueReportId }).ToList();
        }

        /// <summary>
        /// Gives the photos' streams for CompleteSubmission, matched to the photos by URL.
        /// </summary>
        public void UpdatePhotoAssets(IList<ReportPhotoViewModel> photoAssets)
        {
            _photoAssets = photoAssets;
        }

        public bool ValidateReportType()
        {
            return IssueReport.IsReportTypeDataValid || Invalid(CommonConstants.Messages.ValidationError_ReportTypeMandatory);
        }

        public bool ValidatePhotos()
        {
            return Photos.Count <= CommonConstants.Validations.ReportPhoto_MaxCount || Invalid(CommonConstants.Messages.ValidationError_TooManyReportPhotos);
        }

        /// <summary>
        /// True when the council at the location takes the type; the first council's details are
        /// then kept on the report. A report already checked is not asked about again.
        /// </summary>
        public async Task<bool> ValidateReportTypeAgainstLocation()
        {
            if (IssueReport.IsTypeAndLocationChecked)
                return true;

            if (!ValidateReportType())
                return false;

            if (!IssueReport.IsLocationDataValid)
                return Invalid(CommonConstants.Messages.ValidationError_ReportLocationMandatory);

            var providers = await BootStrapper.Resolve<IIssueReportManager>().FetchProviderInformation(new IssueReportLocation
            {
                IssueReportTypeId = IssueReport.IssueReportTypeId,
                Lat = IssueReport.Lat.Value,
                Lng = IssueReport.Lng.Value,
                TrackingId = IssueReport.TrackingId
            });

            if (!providers.Any())
                return Invalid(CommonConstants.Messages.ReportLocationInvalidTypeTitle);

            IssueReport.IsTypeAndLocationChecked = true;
            IssueReport.ProviderCode = providers[0].ProviderCode;
            IssueReport.LogoFileName = providers[0].LogoFileName;
            IssueReport.ProviderWebsiteURL = providers[0].ProviderWebsiteURL;
            return true;
        }

        /// <summary>
        /// Description, name and phone are required; email is optional. Each is held to its
        /// CommonConstants.Validations limit. The result is kept in IsReportDetailsDataValid.
        /// </summary>
        public bool ValidateReportDetail()
        {
            var valid = true;
            if (string.IsNullOrWhiteSpace(IssueReport.Description))
                valid = Invalid(CommonConstants.Messages.ValidationError_ReportDescriptionMandatory);
            else if (IssueReport.Description.Length > CommonConstants.Validations.ReportDescription_MaxLength)
                valid = Invalid(string.Format(CommonConstants.Messages.ValidationError_ReportDescriptionTooLong, CommonConstants.Validations.ReportDescription_MaxLength));

            valid = valid
                    && !string.IsNullOrWhiteSpace(IssueReport.ContactName) && IssueReport.ContactName.Length <= CommonConstants.Validations.ReportName_MaxLength
                    && !string.IsNullOrWhiteSpace(IssueReport.PhoneNumber) && IssueReport.PhoneNumber.Length <= CommonConstants.Validations.ReportPhone_MaxLength
                    && (IssueReport.EmailAddress ?? string.Empty).Length <= CommonConstants.Validations.ReportEmail_MaxLength;

            IssueReport.IsReportDetailsDataValid = valid;
            return valid;
        }

        /// <summary>
        /// Deletes the report here, and on the server too once it was sent.
        /// </summary>
        public async Task DeleteReport(Action<string> onSuccessAction, Action<string> onFailAction)
        {
            try
            {
                var isDraft = IssueReport.IsDraft;
                if (!isDraft)
                    await BootStrapper.Resolve<IIssueReportService>().DeleteIssueReport(IssueReport.ServerId);

                await AntennoRepository.DeleteIssueReport(IssueReport.IssueReportId);

                onSuccessAction?.Invoke(isDraft ? CommonConstants.Messages.SuccessAction_ReportDiscarded : CommonConstants.Messages.SuccessAction_Deleted);
            }
            catch (Exception e)
            {
                if (!(e is ApiConnectionException))
                    LoggingManager.Log(nameof(ReportViewModel), e, "Exception in DeleteReport");

                onFailAction?.Invoke(CommonConstants.Messages.FailAction_CouldNotDeleteReport);
            }
        }

        /// <summary>
        /// Blocks until the stored responses of the report (by its ServerId) are loaded; callers
        /// run it off the UI thread.
        /// </summary>
        public void LoadIssueReportResponses()
        {
            IssueReportResponses = AntennoRepository.GetIssueReportResponsesByIssueReportId(IssueReport.ServerId).Result;
        }

        private bool Invalid(string message)
        {
            LoggingManager.Log(nameof(ReportViewModel), message, LogLevel.Info);
            return false;
        }
    }
}
