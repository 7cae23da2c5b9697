/*
 * Kinds of tracked events, numbered 0 to 8 in the order declared, so inserting a member shifts the
 * later values.
 */
namespace Selvavan.Antenno.Mobile.Shared.Types;

public enum TrackEventType
{
    NavigateTo,
    LogMessage,
    CreateLocalNotification,
    WebServiceCall,
    PushNotificationHandling,
    GooglePlayServiceCall,
    IssueReportUpload,
    ShareAPost,
    UnexpectedNullImage
}
