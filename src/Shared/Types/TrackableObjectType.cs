/*
 * Kinds of objects a trackable action can name, numbered 0 to 14 in the order declared. Since the
 * values are implicit, inserting or reordering members changes the numbers of the later ones.
 */
namespace Selvavan.Antenno.Mobile.Shared.Types;

public enum TrackableObjectType
{
    ContentItem,
    Device,
    Place,
    Profile,
    ExcludePlaceTopic,
    ExcludeProfileTopic,
    IssueReportType,
    IssueReport,
    IssueReportTrackingId,
    IssueReport_ReportTypeTab,
    IssueReport_ReportPhotoTab,
    IssueReport_ReportLocationTab,
    IssueReport_ReportDetailTab,
    IssueReport_SendReportTab,
    IssueReportCategory
}
