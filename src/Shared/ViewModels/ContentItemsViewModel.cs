/*
 * A view model that holds an in-memory list of content item summaries, built from the repository
 * and sorted newest notification first, and runs user actions against that list. LoadViewModelData
 * must run before the other list-based methods, because AllContentItems stays null until then. The
 * delete and exclude actions report to a tracking service, change the repository and remove
 * matching summaries from the shared list. Thanking updates the local record first and then the
 * server, and may undo the local change when the server disagrees or an exception occurs. Results
 * go back through caller-supplied callbacks and the two events rather than through return values.
 */
using Autofac;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Selvavan.Antenno.Mobile.Shared.ViewModels
{
    public class ContentItemsViewModel : BaseViewModel, IContentItemsViewModel
    {
        /// <summary>
        /// Raised with null event args after LoadViewModelData replaces the list, so subscribers
        /// should read AllContentItems again.
        /// </summary>
        public event EventHandler OnViewModelDataChanged;
        /// <summary>
        /// Raised with null args at the end of a normal delete, and from the catch blocks of the
        /// thank and exclude methods.
        /// </summary>
        public event EventHandler OnViewModelErrorsChanged;
        public ContentItemsViewModel(IDeviceManager deviceManager, IAntennoRepository antennoRepository, ILoggingManager loggingManager) : base(deviceManager, antennoRepository, loggingManager)
        {

        }

        /// <summary>
        /// Replaced as a whole on each load, then shrunk in place by the delete and exclude
        /// methods.
        /// </summary>
        public IList<IContentItemSummaryViewModel> AllContentItems { get; private set; }

        /// <summary>
        /// When summaries are loaded this returns true without querying the repository, and only an
        /// empty list leads to a lookup of places. Because AllContentItems is null before the first
        /// load, reading Count at that point throws.
        /// </summary>
        public async Task<bool> CheckIfAnyPlaceExist()
        {
            if (AllContentItems.Count == 0)
            {
                var places = await AntennoRepository.GetAllPlaces();
                return places.Count > 0;
            }
            return true;
        }

        public async Task LoadViewModelData()
        {
            var contentItems = await AntennoRepository.GetAllContentItems();

            var contentItemVms = new List<IContentItemSummaryViewModel>();
            foreach (var contentItem in contentItems)
            {

                // The container builds each summary and passes the item as the constructor
                // argument named "contentItem", so that name must match the parameter of the
                // resolved implementation.
                var contentItemVm = BootStrapper.Resolve<IContentItemSummaryViewModel>(new NamedParameter("contentItem", contentItem));
                contentItemVms.Add(contentItemVm);
            }
            // Puts the most recent NotifiedDateTime first, so an item notified at 10:00 comes
            // before one notified at 09:00. The result is a List, which the later Remove calls
            // depend on.
            AllContentItems = contentItemVms.OrderByDescending(x => x.ContentItem.NotifiedDateTime).ToList();
            ThrowViewModelDataChangedEvent();
        }

      
        /// <summary>
        /// Callers cannot await this async void method, and exceptions do not reach them. The only
        /// results are the callbacks and the errors event. The server is told about the delete
        /// before the item is removed from the list and the repository.
        /// </summary>
        public async void DeleteContentItem(long contentItemId, Action<string> onSuccessAction, Action<string> onFailAction)
        {
            try
            {
                // Single throws if the id is missing or appears more than once, which sends
                // control to the catch block and the fail callback.
                var summaryVm = AllContentItems.Single(x => x.SummaryItemId == contentItemId);
                var summaryContentItem = summaryVm.ContentItem;
                var trackingService = BootStrapper.Resolve<ITrackingService>();
                await trackingService.SendTrackableActionToServer(TrackableObjectType.ContentItem,
                    summaryContentItem.ContentItemId, "DELETE");

                AllContentItems.Remove(summaryVm);
                await AntennoRepository.DeleteContentItem(summaryContentItem);
                if (onSuccessAction != null)
                {
                    onSuccessAction("Post deleted");
                }
                else if (onFailAction != null)
                {
                    onFailAction("Could not delete the item");
                }
                if (OnViewModelErrorsChanged != null)
                {
                    OnViewModelErrorsChanged(this, null);
                }
            }
            catch (Exception ex)
            {
                var logMan = BootStrapper.Resolve<ILoggingManager>();
                // Failures are logged at Warn level, and the errors event is not raised on this
                // path.
                logMan.Log("ContentItemsesDetailViewModel", "Exception in DeleteContentItem: " + ex.Message,
                    LogLevel.Warn, TrackEventType.LogMessage);
                if (onFailAction != null)
                {
                    onFailAction("Could not delete the item");
                }
            }
        }

        public async Task ThankContentItem(long contentItemId, bool isThanked, Action<string> onLocalSuccessAction, Action<string> onRemoteSuccessAction, Action<string> onFailAction)
        {
            try
            {
                // Reads the stored item so its current thank state can be compared with the
                // requested one.
                var currentContentItem = AntennoRepository.GetContentItemById(contentItemId).Result;

                // If the requested state already matches, only local success is reported and
                // neither the repository nor the server is contacted.
                if (isThanked == currentContentItem.IsThanked) // no change
                {
                    if (onLocalSuccessAction != null)
                        onLocalSuccessAction("Done");
                    return;
                }
              
                // The local state changes and local success is reported before the server call, so
                // onRemoteSuccessAction comes later and only after the server confirms.
                await AntennoRepository.ThankAContentItem(contentItemId, isThanked);
                if (onLocalSuccessAction != null)
                {
                    onLocalSuccessAction("Done");
                }

                var thankResult =
                    await BootStrapper.Resolve<IContentItemService>()
                        .ThankAContentItem(DeviceManager.CurrentConfigProfile.ConfigProfileId, contentItemId,
                            DeviceManager.CurrentDevice.DeviceId, isThanked);
                // Success requires the returned pair to echo both the id and the requested state;
                // for example (42, true) after thanking item 42. In any other case the local state
                // is set back to its opposite, but only when onFailAction is provided.
                if (thankResult.Key == contentItemId && thankResult.Value == isThanked)
                {
                    var msg = isThanked ? "Thanked" : "'Thanks' removed";
                    onRemoteSuccessAction?.Invoke(msg);
                }
                else if (onFailAction != null)
                {
                    await AntennoRepository.ThankAContentItem(contentItemId, !isThanked);
                    onFailAction("Error");
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from the local write, the service lookup or the server
                // call, writes the opposite state back to the repository before logging and
                // reporting.
                await AntennoRepository.ThankAContentItem(contentItemId, !isThanked);
                var logMan = BootStrapper.Resolve<ILoggingManager>();
                logMan.Log("ContentItemsViewModel", "Exception in ThankContentItem: " + ex.Message,
                    LogLevel.Warn, TrackEventType.LogMessage);
                if (onFailAction != null)
                {
                    var message = isThanked ? "Unable to send a thank" : "Unable to cancel a thank";
                    onFailAction(message);
                }
                if (OnViewModelErrorsChanged != null)
                {
                    OnViewModelErrorsChanged(this, null);
                }
            }
        }

        public void LogContentItemShareToServer(long contentItemId)
        {
            try
            {
                // Only exceptions thrown during the resolve or the call itself are caught here,
                // and they are logged at Error level with nothing reported back to the caller.
                BootStrapper.Resolve<IContentItemService>().LogContentItemShareNoWait(DeviceManager.CurrentConfigProfile.ConfigProfileId, contentItemId);
            }
            catch (Exception ex)
            {
                var logMan = BootStrapper.Resolve<ILoggingManager>();
                logMan.Log("ContentItemsesDetailViewModel", "Exception in LogContentItemShareToServer: " + ex.Message,
                    LogLevel.Error, TrackEventType.LogMessage);
            }
        }

        /// <summary>
        /// Excludes this item's topic for every place attached to the item, then removes whatever
        /// items the repository deletes as a result.
        /// </summary>
        public async Task AddExcludePlaceTopic(long contentItemId, Action<string> onSuccessAction, Action<string> onFailAction, Action<long> perItemAction)
        {
            try
            {
                var summaryVm = AllContentItems.Single(x => x.SummaryItemId == contentItemId);
                var contentItem = summaryVm.ContentItem;
                // Creates one exclusion per place. For example, places 3 and 7 with topic 5 give
                // (3, 5, itemId) and (7, 5, itemId).
                var excPtList = contentItem.Places
                    .Select(place => new ExcludePlaceTopic(place.PlaceId, contentItem.TopicId, contentItem.ContentItemId))
                    .ToList<IExcludePlaceTopic>();
                await BootStrapper.Resolve<IProfileService>().AddExcludedPlaceTopic(excPtList);

                var changedPlaceIds = contentItem.Places.Select(x => x.PlaceId).ToList();
                // The returned ids can include items other than the selected one that share the
                // topic and places. They are matched against SummaryItemId.
                var deletedContentItemIds = await AntennoRepository.DeleteContentItemForPlaceTopic(contentItem.TopicId, changedPlaceIds);
                // ToList takes a snapshot of the matches, so removing from AllContentItems inside
                // the loop does not change the sequence being iterated.
                var removingVmList = AllContentItems.Where(x => deletedContentItemIds.Contains(x.SummaryItemId)).ToList();
                foreach (var ci in removingVmList)
                {
                    AllContentItems.Remove(ci);
                    await BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServer(TrackableObjectType.ContentItem,
                        ci.SummaryItemId, "REFINE_PLACE_DELETE");
                    // The callback gets ContentItemId once for each summary that was removed.
                    perItemAction?.Invoke(ci.ContentItem.ContentItemId);
                }
                if (onSuccessAction != null)
                {
                    onSuccessAction("Done");
                }
                
            }
            catch (Exception)
            {
                // The exception is not logged here; failure is reported only through the callback
                // and the errors event.
                if (onFailAction != null)
                {
                    onFailAction("Unsuccessful");
                }

                if (OnViewModelErrorsChanged != null)
                {
                    OnViewModelErrorsChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Same flow as AddExcludePlaceTopic, but the exclusion applies to the whole current config
        /// profile, so the repository deletes items of that topic without filtering by place.
        /// </summary>
        public async Task AddExcludeProfileTopic(long contentItemId, Action<string> onSuccessAction, Action<string> onFailAction, Action<long> perItemAction)
        {
            try
            {
                var summaryVm = AllContentItems.Single(x => x.SummaryItemId == contentItemId);
                var contentItem = summaryVm.ContentItem;

                await BootStrapper.Resolve<IProfileService>()
                        .AddExcludedProfileTopic(new ExcludeProfileTopic(DeviceManager.CurrentConfigProfile.ConfigProfileId,
                            contentItem.TopicId, contentItem.ContentItemId));

                var deletedContentItemIds = await AntennoRepository.DeleteContentItemForTopic(contentItem.TopicId);
                var removingVmList = AllContentItems.Where(x => deletedContentItemIds.Contains(x.SummaryItemId)).ToList();
                foreach (var ci in removingVmList)
                {
                    AllContentItems.Remove(ci);
                    await BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServer(TrackableObjectType.ContentItem,
                        ci.SummaryItemId, "REFINE_PROFILE_DELETE");
                    perItemAction?.Invoke(ci.ContentItem.ContentItemId);
                }
                if (onSuccessAction != null)
                {
                    onSuccessAction("Done");
                }

            }
            catch (Exception)
            {
                if (onFailAction != null)
                {
                    onFailAction("Unsuccessful");
                }

                if (OnViewModelErrorsChanged != null)
                {
                    OnViewModelErrorsChanged(this, null);
                }
            }
        }

        

        /// <summary>
        /// Raises OnViewModelDataChanged only if there is at least one subscriber.
        /// </summary>
        private void ThrowViewModelDataChangedEvent()
        {
            if (OnViewModelDataChanged != null)
            {
                OnViewModelDataChanged(this, null);
            }

        }

    }
}
