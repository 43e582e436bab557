/*
 * One allowed value for an attribute: a key and its localized display name.
 */
namespace Ralvaza.Open311.Models.Georeport
{
    public class GeoreportAttributeValue
    {
        public string key { get; set; }

        public LocalizedString name { get; set; }
    }
}
