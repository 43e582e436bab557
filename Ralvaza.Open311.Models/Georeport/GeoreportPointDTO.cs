/*
 * A GeoJSON-style point with range checks in one constructor and named accessors over the
 * coordinates array.
 */
namespace Ralvaza.Open311.Models.Georeport
{
    using System;
    using System.Xml.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class GeoreportPointDTO
    {
        #region Constructors

        /// <summary>
        /// Skips validation and gives { 0, 0 }.
        /// </summary>
        public GeoreportPointDTO()
        {
            this.type = GeoreportPointTypeDTO.Point;
            this.coordinates = new double[2];
        }

        /// <summary>
        /// The bounds are inclusive: (-180, 90) is accepted, while (180.5, 0) or (0, -91) throws
        /// ArgumentException. Longitude is checked before latitude, so (200, 100) reports the
        /// longitude error.
        /// </summary>
        public GeoreportPointDTO(double Long, double Lat)
        {
            if (Long > 180 || Long < -180)
            {
                throw new ArgumentException("Long must be in range [-180, 180]");
            }

            if (Lat > 90 || Lat < -90)
            {
                throw new ArgumentException("Lat must be in range [-90, 90]");
            }

            this.coordinates = new double[] { Long, Lat };
            this.type = GeoreportPointTypeDTO.Point;
        }

        #endregion

        #region Public Fields

        /// <summary>
        /// Public fields rather than properties, so they can be reassigned without going through
        /// the checks in the constructor.
        /// </summary>
        public GeoreportPointTypeDTO type;

        public double[] coordinates;

        #endregion

        #region Public Properties

        /// <summary>
        /// Reads index 1 of coordinates, so the array needs at least two items. JsonIgnore keeps it
        /// out of the JSON, where coordinates already holds the value.
        /// </summary>
        [JsonIgnore]
        public double Latitude
        {
            get
            {
                return this.coordinates[1];
            }
        }

        /// <summary>
        /// Reads index 0 of coordinates.
        /// </summary>
        [JsonIgnore]
        public double Longitude
        {
            get
            {
                return this.coordinates[0];
            }

        }

        #endregion
    }
}
