/*
 * Holds one reply to an issue report. It is stored with SQLite with an index on IssueReportId, and
 * it is filled either from JSON, where "Id" supplies the key, or from a dictionary of strings. The
 * read flags start false, and ReadFlagSavedToServer is tracked separately from HasResponseRead.
 * CompareTo orders responses by ResponseTimeProviderTZ.
 */
using System;
using System.Collections.Generic;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Newtonsoft.Json;
using SQLite;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class IssueReportResponse : BaseModel, IIssueReportResponse, IComparable<IIssueReportResponse>
    {
        [JsonProperty(PropertyName = "Id")]
        [PrimaryKey]
        public long IssueReportResponseId { get; set; }

        [Indexed]
        public long IssueReportId { get; set; }

        public DateTime ResponseInitiatedTime { get; set; }

        public DateTime ResponseTimeProviderTZ { get; set; }

        [Ignore]
        [JsonIgnore]
        public string ResponseDateFormatted { get => ResponseTimeProviderTZ.ToString("d/MM/yyyy h:mm tt"); }

        public string ResponseTitle { get; set; }

        public string ResponseAlertMessage { get; set; }

        public string AntennoReportCode { get; set; }

        public string ResponseMessage { get; set; }

        public DateTime ResponseReceivedTime { get; set; } = DateTime.Now;

        public bool HasResponseRead { get; set; } = false;

        public bool ReadFlagSavedToServer { get; set; } = false;

        public DateTime? ResponseReadTime { get; set; }

        public IssueReportResponse() { }

        public IssueReportResponse(IDictionary<string, string> dict)
        {
            // A missing key leaves its variable null. Convert.ToInt64 turns a null string into 0
            // and Convert.ToDateTime turns it into DateTime.MinValue, so absent fields don't
            // throw, but text that is present and malformed throws FormatException.
            dict.TryGetValue("IssueReportResponseId", out var issueReportResponseId);
            dict.TryGetValue("IssueReportId", out var issueReportId);
            dict.TryGetValue("ResponseTimeProviderTZ", out var responseTimeStrProvider);
            dict.TryGetValue("AntennoReportCode", out var antennoReportCode);
            dict.TryGetValue("ResponseMessage", out var responseMessage);
            dict.TryGetValue("ResponseTitle", out var responseTitle);
            dict.TryGetValue("ResponseAlertMessage", out var responseAlertMessage);

            IssueReportResponseId = Convert.ToInt64(issueReportResponseId);
            IssueReportId = Convert.ToInt64(issueReportId);
            // Parses the time using the current culture's date format.
            ResponseTimeProviderTZ = Convert.ToDateTime(responseTimeStrProvider);
            // When App receive Device Alert Response, gets time in App Local Time.
            ResponseReceivedTime = DateTime.Now;
            AntennoReportCode = antennoReportCode;
            ResponseMessage = responseMessage;
            ResponseTitle = responseTitle;
            ResponseAlertMessage = responseAlertMessage;
        }

        public int CompareTo(IIssueReportResponse compareIrr)
        {
            // If other is not a valid object reference, this instance is greater.
            if (compareIrr == null)
            {
                // Null sorts first, because any instance compares as greater than it; otherwise
                // only ResponseTimeProviderTZ is compared, so two responses with the same time are
                // equal.
                return 1;
            }

            return ResponseTimeProviderTZ.CompareTo(compareIrr.ResponseTimeProviderTZ);
        }
    }
}
