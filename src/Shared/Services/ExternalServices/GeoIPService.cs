/*
 * Estimates a starting location from the device's public IP address by calling a geolocation
 * endpoint. The APP_GEOIP_URI environment variable can override that endpoint. Coordinates arrive
 * as strings, and GeoIPResponse parses them, mapping unparsable values to -1000.
 * GetSuggestedLocation treats any coordinate beyond ±999 as missing and picks a fixed coordinate
 * by country code. On any request failure it logs the error and returns the Christchurch
 * coordinate.
 */
using Selvavan.Antenno.Mobile.Shared.Types;
using System;
using System.Globalization;
using System.Threading.Tasks;
using comhub.Shared.Domain.Utilities;
using comhub.Shared.Domain.Exceptions;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;

namespace Selvavan.Antenno.Mobile.Shared.Services.ExternalServices
{
    public class GeoIPService : BaseService, IGeoIPService
    {
        /// <summary>
        /// Read once during type initialization, so later changes to the environment variable have
        /// no effect.
        /// </summary>
        static readonly string geoIpUrl = Environment.GetEnvironmentVariable("APP_GEOIP_URI") ?? "https://get.geojs.io/v1/ip/geo.json";

        public GeoIPService(IHttpService httpService) : base(httpService)
        {
        }

        public async Task<GeoCoordinate> GetSuggestedLocation()
        {
            try
            {
                var response = await GetRequest<GeoIPResponse>(geoIpUrl, null, null, true);
                // A parse failure yields -1000, and its absolute value exceeds 999. One bad
                // coordinate therefore sends the whole result to the country fallback: latitude
                // "abc" with country_code "NZ" returns NZ_Taupo.
                if ((Math.Abs(response.Latitude) > 999) || (Math.Abs(response.Longitude) > 999))
                {
                    switch (response.country_code)
                    {
                        case "AU":
                            return StandardGeoCoordinates.AU_Sydney;
                        case "NZ":
                            return StandardGeoCoordinates.NZ_Taupo;
                        default:
                            return StandardGeoCoordinates.NZ_Christchurch;
                    }
                }
                return new GeoCoordinate(response.Latitude, response.Longitude);
            }
            catch (ApiConnectionException x)
            {
                BootStrapper.Resolve<ILoggingManager>().Log("GeoIPResolution", "Error retrieving current location via i.p. address: " + x.Message, LogLevel.Warn, TrackEventType.WebServiceCall);
            }
            catch (Exception x)
            {
                BootStrapper.Resolve<ILoggingManager>().Log("GeoIPResolution", x, "Error retrieving current location via i.p. address", TrackEventType.WebServiceCall);
            }

            // fallback if get.geojs.io is not working
            return StandardGeoCoordinates.NZ_Christchurch;
        }

    }
    class GeoIPResponse
    {
        /// <summary>
        /// Settable from outside but only readable inside the class. The Longitude getter reparses
        /// this string on every read, and a null value fails TryParse and yields -1000.
        /// </summary>
        public string longitude { private get; set; }
        /// <summary>
        /// Parsing uses the invariant culture, as the service writes "174.76" whatever the device
        /// locale.
        /// </summary>
        public double Longitude { get { double doubleValue = 0.0; return (Double.TryParse(longitude, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue)) ? doubleValue : -1000; } }

        public string latitude { private get; set; }
        /// <summary>
        /// Same parsing and -1000 sentinel as Longitude.
        /// </summary>
        public double Latitude { get { double doubleValue = 0.0; return (Double.TryParse(latitude, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue)) ? doubleValue : -1000; } }

        public string country_code;
    }
}
