namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// This is the interface for our ContentItemPlace which is the place that a ContentItem is associated with
    /// </summary>
    public interface IContentItemPlace : IBaseModel
    {
        /// <summary>
        /// Join record between a content item and a saved place; there is one row per pair.
        /// </summary>
        long ContentItemPlaceId { get; set; }

        long PlaceId { get; set; }

        /// <summary>
        /// ContentItemId is here because we save ContentItemPlaceIds when saving a ContentItem, however this
        /// is filled later on by Mobile, Web-Api doesn't save this
        /// </summary>
        long ContentItemId { get; set; }
    }
}
