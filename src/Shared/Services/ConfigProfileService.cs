/*
 * Sends device updates to the configuration profile API and offers a reachability check against a
 * fixed address. Each update resolves the device manager at call time, so it uses whichever config
 * profile is current then. It passes the body to the inherited PutRequest.
 */
using Selvavan.Antenno.Mobile.Shared.Types;
using System;
using System.Threading.Tasks;
using comhub.Shared.Domain.Exceptions;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces;
using Selvavan.Antenno.Mobile.Shared.Constants;

namespace Selvavan.Antenno.Mobile.Shared.Services
{
    public class ConfigProfileService : BaseService, IConfigProfileService
    {
        public ConfigProfileService(IHttpService httpService) : base(httpService)
        {
        }

        public async Task RegisterGcmToken(IDevice device)
        {
            // The base URI is read from the device manager's current profile on every call. If
            // that profile is null, this line throws before any request is made.
            var uri = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.ConfigureProfileApiUri + "/" + "notificationToken";
            await PutRequest(uri, device);
        }

        public async Task UpdateMobileDeviceInfo(string mobileDeviceInfo)
        {
            var uri = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.ConfigureProfileApiUri + "/" + "mobileDeviceInfo";
            await PutRequest(uri, mobileDeviceInfo);
        }

        public void IsAlive()
        {
            var uri = "https://api.service.example/api/config/isAlive";
            // Blocks the caller until the GET completes and discards the response, so only a
            // thrown exception signals failure.
            GetRequest<string>(uri).Wait();
        }
    }
}
