/*
 * Read-only support and device facts for the more menu, all as strings.
 */
namespace Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

public interface IMoreMenuViewModel
{
    string SupportCode { get; }
    string AppVersion { get; }
    string SupportEmailAddress { get; }
    string TermsUrl { get; }
    string PrivacyUrl { get; }
    
    string MobileOs { get; }
    
    string MobileOsVersion { get; }
    
    string DeviceManufacturer { get; }
    
    string DeviceModel { get; }
}
