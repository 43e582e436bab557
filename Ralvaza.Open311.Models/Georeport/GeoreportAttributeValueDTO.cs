/*
 * Pascal-case version of one allowed attribute value: a key and its localized name.
 */
namespace Ralvaza.Open311.Models.Georeport
{
    public class GeoreportAttributeValueDTO
    {
        public string Key { get; set; }

        public LocalizedStringDTO Name { get; set; }
    }
}
