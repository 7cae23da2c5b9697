/*
 * Declares server calls for issue reports: fetching types, submitting, uploading a photo stream
 * against a server report id, completing and deleting by that long id, looking up providers for a
 * location, and fetching unreceived responses. The received and viewed calls take lists of
 * response ids and return a long.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Services;

public interface IIssueReportService
{
    Task<List<IIssueReportType>> GetIssueReportTypes();
    Task UploadFile(long issueReportId, IPhoto photo, Stream fileStream);
    Task<IIssueReport> SubmitIssueReport(IIssueReport issueReport);
    Task<string> DeleteIssueReport(long issueReportId);
    Task<List<IProvider>> FetchProviderInformation(IIssueReportLocation issueReportLocation);
    Task<string> CompleteIssueReport(long serverId);
    Task<List<IIssueReportResponse>> GetUnreceivedResponses();
    Task<long> ReceivedIssueReportResponses(List<long> issueReportResponseIds);
    Task<long> ViewedIssueReportResponses(List<long> issueReportResponseIds);
}
