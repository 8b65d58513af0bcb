using Resto.Front.Api;
using SailPlayPlugin.App;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SailPlayPlugin.Tests
{
    /// <summary>
    /// The in-memory host with the seed data's menu and the plugin loaded into it, as the host does.
    /// </summary>
    internal static class TestHost
    {
        public static InMemoryHost Start()
        {
            var host = new InMemoryHost();
            host.AddMenuProduct("1001", "Капучино", 150);
            host.AddMenuProduct("1002", "Латте", 170);
            host.AddMenuProduct("1003", "Круассан", 120);
            host.AddMenuProduct("1004", "Чизкейк", 250);
            host.AddMenuProduct("1005", "Американо", 120);
            host.LoadPlugin<Plugin>();
            return host;
        }
    }
}
