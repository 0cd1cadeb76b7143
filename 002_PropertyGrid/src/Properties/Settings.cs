/*
 * Holds the library's user-scoped settings (a new-install flag and the saved colour list) through
 * ApplicationSettingsBase, reached through one shared instance.
 */
using System.Configuration;
using System.Windows.Media;

namespace Velmetix.Properties
{
    /// <summary>
    /// The library's user settings: the saved colours of the colour picker.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>
        /// Reads true until a false value has been saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsNewInstall
        {
            get => (bool)this["IsNewInstall"];
            set => this["IsNewInstall"] = value;
        }

        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public Color[] SavedColors
        {
            get => (Color[])this["SavedColors"];
            set => this["SavedColors"] = value;
        }
    }
}
