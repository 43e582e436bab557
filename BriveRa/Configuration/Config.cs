/*
 * Settings in a form that XmlSerializer can fill: a public class with a parameterless constructor
 * and public read-write properties. An element missing from the XML leaves its property at the
 * default value, which is null, 0, or the enum's zero value.
 */
using Ralvaza.Open311.Models;

namespace BriveRa.Configuration
{
    /// <summary>
    /// Settings read from Config.xml: one element per property, named like the property.
    /// </summary>
    public class Config
    {
        public TenantKindDTO TenantType { get; set; }

        public string PrinetorCloudApiKey { get; set; }

        public string PrinetorCloudBaseUrl { get; set; }

        public string GoogleApisBaseUrl { get; set; }

        public string TenantId { get; set; }

        public string HockeyAppIdAndroid { get; set; }

        /// <summary>
        /// XmlSerializer throws on an element that is not a whole number.
        /// </summary>
        public int TermsOfServiceVersion { get; set; }

        public string CityName { get; set; }

        public string DpoEmail { get; set; }

        public string CityTwitterLink { get; set; }

        public string CityFacebookLink { get; set; }

        public string CityWebSiteLink { get; set; }

        /// <summary>
        /// XmlSerializer reads doubles in XML's invariant format, so the decimal separator is a dot
        /// whatever the device culture.
        /// </summary>
        public double CityHallLatitude { get; set; }

        public double CityHallLongitude { get; set; }

        public string GoogleClientWebId { get; set; }

        /// <summary>
        /// Comma-separated scopes.
        /// </summary>
        public string GoogleLoginScope { get; set; }
    }
}
