namespace comhub.Shared.Domain.Utilities
{
	/// <summary>
	/// State object that represents a geographical co-ordinate of latitude and longitude. Note that it is important
	/// that latitude and longitude are treated as a pair, hence the use of this type.
	/// </summary>
	public struct GeoCoordinate
	{
		/// <summary>
		/// The coordinate is immutable. Latitude and longitude are set together in the constructor
		/// and can never be changed one without the other.
		/// </summary>
		private readonly double latitude;

		private readonly double longitude;

		public double Latitude
		{
			get { return latitude; }
		}

		public double Longitude
		{
			get { return longitude; }
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="GeoCoordinate" /> struct.
		/// </summary>
		/// <param name='latitude'>The latitude of the geographical coordinate, in degrees.</param>
		/// <param name='longitude'>The longitude of the geographical coordinate, in degrees.</param>
		public GeoCoordinate(double latitude, double longitude)
		{
			// No range checking is done, so values outside -90..90 or -180..180 are stored as
			// given.
			this.latitude = latitude;
			this.longitude = longitude;
		}

		/// <summary>
		///     Returns a <see cref="System.String" /> that represents the current <see cref="GeoCoordinate" />, as a comma
		///     separated pair of values.
		/// </summary>
		/// <returns>A <see cref="System.String" /> that represents the current <see cref="GeoCoordinate" />.</returns>
		public override string ToString()
		{
			// The output has latitude first, for example "-36.84378,174.7656577". The numbers
			// are written with a decimal point whatever the current culture.
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", Latitude, Longitude);
		}
	}

	/// <summary>
	/// Some standard <see cref="GeoCoordinate"/>s, used as defaults for searching user location coordinates.
	/// </summary>
	public static class StandardGeoCoordinates
	{
		#region NZ

		/// <summary>
		/// Represents a coordinate at the centre of Auckland's downtown area. Used as a default location.
		/// </summary>
		public static readonly GeoCoordinate NZ_Auckland = new GeoCoordinate(-36.84378, 174.7656577);

        /// <summary>
        /// Represents a coordinate at the centre of Christchurch's downtown area. Used as a default location.
        /// </summary>
        public static readonly GeoCoordinate NZ_Christchurch = new GeoCoordinate(-43.52565, 172.639847);

		/// <summary>
		///     Represents a coordinate at the centre of Wellington's downtown area. Used as a default location.
		/// </summary>
		public static readonly GeoCoordinate NZ_Wellington = new GeoCoordinate(-41.2888, 174.7767);

        /// <summary>
        /// Represents a coordinate at the centre of Taupo's downtown area. Used as a default location.
        /// </summary>
        public static readonly GeoCoordinate NZ_Taupo = new GeoCoordinate(-38.68917, 176.07333);

		#endregion
		
		#region AU

        /// <summary>
        /// Represents a coordinate at the centre of Perth's downtown area. Used as a default location.
        /// </summary>
        public static readonly GeoCoordinate AU_Perth = new GeoCoordinate(-31.952222, 115.858889);

        /// <summary>
        /// Represents a coordinate at the centre of Sydney's downtown area. Used as a default location.
        /// </summary>
        public static readonly GeoCoordinate AU_Sydney = new GeoCoordinate(-33.865, 151.209444);
		#endregion
	}
}
