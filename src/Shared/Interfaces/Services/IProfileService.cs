/*
 * Declares the server calls that change a profile's places and topic exclusions. AddPlace returns
 * an IPlace, and place topics are excluded in batches while a profile topic is excluded one at a
 * time.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Services;

public interface IProfileService
{
    Task<IPlace> AddPlace(IPlace place);
    Task RenamePlace(RenamePlace place);
    Task DeletePlace(long placeId);
    Task AddExcludedPlaceTopic(List<IExcludePlaceTopic> excludePlaceTopics);
    Task AddExcludedProfileTopic(IExcludeProfileTopic excludeProfileTopic);
}
