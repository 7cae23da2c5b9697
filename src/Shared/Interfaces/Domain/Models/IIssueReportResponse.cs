using System;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// This is the interface for the IssueReportResponse model from the server
    /// </summary>
    public interface IIssueReportResponse : IBaseModel, IComparable<IIssueReportResponse>
    {
        long IssueReportResponseId { get; set; }

        // These fields are provided by the server
        long IssueReportId { get; set; } //This is the report ID
        /// <summary>
        /// ResponseInitiatedTime and ResponseReceivedTime are in UTC, so convert them before
        /// display; ResponseTimeProviderTZ is in the council's local time where known.
        /// </summary>
        DateTime ResponseInitiatedTime { get; set; } // in UTC
        DateTime ResponseTimeProviderTZ { get; set; } //include TZ when available
        DateTime ResponseReceivedTime { get; set; } // in UTC
        /// <summary>
        /// Formatted text, presumably using CommonConstants.DateTime.RESPONSE_DATE_FORMAT.
        /// </summary>
        string ResponseDateFormatted { get; }

        string AntennoReportCode { get; set; } //passed from report
        string ResponseMessage { get; set; } // can be up to 32000 bytes, so EF adds nvarchar(max)

        // This field is set when the user has marked the message as read, and then relayed back to the server
        bool HasResponseRead { get; set; } // need to save back to server
        DateTime? ResponseReadTime { get; set; }

        // Used when creating a Notification based on this record. Not used for anything other than that, so doesn't need a setter.
        string ResponseTitle { get; set; }

        // This is the alert message used for the Heads Up Notification for the IssueReportResponse
        string ResponseAlertMessage { get; set; }

        /// <summary>
        /// Stays false until the read flag has been sent, so that the sync is retried.
        /// </summary>
        bool ReadFlagSavedToServer { get; set; }
    }
}
