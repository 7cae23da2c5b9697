namespace comhub.Shared.Domain.Utilities
{    /// <summary>
    /// Represents a rectangular area on the Earth and consists of the south-west and north-east coordinates of a rectangle. Useful to set bounds for geoIP address to city mapping.
    /// </summary>
    public struct LatLngBounds
    {
        /// <summary>
        /// The fields are set only by the constructor, so a default LatLngBounds has both corners
        /// at 0,0.
        /// </summary>
        private GeoCoordinate southWest;

        private GeoCoordinate northEast;

        public GeoCoordinate SouthWest
        {
            get { return southWest; }
        }

        public GeoCoordinate NorthEast
        {
            get { return northEast; }
        }

        /// <summary>
        /// The corners are stored as given. Nothing checks that southWest really lies south and
        /// west of northEast.
        /// </summary>
        public LatLngBounds(GeoCoordinate southWest, GeoCoordinate northEast)
        {
            this.southWest = southWest;
            this.northEast = northEast;
        }
    }
	
    /// <summary>
    /// Some standard LatLngBounds to set bounds for geoIP address to city mapping.
    /// </summary>
    public static class StandardLatLngBounds
    {
        /// <summary>
        /// Northern and Southern Latitude deviation for NZ and AU IP address to city mapping.
        /// </summary>
        public const double LatDeviationForBounds = 0.5;

        /// <summary>
        /// Western and Eastern Longitude deviation for NZ and AU IP address to city mapping.
        /// </summary>
        public const double LngDeviationForBounds = 0.5;

        /// <summary>
        /// The bounds run from -46.6 to -34.4 latitude and 167.6 to 178.4 longitude. Like every
        /// corner here, each is written latitude first.
        /// </summary>
        public static readonly LatLngBounds NZLatLngBounds = new LatLngBounds(new GeoCoordinate(-46.615259, 167.596624), new GeoCoordinate(-34.419216, 178.428121));

        public static readonly LatLngBounds AusLatLngBounds = new LatLngBounds(new GeoCoordinate(-43.644444, 113.155), new GeoCoordinate(-10.689167, 153.637222));
    }
}
