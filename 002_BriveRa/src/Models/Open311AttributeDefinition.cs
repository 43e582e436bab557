using BriveRa.Utils;
namespace BriveRa.Models
{
    /// <summary>
    /// Holds no members and is visible only inside this assembly.
    /// </summary>
    internal class Open311AttributeDefinition
    {
        public Open311AttributeDefinition()
        {
        }
    }
}
