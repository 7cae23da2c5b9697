/*
 * Declares the state of the issue report wizard, whose steps are the IssueReportTab values, with
 * the last visited one held in LastIssueReportTab. Each step has Populate and Validate methods and
 * an IsXDataValid flag. The report is built up, then submitted through Save, InitialSubmit and
 * CompleteSubmission. Responses load separately into IssueReportResponses, with totals and new
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.ViewModels;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

public interface IReportViewModel
{
    /// <summary>
    /// Returns another IReportViewModel, so a caller can work on a copy of the wizard state.
    /// </summary>
    IReportViewModel Clone();
    IssueReportTab LastIssueReportTab { get; set; }
    string Description { get; }
    IIssueReportType IssueReportType { get; }
    string IssueReportTypeName { get; }
    IIssueReport IssueReport { get; }
    IList<IPhoto> Photos { get; }
    string AddressText { get; }
    string AddressTextWithoutCountry { get; }
    string AddressTextByLocationDistance { get; }
    string ProviderCode { get; }
    string LogoFileName { get; }
    string ProviderWebsiteURL { get; }
    double? Lat { get; }
    double? Lng { get; }
    double? LocationDistance { get; }
    LocationSource LocationSource { get; }
    string ContactName { get; }
    string PhoneNumber { get; }
    string EmailAddress { get; }
    bool RememberContactDetails { get; }
    IList<IIssueReportType> IssueReportTypes { get; set; }
    
    bool IsReportTypeDataValid { get; }
    bool IsLocationDataValid { get; }
    bool IsReportDetailsDataValid { get; }
    bool IsTypeAndLocationChecked { get; }

    event EventHandler OnViewModelDataChanged;
    /// <summary>
    /// Lets a caller attach the data-changed handler through a method as well as through the event.
    /// </summary>
    void SetOnViewModelDataChanged(EventHandler onViewModelDataChanged);
    /// <summary>
    /// Loads by string report id. The skipIssueReportType flag defaults to false.
    /// </summary>
    Task LoadViewModelData(string issueReportId, bool skipIssueReportType = false);
    Task<bool> Save();
    Task<bool> InitialSubmit();
    /// <summary>
    /// The rethrowAnyException flag defaults to false.
    /// </summary>
    Task CompleteSubmission(bool rethrowAnyException = false);
    void PopulateIssueReportType(string reportCategory, string reportType);
    void PopulateLocationDetail(string addressText, double? addressLat, double? addressLng, double? lat, double? lng, double? locationDistance, LocationSource locationSource);
    void PopulateDetail(string description, string contactName, string phoneNumber, string emailAddress);
    void PopulatePhotos(IList<ReportPhotoViewModel> photoAssets);
    void UpdatePhotoAssets(IList<ReportPhotoViewModel> photoAssets);

    bool ValidateReportType();
    bool ValidatePhotos();
    /// <summary>
    /// The only validator that is asynchronous, so callers must await it before trusting
    /// IsTypeAndLocationChecked.
    /// </summary>
    Task<bool> ValidateReportTypeAgainstLocation();
    bool ValidateReportDetail();
    Task DeleteReport(Action<string> onSuccessAction, Action<string> onFailAction);

    bool ResponsesEnabledOrPresent { get; }
    void LoadIssueReportResponses();
    int NumberOfResponses { get; }
    int NumberOfNewResponses { get; }
    List<IIssueReportResponse> IssueReportResponses { get; }
}
