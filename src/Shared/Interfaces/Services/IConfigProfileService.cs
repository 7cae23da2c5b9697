/*
 * Declares server calls for the configuration profile: registering a new one for a device,
 * registering its GCM token, sending device info text, and a void IsAlive check.
 */
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Services;

public interface IConfigProfileService
{
    Task<IConfigProfile> RegisterNewConfigProfile(string configProfileUri, IDevice device);
    Task RegisterGcmToken(IDevice device);
    Task UpdateMobileDeviceInfo(string mobileDeviceInfo);
    void IsAlive();
}
