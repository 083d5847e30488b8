/*
 * Typed user-scoped settings over ApplicationSettingsBase: each property reads and writes the base
 * class's indexer under its own name and casts the result to its type. When no value has been
 * saved for the user, the attribute's default value is used. Changes are held in memory until Save
 * is called on Default.
 */
namespace PM5000RC.Properties
{
    /// <summary>
    /// The program's user settings, kept per Windows user.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// The whole process shares one instance, wrapped by Synchronized so that access to it is
        /// locked when several threads use it.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The saved connection list, as ConnectionSettingsViewModel serializes it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Setting
        {
            // The indexer key must match the property name exactly; a key with no matching setting
            // property makes the indexer throw SettingsPropertyNotFoundException.
            get { return ((string)(this["Setting"])); }
            set { this["Setting"] = value; }
        }

        /// <summary>
        /// AutoConnection and DaylySaveEnabled start as false and DailyPath as an empty string
        /// until the user saves other values.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoConnection
        {
            // The default text "False" is turned into a bool by the settings machinery, so the
            // cast here always sees a bool.
            get { return ((bool)(this["AutoConnection"])); }
            set { this["AutoConnection"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DaylySaveEnabled
        {
            get { return ((bool)(this["DaylySaveEnabled"])); }
            set { this["DaylySaveEnabled"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DailyPath
        {
            get { return ((string)(this["DailyPath"])); }
            set { this["DailyPath"] = value; }
        }

        /// <summary>
        /// The hash of Root's password; empty means the default password.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Password
        {
            get { return ((string)(this["Password"])); }
            set { this["Password"] = value; }
        }

        /// <summary>
        /// A culture name, such as en-US.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en-US")]
        public string CurrentLanguage
        {
            get { return ((string)(this["CurrentLanguage"])); }
            set { this["CurrentLanguage"] = value; }
        }
    }
}
