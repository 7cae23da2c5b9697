/*
 * Client for the server's issue report endpoints, scoped to the current config profile. Every
 * method reads ApiBaseUri and ConfigProfileId from currentConfigProfile, builds a path under
 * profile/{id}, and calls one of the BaseService helpers, which handle token refresh, the retry
 * and connection errors. Reads are parsed by GetRequest; writes get raw text back, which is either
 * parsed here with Configuration.JsonSettings or returned as is.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Newtonsoft.Json;

namespace Selvavan.Antenno.Mobile.Shared.Services
{
    public class IssueReportService : BaseService, IIssueReportService
    {
        public IssueReportService(IHttpService httpService) : base(httpService)
        {
        }

        /// <summary>
        /// Deserialized as the concrete type, then cast element by element into a new list, because
        /// a List of the concrete type cannot be returned as a List of the interface.
        /// </summary>
        public async Task<List<IIssueReportType>> GetIssueReportTypes()
        {
            var configProfileId = currentConfigProfile.ConfigProfileId;
            var uri = $"{currentConfigProfile.ApiBaseUri}/profile/{configProfileId}/issueReports/reportTypes";

            var result = await GetRequest<List<IssueReportType>>(uri);

            return result.Select(x => (IIssueReportType) x).ToList();
        }

        /// <summary>
        /// The photo id travels as the pid parameter while the file bytes form the body, always
        /// labelled image/jpeg. A 401 or 505 retry calls Seek on the stream, so it must be
        /// seekable.
        /// </summary>
        public async Task UploadFile(long issueReportId, IPhoto photo, Stream fileStream)
        {
            var configProfileId = currentConfigProfile.ConfigProfileId;
            var uri = $"{currentConfigProfile.ApiBaseUri}/profile/{configProfileId}/issueReports/{issueReportId}/files";
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("pid", photo.PhotoId); 

            const string mimeType = "image/jpeg"; 

            var response = await PostStreamRequest(uri, fileStream, mimeType, parameters);
        }

        /// <summary>
        /// Returns a new object parsed from the server's answer, not the one passed in.
        /// </summary>
        public async Task<IIssueReport> SubmitIssueReport(IIssueReport issueReport)
        {
            var configProfileId = currentConfigProfile.ConfigProfileId;
            var uri = $"{currentConfigProfile.ApiBaseUri}/profile/{configProfileId}/issueReports";

            var response = await PostRequest(uri, issueReport);

            var result = JsonConvert.DeserializeObject<IssueReport>(response, Configuration.JsonSettings);
            return result;
        }


        /// <summary>
        /// Returns the raw response text without parsing it.
        /// </summary>
        public async Task<string> DeleteIssueReport(long issueReportId)
        {
            var configProfileId = currentConfigProfile.ConfigProfileId;
            var uri = $"{currentConfigProfile.ApiBaseUri}/profile/{configProfileId}/issueReports/{issueReportId}";
            
            var response = await DeleteRequest(uri);

            return response;
        }

        /// <summary>
        /// Uses PUT with the location as the JSON body and parses the answer as a list of
        /// providers.
        /// </summary>
        public async Task<List<IProvider>> FetchProviderInformation(IIssueReportLocation issueReportLocation)
        {
            var configProfileId = currentConfigProfile.ConfigProfileId;
            var uri = $"{currentConfigProfile.ApiBaseUri}/profile/{configProfileId}/issueReports/reportTypes/check";

            var response = await PutRequest(uri, issueReportLocation);
            var result = JsonConvert.DeserializeObject<List<Provider>>(response, Configuration.JsonSettings);
            return result.Select(x => (IProvider) x).ToList();
        }

        /// <summary>
        /// A PUT with no body; serverId goes only into the path.
        /// </summary>
        public async Task<string> CompleteIssueReport(long serverId)
        {
            var configProfileId = currentConfigProfile.ConfigProfileId;
            var uri = $"{currentConfigProfile.ApiBaseUri}/profile/{configProfileId}/issueReports/{serverId}/complete";

            var response = await PutRequest(uri);

            return response;
        }

        /// <summary>
        /// The profile id in the path is the only input sent.
        /// </summary>
        public async Task<List<IIssueReportResponse>> GetUnreceivedResponses()
        {
            {
                var configProfileId = currentConfigProfile.ConfigProfileId;
                var uri = $"{currentConfigProfile.ApiBaseUri}/profile/{configProfileId}/issueReportsResponse/unreceived";

                var result = await GetRequest<List<IssueReportResponse>>(uri);

                return result.Select(x => (IIssueReportResponse)x).ToList();
            }
        }

        /// <summary>
        /// Sends the ids as a JSON array and parses the answer as a single number.
        /// </summary>
        public async Task<long> ReceivedIssueReportResponses(List<long> issueReportResponseIds)
        {
            var configProfileId = currentConfigProfile.ConfigProfileId;
            var uri = $"{currentConfigProfile.ApiBaseUri}/profile/{configProfileId}/issueReportsResponse/received";

            var response = await PutRequest(uri, issueReportResponseIds);
            return JsonConvert.DeserializeObject<long>(response, Configuration.JsonSettings);
        }

        /// <summary>
        /// Same shape as ReceivedIssueReportResponses, on the viewed path.
        /// </summary>
        public async Task<long> ViewedIssueReportResponses(List<long> issueReportResponseIds)
        {
            var configProfileId = currentConfigProfile.ConfigProfileId;
            var uri = $"{currentConfigProfile.ApiBaseUri}/profile/{configProfileId}/issueReportsResponse/viewed";

            var response = await PutRequest(uri, issueReportResponseIds);
            return JsonConvert.DeserializeObject<long>(response, Configuration.JsonSettings);
        }
    }
}
