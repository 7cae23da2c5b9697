/*
 * Supplies read-only values for the more-menu screen. Each value is read again on every get, from
 * the device manager's current config profile and device or from Android's Build class. The
 * support code, the terms and privacy links and the support email fall back to fixed defaults when
 * the profile value is null or empty, so the screen always has text to show.
 */
using Android.OS;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

namespace Selvavan.Antenno.Mobile.Shared.ViewModels
{
    public class MoreMenuViewModel : BaseViewModel, IMoreMenuViewModel
    {
        public MoreMenuViewModel(IDeviceManager deviceManager, IAntennoRepository antennoRepository, ILoggingManager loggingManager) 
            : base(deviceManager, antennoRepository, loggingManager)
        { 
        }

        /// <summary>
        /// A null or empty code shows the prompt text in its place.
        /// </summary>
        public string SupportCode => !string.IsNullOrEmpty(DeviceManager.CurrentConfigProfile.SupportCode) ?
                DeviceManager.CurrentConfigProfile.SupportCode :
                "Connection required";

        public string AppVersion => DeviceManager.CurrentDevice.AppVersion;

        public string TermsUrl => !string.IsNullOrEmpty(DeviceManager.CurrentConfigProfile.TermsUrl) ?
                DeviceManager.CurrentConfigProfile.TermsUrl :
                "https://localnews.example/terms";

        public string PrivacyUrl => !string.IsNullOrEmpty(DeviceManager.CurrentConfigProfile.PrivacyUrl) ?
                DeviceManager.CurrentConfigProfile.PrivacyUrl :
                "https://localnews.example/privacy";

        public string SupportEmailAddress => !string.IsNullOrEmpty(DeviceManager.CurrentConfigProfile.SupportEmailAddress) ?
                DeviceManager.CurrentConfigProfile.SupportEmailAddress :
                "support@localnews.example";

        public string MobileOs => DeviceManager.CurrentDevice.MobileOs.ToString();
        public string MobileOsVersion => DeviceManager.CurrentDevice.MobileOsVersion;
        /// <summary>
        /// Manufacturer and model come straight from Android's build information, not from the
        /// stored device record.
        /// </summary>
        public string DeviceManufacturer => Build.Manufacturer;
        public string DeviceModel => Build.Model;
    }
}
