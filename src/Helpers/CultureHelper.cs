using System.Resources;

namespace SailPlayPlugin.App.Helpers
{
    public static class CultureHelper
    {
        private static readonly ResourceManager Strings = new ResourceManager("SailPlayPlugin.Properties.Strings", typeof(CultureHelper).Assembly);

        /// <summary>
        /// A text from the plugin's string resources.
        /// </summary>
        public static string GetCultureString(string key) => Strings.GetString(key);
    }
}
