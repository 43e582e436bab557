/*
 * Holds one geocoded place as separate address parts, a coordinate and a text supplied by a
 * geocoding service, and builds its own display line from the parts when asked. Formatted caches
 * what it builds in _formatted, while ToString returns only FormattedByService, so the two texts
 * can differ.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using BriveRa.Models.Geo;

namespace BriveRa.Models
{
    public class Address
    {
        public string PlaceId { get; set; }

        public GeoCoordinate Location { get; set; }

        public string Type { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string CountryCode { get; set; }

        public string County { get; set; }

        public string HouseNumber { get; set; }

        public string Postcode { get; set; }

        public string Residential { get; set; }

        public string Road { get; set; }

        public string State { get; set; }

        public string Suburb { get; set; }

        /// <summary>
        /// Cache for Formatted. Once it holds non-blank text the getter returns it as is, so later
        /// changes to the parts do not show up.
        /// </summary>
        private string _formatted;

        public string Formatted
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_formatted))
                {
                    var builder = new StringBuilder();
                    if (!string.IsNullOrWhiteSpace(HouseNumber))
                    {
                        builder.Append(HouseNumber);
                        builder.Append(" ");
                    }

                    if (!string.IsNullOrWhiteSpace(Road))
                    {
                        builder.Append(Road);
                        builder.Append(", ");
                    }

                    if (!string.IsNullOrWhiteSpace(Postcode))
                    {
                        builder.Append(Postcode);
                        builder.Append(" ");
                    }

                    if (!string.IsNullOrWhiteSpace(City))
                    {
                        builder.Append(City);
                        builder.Append(", ");

                    }

                    if (!string.IsNullOrWhiteSpace(Country))
                    {
                        builder.Append(Country);
                    }

                    // Each part carries its own trailing separator, so the end must be trimmed.
                    // With only house number 12, road Main St and city Springfield, the builder
                    // holds "12 Main St, Springfield, " and the result is "12 Main St,
                    // Springfield". If every part is blank the result is empty and is rebuilt on
                    // the next read.
                    _formatted = builder.ToString().Trim(' ', ',');
                }

                return _formatted;
            }
        }

        public string FormattedByService { get; set; }

        public override string ToString()
        {
            return FormattedByService ?? string.Empty;
        }
    }
}
