/*
 * The five report wizard steps, numbered 0 to 4 in the order declared.
 */
namespace Selvavan.Antenno.Mobile.Shared.Types;

public enum IssueReportTab
{
    ReportType,
    Photo,
    Location,
    Detail,
    SendReport
}
