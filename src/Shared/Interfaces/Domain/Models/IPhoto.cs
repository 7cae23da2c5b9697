namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// This is the interface for IPhoto, it has an optional ILocation which should be geo 
    /// data as part of the image itself. This LocationId can be passed back to server
    /// in the attachment meta data, but this too is optional.
    /// </summary>
    public interface IPhoto : IBaseModel
    {
        string PhotoId { get; set; } //guid (64 chars)
        /// <summary>
        /// Null means the file is not yet stored or failed to store.
        /// </summary>
        string Url { get; set; } //Local filepath of the photo, will be null is it's not yet uploaded (or failed on upload)
        string ThumbnailUrl { get; set; } // Local filepath of the thumbnail of the photo, will be null is it's not yet uploaded (or failed on upload)
        string IssueReportId { get; set; } //guid report Id that this phot is associated with. (Needs to be set)
        /// <summary>
        /// Optional; it is filled from the photo's geo data when present and is used for
        /// FROM_PHOTO_LOCATION.
        /// </summary>
        ILocation Location { get; set; } //optional location of where the photo was taken
    }
}
