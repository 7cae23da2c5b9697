/*
 * Pairs a report type id and a tracking id with non-nullable coordinates, so an unset position
 * reads as 0, 0 rather than null.
 */
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class IssueReportLocation : BaseModel, IIssueReportLocation
    {
        public IssueReportLocation()
        {
        }

        public long IssueReportTypeId { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public long TrackingId { get; set; }
    }
}
