/*
 * Sorting choice for a request list: a field name and a direction.
 */
namespace Ralvaza.Open311.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class RequestSortOptionsViewModel
    {
        public string sort { get; set; }

        /// <summary>
        /// Json.NET reads and writes the direction by member name.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SortOrder order { get; set; }
    }
}
