using System;
using System.Collections.Generic;
using System.Linq;
using Selvavan.Antenno.Mobile.Shared.Types;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// This is the interface for the IssueReport model from the server
    /// </summary>
    public interface IIssueReport : IBaseModel
    {
        // Guid, client identifier per report created - 64 chars (So it can be compared with other data, files)
        string IssueReportId { get; set; }

        /// <summary>
        /// The tab the user last had open, used to reopen an edit at the same step.
        /// </summary>
        IssueReportTab LastIssueReportTab { get; set; }

        // Contact Details, description, 
        string Description { get; set; }

        /// <summary>
        /// Location fields are read-only and are changed together through SetLocationDetail, so
        /// they stay consistent with LocationSource.
        /// </summary>
        double? Lat { get; }

        double? Lng { get; } 

        // The address entered by the user after they search for an address using the auto-complete
        string AddressText { get; }

        // The address of the closest address returned by the API using a lat/lng request, getting an address for a location within the user's bounds. Not displayed in emails
        string AddressTextByLocationDistance { get; }

        // How close the above address is to the selected location, in km. Not displayed in emails.
        double? LocationDistance { get; }

        LocationSource LocationSource { get; }
 
        bool IsTypeAndLocationChecked { get; set; }

        /// <summary>
        /// Sets the location in one call; addressLat and addressLng belong to the address, while
        /// lat and lng are the report point.
        /// </summary>
        void SetLocationDetail(double? lat, double? lng, string addressText, double? addressLat, double? addressLng, double? locationDistance, LocationSource locationSource);

        string ContactName { get; set; }
        string PhoneNumber { get; set; }
        string EmailAddress { get; set; }
        bool RememberContactDetails { get; set; }
        bool IsReportTypeDataValid { get; }
        bool IsLocationDataValid { get; }
        /// <summary>
        /// Unlike the other validity flags, this one is settable, so it is stored and not computed.
        /// </summary>
        bool IsReportDetailsDataValid { get; set; }
        IList<IPhoto> Photos { get; set; } // affects attachments

        /// <summary>
        /// These read-only values come from IssueReportType.
        /// </summary>
        long IssueReportTypeId { get; }
        string IssueReportTypeName { get; }
        string IssueReportTypeCategory { get; }
        IIssueReportType IssueReportType { get; set; }
        /// <summary>
        /// Zero or unset until the server has accepted the report.
        /// </summary>
        long ServerId { get; set; }
        string AntennoReportCode { get; set; }
        DateTime CreatedDate { get; set; }

        /// <summary>
        /// Read-only; it is presumably derived from the send state.
        /// </summary>
        bool IsDraft { get; }

        /// <summary>
        /// The number of attachments the server should receive, which follows from Photos.
        /// </summary>
        int ExpectedNumFiles { get; } //attachments 

        long DeviceId { get; set; }
        long ProfileId { get; set; }
        long TrackingId { get; set; }

        string ProviderCode { get; set; }
        string LogoFileName { get; set; }
        string ProviderWebsiteURL { get; set; }

        bool IssueReportResponseEnabled { get; set; }
    }
 }
