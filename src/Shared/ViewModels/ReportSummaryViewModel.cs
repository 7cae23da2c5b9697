/*
 * Wraps one issue report and its responses for a summary view, forwarding most properties straight
 * to the report so they reflect its current values. Response counts are computed on each read from
 * the list the constructor received, which the field holds by reference, so later changes to that
 * list show up. Validation only signals problems through OnViewModelErrorsChanged, and saving
 * blocks the caller until the repository finishes.
 */
using System.Collections.Generic;
using System.Linq;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using System;
using System.Threading.Tasks;

namespace Selvavan.Antenno.Mobile.Shared.ViewModels
{
    public class ReportSummaryViewModel : IReportSummaryViewModel
    {
        private readonly IIssueReport _issueReport;
        private readonly List<IIssueReportResponse> _issueReportResponseList;
        public ReportSummaryViewModel(IIssueReport issueReport, List<IIssueReportResponse> issueReportResponseList)
        {
            _issueReport = issueReport;
            _issueReportResponseList = issueReportResponseList;
        }

        public string Description => _issueReport.Description;
        /// <summary>
        /// Yields the first photo, or null when the report has none.
        /// </summary>
        public IPhoto Photo =>
            _issueReport.Photos.Any()
                ? _issueReport.Photos.First() : null;
        public string AntennoReportCode => _issueReport.AntennoReportCode;
        public bool IsDraft => _issueReport.IsDraft;
        public string AddressText => _issueReport.AddressTextByLocationDistance;
        public string SummaryItemId { get; private set; }
        public DateTime CreatedDate => _issueReport.CreatedDate;
        public long ServerId => _issueReport.ServerId;
        public long IssueReportTypeId => _issueReport.IssueReportTypeId;
        public string IssueReportTypeName => _issueReport.IssueReportTypeName;
        public IIssueReportType IssueReportType { get; set; }
        public string IssueReportId => _issueReport.IssueReportId;
        public long TrackingId => _issueReport.TrackingId;
        public long NumOfIssueReportResponses => _issueReportResponseList.Count();
        /// <summary>
        /// Counts responses not yet marked read: with three responses of which one is read, this
        /// gives 2 while NumOfIssueReportResponses gives 3.
        /// </summary>
        public long NumOfNewIssueReportResponses => _issueReportResponseList.Where(i => !i.HasResponseRead).Count();

        public event EventHandler OnViewModelDataChanged;
        public event EventHandler OnViewModelErrorsChanged;

        public void CancelAddEditReport(Action<string> onCancelAction)
        {
            // No report state is changed; the callback is simply invoked with a null message.
            onCancelAction.Invoke(null);
        }

        /// <summary>
        /// Raises OnViewModelErrorsChanged when the report lacks its type, location or details.
        /// </summary>
        public void ValidateReport()
        {
            // The event carries no arguments, and this method never raises it for a valid report,
            // so listeners must check the report themselves.
            if (_issueReport.IssueReportTypeId == 0 || !_issueReport.IsLocationDataValid || !_issueReport.IsReportDetailsDataValid)
                OnViewModelErrorsChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Stores the report as it is, waiting for the save to finish before calling back.
        /// </summary>
        public void SaveReport(Action<string> onSuccessAction, Action<string> onFailAction)
        {
            try
            {
                // Running the save on the thread pool and then waiting means its continuations
                // don't need the blocked calling thread; a failure comes out of Wait as an
                // AggregateException and lands in the catch.
                Task.Run(() => BootStrapper.Resolve<IAntennoRepository>().InsertOrUpdateReport(_issueReport)).Wait();
                onSuccessAction?.Invoke(CommonConstants.Messages.SuccessAction_DraftReportSaved);
            }
            catch (Exception e)
            {
                BootStrapper.Resolve<ILoggingManager>().Log(nameof(ReportSummaryViewModel), e, "Exception in SaveReport");
                onFailAction?.Invoke(CommonConstants.Messages.FailAction_CouldNotSaveChanges);
            }
        }
    }
}
