/*
 * Describes one reportable service: its codes and names, group data, option flags and the ordered
 * list of extra form fields, which the constructor starts empty.
 */
using System;
using System.Collections.Generic;

namespace BriveRa.Models
{
    public class Open311Service
    {
        /// <summary>
        /// The validation helpers in Tools read these flags with HasFlag to decide whether name,
        /// email, phone and photos are required.
        /// </summary>
        public Open311ServiceOption Options { get; set; }

        public string Description { get; set; }

        public string Group { get; set; }

        public string GroupIcon { get; set; }

        public string Keywords { get; set; }

        public bool Metadata { get; set; }

        public string ServiceCode { get; set; }

        public string ServiceName { get; set; }

        public Open311ServiceType Type { get; set; }

        public List<Open311ServiceAttributeDefinition> Attributes { get; set; }

        public Open311Service()
        {
            Attributes = new List<Open311ServiceAttributeDefinition>();
        }
    }
}
