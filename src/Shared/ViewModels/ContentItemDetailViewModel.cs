/*
 * Shows one stored content item and carries out the user's actions on it. LoadViewModelData fills
 * ContentItem from the local repository and must run before the other methods, which all read it.
 * Each action pairs a server call, made through services resolved from BootStrapper, with a change
 * to the local repository, and reports back through string callbacks. Failures are caught and
 * passed to onFailAction, and some methods also log them or raise OnViewModelErrorsChanged.
 * Thanking changes the local flag first and reverts it if the server result does not match or the
 * call throws.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;

namespace Selvavan.Antenno.Mobile.Shared.ViewModels
{
    public class ContentItemDetailViewModel : BaseViewModel, Shared.Interfaces.ViewModels.IContentItemDetailViewModel
    {
        public ContentItemDetailViewModel(
            IDeviceManager deviceManager, IAntennoRepository antennoRepository, ILoggingManager loggingManager)
            : base(deviceManager, antennoRepository, loggingManager)
        { 
        }

        /// <summary>
        /// Null until LoadViewModelData completes, and replaced on each later load.
        /// </summary>
        public IContentItem ContentItem { get; private set; }

        public event EventHandler OnViewModelDataChanged;
        public event EventHandler OnViewModelErrorsChanged;

        public async Task LoadViewModelData(long contentItemId)
        {
            ContentItem = await AntennoRepository.GetContentItemById(contentItemId);
            OnViewModelDataChanged?.Invoke(this, null);
        }

        public async Task DeleteContentItem(Action<string> onSuccessAction, Action<string> onFailAction)
        {
            try
            {
                // The DELETE action is tracked on the server before the local delete, so if
                // tracking throws, the item stays stored and the catch reports failure.
                await BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServer(
                    TrackableObjectType.ContentItem, ContentItem.ContentItemId, "DELETE");

                await AntennoRepository.DeleteContentItem(ContentItem);

                if (onSuccessAction != null)
                    onSuccessAction.Invoke("Post deleted");
                else
                    onFailAction?.Invoke("Could not delete the item");

                OnViewModelErrorsChanged?.Invoke(this, null);
            }
            catch (Exception e)
            {
                // Logs only the exception message, through a freshly resolved logger rather than
                // the inherited LoggingManager.
                BootStrapper.Resolve<ILoggingManager>().Log(
                    nameof(ContentItemDetailViewModel), "Exception in DeleteContentItem: " + e.Message, LogLevel.Warn);
                onFailAction?.Invoke("Could not delete the item");
            }
        }

        public async Task ThankContentItem(bool isThanked, 
            Action<string> onLocalSuccessAction, Action<string> onRemoteSuccessAction, Action<string> onFailAction)
        {
            try
            {
                var contentItemId = ContentItem.ContentItemId;
                // Re-reads the stored item, so the comparison uses the repository's current flag
                // rather than the ContentItem loaded earlier.
                var localContentItem = AntennoRepository.GetContentItemById(contentItemId).Result;

                // The requested state already matches, so there is no local write or server call
                // and only the local callback fires.
                if (isThanked == localContentItem.IsThanked)
                {
                    onLocalSuccessAction?.Invoke("Done");
                }
                else
                {
                    // The local flag changes and onLocalSuccessAction fires before the server is
                    // asked, so the view can update at once.
                    await AntennoRepository.ThankAContentItem(contentItemId, isThanked);
                    onLocalSuccessAction?.Invoke("Done");

                    var thankedItem = await BootStrapper.Resolve<IContentItemService>()
                        .ThankAContentItem(DeviceManager.CurrentConfigProfile.ConfigProfileId, 
                            contentItemId, DeviceManager.CurrentDevice.DeviceId, isThanked);

                    // Success needs both the returned id and the returned state to match the
                    // request; thanking item 42 must come back as 42 with true.
                    if (thankedItem.Key == contentItemId
                                                      && thankedItem.Value == isThanked)
                    {
                        var thankActionMessage = isThanked ? "Thanked" : "'Thanks' removed";
                        onRemoteSuccessAction?.Invoke(thankActionMessage); // remote
                    }
                    else if (onFailAction != null)
                    {
                        // Reverts the local change to the opposite of the request before reporting
                        // the error.
                        await AntennoRepository.ThankAContentItem(ContentItem.ContentItemId, !isThanked);
                        onFailAction.Invoke("Error");
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the lookup, the local write or the server call reverts the
                // local flag to the opposite of the request before logging.
                await AntennoRepository.ThankAContentItem(ContentItem.ContentItemId, !isThanked);

                BootStrapper.Resolve<ILoggingManager>().Log(
                    nameof(ContentItemDetailViewModel),
                    "Exception in ThankContentItem: " + e.Message, LogLevel.Warn);

                if (onFailAction != null)
                {
                    // The message depends on direction: adding a thank or removing one.
                    var errorResult = isThanked ? "Unable to send a thank" : "Unable to cancel a thank";
                    onFailAction.Invoke(errorResult);
                }

                OnViewModelErrorsChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Errors are logged at Error level and swallowed, so a failure here is not passed to the
        /// caller.
        /// </summary>
        public void LogContentItemShareToServer()
        {
            try
            {
                var contentItemId = ContentItem.ContentItemId;
                BootStrapper.Resolve<IContentItemService>()
                    .LogContentItemShareNoWait(
                        DeviceManager.CurrentConfigProfile.ConfigProfileId, contentItemId);
            }
            catch (Exception e)
            {
                BootStrapper.Resolve<ILoggingManager>().Log(nameof(ContentItemDetailViewModel),
                    "Exception in LogContentItemShareToServer: " + e.Message, LogLevel.Error);
            }
        }

        public async Task AddExcludePlaceTopic(Action<string> onSuccessAction, 
            Action<string> onFailAction, Action<long> perItemAction)
        {
            try 
            {
                // Builds one exclusion per place the item belongs to, each pairing that place with
                // the item's topic and id; an item in two places gives two exclusions.
                var excludePlaceTopicModels = 
                    ContentItem.Places.Select(place =>
                    {
                        return new ExcludePlaceTopic(place.PlaceId, ContentItem.TopicId, ContentItem.ContentItemId);
                    }).ToList<IExcludePlaceTopic>();

                // The server exclusion is saved before any local delete, so if this call throws,
                // local content stays untouched.
                await BootStrapper.Resolve<IProfileService>().AddExcludedPlaceTopic(excludePlaceTopicModels);

                var placeIdList = ContentItem.Places.Select(x => x.PlaceId).ToList();

                // Deletes every stored item with this topic in any of these places, not only the
                // current item, and returns the deleted ids.
                var deletedContentItemIds =
                    await AntennoRepository.DeleteContentItemForPlaceTopic(ContentItem.TopicId, placeIdList);

                // Each deleted id is tracked on the server and then passed to perItemAction, for
                // example so a list can drop that row.
                foreach (var deletedContentItemId in deletedContentItemIds)
                {
                    await BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServer(
                        TrackableObjectType.ContentItem, deletedContentItemId, "REFINE_PLACE_DELETE");
                    perItemAction?.Invoke(deletedContentItemId);
                }

                onSuccessAction?.Invoke("Done");
            }
            catch (Exception)
            {
                onFailAction?.Invoke("Unsuccessful");
                OnViewModelErrorsChanged?.Invoke(this, null);
            }
        }

        public async Task AddExcludeProfileTopic(Action<string> onSuccessAction, 
            Action<string> onFailAction, Action<long> perItemAction)
        {
            try
            {
                // Excludes the topic for the whole config profile, regardless of place, and also
                // passes the current item's id.
                await BootStrapper.Resolve<IProfileService>().AddExcludedProfileTopic(
                    new ExcludeProfileTopic(DeviceManager.CurrentConfigProfile.ConfigProfileId, 
                        ContentItem.TopicId, ContentItem.ContentItemId));

                // Removes every stored item with this topic across all places and returns their
                // ids for the loop below.
                var deletedContentItemIds = await AntennoRepository.DeleteContentItemForTopic(ContentItem.TopicId);

                foreach (var deletedContentItemId in deletedContentItemIds)
                {
                    await BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServer(
                        TrackableObjectType.ContentItem, deletedContentItemId, "REFINE_PROFILE_DELETE");
                    perItemAction?.Invoke(deletedContentItemId);
                }

                onSuccessAction?.Invoke("Done");
            }
            catch (Exception)
            {
                onFailAction?.Invoke("Unsuccessful");
                OnViewModelErrorsChanged?.Invoke(this, null);
            }
        }
    }
}
