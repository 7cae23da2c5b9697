/*
 * Builds and keeps a newest-first list of issue report summaries for a reports screen.
 * LoadViewModelData reads every stored issue report and its responses, resolves a summary view
 * model for each from the container, sorts them and raises OnViewModelDataChanged. GetReport and
 * DeleteReport search AllReports, so LoadViewModelData must have completed first, or AllReports is
 * still null. DeleteReport deletes on the server (or sends a tracking action for drafts), then
 * from the repository, then from the in-memory list, and reports the outcome through callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using comhub.Shared.Domain.Exceptions;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;

namespace Selvavan.Antenno.Mobile.Shared.ViewModels
{
    public class ReportsViewModel : BaseViewModel, IReportsViewModel
    {
        public ReportsViewModel(IDeviceManager deviceManager, 
            IAntennoRepository antennoRepository, 
            ILoggingManager loggingManager) : base(deviceManager, antennoRepository, loggingManager)
        {
        }

        public event EventHandler OnViewModelDataChanged;
        public IList<IReportSummaryViewModel> AllReports { get; private set; }

        public async Task LoadViewModelData()
        {
            var issueReportSummaries =  new List<IReportSummaryViewModel>();

            var issueReports = await AntennoRepository.GetAllIssueReports();
            
            foreach (var issueReport in issueReports)
            {
                // Each report's responses are awaited one after another, giving one repository
                // call per report; the lookup uses ServerId, not IssueReportId.
                var issueReportResponses = await AntennoRepository.GetIssueReportResponsesByIssueReportId(issueReport.ServerId);
                // Autofac matches NamedParameter by constructor parameter name, so these strings
                // must match the registered implementation's constructor.
                var issueReportSummaryViewModel =
                    BootStrapper.Resolve<IReportSummaryViewModel>(new NamedParameter("issueReport", issueReport),
                        new NamedParameter("issueReportResponses", issueReportResponses));
                
                issueReportSummaries.Add(issueReportSummaryViewModel);
            }

            // Descending by CreatedDate puts the newest report first.
            AllReports = issueReportSummaries.OrderByDescending(n => n.CreatedDate).ToList();
            
            ThrowViewModelDataChangedEvent();
        }

        public IReportSummaryViewModel GetReport(string issueReportId)
        {
            // Single throws if no summary or more than one summary has this id.
            var issueReportSummaryViewModel = AllReports.Single(x => x.IssueReportId == issueReportId);
            return issueReportSummaryViewModel;
        }

        /// <summary>
        /// Being async void, callers cannot await this or catch its exceptions; failures are
        /// reported only through onFailAction.
        /// </summary>
        public async void DeleteReport(string issueReportId, Action<string> onSuccessAction, Action<string> onFailAction)
        {
            try
            {
                var issueReportSummaryViewModel = AllReports.Single(x => x.IssueReportId == issueReportId);
                
                // A draft only gets a tracking action, while any other report is deleted on the
                // server by its ServerId; both paths then delete locally.
                if (issueReportSummaryViewModel.IsDraft)
                {
                    var trackingService = BootStrapper.Resolve<ITrackingService>();
                    await trackingService.SendTrackableActionToServer(TrackableObjectType.IssueReportTrackingId,
                        issueReportSummaryViewModel.TrackingId, "DELETE_DRAFT");
                }
                else
                {
                    var issueReportService = BootStrapper.Resolve<IIssueReportService>();
                    await issueReportService.DeleteIssueReport(issueReportSummaryViewModel.ServerId);
                }
                
                await AntennoRepository.DeleteIssueReport(issueReportId);

                // The list entry is removed only after both deletes succeed, so an exception
                // leaves AllReports unchanged.
                AllReports.Remove(issueReportSummaryViewModel);
                
                if(onSuccessAction != null)
                    onSuccessAction("Deleted");
                else if (onFailAction != null)
                {
                    onFailAction("Could not delete the report");
                }

                OnViewModelErrorsChanged?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                // Connection failures skip logging but still invoke the fail callback.
                if(!(ex is ApiConnectionException))
                    BootStrapper.Resolve<ILoggingManager>().Log(nameof(ReportsViewModel), ex, "Exception in DeleteReport");
                
                onFailAction?.Invoke("Could not delete the report");
            }
            
        }

        public event EventHandler OnViewModelErrorsChanged;

        private void ThrowViewModelDataChangedEvent()
        {
            OnViewModelDataChanged?.Invoke(this, null);
        }
        public async Task<bool> CheckIfAnyPlaceExist()
        {
            // True when at least one place is stored.
            var result = await AntennoRepository.GetAllPlaces();
            return result.Any();
        }
    }
}
