/*
 * Manages issue report types, issue reports and their responses for the current device by
 * combining a remote issue report service with the local repository. Report types are cached in
 * memory and re-fetched from the service at most once per calendar day, or sooner after
 * ExpireIssueReportTypes sets the device's expired flag. After each successful fetch, the types
 * are stored locally and the refresh time is recorded on the device. When a fetch fails, the
 * stored types are used instead. Incoming responses are saved locally when they are new, and all
 * fetched responses are then acknowledged to the server as received.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using comhub.Shared.Domain.Exceptions;
using comhub.Shared.Domain.Utilities;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Types;

namespace Selvavan.Antenno.Mobile.Shared.Managers
{
    public class IssueReportManager : IIssueReportManager
    {
        private readonly IAntennoRepository _antennoRepository;
        private readonly IIssueReportService _issueReportService;
        private readonly IDeviceManager _deviceManager;
        private readonly ILoggingManager _loggingManager;
        /// <summary>
        /// In-memory cache of report types, null until first loaded; once set, calls that need no
        /// refresh reuse it without reading the repository again.
        /// </summary>
        private List<IIssueReportType> _issueReportTypes;

		public TimeSpan IssueReportTypeRefreshInterval { get; } = new TimeSpan(1, 0, 0, 0);
        public IssueReportManager(IAntennoRepository antennoRepository)
        {
            _antennoRepository = antennoRepository;

            // The service, device manager and logger are resolved here, so they must be registered
            // with BootStrapper before this manager is constructed.
            _issueReportService = BootStrapper.Resolve<IIssueReportService>();
            _deviceManager = BootStrapper.Resolve<IDeviceManager>();
            _loggingManager = BootStrapper.Resolve<ILoggingManager>();
        }

        /// <summary>
        /// True when the device is marked expired or the last retrieval fell on an earlier local
        /// calendar date. For example, a retrieval at 23:50 followed by a check at 00:10 the next
        /// day triggers a refresh after 20 minutes, while a retrieval at 00:10 checked at 23:50 the
        /// same day does not.
        /// </summary>
        public bool ShouldRefreshReportTypes
        {
            get
            {
                var device = _deviceManager.CurrentDevice;
				if (device.reportTypesExpired)
                {
                    return true;
                }
                return device.reportTypesLastRetrieved.Date != DateTime.Now.Date;
            }
        }

        /// <summary>
        /// Only sets the flag and persists the device; the in-memory cache is left as it is, and
        /// the next RefreshReportTypesIfNecessary call re-fetches because ShouldRefreshReportTypes
        /// then returns true.
        /// </summary>
        public async Task ExpireIssueReportTypes()
        {
           var device = _deviceManager.CurrentDevice;
            device.reportTypesExpired = true;
            await _deviceManager.UpdateDeviceAsync(device);
        }

        public async Task<IList<IIssueReportType>> GetListOfSavedReportTypesAsync()
        {
            return await _antennoRepository.GetAllReportTypes();
        }
        
        public async Task<List<IIssueReportType>> RefreshReportTypesIfNecessary()
        {
            try
            {
                // Because this return is inside the try, the finally block still runs, so the
                // cache may be loaded from the repository; the caller still receives the new empty
                // list.
                if (_deviceManager.CurrentDevice.DeviceId == 0)
                {
                    //New install, no device information yet. Therefore just return empty list. 
                    return new List<IIssueReportType>();
                }

                if (ShouldRefreshReportTypes)
                {
                    _issueReportTypes = await GetAndSaveIssueReportTypes();
                    // The device's timestamp and flag are updated only after the fetch and local
                    // save succeed, so a failed fetch leaves the device due for refresh and the
                    // next call retries.
                    var device = _deviceManager.CurrentDevice;
                    device.reportTypesLastRetrieved = DateTime.Now;
                    device.reportTypesExpired = false;
                    await _deviceManager.UpdateDeviceAsync(device);
                }
                else
                {
                    //We have decided we don't need to refresh the data - fetch the existing report types from the database.
                    if (_issueReportTypes == null)
                    {
                        // The repository is read only when nothing is cached yet; later calls
                        // return the cached list until a refresh is due.
                        _issueReportTypes = await _antennoRepository.GetIssueReportTypesAsync();
                    }
                }
            }
            catch (ApiConnectionException e)
            {
                // Connection failures are logged at Info level only; the finally block then falls
                // back to the stored types.
                _loggingManager.Log("IssueReportManager", "ApiException in RefreshReportTypesIfNecessary: " + e.Message, LogLevel.Info, TrackEventType.WebServiceCall);
            }
            catch (AggregateException ae)
            {
                // An AggregateException wrapping exactly one ApiConnectionException is treated
                // like a plain connection failure; any other mix logs each inner exception at
                // Error level.
                if (ae.InnerExceptions.Count == 1 && ae.InnerExceptions[0] is ApiConnectionException)
                {
                    _loggingManager.Log("IssueReportManager", "AggregateException in RefreshReportTypesIfNecessary: " + ae.InnerExceptions[0].Message, LogLevel.Info, TrackEventType.WebServiceCall, null);
                }
                else
                {
                    foreach (var ex in ae.InnerExceptions)
                    {
                        _loggingManager.Log("IssueReportManager", "Unexpected Exception in RefreshReportTypesIfNecessary: " + ex.Message, LogLevel.Error, TrackEventType.WebServiceCall, null);
                    }
                }
            }
            catch (Exception e)
            {
                _loggingManager.LogExceptionWithToast("Unexpected problem retrieving Issue Report Types. Please try again later.", "IssueReportManager", e, "Unexpected Exception retrieving ReportTypes", TrackEventType.WebServiceCall);
            }
            finally
            {
                // Whatever path was taken, a still-empty cache is filled from the repository, and
                // then with an empty list if the repository also returns null, so the field is not
                // null afterwards unless the repository call throws.
                if (_issueReportTypes == null)
                {
                    _issueReportTypes = await _antennoRepository.GetIssueReportTypesAsync();
                    if (_issueReportTypes == null)
                    {
                        _issueReportTypes = new List<IIssueReportType>();
                    }
                }
            }
            return _issueReportTypes;
        }

        /// <summary>Gets and save issue report types.</summary>
        /// <returns>The and save issue report types.</returns>
        public async Task<List<IIssueReportType>> GetAndSaveIssueReportTypes()
        {
            //GetIssueReportTypes - gets all. 
            var response = await _issueReportService.GetIssueReportTypes();

            // The stored types are replaced with exactly what the service returned before the
            // caller records the refresh time.
            await _antennoRepository.ReplaceIssueReportTypesAsync(response);
            return response;
        }

        /// <summary> Naive implementation for getting bounds. Restricts the suggestion LatLngBounds to just be the area around the device's location.</summary>
        /// <param name="lat">Lat.</param>
        /// <param name="lng">Lng.</param>
        public LatLngBounds GetAutoCompleteLatLngBounds(double? lat, double? lng)
        {
            //no lat/long provided. Therefore just return a LatLngBounds set in a NZ-specific way
            if (lat == null || lng == null)
            {
                return StandardLatLngBounds.NZLatLngBounds;
            }
            // Builds a box centred on the given point. With lat -41 and lng 174, the south-west
            // corner is (-41 minus the latitude deviation, 174 minus the longitude deviation), and
            // the north-east corner adds the same deviations.
            return new LatLngBounds(new GeoCoordinate(lat.Value - StandardLatLngBounds.LatDeviationForBounds, lng.Value - StandardLatLngBounds.LngDeviationForBounds), new GeoCoordinate(
                                        lat.Value + StandardLatLngBounds.LatDeviationForBounds, lng.Value + StandardLatLngBounds.LngDeviationForBounds));
        }

        public async Task<int> InsertOrUpdateIssueReport(IIssueReport issueReport)
        {
            return await _antennoRepository.InsertOrUpdateReport(issueReport);
        }

        public async Task<int> InsertOrUpdateIssueReportResponse(IIssueReportResponse issueReportResponse)
        {
            var result = await _antennoRepository.InsertOrUpdateIssueReportResponse(issueReportResponse);
            return result;
        }


        public async Task InsertAndRecordIssueReportResponse(IIssueReportResponse issueReportResponse)
        {
            // A null response is ignored. Otherwise the response is stored locally first, then its
            // single id is acknowledged to the server.
            if (issueReportResponse != null) {
                await _antennoRepository.InsertOrUpdateIssueReportResponse(issueReportResponse);
                //Tell server that this is 'received' as well as viewed. 
                await _issueReportService.ReceivedIssueReportResponses(new List<long> { issueReportResponse.IssueReportResponseId });
            }
        }

        public async Task<long> GetAndSaveIssueReportResponses()
        {
            // The count starts as the number fetched, so an empty fetch returns 0 without any
            // further calls.
            var irrList = await _issueReportService.GetUnreceivedResponses();
            long currentUnreceivedResponseCount = irrList.Count;
            if (irrList.Count > 0)
            {
                foreach (var irr in irrList)
                {
                    // A response not stored locally is saved. One already stored and marked read
                    // is reported as viewed, and one stored but unread gets no extra call.
                    var localIssueReportResponse = await _antennoRepository.GetIssueReportResponse(irr.IssueReportResponseId);
                    //If we already had it, and we "read it in app" (i.e. we opened it from a notification) then tell the server we have read it. 
                    if (localIssueReportResponse == null)
                    {
                        await InsertOrUpdateIssueReportResponse(irr);
                    } 
                    else if (localIssueReportResponse.HasResponseRead)
                    {
                        await _issueReportService.ViewedIssueReportResponses(new List<long> { irr.IssueReportResponseId });
                    }
                }

                var responseIds = irrList.Select(x => x.IssueReportResponseId).ToList();
                // Every fetched id is acknowledged as received in one call, and the service's
                // returned count replaces the local count. For example, 3 fetched responses start
                // the count at 3, and the final value is whatever the service reports.
                currentUnreceivedResponseCount = await _issueReportService.ReceivedIssueReportResponses(responseIds);
            }
            return currentUnreceivedResponseCount;
        }

        /// <summary>
        /// Upload failures are logged and passed on, so the report is not completed without its
        /// photo.
        /// </summary>
        public async Task UploadFile(long issueReportId, IPhoto photo, Stream fileStream)
        {
            try
            {
                await _issueReportService.UploadFile(issueReportId, photo, fileStream);
            }
            catch (Exception e)
            {
                // The original exception is rethrown after logging, keeping its stack trace for
                // the caller.
                _loggingManager.Log("IssueReportManager", e, "Problem uploading photo " + photo.Url, TrackEventType.IssueReportUpload);
                throw;
            }
        }
       
        public async Task<IIssueReport> SubmitIssueReport(IIssueReport issueReport)
        {
            return await _issueReportService.SubmitIssueReport(issueReport);
        }

        public async Task<List<IProvider>> FetchProviderInformation(IIssueReportLocation issueReportLocation)
        {
            return await _issueReportService.FetchProviderInformation(issueReportLocation);
        }

        /// <summary>
        /// Passes the server-side report id and returns the service's string result unchanged.
        /// </summary>
        public async Task<string> CompleteIssueReportSubmission(long serverId) {
            return await _issueReportService.CompleteIssueReport(serverId);
        }
    }
}
