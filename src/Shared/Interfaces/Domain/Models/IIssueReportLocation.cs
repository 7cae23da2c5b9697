/*
 * Pairs a report type id with non-nullable coordinates and a tracking id, on top of IBaseModel.
 */
using Selvavan.Antenno.Mobile.Shared.Types;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    public interface IIssueReportLocation : IBaseModel
    {
        long IssueReportTypeId { get; set; }
        double Lat { get; set; }
        double Lng { get; set; }
        long TrackingId { get; set; }
    }
}
