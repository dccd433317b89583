/*
 * Defines the contract for a host to embed a plugin: BeforeConnection lets the plugin request
 * connection values, and members expose its toolbar, icon and login needs.
 */
using System.Windows.Forms;
using System.Drawing;

namespace TorraTra.Helper
{
    public delegate ConnectValues BeforeConnected();
    public interface IPlugin
    {
        event BeforeConnected BeforeConnection;
        ToolBar HideToolBar();
        Icon GetImages();
        void SetIsPlugin();
        bool IsAdvanced { get; }
        bool NeedsServer { get; }
        bool IsLogged { get; }
        string PluginName { get; }
        string ConnectionString { get; }
    }
}
