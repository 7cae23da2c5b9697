/*
 * Declares how usage events reach the server: an app-start notice for a device, and three forms of
 * trackable action. These cover one object with an optional second object, one activity over a
 * list of object ids, and several TrackableActivity entries for one object. Each Task-returning
 * send has a void NoWait counterpart with the same parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Types;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Services;

public interface ITrackingService
{
    Task InformAppStart(long deviceId);
    Task SendTrackableActionToServer(TrackableObjectType objectType, long objectId, string activity, TrackableObjectType? objectType2 = null, long? objectId2 = null);
    Task SendTrackableActionForAListToServer(TrackableObjectType objectType, List<long> objectIds, string activity);
    Task SendTrackableActionsToServer(TrackableObjectType objectType, long objectId, IList<TrackableActivity> trackableActivities);
    /// <summary>
    /// The void NoWait forms give callers no way to await completion or observe a failure.
    /// </summary>
    void SendTrackableActionToServerNoWait(TrackableObjectType objectType, long objectId, string activity, TrackableObjectType? objectType2 = null, long? objectId2 = null);
    void SendTrackableActionForAListToServerNoWait(TrackableObjectType objectType, List<long> objectIds, string activity);
    void SendTrackableActionsToServerNoWait(TrackableObjectType objectType, long objectId, IList<TrackableActivity> trackableActivities);
}
