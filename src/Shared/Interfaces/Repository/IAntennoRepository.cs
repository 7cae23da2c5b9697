/*
 * Declares the local store the app reads and writes: the single device and configuration profile,
 * places, content items, provider logos, issue report types, issue reports and their responses.
 * Reads return tasks of interfaces or lists. Writes return Task<int>, Task<List<long>> or a bare
 * Task, and what those numbers mean is left to the implementation. Issue reports are keyed locally
 * by a string id but also carry a long server id, and GetIssueReportIdByServerId maps the server
 * id to the local one.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;

public interface IAntennoRepository
{
    IConfigProfile GetConfigProfile();
    IDevice GetDevice();
    Task<IDevice> GetDeviceAsync();
    Task<IConfigProfile> GetConfigProfileAsync();
    Task<int> UpdateDeviceAsync(IDevice device);
    Task<int> UpdateConfigProfileAsync(IConfigProfile configProfile);

    Task<IList<IPlace>> GetAllPlaces();
    Task<IList<IDevice>> GetAllDeviceRecords_CH3316();
    Task<IList<IConfigProfile>> GetAllConfigProfileRecords_CH3316();

    Task<IList<IIssueReportType>> GetAllReportTypes();
    Task<IPlace> GetPlaceById(long placeId);
    Task<ILocation> GetPlaceCoordinates(string locationId);
    Task<int> InsertOrUpdateNewLocation(IPlace newPlace);

    Task<IList<IContentItem>> GetAllContentItems();
    Task<IContentItem> GetContentItemById(long contentItemId);
    /// <summary>
    /// Logos come back in a ConcurrentDictionary keyed by string, so callers on several threads can
    /// read and add entries to the returned map.
    /// </summary>
    Task<ConcurrentDictionary<string, ProviderLogo>> GetProviderLogos();
    Task InsertOrUpdateProviderLogo(ProviderLogo providerLogo);
    Task<int> InsertOrUpdateContentItem(IContentItem contentItem);
    Task<int> InsertOrUpdateIssueReportResponse(IIssueReportResponse issueReportResponse);
    Task<int> DeleteContentItem(IContentItem contentItem);
    Task<int> DeletePlaceAndItsContentItem(long placeId);
    Task<List<long>> DeleteContentItemForPlaceTopic(long topicId, List<long> placeIds);
    Task<List<long>> DeleteContentItemForTopic(long topicId);
    Task ThankAContentItem(long contentItemId, bool isThanked);
    Task UpdateContentItemHasShownOnListViewFlag(List<long> contentItemIds);

    Task ReplaceIssueReportTypesAsync(List<IIssueReportType> issueReportTypes);
    Task<List<IIssueReportType>> GetIssueReportTypesAsync();
    Task<IIssueReportType> GetIssueReportTypeById(long issueReportTypeId);

    Task<IList<IIssueReport>> GetAllIssueReports();
    Task<IIssueReport> GetIssueReportById(string issueReportId);
    Task<string> GetIssueReportIdByServerId(long serverId);
    Task DeleteIssueReport(string issueReportId);
    Task<int> InsertOrUpdateReport(IIssueReport report);

    Task<IIssueReportResponse> GetIssueReportResponse(long issueReportResponseId);
    Task<List<IIssueReportResponse>> GetIssueReportResponsesByIssueReportId(long issueReportId);
}
