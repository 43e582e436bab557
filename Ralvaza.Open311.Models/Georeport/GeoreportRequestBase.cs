/*
 * Common base for georeport requests: tenant, file extension, jurisdiction and locale, plus a way
 * to turn the extension into a response format.
 */
namespace Ralvaza.Open311.Models.Georeport
{
    using System;

    public abstract class GeoreportRequestBase
    {
        #region Properties

        public string tenant { get; set; }

        public string ext { get; set; }

        public string jurisdiction_id { get; set; }

        public string locale { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// A null or empty ext gives xml. Otherwise the name is parsed ignoring case, so "XML"
        /// gives xml. A name that fails to parse throws InvalidOperationException. Enum.TryParse
        /// also accepts numeric strings, so "7" parses even when no member has that value.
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

        #endregion
    }
}
