/*
 * Central string table shared by the custom actions: file names under the application directory,
 * installer property names, names of passed parameters, keys written into the customer config
 * file, and the text forms used for booleans and empty values. One setting can appear under
 * several names: a P_ parameter given to the installer, an S_ property carried between actions,
 * sometimes a UI property, and a config key. CustomerConfigKeysProperties ties these names
 * together.
 */
namespace AdvancedCustomAction.HelperObjects
{
    internal class Constants
    {
        // configuration
        public const string CUSTOMER_CONFIG_NAME = "TaxWare.exe.customer.config";
        public const string TAX_KEY_FILE_NAME = "TaxKey.taxk";

        // property
        public const string PROPERTY_APP_DIR = "APPDIR";
        public const string TAXWARE_REGISTRY_BRANCH = @"HKEY_LOCAL_MACHINE\SOFTWARE\Contoso Software\TaxWare";
        public const string PATHTODATAFILES_REGISTRY_KEY = "PathToDataFiles";

        /// <summary>
        /// Boolean text as stored in the config file; the readers lowercase config values before
        /// comparing them with these.
        /// </summary>
        public const string BOOLEAN_FALSE_VALUE = "false";
        public const string BOOLEAN_TRUE_VALUE = "true";

        /// <summary>
        /// Passed parameters use 1 and 0, and ReadPassedPropertyValue maps 1 to "true" for ordinary
        /// flags.
        /// </summary>
        public const string PARAM_BOOLEAN_TRUE_VALUE = "1";
        public const string PARAM_BOOLEAN_FALSE_VALUE = "0";

        /// <summary>
        /// Treated the same as an empty value wherever a property or parameter is normalised.
        /// </summary>
        public const string INSTALLER_EMPTY_VALUE = "{}";

        // time format
        public const string DATETIME_FORMAT = "dd.MM.yyyy HH:mm:ss.ffff";

        /// <summary>
        /// Written as the NoWebProxyForUris value when the bypass option resolves to "true".
        /// </summary>
        public const string NO_WEB_PROXY_FOR_URIS_VALUE = "http://taxservices.contoso.example";
        public const string LICENSE_ACCEPTED_TRUE_VALUE = "Yes";

        public const string CUSTOM_ACTION_DATA_PROPERTY = "CustomActionData";
        /// <summary>
        /// Appended after the full file name, extension included, to name the copy kept in the temp
        /// folder.
        /// </summary>
        public const string EXTENSION_BACKUP = ".bak";
        public const string PROPERTY_DISABLE_PROGRAM_UPDATES = "DISABLEPROGRAMUPDATE";
        public const string PROPERTY_LICENSE_KEY = "LICENSEKEY";
        public const string PROPERTY_LICENSE_ACCEPTED = "LICAGREE";

        public const string CONFIG_ALLOW_CHECK_FOR_APPLICATION_UPDATES = "AllowCheckForApplicationUpdates";
        public const string CONFIG_CHECK_FOR_APPLICATION_UPDATES_APPLICATION_SETTING = "CheckForApplicationUpdatesApplicationSetting";
        public const string CONFIG_LICENSE_ACCEPTED = "LicenseAccepted";
        public const string CONFIG_NO_WEB_PROXY_FOR_URIS = "NoWebProxyForUris";
        public const string CONFIG_USE_WEB_PROXY_DEFAULT_CREDENTIALS = "UseWebProxyDefaultCredentials";
        public const string CONFIG_SHARED_SETTINGS_FULL_PATH = "SharedSettingsFullPath";
        public const string CONFIG_CUSTOMER_EXPERIENCE_PROGRAM_ENABLED = "CustomerExperienceProgramEnabled";

        public const string PARAM_PROGRAM_UPDATE = "P_DISABLEPROGRAMUPDATE";
        public const string PARAM_LICENSE = "P_LICENSEKEY";
        public const string PARAM_BYPASS = "P_BYPASSPROXY";
        public const string PARAM_CREDENTIALS = "P_USEDEFAULTCREDENTIALS";
        public const string PARAM_SHARED_SETTINGS_FULL_PATH = "P_SHAREDSETTINGSFULLPATH";
        public const string PARAM_CUSTOMER_EXPERIENCE_PROGRAM_ENABLED = "P_CEPE";

        public const string PROPERTY_S_DISABLE_PROGRAM_UPDATES = "S_DISABLEPROGRAMUPDATE";
        public const string PROPERTY_S_LICENSE_KEY = "S_LICENSEKEY";
        public const string PROPERTY_S_BYPASS_PROXY = "S_BYPASSPROXY";
        public const string PROPERTY_S_USEDEFAULTCREDENTIALS_PROXY = "S_USEDEFAULTCREDENTIALS";
        public const string PROPERTY_S_TEMP_PATH = "S_TEMPPATH";
        public const string PROPERTY_S_SHARED_SETTINGS_FULL_PATH = "S_SHAREDSETTINGSFULLPATH";
        public const string PROPERTY_S_CUSTOMER_EXPERIENCE_PROGRAM_ENABLED = "S_CEPE";
    }
}
