using System;
using Selvavan.Antenno.Mobile.Shared.Types;
using Newtonsoft.Json;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// This is the interface for that TrackableAction, which is the action of a specific object that was tracked (such as viewing a ContentItem)
    /// </summary>
    public interface ITrackableAction
    {
        /// <summary>
        /// Serialised as the enum name for the tracking service.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        TrackableObjectType ObjectType { get; set; }

        /// <summary>
        /// The id of the tracked object, interpreted according to ObjectType.
        /// </summary>
        long ObjectId { get; set; }

        /// <summary>
        /// One of the CommonConstants.TrackableAction strings.
        /// </summary>
        string Activity { get; set; }

        long DeviceId { get; set; }

        /// <summary>
        /// This is the date time which the action was actually carried out, we define this
        /// on the user's device (irrespective of when the tracking actually makes it to the
        /// analytics service on the cloud)
        /// </summary>
        DateTime ActivityDate { get; set; }

        /// <summary>
        /// added for storing multiple items
        /// Optional, can be null
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        TrackableObjectType? ObjectType2 { get; set; }
        /// <summary>
        /// A second object reference for actions that involve two items, such as a place and a
        /// profile; both may be null.
        /// </summary>
        long? ObjectId2 { get; set; }
    }
}
