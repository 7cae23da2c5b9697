/*
 * Reports activity to the server's tracking endpoints. Each send builds TrackableAction objects
 * carrying the current profile's DeviceId and PUTs them to a path under ApiBaseUri, with no
 * profile id in the path. Each NoWait method wraps the matching awaited send in Task.Run: it logs
 * the call at Debug, drops ApiConnectionException without a log and logs any other exception at
 * Warn, so callers neither wait nor see failures. InformAppStart is awaited but also ignores
 * connection failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Types;

namespace Selvavan.Antenno.Mobile.Shared.Services
{
    public class TrackingService : BaseService, ITrackingService
    {
        public TrackingService(IHttpService httpService) : base(httpService) { }
        

        /// <summary>
        /// Uses the deviceId passed in for the path rather than the profile's DeviceId. Only
        /// ApiConnectionException is swallowed, so an unreachable server is not an error here,
        /// while other failures such as an HTTP error status still reach the caller.
        /// </summary>
        public async Task InformAppStart(long deviceId)
        {
            try
            {
                var baseUri = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.ApiBaseUri;
                var uri = $"{baseUri}/tracking/{deviceId}/appstart";

                await PutRequest(uri);
            }
            catch (comhub.Shared.Domain.Exceptions.ApiConnectionException)
            {
                // Lose it - just proceed and we'll do it next time
            }
        }

        /// <summary>
        /// The task from Task.Run is not kept, so this returns at once and the caller cannot await
        /// it, and every exception is caught inside the lambda. ApiConnectionException is dropped
        /// silently because DoWebRequest has already logged the failure and set the device offline.
        /// </summary>
        public void SendTrackableActionToServerNoWait(TrackableObjectType objectType, long objectId, string activity, TrackableObjectType? objectType2 = null, long? objectId2 = null)
        {
            // fire and forget ahead
            Task.Run(async () =>
            {
                try
                {
                    BootStrapper.Resolve<ILoggingManager>().Log(nameof(TrackingService), $"SendTrackableActionToServerNoWait - Calling Webservice ", LogLevel.Debug, TrackEventType.WebServiceCall);
                    await SendTrackableActionToServer(objectType, objectId, activity, objectType2, objectId2);
                    BootStrapper.Resolve<ILoggingManager>().Log(nameof(TrackingService), $"SendTrackableActionToServerNoWait - Returned from Webservice ", LogLevel.Debug, TrackEventType.WebServiceCall);
                }
                catch (comhub.Shared.Domain.Exceptions.ApiConnectionException)
                {
                }
                catch (Exception x)
                {
                    BootStrapper.Resolve<ILoggingManager>().Log(nameof(TrackingService), $"Exception in SendTrackableActionToServerNoWait: " + x.Message, LogLevel.Warn,
                        TrackEventType.WebServiceCall);
                }
            });
        }


        /// <summary>
        /// ActivityDate is the UTC time of sending, not of the action itself; objectType2 and
        /// objectId2 stay null unless given.
        /// </summary>
        public async Task SendTrackableActionToServer(TrackableObjectType objectType, long objectId, string activity,TrackableObjectType? objectType2 = null, long? objectId2 = null)
        {
            var trackableAction = new TrackableAction
            {
                ObjectType = objectType,
                Activity = activity,
                ActivityDate = DateTime.UtcNow,
                DeviceId = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.DeviceId,
                ObjectId = objectId,
                ObjectType2 = objectType2,
                ObjectId2 = objectId2,
            };

            var baseUri = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.ApiBaseUri;
            var uri = $"{baseUri}/tracking";

            await PutRequest(uri, trackableAction);
        }


        /// <summary>
        /// One action per id, each with its own UtcNow and with DeviceId read again for each item.
        /// An empty list still sends a request with an empty array, and a null list throws before
        /// any request is made.
        /// </summary>
        public async Task SendTrackableActionForAListToServer(TrackableObjectType objectType, List<long> objectIds, string activity)
        {
            var trackableActions = new List<TrackableAction>();
            foreach (var objectId in objectIds)
            {
                trackableActions.Add(new TrackableAction
                {
                    ObjectType = objectType,
                    Activity = activity,
                    ActivityDate = DateTime.UtcNow,
                    DeviceId = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.DeviceId,
                    ObjectId = objectId,
                });
            }
            var baseUri = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.ApiBaseUri;
            var uri = $"{baseUri}/tracking/list";

            await PutRequest(uri, trackableActions);
        }

        /// <summary>
        /// objectIds is captured by reference and read only when the task runs, so changes the
        /// caller makes after this returns can reach the request.
        /// </summary>
        public void SendTrackableActionForAListToServerNoWait(TrackableObjectType objectType, List<long> objectIds, string activity)
        {
            // fire and forget ahead
            Task.Run(async () =>
            {
                try
                {
                    BootStrapper.Resolve<ILoggingManager>().Log(nameof(TrackingService), $"SendTrackableActionForAListToServerNoWait - Calling Webservice ", LogLevel.Debug, TrackEventType.WebServiceCall);
                    await SendTrackableActionForAListToServer(objectType, objectIds, activity);
                    BootStrapper.Resolve<ILoggingManager>().Log(nameof(TrackingService), $"SendTrackableActionForAListToServerNoWait - Returned from Webservice ", LogLevel.Debug, TrackEventType.WebServiceCall);
                }
                catch (comhub.Shared.Domain.Exceptions.ApiConnectionException)
                {
                }
                catch (Exception x)
                {
                    BootStrapper.Resolve<ILoggingManager>().Log(nameof(TrackingService), $"Exception in SendTrackableActionForAListToServerNoWait: " + x.Message, LogLevel.Warn,
                        TrackEventType.WebServiceCall);
                }
            });
        }

        /// <summary>
        /// Unlike the other sends, each action keeps the time recorded in its TrackableActivity,
        /// and the query adds OnlyIfNew=false. DeviceId is read once for the whole batch, null
        /// entries are skipped, and if none remain no request is made.
        /// </summary>
        public async Task SendTrackableActionsToServer(TrackableObjectType objectType, long objectId, IList<TrackableActivity> trackableActivities)
        {
            var trackableActions = new List<TrackableAction>();
            var deviceId = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.DeviceId;
            foreach (var trackableActivity in trackableActivities)
            {
                if (trackableActivity != null)
                {
                    trackableActions.Add(new TrackableAction
                    {
                        ObjectType = objectType,
                        ObjectId = objectId,
                        Activity = trackableActivity.Activity,
                        ActivityDate = trackableActivity.ActivityDateTime,
                        DeviceId = deviceId,
                        ObjectType2 = trackableActivity.ObjectType2,
                        ObjectId2 = trackableActivity.ObjectId2,
                    });
                }
            }

            if (!trackableActions.Any()) return;

            var baseUri = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.ApiBaseUri;
            var uri = $"{baseUri}/tracking/list?OnlyIfNew=false";

            await PutRequest(uri, trackableActions);
        }

        /// <summary>
        /// Same fire-and-forget handling as the other NoWait methods; trackableActivities is read
        /// only when the task runs.
        /// </summary>
        public void SendTrackableActionsToServerNoWait(TrackableObjectType objectType, long objectId, IList<TrackableActivity> trackableActivities)
        {
            // fire and forget ahead
            Task.Run(async () =>
            {
                try
                {
                    BootStrapper.Resolve<ILoggingManager>().Log(nameof(TrackingService), $"SendTrackableActionsToServerNoWait - Calling Webservice ", LogLevel.Debug, TrackEventType.WebServiceCall);
                    await SendTrackableActionsToServer(objectType, objectId, trackableActivities);
                    BootStrapper.Resolve<ILoggingManager>().Log(nameof(TrackingService), $"SendTrackableActionsToServerNoWait - Returned from Webservice ", LogLevel.Debug, TrackEventType.WebServiceCall);
                }
                catch (comhub.Shared.Domain.Exceptions.ApiConnectionException)
                {
                }
                catch (Exception x)
                {
                    BootStrapper.Resolve<ILoggingManager>().Log(nameof(TrackingService), $"Exception in SendTrackableActionsToServerNoWait: " + x.Message, LogLevel.Warn,
                        TrackEventType.WebServiceCall);
                }
            });
        }
    }
}
