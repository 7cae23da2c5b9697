/*
 * Declares server calls for content items. ThankAContentItem returns a long paired with a bool,
 * while LogContentItemShareNoWait returns void, so its caller sees no result or failure.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Services;

public interface IContentItemService
{
    Task<List<IContentItem>> GetContentItems(string ids);
    Task<List<IContentItem>> GetUndeliveredContentItemsByProfileId(long profileId);
    Task<KeyValuePair<long, bool>> ThankAContentItem(long profileId, long contentItemId, long deviceId, bool isThanked);
    void LogContentItemShareNoWait(long profileId, long contentItemId);
}
