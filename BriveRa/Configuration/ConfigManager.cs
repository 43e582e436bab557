using System.IO;
using System.Xml.Serialization;

namespace BriveRa.Configuration
{
    /// <summary>
    /// Holds the settings the app loaded at start-up.
    /// </summary>
    public sealed class ConfigManager
    {
        public static ConfigManager Instance { get; } = new ConfigManager();

        public Config Config { get; set; }

        private ConfigManager()
        {
        }

        /// <summary>
        /// Reads a Config.xml document; a malformed one throws InvalidOperationException.
        /// </summary>
        public static Config LoadConfiguration(Stream stream)
        {
            return (Config)new XmlSerializer(typeof(Config)).Deserialize(stream);
        }
    }
}
