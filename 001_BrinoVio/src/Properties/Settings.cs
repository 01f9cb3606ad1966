/*
 * Defines the program's user-scoped settings, each stored under a key equal to its property name
 * and reached through Settings.Default. Values are kept per user by the .NET configuration system,
 * and a change outlasts the session only after Save is called on the instance.
 */
using System.Collections.Generic;
using System.Configuration;

namespace BrinoVio.Properties
{
    /// <summary>
    /// User settings of the program (activation data, licence colour state, hot keys, captured lists).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that its members can be used from more than one
        /// thread.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The value is held as a string whose default is the text "True", so reading it does not
        /// give a bool.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public string ColorSetting
        {
            get { return (string)this["ColorSetting"]; }
            set { this["ColorSetting"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActivateUser
        {
            get { return (string)this["ActivateUser"]; }
            set { this["ActivateUser"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActivateMail
        {
            get { return (string)this["ActivateMail"]; }
            set { this["ActivateMail"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActivateCity
        {
            get { return (string)this["ActivateCity"]; }
            set { this["ActivateCity"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActivateCompany
        {
            get { return (string)this["ActivateCompany"]; }
            set { this["ActivateCompany"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActivateCountry
        {
            get { return (string)this["ActivateCountry"]; }
            set { this["ActivateCountry"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SavedCapturedLists
        {
            get { return (string)this["SavedCapturedLists"]; }
            set { this["SavedCapturedLists"] = value; }
        }

        /// <summary>
        /// With no DefaultSettingValue, this list is null until it is first assigned, and it is
        /// saved as XML.
        /// </summary>
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public List<string> CommandsList
        {
            get { return (List<string>)this["CommandsList"]; }
            set { this["CommandsList"] = value; }
        }
    }
}
