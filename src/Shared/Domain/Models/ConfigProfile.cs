/*
 * Holds the device's stored configuration: the device and profile ids, API and image addresses, a
 * server token, support and legal details, and an app-version flag. Properties marked Ignore, such
 * as AppVersionSupported and the two device dates, get no SQLite column.
 */
using System;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using SQLite;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class ConfigProfile : BaseModel, IConfigProfile
    {
        [PrimaryKey, Indexed]
        public long ConfigProfileId { get; set; }

        public long DeviceId { get; set; }

        public string ApiBaseUri { get; set; }
        public int ApiVersion { get; set; }

        private bool appVersionIsTooOld;

        public bool AppVersionIsTooOld 
        {
            get { return appVersionIsTooOld; }
            set { appVersionIsTooOld = value; }
        }

        /// <summary>
        /// Reads and writes the inverse of the same field as AppVersionIsTooOld, so setting either
        /// one changes both; only AppVersionIsTooOld is stored.
        /// </summary>
        [Ignore]
        public bool AppVersionSupported 
        {
            get { return !appVersionIsTooOld; }
            set { appVersionIsTooOld = !value; }
        }

        public string ServerToken { get; set; }

        private string _configureProfileApiUri;

        public string ConfigureProfileApiUri 
        {
            // A value set on the property wins, then the APP_CONFIG_URI environment variable, then
            // the built-in default; assigning null brings the fallbacks back.
            get { return _configureProfileApiUri ?? Environment.GetEnvironmentVariable("APP_CONFIG_URI") ?? "https://api.service.example/api/config"; }
            set { _configureProfileApiUri = value; }
        }

        public string ImagesUri { get; set; }
        public string LogosUri
        {
            get
            {
                // Appends "/logos" to ImagesUri, so "x/images" gives "x/images/logos"; a null
                // ImagesUri gives null, so callers must check it first.
                return ImagesUri == null ? null : ImagesUri + "/logos";
            }
        }

        public DateTime? CreatedDate { get; set; }

        [Ignore]
        public DateTime DeviceRegisteredDate { get; set; }

        [Ignore]
        public DateTime? DeviceLastActiveDate { get; set; }

        public string SupportCode { get; set; }
        public string SupportEmailAddress { get; set; }
        public string TermsUrl { get; set; }
        public string PrivacyUrl { get; set; }
    }
}
