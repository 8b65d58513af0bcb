using Awesome.Iiko.SailPlayClients;
using Resto.Front.Api;

namespace SailPlayPlugin.App.Helpers
{
    /// <summary>
    /// What the screens share, filled by the plugin's start.
    /// </summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        /// <summary>
        /// The session of the plugin window shown now.
        /// </summary>
        public static ViewSession ViewSession { get; set; }
        public static UserClient UserClient { get; set; }
        public static SenderClient SenderClient { get; set; }
        public static PluginConfig Config { get; set; }
    }
}
