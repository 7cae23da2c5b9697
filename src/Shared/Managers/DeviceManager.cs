/*
 * Holds the app's in-memory view of this device, its configuration profile and its provider logos,
 * reading them from IAntennoRepository and writing changes back before updating the cached copies.
 * RegisterConfigProfile fills the cached Device with platform details and sends it to the config
 * profile service. It then reconciles the returned ids and dates, saves the device and then the
 * profile, and makes sure the device has place bounds for autocomplete. An online flag with
 * transition timestamps lives here; RegisterConfigProfile clears it on unexpected failures, and
 * RecheckConnectivity makes a probe call while offline. Logging, tracking and remote services are
 * resolved through BootStrapper at call time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using comhub.Shared.Domain.Exceptions;
using comhub.Shared.Domain.Utilities;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Managers.Strategy;
using Selvavan.Antenno.Mobile.Shared.Types;
using ProviderLogo = Selvavan.Antenno.Mobile.Shared.Domain.Models.ProviderLogo;

namespace Selvavan.Antenno.Mobile.Shared.Managers
{
    public class DeviceManager : IDeviceManager
    {
        readonly IAntennoRepository _antennoRepository;
        /// <summary>
        /// Cached copies returned by CurrentConfigProfile and CurrentDevice. Callers share these
        /// same objects, and RegisterConfigProfile mutates the cached device in place.
        /// </summary>
        IConfigProfile _configProfile;
        IDevice _device;

        /// <summary>
        /// The profile is read eagerly here, while the device is loaded lazily on first
        /// CurrentDevice access; a null profile from the repository is retried by
        /// CurrentConfigProfile.
        /// </summary>
        public DeviceManager(IAntennoRepository antennoRepository)
        {
            _antennoRepository = antennoRepository;
            _configProfile = _antennoRepository.GetConfigProfile();
        }

        /// <summary>
        /// Returns the current configuration profile.  Will return an empty config profile if no record exists.  If
        /// the data already exists will immediately return from cached value.  Once an empty configuration profile is
        /// created will need to use RegisterConfigProfile in order to populate it
        /// 
        /// </summary>
        public IConfigProfile CurrentConfigProfile
        {
            get
            {
                // A fresh ConfigProfile used in place of a missing record is cached but not saved,
                // so later accesses keep returning that same empty object rather than rereading
                // the repository.
                if (_configProfile == null)
                {
                    _configProfile = GetSavedConfigProfile() ?? new ConfigProfile();
                }
                return _configProfile;
            }            
        }

        /// <summary>
        /// Returns the current device.  Will return an empty device if no devices exists.  If
        /// the data already exists will immediately return from cached value.  Once an empty
        /// device is created will need to use RegisterConfigProfile in order to populate it
        /// </summary>
        public IDevice CurrentDevice
        {
            get 
            {
                if (_device == null)
                {
                    _device = GetSavedDevice() ?? new Device();
                }
                else if (_device.DeviceId == 0)
                {
                    // A cached device with DeviceId 0 counts as unregistered, so the repository is
                    // reread on every access until a saved record with a nonzero id replaces it.
                    // Example: the cache holds new Device() with id 0, a record with id 42 gets
                    // saved, and the next access swaps in that record.
                    IDevice savedDevice = GetSavedDevice();
                    if (savedDevice != null && savedDevice.DeviceId != 0)
                    {
                        _device = savedDevice;
                    }
                }

                return _device;
            }            
        }

        /// <summary>
        /// Returns the collection of provider logos.  This cached item is initialized to contain
        /// all the provider logos present in the local database, and updated any time the server
        /// is used to retrieve the logo.  Potential to become a problem if a new logo is added
        /// after the app is loaded and the local database has not been updated since.  ~IMG13
        /// </summary>
        public ConcurrentDictionary<string, ProviderLogo> ProviderLogoDictionary
        {
            get
            {
                // Recreates an empty dictionary if the field was set to null, for example by
                // PreloadProviderLogos receiving null from the repository.
                if (providerLogoDictionary == null)
                {
                    providerLogoDictionary = new ConcurrentDictionary<string, ProviderLogo>();
                }
                return providerLogoDictionary;
            }
        }

        /// <summary>
        /// Loads provider logos so that the processing time to load lists of them is reduced ~IMG12
        /// </summary>
        public void PreloadProviderLogos()
        {
            // Runs the repository load on the thread pool and blocks the caller until it finishes.
            // The result replaces the whole dictionary reference, so any in-memory entries not
            // held by the repository are dropped.
            Task preload = Task.Run(async () => { providerLogoDictionary = await _antennoRepository.GetProviderLogos(); });
            preload.Wait();
        }

        /// <summary>
        /// Provider logos are attached to issues - the first time the logo is encountered on the device
        /// it will be saved, and this method will be used to update the device in-memory - ~IMG14
        /// </summary>
        /// <param name="providerLogo"></param>
        public void UpdateProviderLogoTable(ProviderLogo providerLogo)
        {
            // Upsert keyed by LogoFilename: an existing entry is overwritten and a new one is
            // added. The in-memory cache is updated before the repository write is made.
            if (providerLogoDictionary.ContainsKey(providerLogo.LogoFilename))
            {
                providerLogoDictionary[providerLogo.LogoFilename] = providerLogo;
            }
            else
            {
                providerLogoDictionary.TryAdd(providerLogo.LogoFilename, providerLogo);
            }
            _antennoRepository.InsertOrUpdateProviderLogo(providerLogo);
        }

        /// <summary>
        /// Stores the in-memory cache version of all images ~IMG11
        /// </summary>
        private ConcurrentDictionary<string, ProviderLogo> providerLogoDictionary = new ConcurrentDictionary<string, ProviderLogo>();

        // Connectivity stuff below here
        private bool _isOnline = true;
        /// <summary>
        /// _offlineSince starts at construction time and _lastOnlineTime at MinValue until IsOnline
        /// is first set true; only the IsOnline setter changes them afterwards.
        /// </summary>
        private DateTime _offlineSince = DateTime.Now;
        private DateTime _lastOnlineTime = DateTime.MinValue;
        private DateTime _lastRecheckTime = DateTime.MinValue;

        public async Task UpdateDeviceAsync(IDevice device)
        {
            // The repository write is awaited first, so if it throws, the cached _device keeps its
            // previous value.
            await _antennoRepository.UpdateDeviceAsync(device);
            _device = device;
        }

        public async Task UpdateConfigProfileAsync(IConfigProfile configProfile)
        {
            // As with the device, the cache is replaced only after the repository write completes
            // without throwing.
            await _antennoRepository.UpdateConfigProfileAsync(configProfile);
            _configProfile = configProfile;
        }
     
        public async Task<string> GetRunningApplicationInformationAsync()
        {
            IDevice device = CurrentDevice;
            // Produces the text LoggingManager stores under its ConfigProfile detail key, e.g.
            // "Device Id: 42 - OS Version: 13  - App Version: 2.1".
            return string.Format("Device Id: {0} - OS Version: {1}  - App Version: {2}", device.DeviceId, device.MobileOsVersion, device.AppVersion);
        }

        public async Task RegisterConfigProfile(string configProfileUri, string applicationName, string applicationVersion, string mobileOsVersion, string deviceIdentifier, string mobileInfo, bool logExceptions)
        {
            // Fields are written onto the cached CurrentDevice object itself, so other callers see
            // them even if the server call fails and nothing is saved. MobileOs is set to Android
            // unconditionally.
            Device device = (Device)CurrentDevice;
            device.MobileOs = PlatformType.Android;
            device.MobileOsVersion = mobileOsVersion;
            device.DeviceUniqueIdentifier = deviceIdentifier;
            device.ApplicationName = applicationName;
            device.AppVersion = applicationVersion;
            device.MobileDeviceInfo = mobileInfo;

            try
            {
                // Calls the private overload, which sends the device to IConfigProfileService. A
                // null result skips all reconciliation and saving but still runs the place-bounds
                // step.
                IConfigProfile configProfile = await RegisterConfigProfile(configProfileUri, device);
                if (configProfile != null)
                {
                    // The server DeviceId is adopted only while the local one is 0; on a mismatch
                    // an error is logged and the local id is kept. Example: local 0 with server 42
                    // gives 42; local 40 with server 42 logs an error and stays 40.
                    if (device.DeviceId == 0)
                    {
                        device.DeviceId = configProfile.DeviceId;
                    }
                    else if (device.DeviceId != configProfile.DeviceId)
                    {
                        BootStrapper.Resolve<ILoggingManager>().Log("DeviceManager.RegisterConfigProfile", $"Different DeviceId returned from server.  this DeviceId:{device.DeviceId} Server DeviceId:{configProfile.DeviceId}", LogLevel.Error, TrackEventType.WebServiceCall);
                    }

                    // Unlike DeviceId, the server ConfigProfileId always ends up on the device,
                    // with an error logged first if a nonzero local value disagreed.
                    if (device.ConfigProfileId == 0)
                    {
                        device.ConfigProfileId = configProfile.ConfigProfileId;
                    }
                    else
                    {
                        if (device.ConfigProfileId != configProfile.ConfigProfileId)
                        {
                            BootStrapper.Resolve<ILoggingManager>().Log("DeviceManager.RegisterConfigProfile", $"Different ConfigProfileId returned from server.  this ConfigProfileId:{device.ConfigProfileId} Server DeviceId:{configProfile.ConfigProfileId}", LogLevel.Error, TrackEventType.WebServiceCall);
                        }
                        device.ConfigProfileId = configProfile.ConfigProfileId;
                    }

                    // Both dates are taken from the server profile on every successful
                    // registration, overwriting the local values.
                    device.DeviceLastActiveDate = configProfile.DeviceLastActiveDate;
                    device.DeviceRegisteredDate = configProfile.DeviceRegisteredDate;

                    // The device is saved before the profile; if the device save throws, the
                    // profile is not saved and the general catch handles it.
                    await UpdateDeviceAsync(device);                    
                    await UpdateConfigProfileAsync(configProfile);

                }

                // Runs whether or not the server returned a profile, and its failures are caught
                // by the same handlers below.
                await CalculateDevicePlaceBounds();
            }
            catch (ApiConnectionException exception)
            {
                // Connection failures are only logged, at Warn, and leave the online flag
                // untouched. Any other exception marks the resolved device manager offline, which
                // RecheckConnectivity later acts on.
                if (logExceptions)
                {
                    BootStrapper.Resolve<ILoggingManager>().Log("DeviceManager.RegisterConfigProfile", "ApiException " + exception.Message, LogLevel.Warn, TrackEventType.WebServiceCall);
                }
            }
            catch (Exception exception)
            {
                BootStrapper.Resolve<IDeviceManager>().IsOnline = false;

                if (logExceptions)
                {
                    BootStrapper.Resolve<ILoggingManager>().Log("DeviceManager", exception, "Exception in RegisterConfigProfile", TrackEventType.WebServiceCall);
                }
            }
        }

        private async Task CalculateDevicePlaceBounds()
        {
            Device device = (Device)CurrentDevice;
            // Runs its body only when a coordinate is missing. It prefers the newest place's
            // stored location and otherwise falls back to the GeoIP service's suggested position;
            // either path saves the device.
            if (!device.placeBoundsLat.HasValue || !device.placeBoundsLng.HasValue)
            {
                bool updatedFromPlace = false;
                // Use a place if available

                IList<IPlace> places = await _antennoRepository.GetAllPlaces();
                if (places.Count > 0)
                {
                    // The highest PlaceId counts as newest. If that place lacks a LocationId or
                    // full coordinates, the IP fallback is used rather than trying older places.
                    IPlace latestPlace = places.OrderByDescending(p => p.PlaceId).FirstOrDefault();
                    if (latestPlace != null && latestPlace.LocationId != null)
                    {
                        var location = await _antennoRepository.GetPlaceCoordinates(latestPlace.LocationId);
                        if (location != null && location.Lat.HasValue && location.Lng.HasValue)
                        {
                            device.placeBoundsLat = location.Lat.Value;
                            device.placeBoundsLng = location.Lng.Value;
                            await UpdateDeviceAsync(device);
                            updatedFromPlace = true;
                        }
                    }
                }

                if (!updatedFromPlace)
                {
                    // Use IP address if not
                    IGeoIPService geoIPService = BootStrapper.Resolve<IGeoIPService>();
                    GeoCoordinate ipPosition = await geoIPService.GetSuggestedLocation();
                    device.placeBoundsLat = ipPosition.Latitude;
                    device.placeBoundsLng = ipPosition.Longitude;
                    await UpdateDeviceAsync(device);
                }
            }
        }

        public async Task RegisterGcmToken(IDevice device)
        {
            await BootStrapper.Resolve<IConfigProfileService>().RegisterGcmToken(device);
            // TokenSavedToServer is set only after the service call completes without throwing.
            // Assigning Device.GcmToken resets it to false, so a new token makes
            // RecheckConnectivity pick this call again.
            device.TokenSavedToServer = true;
        }

        public void InformAppStart(long deviceId)
        {
            BootStrapper.Resolve<ITrackingService>().InformAppStart(deviceId);
        }

        public async Task CheckAndTrackMultipleDeviceRecords()
        {
            var allDeviceRecs = await _antennoRepository.GetAllDeviceRecords_CH3316();
            var allProfileRecs = await _antennoRepository.GetAllConfigProfileRecords_CH3316();
            // Acts only when more than one device or profile record exists locally. It then sends
            // one tracking action per device record, per profile record and per place, awaited one
            // by one. Example: 2 devices, 1 profile and 3 places give 6 calls. Places are reported
            // against the current device's id.
            if (allDeviceRecs.Count > 1 || allProfileRecs.Count > 1)
            {
                var allPlaces = await _antennoRepository.GetAllPlaces();

                var trackingService = BootStrapper.Resolve<ITrackingService>();

                foreach (IDevice device in allDeviceRecs)
                {
                    await trackingService.SendTrackableActionToServer(TrackableObjectType.Device, device.DeviceId, "MULTI_DEVICE_DEVICE", TrackableObjectType.Profile, device.ConfigProfileId);
                }

                foreach (IConfigProfile profile in allProfileRecs)
                {
                    await trackingService.SendTrackableActionToServer(TrackableObjectType.Device, profile.DeviceId, "MULTI_DEVICE_PROFILE", TrackableObjectType.Profile, profile.ConfigProfileId);
                }

                var currentDeviceId = CurrentDevice.DeviceId;
                foreach (var place in allPlaces)
                {
                    await trackingService.SendTrackableActionToServer(TrackableObjectType.Device, currentDeviceId, "MULTI_DEVICE_PLACE", TrackableObjectType.Place, place.PlaceId);
                }
            }
        }

        public async Task UpdateMobileDeviceInfo(string mobileDeviceInfo)
        {
            await BootStrapper.Resolve<IConfigProfileService>().UpdateMobileDeviceInfo(mobileDeviceInfo);
        }

        IDevice GetSavedDevice()
        {
            IDevice device = _antennoRepository.GetDevice();
            return device;
        }

        IConfigProfile GetSavedConfigProfile()
        {
            IConfigProfile configProfile = _antennoRepository.GetConfigProfile();
            return configProfile;
        }

        private async Task<IConfigProfile> RegisterConfigProfile(string configProfileUri, Device device)
        {
            IConfigProfile configProfile = await BootStrapper.Resolve<IConfigProfileService>().RegisterNewConfigProfile(configProfileUri, device);
            return configProfile;
        }

        public bool IsOnline 
        { 
            get
            {
                return _isOnline;
            }
            set
            {
                // Setting true stamps _lastOnlineTime every time, even when already online.
                // Setting false stamps _offlineSince only on an online-to-offline transition, so
                // repeated false assignments keep the first offline moment. Example: false at
                // 10:00 and false again at 10:05 leave OfflineSince at 10:00.
                if (value)
                {
                    // going online
                    _lastOnlineTime = DateTime.Now;
                }
                else if (_isOnline)
                {
                    // was online, going offline
                    _offlineSince = DateTime.Now;
                }
                _isOnline = value;
            }
        }

        public DateTime OfflineSince
        {
            get
            {
                return _offlineSince;
            }
        }

        public DateTime LastOnlineTime
        {
            get
            {
                return _lastOnlineTime;
            }
        }

        public bool AllowInteraction
        {
            get
            {
                // Needs both connectivity and a profile whose app version is not flagged too old;
                // reading it may lazily load the profile.
                return IsOnline && !CurrentConfigProfile.AppVersionIsTooOld;
            }
        }

        public async Task RecheckConnectivity() { //~CH3433
            // Does nothing while online. When offline it makes one server call as a probe, chosen
            // by state: registration if there is no ConfigProfileId yet, the GCM token if it is
            // not yet saved, otherwise a CONNECTIVITY_CHECK tracking action. It never sets
            // IsOnline itself, and any failure is logged at Info and swallowed.
            if (!IsOnline)
            {
                try
                {
                    if (CurrentConfigProfile.ConfigProfileId == 0)
                    {
                        try
                        {
                            // An ApiConnectionException from registration is swallowed here
                            // without even the Info log.
                            await BootStrapper.Resolve<IPlatformDeviceRegistrationManager>().RegisterConfiguration(false);
                        }
                        catch (ApiConnectionException) { }
                    }
                    else if (!CurrentDevice.TokenSavedToServer)
                    {
                        await RegisterGcmToken(CurrentDevice);
                    }
                    else
                    {
                        await BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServer(TrackableObjectType.Profile, CurrentConfigProfile.ConfigProfileId, "CONNECTIVITY_CHECK");
                    }
                }
                catch (Exception ex)
                {
                    BootStrapper.Resolve<ILoggingManager>().Log("DeviceManager", "Exception in RecheckConnectivity: " + ex.Message, LogLevel.Info, TrackEventType.LogMessage);
                }
            }

        }

        public void RecheckConnectivityAndAction(Action action) //~CH3433
        {

            // Returns at once and does the work on the thread pool. action runs on that background
            // thread, and only when the online flag differs before and after the recheck, so any
            // UI work inside it must be marshalled by the caller.
            Task.Run(async () => {

                bool wasOnline = IsOnline;
                await RecheckConnectivity();
                if (wasOnline != IsOnline) action();

            });

        }

        public LatLngBounds GetAutoCompleteLatLngBounds() //~CH3012
        {
            IDevice device = CurrentDevice;
            // If either coordinate is missing, this falls back to the fixed bounds
            // StandardLatLngBounds.NZLatLngBounds.
            if (!device.placeBoundsLat.HasValue || !device.placeBoundsLng.HasValue) {
                return StandardLatLngBounds.NZLatLngBounds; //we're in NZ :-)
            }
            return this.GetAutoCompleteLatLngBounds(device.placeBoundsLat.Value, device.placeBoundsLng.Value);
        }


        public LatLngBounds GetAutoCompleteLatLngBounds(double latitude, double longitude) //~CH3012
        {

            // Builds a box centred on the point, offset by the standard deviations in each
            // direction. Example: latitude 10 and longitude 20 with deviations a and b give SW
            // (10−a, 20−b) and NE (10+a, 20+b).
            GeoCoordinate swPoint = new GeoCoordinate(latitude - StandardLatLngBounds.LatDeviationForBounds, longitude - StandardLatLngBounds.LngDeviationForBounds);
            GeoCoordinate nePoint = new GeoCoordinate(latitude + StandardLatLngBounds.LatDeviationForBounds, longitude + StandardLatLngBounds.LngDeviationForBounds);
            return new LatLngBounds(swPoint, nePoint);

        }


    }
}
