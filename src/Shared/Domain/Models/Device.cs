using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Types;
using Newtonsoft.Json;
using SQLite;
using System;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class Device : BaseModel, IDevice
    {
        public Device() { }
		
		/// <summary>
		/// A readonly field rather than a property, so SQLite-net does not store it.
		/// </summary>
		public readonly bool UsesFcm = true;

		[JsonProperty(PropertyName = "Id")]
		[PrimaryKey, Indexed]
		public long DeviceId { get; set; }

		// this key also corresponds to Id on the server
		[JsonProperty(PropertyName = "ProfileId")]
		public long ConfigProfileId { get; set; }

		public string DeviceUniqueIdentifier { get; set; }
		public PlatformType MobileOs { get; set; }
		public string MobileOsVersion { get; set; }
		public string ApplicationName { get; set; } //~CH3586
		[JsonProperty(PropertyName = "AppVersionString")]
		public string AppVersion { get; set; }

		string gcmToken;
		/// <summary>
		/// Setting any token, including the same value again, marks it unsent so the next
		/// connectivity recheck uploads it.
		/// </summary>
		public string GcmToken { //leave this named GcmToken for backwards compatibility
			get
			{
				return this.gcmToken;
			}
			set
			{
				this.TokenSavedToServer = false;
				this.gcmToken = value;
			}
		}

		public bool TokenSavedToServer { get; set; } //~CH3456
		// property value is obtained from the profile in a call-back from server and should not be sent
		// back to server on create or update
		public DateTime DeviceRegisteredDate { get; set; }
		/// <summary>
		/// DeviceRegisteredDate and this value are copied from the server profile during
		/// registration.
		/// </summary>
		public DateTime? DeviceLastActiveDate { get; set; }

		public string MobileDeviceInfo { get; set; }

        [JsonIgnore]
		public string ContactName { get; set; }

        [JsonIgnore]
        public string PhoneNumber { get; set; }

        [JsonIgnore]
        public string EmailAddress { get; set; }

		public int NotificationNumberOfPosts { get; set; }

		/// <summary>
		/// Defaults mean a new device starts with report types expired and a last-retrieved date
		/// far in the past, which forces a first fetch.
		/// </summary>
		public bool reportTypesExpired { get; set; } = true;

		public DateTime reportTypesLastRetrieved { get; set; } = new DateTime(2000, 1, 1);

		/// <summary>
		/// Both coordinates must be set, otherwise the map area falls back to the fixed default and
		/// CalculateDevicePlaceBounds tries again.
		/// </summary>
		public double? placeBoundsLat { get; set; } //~CH3012 //if set, the home "place" bounds, used by LocationFragment (see LocationFragment.GetAutoCompleteLatLngBounds())

		public double? placeBoundsLng { get; set; } //~CH3012 //if set, the home "place" bounds, used by LocationFragment (see LocationFragment.GetAutoCompleteLatLngBounds())
    }
}
