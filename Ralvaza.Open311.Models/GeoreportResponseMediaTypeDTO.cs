/*
 * Two response formats; StringEnumConverter writes them as "Xml" and "Json", keeping that casing.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralvaza.Open311.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GeoreportResponseMediaTypeDTO
    {
        Xml,        
        Json
    }
}
