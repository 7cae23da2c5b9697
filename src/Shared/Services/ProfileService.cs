/*
 * Manages a profile's places and topic exclusions through REST calls under the current config
 * profile's API base URI. The config profile id is used as the profile path segment. Adding a
 * place returns the server's Place, parsed from the POST response; the other calls ignore any
 * response. Every call except AddPlace passes explicit null, null, false trailing arguments to the
 * inherited request helpers.
 */
using Selvavan.Antenno.Mobile.Shared.Types;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using comhub.Shared.Domain.Exceptions;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Constants;

namespace Selvavan.Antenno.Mobile.Shared.Services
{
    public class ProfileService : BaseService, IProfileService
    {
        public ProfileService(IHttpService httpService) : base(httpService)
        {
        }

        #region Places

        public async Task<IPlace> AddPlace(IPlace place)
        {
            var configProfileId = currentConfigProfile.ConfigProfileId;
            string uri = currentConfigProfile.ApiBaseUri + "/" + "profile" + "/" + configProfileId + "/" + "places";
            var result = await PostRequest(uri, place);

            
            // Parses the POST response into a new Place with the shared JSON settings and returns
            // it as IPlace. The instance passed in is not updated.
            var dataRs = Newtonsoft.Json.JsonConvert.DeserializeObject<Place>(result, Configuration.JsonSettings);

            return dataRs;
        }
        public async Task RenamePlace(RenamePlace place)
        {
            var configProfileId = currentConfigProfile.ConfigProfileId;
            // PlaceId is taken from the rename model, and the whole model is also sent as the
            // body, e.g. .../places/7/rename.
            string uri = currentConfigProfile.ApiBaseUri + "/" + "profile" + "/" + configProfileId + "/" + "places" +  "/" + place.PlaceId + "/rename";
            await PutRequest(uri, place, null, null, false);
        }

        public async Task AddExcludedPlaceTopic(List<IExcludePlaceTopic> excludePlaceTopics)
        {
            var configProfileId = currentConfigProfile.ConfigProfileId;
            // The whole list is posted in a single request.
            string uri = currentConfigProfile.ApiBaseUri + "/" + "profile" + "/" + configProfileId + "/" + "excludedPlaceTopic";
            await PostRequest(uri, excludePlaceTopics, null, null, false);
        }

        public async Task AddExcludedProfileTopic(IExcludeProfileTopic excludeProfileTopic)
        {
            var configProfileId = currentConfigProfile.ConfigProfileId;
            string uri = currentConfigProfile.ApiBaseUri + "/" + "profile" + "/" + configProfileId + "/" + "excludedProfileTopic";
            await PostRequest(uri, excludeProfileTopic, null, null, false);
        }

        public async Task DeletePlace(long placeId)
        {
            var configProfileId = currentConfigProfile.ConfigProfileId;
            // The place id is the last path segment, e.g. .../profile/3/places/7.
            string uri = currentConfigProfile.ApiBaseUri + "/" + "profile" + "/" + configProfileId + "/" + "places" + "/" + placeId;

            await DeleteRequest(uri, null, null, null, false);
        }
        #endregion
    }
}
