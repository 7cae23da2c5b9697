/*
 * A selectable issue report type, stored with SQLite and marked Serializable, with JSON "Id"
 * mapped to IssueReportTypeId. When IssueReport.IssueReportType is assigned, the report copies
 * this type's id, name and category.
 */
using System;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Newtonsoft.Json;
using SQLite;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    [Serializable]
    public class IssueReportType : BaseModel, IIssueReportType
    {
        public IssueReportType()
        {
        }

        [JsonProperty(PropertyName = "Id")]
        [PrimaryKey, Indexed]
        public long IssueReportTypeId { get; set; }

        public string ReportType { get; set; }

        public string ReportTypeHint { get; set; }

        public string ReportTypeCategory { get; set; }

        public long ReportTypeCategoryId { get; set; }

        public override string ToString()
        {
            return $"[IssueReportType: ReportTypeId={IssueReportTypeId}, ReportType={ReportType}, Category={ReportTypeCategory}";
        }
    }
}
