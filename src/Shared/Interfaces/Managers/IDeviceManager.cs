using System;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using comhub.Shared.Domain.Utilities;
namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Managers
{
    /// <summary>
    /// This is the interface for our DeviceManager which contains methods that manage
    /// the device such as registering its config Profile and it's GcmToken with the
    /// server
    /// </summary>
    public interface IDeviceManager
    {
        /// <summary>
        /// Null until RegisterConfigProfile has completed.
        /// </summary>
        IConfigProfile CurrentConfigProfile { get; }
        IDevice CurrentDevice { get; }

        /// <summary>
        /// A concurrent dictionary, so logo lookups and loading can happen on different threads.
        /// </summary>
        System.Collections.Concurrent.ConcurrentDictionary<string, ProviderLogo> ProviderLogoDictionary { get;  }

        void PreloadProviderLogos();

        void UpdateProviderLogoTable(ProviderLogo providerLogo);

        Task UpdateDeviceAsync(IDevice device);
        Task UpdateConfigProfileAsync(IConfigProfile configProfile);
        Task<string> GetRunningApplicationInformationAsync();
        /// <summary>
        /// Registers the device with the config endpoint and stores the profile and device locally.
        /// </summary>
        Task RegisterConfigProfile(string configProfileUri, string applicationName, string applicationVersion, string mobileOsVersion, string deviceIdentifier, string mobileInfo, bool logExceptions);

        /// <summary>
        /// This method retrieves the GcmToken and checks whether it is different from what is stored in the database,
        /// if it is then we use our web-api api/notificationToken POST method in order to save it to the server and than save the new GcmToken
        /// to the device
        /// </summary>
        Task RegisterGcmToken(IDevice device);


        /// <summary>
        /// This is the method for the once off request which is done on application launch, it tells the server that the app was started
        /// </summary>
        void InformAppStart(long deviceId);

        /// <summary>
        /// Tracks devices that have more than one record, using the MULTI_DEVICE actions.
        /// </summary>
        Task CheckAndTrackMultipleDeviceRecords();

        Task UpdateMobileDeviceInfo(string mobileDeviceInfo);

        bool IsOnline { get; set; }

        /// <summary>
        /// Only meaningful while IsOnline is false.
        /// </summary>
        DateTime OfflineSince { get; }

		Task RecheckConnectivity();

        /// <summary>
        /// Checks connectivity first, then runs the action; when it runs depends on the
        /// implementation.
        /// </summary>
        void RecheckConnectivityAndAction(Action action);
        LatLngBounds GetAutoCompleteLatLngBounds();
        LatLngBounds GetAutoCompleteLatLngBounds(double latitude, double longitude);

        /// <summary>
        /// Presumably false when the app version is too old or the device is offline; see the
        /// implementation.
        /// </summary>
        bool AllowInteraction { get; }
    }
}
