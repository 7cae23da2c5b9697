using System;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
	/// This is the interface for our ConfigProfile which is the ConfigProfile relating to the device
	/// </summary>
	public interface IConfigProfile : IBaseModel
    {
        long ConfigProfileId { get; set; }

        long DeviceId { get; set; }

        string ApiBaseUri { get; set; }

        string ServerToken { get; set; }

        string ConfigureProfileApiUri { get; set; }

        string ImagesUri { get; set; }

        /// <summary>
        /// Read-only; it is presumably derived from another value, such as ImagesUri, by the
        /// implementation.
        /// </summary>
        string LogosUri { get; }

        /// <summary>
        /// Set when the server reports that this app version is no longer supported.
        /// </summary>
        bool AppVersionIsTooOld { get; set; }

        DateTime? CreatedDate { get; set; }

        DateTime DeviceRegisteredDate { get; set; }

        DateTime? DeviceLastActiveDate { get; set; }


        string SupportCode { get; set; }

        string SupportEmailAddress { get; set; }

        string TermsUrl { get; set; }

        string PrivacyUrl { get; set; }
    }
}
