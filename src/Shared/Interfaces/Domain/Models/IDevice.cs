/*
 * Describes the stored record for one installation: identifiers, OS and app versions, a push token
 * with a saved-to-server flag, registration and activity dates, the linked config profile id, a
 * post count for notifications, an optional coordinate pair, contact details and report type cache
 * state. It also carries IBaseModel's DeviceModified and IsDirty.
 */
using System;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using Newtonsoft.Json;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// This is the interface for our Device, an instance/installation of a user's specific device
    /// </summary>
    public interface IDevice : IBaseModel
    {
        long DeviceId { get; set; }

        string DeviceUniqueIdentifier { get; set; }
        /// <summary>
        /// StringEnumConverter makes Newtonsoft.Json write and read this enum as its member name
        /// rather than its number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        PlatformType MobileOs { get; set; }
        string MobileOsVersion { get; set; } 
        string ApplicationName { get; set; }
        string AppVersion { get; set; } 
        string GcmToken { get; set; }
        bool TokenSavedToServer { get; set; }

        DateTime DeviceRegisteredDate { get; set; }

        DateTime? DeviceLastActiveDate { get; set; }

        string MobileDeviceInfo { get; set; }

        long ConfigProfileId { get; set; } 

        int NotificationNumberOfPosts { get; set; }
        double? placeBoundsLat { get; set; }
        double? placeBoundsLng { get; set; }

        string ContactName { get; set; }
        string PhoneNumber { get; set; }
        string EmailAddress { get; set; }
        bool reportTypesExpired { get; set; }
        DateTime reportTypesLastRetrieved { get; set; }
    }
}
