/*
 * Plain settable data. Only Required is read by the request validation helper, and a definition's
 * position in its service's list is what links it to a submitted answer.
 */
using System.Collections.Generic;
using BriveRa.Utils;
namespace BriveRa.Models
{
    /// <summary>
    /// An extra field of a service's report form.
    /// </summary>
    public class Open311ServiceAttributeDefinition
    {
        public Open311ServiceAttributeDefinition()
        {
        }
        public bool Variable { get; set; }
        public string Code { get; set; }
        public Open311ServiceAttributeType Datatype { get; set; }
        public bool Required { get; set; }
        public string DatatypeDescription { get; set; }
        public int Order { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays null until assigned.
        /// </summary>
        public List<Open311ServiceAttributeValue> Values { get; set; }
    }
}
