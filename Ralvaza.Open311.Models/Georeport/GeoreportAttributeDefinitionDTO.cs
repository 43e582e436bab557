/*
 * Pascal-case version of an attribute definition, holding the same values as
 * GeoreportAttributeDefinition.
 */
namespace Ralvaza.Open311.Models.Georeport
{
    using System.Collections.Generic;

    public class GeoreportAttributeDefinitionDTO
    {
        /// <summary>
        /// Only DatatypeDescription and Values are created here. Description stays null until it is
        /// set.
        /// </summary>
        public GeoreportAttributeDefinitionDTO()
        {
            this.DatatypeDescription = new LocalizedStringDTO();
            this.Values = new List<GeoreportAttributeValueDTO>();
        }

        public bool Variable { get; set; }

        public string Code { get; set; }

        public GeoreportAttributeTypeDTO Datatype { get; set; }

        public bool Required { get; set; }

        public LocalizedStringDTO DatatypeDescription { get; set; }

        public int Order { get; set; }

        public LocalizedStringDTO Description { get; set; }

        public List<GeoreportAttributeValueDTO> Values { get; set; }

        public int MaxLength { get; set; }
    }
}
