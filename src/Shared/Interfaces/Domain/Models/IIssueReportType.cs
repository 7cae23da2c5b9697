using System.Security.Cryptography;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// This is the interface for the IssueReportType model from the server
    /// </summary>
    public interface IIssueReportType : IBaseModel
    {
        /// <summary>
        /// The server assigns this id, so it must not be used as a local key before a fetch.
        /// </summary>
        long IssueReportTypeId { get; set; } //This is generated on the server rather than passing up the existing ID

        string ReportType { get; set; } // Including the following fields, this is retrieved from the API
        string ReportTypeHint { get; set; }
        string ReportTypeCategory { get; set; }
        /// <summary>
        /// Groups report types under the category picker.
        /// </summary>
        long ReportTypeCategoryId { get; set; }

    }
}
