/*
 * Fetches content items, and records thanks and shares, through REST paths built on the inherited
 * config profile's API base URI. The fetch methods deserialize into the concrete ContentItem list,
 * then cast each element so callers see only IContentItem. The thank call parses its PUT response
 * as a key/value pair. The share logger fires its PUT on a background task and returns at once, so
 * failures there never reach the caller.
 */
using Selvavan.Antenno.Mobile.Shared.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using comhub.Shared.Domain.Exceptions;
using comhub.Shared.Domain.Utilities;
using Selvavan.Antenno.Mobile.Shared.Interfaces;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Constants;

namespace Selvavan.Antenno.Mobile.Shared.Services
{
    public class ContentItemService : BaseService, Interfaces.Services.IContentItemService
    {
        public ContentItemService(IHttpService httpService) : base(httpService)
        {
        }

        #region Get content items
        public async Task<List<Interfaces.Domain.Models.IContentItem>> GetContentItems(string ids)
        {
            // ids is appended unchanged as the final path segment; an empty string leaves a
            // trailing slash.
            string uri = currentConfigProfile.ApiBaseUri + "/" + "contentItems" + "/" + ids;
            var contentItems = await GetRequest<List<Domain.Models.ContentItem>>(uri);
            // Select throws if the deserialized list is null.
            return contentItems.Select(x => (Interfaces.Domain.Models.IContentItem)x).ToList();
        }

        public async Task<List<Interfaces.Domain.Models.IContentItem>> GetUndeliveredContentItemsByProfileId(long profileId)
        {
            string uri = currentConfigProfile.ApiBaseUri + "/" + "profile" + "/" + profileId + "/" + "contentitems" + "/" + "undelivered";
            
            var platformDeviceRegistrationManager = BootStrapper.Resolve<IPlatformDeviceRegistrationManager>();
            var appVersion = platformDeviceRegistrationManager.ApplicationVersion;

            var headers = new Dictionary<string, string>();
            // Add cannot hit a duplicate key here because the dictionary is new.
            headers.Add("appVersion", appVersion);
           
            var contentItems = await GetRequest<List<Domain.Models.ContentItem>>(uri, null, headers, false);
            return contentItems.Select(x => (Interfaces.Domain.Models.IContentItem)x).ToList();
        }
        #endregion

        #region Log thanks
        public async Task<KeyValuePair<long, bool>> ThankAContentItem(long profileId, long contentItemId, long deviceId, bool isThanked)
        {
            string uri = currentConfigProfile.ApiBaseUri + "/" + "profile" + "/" + profileId + "/" + "contentitems" + "/" +  contentItemId;
            // isThanked picks the final segment. For item 42, true gives .../contentitems/42/thank
            // and false gives .../contentitems/42/unthank.
            if (isThanked)
            {
                uri = uri + "/" + "thank";
            } else
            {
                uri = uri + "/" + "unthank";
            }
          
            
            var result = await PutRequest(uri);

            // The response body is parsed as a long/bool pair with the shared JSON settings, and
            // that pair is returned as the server sent it.
            var dataRs = Newtonsoft.Json.JsonConvert.DeserializeObject<KeyValuePair<long, bool>>(result, Configuration.JsonSettings);

            return dataRs;
        }
        #endregion

        #region Log shares
        public void LogContentItemShareNoWait(long profileId, long contentItemId)
        {
            // The task is neither awaited nor stored elsewhere, so the method may return before
            // the request starts. Every exception must therefore be caught inside the lambda.
            var task = Task.Run(async () =>
            {
                try
                {
                    BootStrapper.Resolve<ILoggingManager>().Log("ContentItemService", "LogContentItemShareNoWait - Calling Webservice ", LogLevel.Debug, TrackEventType.WebServiceCall);
                    // The URI is built inside the task, so currentConfigProfile is read when the
                    // task runs, not when the method was called.
                    string uri = currentConfigProfile.ApiBaseUri + "/" + "profile" + "/" + profileId + "/" + "contentitems" + "/" + contentItemId + "/" + "shared";
                    await PutRequest(uri);
                    BootStrapper.Resolve<ILoggingManager>().Log("ContentItemService", "LogContentItemShareNoWait - Calling Webservice ", LogLevel.Debug, TrackEventType.WebServiceCall);
                }
                catch (ApiConnectionException)
                {
                }
                catch (Exception x)
                {
                    // Any non-connection exception is logged as a warning with only its message,
                    // then swallowed.
                    BootStrapper.Resolve<ILoggingManager>().Log("ContentItemService", "Exception in LogContentItemShareNoWait: " + x.Message, LogLevel.Warn, TrackEventType.WebServiceCall);
                }
            });
        }
        #endregion
    }
}
