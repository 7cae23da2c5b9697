/*
 * Declares one issue report row together with edit actions. It covers type, photo, address, draft
 * flag, tracking and response counts, data and error events, and save and cancel with callbacks.
 */
using System;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

public interface IReportSummaryViewModel : IBaseSummaryViewModel
{
    /// <summary>
    /// A string id here, unlike the long SummaryItemId of ISummaryViewModel, which is why this
    /// interface extends IBaseSummaryViewModel directly.
    /// </summary>
    string SummaryItemId { get; }
    string Description { get; }
    IPhoto Photo { get; }
    DateTime CreatedDate { get; }
    string AntennoReportCode { get; }
    long ServerId { get; }
    long IssueReportTypeId { get; }
    string IssueReportTypeName { get; }
    bool IsDraft { get; }
    string AddressText { get; }
    IIssueReportType IssueReportType { get; set; }
    string IssueReportId { get; }
    long TrackingId { get; }
    long NumOfIssueReportResponses { get; }
    long NumOfNewIssueReportResponses { get; }

    event EventHandler OnViewModelDataChanged;
    event EventHandler OnViewModelErrorsChanged;
    void ValidateReport();
    void CancelAddEditReport(Action<string> onCancelAction);
    void SaveReport(Action<string> onSuccessAction, Action<string> onFailAction);
}
