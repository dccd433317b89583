/*
 * Typed user settings for the main window's location and size, read and written through one shared
 * instance.
 */
using System.Configuration;
using System.Drawing;

namespace ctreeACEMonitor.Properties
{
    // User settings: the main window's place and size, kept between runs.
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so calls made on it from several threads are locked.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100, 100")]
        public Point form_Location
        {
            get { return (Point)this["form_Location"]; }
            set { this["form_Location"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1100, 750")]
        public Size form_Size
        {
            get { return (Size)this["form_Size"]; }
            set { this["form_Size"] = value; }
        }
    }
}
