/*
 * Georeport settings for a tenant: active flag, API keys, service definitions, locales and a map
 * location.
 */
namespace Ralvaza.Open311.Models
{
    using System.Collections.Generic;

    using Ralvaza.Open311.Models.Georeport;

    using Newtonsoft.Json;

    public class GeoreportApiServiceDTO
    {
        /// <summary>
        /// The three lists start empty. Location stays null.
        /// </summary>
        public GeoreportApiServiceDTO()
        {
            this.ServicesDefinition = new List<GeoreportServiceDTO>();
            this.Keys = new List<ApiKeyDTO>();
            AvailableLocales = new List<string>();
        }

        public bool Active { get; set; }

        public List<ApiKeyDTO> Keys { get; set; }

        public List<GeoreportServiceDTO> ServicesDefinition { get; set; }

        /// <summary>
        /// Nothing here checks that DefaultLocale is one of AvailableLocales.
        /// </summary>
        public string DefaultLocale { get; set; }

        public List<string> AvailableLocales { get; set; }

        public GeoreportPointDTO Location { get; set; }
    }
}
