using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Types;
using comhub.Shared.Domain.Utilities;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Managers
{
    /// <summary>
    /// This is the interface for our IssueReportManager which handles the retrieval, save and submission operations for IssueReports
    /// </summary>
    public interface IIssueReportManager
    {
        Task<List<IIssueReportType>> GetAndSaveIssueReportTypes();
        /// <summary>
        /// The time between fetches of the report type list, used by ShouldRefreshReportTypes.
        /// </summary>
        TimeSpan IssueReportTypeRefreshInterval { get; }

        bool ShouldRefreshReportTypes { get; }

        Task ExpireIssueReportTypes();

        Task<IList<IIssueReportType>> GetListOfSavedReportTypesAsync();

        Task<List<IIssueReportType>> RefreshReportTypesIfNecessary();

        LatLngBounds GetAutoCompleteLatLngBounds(double? lat, double? lng);

        /// <summary>
        /// The caller owns the stream; the photo's metadata goes with the upload.
        /// </summary>
        Task UploadFile(long issueReportId, IPhoto photo, Stream fileStream);

        Task<int> InsertOrUpdateIssueReport(IIssueReport issueReport);
        Task<int> InsertOrUpdateIssueReportResponse(IIssueReportResponse issueReportResponse);
        Task InsertAndRecordIssueReportResponse(IIssueReportResponse issueReportResponse);
        /// <summary>
        /// Returns a count or an id as a long; what it means is defined by the implementation.
        /// </summary>
        Task<long> GetAndSaveIssueReportResponses();

        /// <summary>
        /// Returns the report with its server values filled in, such as ServerId and
        /// AntennoReportCode.
        /// </summary>
        Task<IIssueReport> SubmitIssueReport(IIssueReport issueReport);

        /// <summary>
        /// An empty list means no council accepts this type at this location.
        /// </summary>
        Task<List<IProvider>> FetchProviderInformation(IIssueReportLocation issueReportLocation);

        /// <summary>
        /// This completes the submission of the report for the specified server report ID.  This is required in order to receive notifications of changes to the report.
        /// </summary>
        Task<string> CompleteIssueReportSubmission(long serverId);
    }
}
