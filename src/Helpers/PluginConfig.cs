using System.IO;
using System.Xml.Serialization;

namespace SailPlayPlugin.App.Helpers
{
    /// <summary>
    /// Settings read at start from SailPlayPlugin.config.xml beside the plugin.
    /// </summary>
    public class PluginConfig
    {
        /// <summary>
        /// Whether points written off after a check-in by phone need the guest's SMS code first.
        /// </summary>
        public bool IsEnabledPhoneCheckinSmsVerefication { get; set; }

        public static PluginConfig Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (PluginConfig)new XmlSerializer(typeof(PluginConfig)).Deserialize(stream);
            }
        }
    }
}
