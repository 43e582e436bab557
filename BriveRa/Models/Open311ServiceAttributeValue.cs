/*
 * Pairs a key with a display name, both set by the constructor and still writable afterwards.
 */
namespace BriveRa.Models
{
    public class Open311ServiceAttributeValue
    {
        public Open311ServiceAttributeValue(string key, string name)
        {
            Key = key;
            Name = name;
        }

        public string Key { get; set; }

        public string Name { get; set; }
    }
}
