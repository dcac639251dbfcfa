/*
 * Describes each customer-config setting once, linking its config key to the installer property,
 * the S_ property and the P_ parameter that carry it, together with how its value is interpreted.
 * ActionHelper walks this list in order both when it reads existing values and when it merges new
 * ones. The list is built on first access and reused after that.
 */
using System.Collections.Generic;

namespace AdvancedCustomAction.HelperObjects
{
    internal class CustomerConfigKeysProperties
    {
        /// <summary>
        /// Bool is the first member, so every entry that does not set Type is treated as Bool.
        /// </summary>
        internal enum ConfigType
        {
            Bool,
            String,
            NullableBool,
        }

        private static IList<CustomerConfigKeysProperties> keysPropertiesList;
        public static IList<CustomerConfigKeysProperties> KeysPropertiesList
        {
            get { return keysPropertiesList ?? (keysPropertiesList = Initialize()); }
        }

        private static IList<CustomerConfigKeysProperties> Initialize()
        {
            // Two entries share S_DISABLEPROGRAMUPDATE, so when values are read, the second one's
            // result is what that silent property keeps. The LicenseAccepted entry has no
            // ParamName or DefaultValue, and the reader skips it.
            return new List<CustomerConfigKeysProperties>
            {
                new CustomerConfigKeysProperties { KeyConfig = Constants.CONFIG_ALLOW_CHECK_FOR_APPLICATION_UPDATES, KeyInstaller = Constants.PROPERTY_DISABLE_PROGRAM_UPDATES, KeySilent = Constants.PROPERTY_S_DISABLE_PROGRAM_UPDATES, ParamName = Constants.PARAM_PROGRAM_UPDATE, InvertValue = true, DefaultValue = Constants.BOOLEAN_TRUE_VALUE},
                new CustomerConfigKeysProperties { KeyConfig = Constants.CONFIG_CHECK_FOR_APPLICATION_UPDATES_APPLICATION_SETTING, KeySilent = Constants.PROPERTY_S_DISABLE_PROGRAM_UPDATES, ParamName = Constants.PARAM_PROGRAM_UPDATE, InvertValue = true, DefaultValue = Constants.BOOLEAN_TRUE_VALUE},
                new CustomerConfigKeysProperties { KeyConfig = Constants.CONFIG_NO_WEB_PROXY_FOR_URIS, KeySilent = Constants.PROPERTY_S_BYPASS_PROXY, ParamName = Constants.PARAM_BYPASS, Type = ConfigType.String, DefaultValue = string.Empty},
                new CustomerConfigKeysProperties { KeyConfig = Constants.CONFIG_USE_WEB_PROXY_DEFAULT_CREDENTIALS, KeySilent = Constants.PROPERTY_S_USEDEFAULTCREDENTIALS_PROXY, ParamName = Constants.PARAM_CREDENTIALS, DefaultValue = string.Empty},
                new CustomerConfigKeysProperties { KeyConfig = Constants.CONFIG_LICENSE_ACCEPTED, KeyInstaller = Constants.PROPERTY_LICENSE_ACCEPTED, KeySilent = Constants.PROPERTY_LICENSE_ACCEPTED},
                new CustomerConfigKeysProperties { KeyConfig = Constants.CONFIG_CUSTOMER_EXPERIENCE_PROGRAM_ENABLED, KeySilent = Constants.PROPERTY_S_CUSTOMER_EXPERIENCE_PROGRAM_ENABLED, ParamName = Constants.PARAM_CUSTOMER_EXPERIENCE_PROGRAM_ENABLED, Type = ConfigType.NullableBool, DefaultValue = string.Empty}, 
                new CustomerConfigKeysProperties { KeyConfig = Constants.CONFIG_SHARED_SETTINGS_FULL_PATH, KeySilent = Constants.PROPERTY_S_SHARED_SETTINGS_FULL_PATH, ParamName = Constants.PARAM_SHARED_SETTINGS_FULL_PATH, Type = ConfigType.String, DefaultValue = string.Empty},
            };
        }

        internal string KeyConfig { get; set; }

        /// <summary>
        /// Optional; only entries that set it also get a UI-visible property written by
        /// ReadExistingValues.
        /// </summary>
        internal string KeyInstaller { get; set; }

        internal string KeySilent { get; set; }

        internal string ParamName { get; set; }

        /// <summary>
        /// Marks settings whose config meaning is the opposite of the property's, e.g.
        /// AllowCheckForApplicationUpdates false versus a disable-updates option set to true.
        /// </summary>
        internal bool InvertValue { get; set; }

        internal ConfigType Type { get; set; }

        /// <summary>
        /// Used by the merge when the resolved property is empty or "{}", and for a few false-like
        /// values.
        /// </summary>
        internal string DefaultValue { get; set; }
    }
}
