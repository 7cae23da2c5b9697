/*
 * Reports the closing of the topic opt-out dialogs to the tracking service. Each listener keeps
 * the content item id it was built with. Whether the dialog is dismissed or cancelled, it sends
 * one action for that id: a detail close for one class, a list close for the other.
 */
using System;
using Android.Content;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Types;

/// <summary>
/// Derives from Java.Lang.Object so Android can hold and call it as a Java dialog listener. One
/// instance can serve as both the dismiss listener and the cancel listener.
/// </summary>
internal class RefineTopicDialogDetailDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
{
    public long ContentItemId { get; set; }

    public RefineTopicDialogDetailDismissListener(long contentItemId)
    {
        this.ContentItemId = contentItemId;
    }

    public void OnDismiss(IDialogInterface dialog)
    {
        // The service is looked up on every call, not stored. It is registered as a single
        // instance, so each lookup returns the same object.
        var service = BootStrapper.Resolve<ITrackingService>();
        service.SendTrackableActionToServerNoWait(TrackableObjectType.ContentItem, ContentItemId, "TOPIC_OPT_OUT_DETAIL_CLOSE");
    }

    public void OnCancel(IDialogInterface dialog)
    {
        var service = BootStrapper.Resolve<ITrackingService>();
        service.SendTrackableActionToServerNoWait(TrackableObjectType.ContentItem, ContentItemId, "TOPIC_OPT_OUT_DETAIL_CLOSE");
    }
}

/// <summary>
/// Works like the detail listener but sends the list close action.
/// </summary>
internal class RefineTopicDialogListDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
{
    public long ContentItemId { get; set; }

    public RefineTopicDialogListDismissListener(long contentItemId)
    {
        this.ContentItemId = contentItemId;
    }

    public void OnDismiss(IDialogInterface dialog)
    {
        var service = BootStrapper.Resolve<ITrackingService>();
        service.SendTrackableActionToServerNoWait(TrackableObjectType.ContentItem, ContentItemId, "TOPIC_OPT_OUT_LIST_CLOSE");
    }

    public void OnCancel(IDialogInterface dialog)
    {
        var service = BootStrapper.Resolve<ITrackingService>();
        service.SendTrackableActionToServerNoWait(TrackableObjectType.ContentItem, ContentItemId, "TOPIC_OPT_OUT_LIST_CLOSE");
    }
}
