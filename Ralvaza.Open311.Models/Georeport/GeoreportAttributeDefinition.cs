/*
 * Defines one service attribute in wire form, with snake_case names, a data type, a required flag,
 * display order, localized text and its allowed values.
 */
namespace Ralvaza.Open311.Models.Georeport
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class GeoreportAttributeDefinition
    {
        public bool variable { get; set; }

        public string code { get; set; }

        public GeoreportAttributeType datatype { get; set; }

        /// <summary>
        /// The @ prefix only escapes the word, so the property name is still required.
        /// </summary>
        public bool @required { get; set; }

        public LocalizedString datatype_description { get; set; }

        public int order { get; set; }

        public LocalizedString description { get; set; }

        public List<GeoreportAttributeValue> values { get; set; }

        public int max_length { get; set; }
    }
}
