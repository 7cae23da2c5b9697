/*
 * Declares the report list screen state. It holds report summaries keyed by string id, loaded
 * asynchronously, and DeleteReport reports its outcome through callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

public interface IReportsViewModel
{
    event EventHandler OnViewModelDataChanged;
    IList<IReportSummaryViewModel> AllReports { get; }
    IReportSummaryViewModel GetReport(string issueReportId);
    Task LoadViewModelData();
    void DeleteReport(string issueReportId, Action<string> onSuccessAction, Action<string> onFailAction);
    Task<bool> CheckIfAnyPlaceExist();
}
