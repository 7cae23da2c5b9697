using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using comhub.Shared.Domain.Exceptions;
using comhub.Shared.Domain.Utilities;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Types;

namespace Selvavan.Antenno.Mobile.Shared.Managers
{
    /// <summary>
    /// Fetches posts for a profile, saves them locally and reports to the server any places the
    /// device does not know.
    /// </summary>
    public class ContentItemManager : IContentItemManager
    {
        private readonly IAntennoRepository _antennoRepository;
        private readonly IContentItemService _contentItemService;
        private readonly ITrackingService _trackingService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentItemManager" /> class.
        /// </summary>
        /// <param name="antennoRepository">Antenno repository.</param>
        public ContentItemManager(IAntennoRepository antennoRepository)
        {
            _antennoRepository = antennoRepository;
            _contentItemService = BootStrapper.Resolve<IContentItemService>();
            _trackingService = BootStrapper.Resolve<ITrackingService>();
        }

        /// <summary>
        /// Gets the content items.
        /// </summary>
        /// <returns>The content items.</returns>
        /// <param name="ids">Ids.</param>
        public async Task<List<IContentItem>> GetContentItems(string ids)
        {
            return await _contentItemService.GetContentItems(ids);
        }

        /// <summary>
        /// Static, so saves are serialised across all instances; holds one post at a time so the
        /// lock is released between posts.
        /// </summary>
        private static SemaphoreSlim _savePostsSemaphore = new SemaphoreSlim(1,1);

        /// <summary>
        /// Gets the and save undelivered content items by profile identifier.
        /// </summary>
        /// <returns>The and save undelivered content items by profile identifier.</returns>
        /// <param name="profileId">Profile identifier.</param>
        public async Task<List<IContentItem>> GetAndSaveUndeliveredContentItemsByProfileId(long profileId)
        {
            var contentItems = await _contentItemService.GetUndeliveredContentItemsByProfileId(profileId);

            var placesMissing = new Dictionary<long, long>(); //<placeId, number of times its missing>

            IList<IPlace> places = await _antennoRepository.GetAllPlaces();
            long placesMissingOccurrences = 0;
            // Resolved here rather than in the constructor, so the device at call time is used.
            long deviceId = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.DeviceId;

			foreach (var contentItem in contentItems)
            {
                await _savePostsSemaphore.WaitAsync();

                try
                {
                    // Posts without a publish date are stamped with the time they were received.
                    contentItem.NotifiedDateTime = contentItem.PublishFrom ?? DateTime.Now;

                    //Remove places we don't know about
                    var missedPlaces = contentItem.ContentItemPlaces.Where(cip => !places.Any(pl => pl.PlaceId == cip.PlaceId)).ToList();
                    if (missedPlaces != null && missedPlaces.Count > 0)
                    {
                        //we need to save content item, but not include missing places
                        //remove missed places
                        contentItem.ContentItemPlaces = contentItem.ContentItemPlaces.Except(missedPlaces).ToList();

                        foreach (ContentItemPlace ci in missedPlaces)
                        {
                            // TryGetValue sets the count to 0 when the place is new, so the first
                            // miss records 1.
                            placesMissing.TryGetValue(ci.PlaceId, out placesMissingOccurrences);
                            placesMissing[ci.PlaceId] = placesMissingOccurrences + 1;
                        }
                    }
                    // Also fires when the post arrived with no places at all, not only when every
                    // place was stripped.
                    if (contentItem.ContentItemPlaces.Count == 0)
                    {
                        //track to make sure that one store isn't missing all the places for all the posts 
                        await _trackingService.SendTrackableActionToServer(TrackableObjectType.Device, deviceId, "ALL_PLACES_MISSING", TrackableObjectType.ContentItem, contentItem.ContentItemId);
                    }

                    await InsertOrUpdateContentItem(contentItem);
                }
                finally
                {
                    _savePostsSemaphore.Release();
                }
            }
            if (placesMissing.Keys.Count > 0)
            {
                // One tracking call per distinct missing place, sent after all posts are saved,
                // not per occurrence.
                foreach (long placeId in placesMissing.Keys)
                {
                    //we need to track how many places are missing.
                    await _trackingService.SendTrackableActionToServer(TrackableObjectType.Device, deviceId, "MISSING_PLACE", TrackableObjectType.Place, placeId);
                }
            }
            return contentItems;

        }

        /// <summary>
        /// Inserts the or update content item.
        /// </summary>
        /// <returns>The or update content item.</returns>
        /// <param name="contentItem">Content item.</param>
        public async Task<int> InsertOrUpdateContentItem(IContentItem contentItem)
        {
           return await _antennoRepository.InsertOrUpdateContentItem(contentItem);
        }

        /// <summary>
        /// Tracks the view action.
        /// </summary>
        /// <param name="contentItemId">Content item identifier.</param>
        public void TrackViewAction(long contentItemId)
        {
            // fire and forget.
            ThreadPool.QueueUserWorkItem(async o => 
			{
                try
                {
					await BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServer(TrackableObjectType.ContentItem, contentItemId, "VIEW");
				}
                catch (ApiConnectionException)
                {
                    //Logging the data fails
                }
				catch (Exception e)
				{
					//catch any error and log in LogCat rather than dying. 
					//Catch any errors from basic logging - just occurs on Simulator (as it doesn't get an Individual device ID from ADB at start-up)
					BootStrapper.Resolve<ILoggingManager>().Log("ContentItemManager", "Exception in TrackViewAction: " + e.Message, LogLevel.Warn, TrackEventType.LogMessage);
				}
			});
        }

        /// <summary>
        /// Returns immediately; the tracking call and the list-view flag update happen later on the
        /// thread pool.
        /// </summary>
        public async void TrackListViewAction(List<long> contentItemIds)
        {
            // fire and forget.
            ThreadPool.QueueUserWorkItem(async o =>
            {
                try
                {
                    //we need to check if number of posts is zero - it errors at the moment.
                    if (contentItemIds.Count > 0) 
                    {
                        await BootStrapper.Resolve<ITrackingService>().SendTrackableActionForAListToServer(TrackableObjectType.ContentItem, contentItemIds, "List_View");
                        // The flag is only set after the server call succeeds; a connection
                        // failure leaves posts unflagged.
                        await _antennoRepository.UpdateContentItemHasShownOnListViewFlag(contentItemIds);
                    }
                }
                catch (ApiConnectionException)
                {
                    //Logging the data fails
                }
                catch (Exception e)
                {
                    //catch any error and log in LogCat rather than dying. 
                    //Catch any errors from basic logging - just occurs on Simulator (as it doesn't get an Individual device ID from ADB at start-up)
                    BootStrapper.Resolve<ILoggingManager>().Log("ContentItemManager", "Exception in TrackListViewAction: " + e.Message, LogLevel.Warn, TrackEventType.LogMessage);
                }
            });
        }
    }
}
