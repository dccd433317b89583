using System;
using System.Drawing;
using System.Windows.Forms;
using TorraTra.Helper;

namespace PluginHost
{
    /// <summary>
    /// The host's part of the monitor as a plug-in (IPlugin), and no more: it creates Form1, hands it the
    /// connection values through BeforeConnection, shows it and reads what a host reads from it.
    /// Arguments: [server [user [password [host [port]]]]], by default the sample server of stubs/server.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            ConnectValues values = new ConnectValues();
            values.CommonConnect = true;
            values.ServerName = args.Length > 0 ? args[0] : "TORRATRAS";
            values.UserName = args.Length > 1 ? args[1] : "ADMIN";
            values.UserPassword = args.Length > 2 ? args[2] : "ADMIN";
            values.MachineName = args.Length > 3 ? args[3] : "localhost";
            values.IsamPort = args.Length > 4 ? args[4] : "5597";

            ctreeACEMonitor.Form1 monitor = new ctreeACEMonitor.Form1();
            IPlugin plugin = monitor;
            plugin.SetIsPlugin();
            plugin.BeforeConnection += () => values;

            // The monitor connects when it is first activated or shown; this handler runs after that.
            monitor.Shown += (sender, e) =>
            {
                ToolBar toolBar = plugin.HideToolBar();
                Icon icon = plugin.GetImages();
                Console.WriteLine("PluginName: " + plugin.PluginName);
                Console.WriteLine("IsLogged: " + plugin.IsLogged);
                Console.WriteLine("ConnectionString: " + plugin.ConnectionString);
                Console.WriteLine("GetImages: " + (icon == null ? "none" : icon.Width + "x" + icon.Height + " icon"));
                Console.WriteLine("HideToolBar: tool bar hidden, " + (toolBar == null ? "none" : "one") + " handed to the host");
            };
            Application.Run(monitor);
        }
    }
}
