/*
 * Holds one API key record: the key itself, an active flag with an optional end date, name and
 * contact details, and who created or last modified it and when.
 */
namespace Ralvaza.Open311.Models
{
    using System;

    public class ApiKeyDTO
    {
        public string Key { get; set; }

        public bool Active { get; set; }

        /// <summary>
        /// Nullable, so a key can have no end date; nothing in this class checks it against Active.
        /// </summary>
        public DateTime? ActiveUntil { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Contact { get; set; }

        public string ContactEmail { get; set; }

        public DateTime CreatedOn { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? ModifiedOn { get; set; }

        public string ModifiedBy { get; set; }
    }
}
