namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// This is the interface for ILocation, a geographic location with optional
    /// coordinates. Its LocationId can be passed back to server
    /// in the attachment meta data, but this too is optional.
    /// </summary>
    public interface ILocation : IBaseModel
    {
        /// <summary>
        /// A 64-character GUID string, not a number.
        /// </summary>
        string LocationId { get; set; } //guid (64 chars)
        /// <summary>
        /// Null coordinates mean no location is known, not a location at 0,0.
        /// </summary>
        double? Lat { get; set; }
        double? Lng { get; set; } 

    }
}
