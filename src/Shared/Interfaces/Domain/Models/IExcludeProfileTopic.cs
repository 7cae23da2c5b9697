namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// This is the interface for our ExcludedProfileTopic which is an excluded topic for a Profile ie: (Report a Problem) is assigned to the Profile
    /// </summary>
    public interface IExcludeProfileTopic
    {
        /// <summary>
        /// Excludes a topic for a whole config profile, not for a single place.
        /// </summary>
        long ExcludeProfileTopicId { get; set; }

        long ConfigProfileId { get; set; }

        long TopicId { get; set; }

        long ContentItemId { get; set; }
    }
}
