/*
 * Request parameters for discovery: extension and latitude and longitude as strings, plus the same
 * format parsing as GeoreportRequestBase.
 */
namespace Ralvaza.Open311.Models.Georeport
{
    using System;
    using System.Xml.Serialization;

    public class GeoreportRequestDiscovery
    {
        public string ext { get; set; }

        public string lat { get; set; }

        /// <summary>
        /// Capitalized because long is a C# keyword. Like lat, it stays a string and is not parsed
        /// here.
        /// </summary>
        public string Long { get; set; }

        /// <summary>
        /// Same rules as GeoreportRequestBase.GetResponseFormat: empty gives xml, parsing ignores
        /// case, and a bad value throws InvalidOperationException.
        /// </summary>
        public GeoreportResponseFormat GetResponseFormat()
        {
            if (string.IsNullOrEmpty(this.ext))
            {
                return GeoreportResponseFormat.xml;
            }

            GeoreportResponseFormat result;

            if (!Enum.TryParse(this.ext, true, out result))
            {
                throw new InvalidOperationException($"Invalid format = {this.ext}");
            }

            return result;
        }
    }
}
