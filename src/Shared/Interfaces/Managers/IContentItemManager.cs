using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Types;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Managers
{
    /// <summary>
    /// This is the interface for our ContentItemManager which handles the retrieval and save operations for Undelivered ContentItems
    /// </summary>
    public interface IContentItemManager
    {
        /// <summary>
        /// The id list is passed as a single string; its format is set by the implementation.
        /// </summary>
        Task<List<IContentItem>> GetContentItems(string ids);

        /// <summary>
        /// This method gets the list of ContentItems undelivered list from the WebApi
        /// and then saves those ContentItems as well as the ContentItemPlace records for
        /// each one which is associated with a Place that the device has registered with the server
        /// when it was first setup up
        /// </summary>
        Task<List<IContentItem>> GetAndSaveUndeliveredContentItemsByProfileId(long profileId);

        /// <summary>
        /// this method is used to insert or update a ContentItems and its ContentItemPlaces
        /// 
        /// </summary>
        Task<int> InsertOrUpdateContentItem(IContentItem contentItem);

        /// <summary>
        /// Records a tracking action in the background; nothing is returned or awaited.
        /// </summary>
        void TrackViewAction(long contentItemId);

        void TrackListViewAction(List<long> contentItemIds);
    }
}
