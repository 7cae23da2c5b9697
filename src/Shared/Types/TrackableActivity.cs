using System;

namespace Selvavan.Antenno.Mobile.Shared.Types;

/// <summary>
/// One step the user took on a report, sent later in a list; its time is the moment it is made.
/// </summary>
public class TrackableActivity
{
    public string Activity { get; set; }
    public DateTime ActivityDateTime { get; } = DateTime.Now;
    public TrackableObjectType? ObjectType2 { get; set; }
    public long? ObjectId2 { get; set; }
}
