/*
 * Names a group of services with an icon; the constructor starts Services as an empty list, so
 * callers can add to it without a null check.
 */
using System.Collections.Generic;

namespace BriveRa.Models
{
    public class Open311Category
    {
        public string Name { get; set; }

        public List<Open311Service> Services { get; set; }

        public string Icon { get; set; }

        public Open311Category(string name, string icon)
        {
            Services = new List<Open311Service>();
            Name = name;
            Icon = icon;
        }
    }
}
