using System;

namespace BriveRa.Models.Geo
{
    /// <summary>
    /// Immutable from outside the assembly: the constructor range-checks latitude to [-90, 90] and
    /// longitude to [-180, 180], but internal setters skip that check.
    /// </summary>
    public class GeoCoordinate : IEquatable<GeoCoordinate>
    {
        public double Latitude { get; internal set; }
        public double Longitude { get; internal set; }

		/// <summary>
		/// The default instance is (0, 0), which compares equal to any other (0, 0) coordinate.
		/// </summary>
		public GeoCoordinate() : this(0, 0) {}

		public GeoCoordinate(double latitude, double longitude)
		{
			if (latitude > 90.0 || latitude < -90.0)
				throw new ArgumentOutOfRangeException("latitude");

			if (longitude > 180.0 || longitude < -180.0)
				throw new ArgumentOutOfRangeException("longitude");

			this.Latitude = latitude;
			this.Longitude = longitude;
		}

        /// <summary>
        /// Indicates whether two instances are equal.
        /// </summary>
        /// <param name="other">GeoCoordinate to compare.</param>
        public bool Equals(GeoCoordinate other)
        {
            // Uses the overloaded == operator, so a null argument yields false without recursing
            // into this method.
            if (other == null)
                return false;

            // Exact double comparison: values that differ only by rounding are not equal.
            if (this.Latitude == other.Latitude && this.Longitude == other.Longitude)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Overrides Equals.
        /// </summary>
        /// <param name="obj">GeoCoordinate to compare.</param>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            GeoCoordinate geoCoordinate = obj as GeoCoordinate;
            if (geoCoordinate == null)
                return false;

            return Equals(geoCoordinate);
        }

        /// <summary>
        /// Overrides GetHashCode.
        /// </summary>
        public override int GetHashCode()
        {
            // Built from the same two values Equals compares, so equal coordinates hash alike.
            return Latitude.GetHashCode() ^ Longitude.GetHashCode();
        }

        /// <summary>
        /// Overrides the == operator.
        /// </summary>
        /// <param name="coordinate1">GeoCoordinate to compare.</param>
        /// <param name="coordinate2">GeoCoordinate to compare.</param>
        /// <returns>True if coordinate1 equals coordinate2.</returns>
        public static bool operator ==(GeoCoordinate coordinate1, GeoCoordinate coordinate2)
        {
            // The object casts keep these null checks from calling this operator again and
            // recursing.
            if ((((object)coordinate1) == null) || (((object)coordinate2) == null))
                return Object.Equals(coordinate1, coordinate2);

            return coordinate1.Equals(coordinate2);
        }

        /// <summary>
        /// Overrides the != operator.
        /// </summary>
        /// <param name="coordinate1">GeoCoordinate to compare.</param>
        /// <param name="coordinate2">GeoCoordinate to compare.</param>
        /// <returns>True if coordinate1 does not equal coordinate2.</returns>
        public static bool operator !=(GeoCoordinate coordinate1, GeoCoordinate coordinate2)
        {
            return !(coordinate1 == coordinate2);
        }

        /// <summary>
        /// Calculates the distance between two coordinates. 
        /// </summary>
        /// <param name="targetCoordinates">The target coordinates for the calculation.</param>
        public double DistanceTo(GeoCoordinate targetCoordinates)
        {
            return this.DistanceTo(targetCoordinates, UnitOfLength.Kilometers);
        }

        /// <summary>
        /// Calculates the distance between two coordinates using specified unit of length.
        /// </summary>
        /// <param name="targetCoordinates">The target coordinates for the calculation.</param>
        /// <param name="unitOfLength">Unit of length to use.</param>
        public double DistanceTo(GeoCoordinate targetCoordinates, UnitOfLength unitOfLength)
        {
            // Spherical law of cosines on degrees converted to radians. Coordinates (0, 0) to (0,
            // 1) give an angle of 1 degree, which becomes 60 * 1.1515 = 69.09 miles, about 111.2
            // km.
            double baseRad = Math.PI * this.Latitude / 180;
            double targetRad = Math.PI * targetCoordinates.Latitude / 180;
            double dtheta = this.Longitude - targetCoordinates.Longitude;
            double theta = Math.PI * dtheta / 180;

            double dist =
                Math.Sin(baseRad) * Math.Sin(targetRad) + Math.Cos(baseRad) *
                Math.Cos(targetRad) * Math.Cos(theta);

            // Rounding can push the cosine slightly above 1 for identical or very close points, so
            // it is clamped to [-1, 1] before Acos, which would return NaN.
            dist = Math.Acos(Math.Max(-1, Math.Min(1, dist)));
            dist = dist * 180 / Math.PI;
            // One degree is 60 nautical miles, and 1.1515 turns those into statute miles, so every
            // unit is derived from miles.
            dist = dist * 60 * 1.1515;

            return unitOfLength.ConvertFromMiles(dist);
        }

        /// <summary>
        /// Private constructor: only the three static instances below exist; each holds the factor
        /// that converts miles into its unit.
        /// </summary>
        public class UnitOfLength
        {
            private readonly double _fromMilesFactor;

            private UnitOfLength(double fromMilesFactor)
            {
                this._fromMilesFactor = fromMilesFactor;
            }

            public double ConvertFromMiles(double input)
            {
                return input * _fromMilesFactor;
            }

            public static UnitOfLength Kilometers = new UnitOfLength(1.609344);
			public static UnitOfLength NauticalMiles = new UnitOfLength(0.8684);
			public static UnitOfLength Miles = new UnitOfLength(1);
        }		
    }
}
