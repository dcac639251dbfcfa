/*
 * Carries customer settings and the license key across an install or upgrade. ReadExistingValues
 * fills installer properties from passed parameters or the current config file. Backup copies that
 * file to the temp folder and records the folder in S_TEMPPATH.
 * MergeAndUpdateValuesToCustomerConfig reads the backup or the original, applies the resolved S_
 * values for each CustomerConfigKeysProperties entry, writes to the original path and then deletes
 * the backup. The backup, merge, cleanup and license-writing paths take their inputs from
 * CustomActionData as pipe-separated key,value pairs, and most failures are logged and returned as
 * false.
 */
using AdvancedCustomAction.HelperObjects;
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;

namespace AdvancedCustomAction.Logic
{
    internal class ActionHelper
    {
        /*
         * Wichtig: Konfigurationsdatei dürfen nicht direkt bearbeitet werden
         * daher vorher eine Kopie kreieren
         */
        public static bool Backup(Session session)
        {
            // get value to params for checking paths
            IDictionary<string, string> propertyAndParamKeyToValueDictionary = GetResolvedKeyValuePairs(session);
            try
            {
                string configOriginal;
                // A missing APPDIR entry and a missing file both count as nothing to back up and
                // return true, so a first install does not fail here.
                if (!TryGetExistingConfigFile(session, propertyAndParamKeyToValueDictionary, out configOriginal))
                {
                    // the config file does not exists, no need to write the new values and backup
                    return true;
                }

                // The merge and Cleanup must get this same folder through S_TEMPPATH in their
                // CustomActionData, or they cannot find the backup.
                string tempPath = Path.GetTempPath();

                // write the path of the temp folder to property S_TEMPPATH for using 
                // later when the CustomerConfig needs to be manipulated
                session[Constants.PROPERTY_S_TEMP_PATH] = tempPath;

                string configBackup;
                // Only the computed path is needed here; the existence result is ignored because
                // File.Copy with overwrite replaces any backup left over from an earlier run.
                TryGetBackupConfigFile(session, tempPath, out configBackup);

                session.Log(string.Format(CultureInfo.InvariantCulture, "saving config file '{0}' to backup file '{1}'.", configOriginal, configBackup));

                File.Copy(configOriginal, configBackup, true);

                return true;
            }
            catch (Exception ex)
            {
                session.Log(string.Format(CultureInfo.InvariantCulture, "Cannot backup '{0}'.\r\n{1}", Constants.CUSTOMER_CONFIG_NAME, ex.Message));
                return false;
            }
        }

        /*
         * Die vorhandenen Werte werden aus der Konfigurationsdatei gelesen,
         * um danach Benutzereinstellungen zu vorherigen Einstellungen zu vergleichen
         */
        public static bool ReadExistingValues(Session session, string fullFilename)
        {
            // A missing file is not an error: the loop still runs, and each value comes from its
            // passed parameter or ends up empty.
            var existingConfigFile = new FileInfo(fullFilename);
            if (!existingConfigFile.Exists)
            {
                session.Log("No existing config file, '{0}'", fullFilename);
            }

            try
            {
                // The content stays null if the file is missing or its root is not
                // CustomerSettings, and then every config-file fallback below yields nothing.
                var existingConfigFileContent = !existingConfigFile.Exists
                    ? null
                    : CustomerSettingXmlHelper.ReadFile(fullFilename);

                foreach (var configKeyProperties in CustomerConfigKeysProperties.KeysPropertiesList)
                {
                    // ignore LicenseAccepted
                    if (configKeyProperties.KeyConfig.Equals(Constants.CONFIG_LICENSE_ACCEPTED))
                    {
                        // LicenseAccepted has no ParamName and is handled only by the merge, which
                        // stamps a new acceptance or keeps the existing one.
                        continue;
                    }

                    // try to get the value passed as parameter
                    var newValue = ReadPassedPropertyValue(session, configKeyProperties.ParamName);
                    session.Log("'{0}', pValue: {1}", configKeyProperties.ParamName, newValue == null);

                    // if the value is not null, save it to installer property and silent installer property
                    string value = null;
                    // A passed parameter wins over the config file. ReadPassedPropertyValue
                    // returns null for absent, empty and "{}" values and, for ordinary flags, for
                    // "0" as well, so those cases fall back to the file.
                    if (newValue != null)
                    {
                        // the value of property is a string because type object can have Guid as value which could be empty
                        value = newValue.ToString();
                    }
                    else // if no value has been passed, try to get the old value from config file
                    {
                        if (existingConfigFileContent != null)
                        {
                            // The key comparison is exact and case-sensitive, while the value is
                            // lowercased so "True" and "true" are treated alike.
                            var keyValue = existingConfigFileContent.Settings.FirstOrDefault(p => p.Key.Equals(configKeyProperties.KeyConfig));
                            if (keyValue != null)
                            {
                                value = keyValue.Value.ToLowerInvariant();
                            }

                            session.Log("1, value from config: '{0}', {1}", configKeyProperties.KeyConfig, value);
                            // String settings keep their lowercased text; the boolean kinds are
                            // mapped to the forms that the installer properties expect.
                            if (value != null && configKeyProperties.Type != CustomerConfigKeysProperties.ConfigType.String)
                            {
                                // Example: AllowCheckForApplicationUpdates False is lowercased to
                                // "false" and becomes "true" for the disable-updates property;
                                // "true" or any other text gives an empty value, so the option is
                                // off.
                                if (configKeyProperties.InvertValue)
                                {
                                    // if a property for instance "AllowCheckForApplicationUpdates" is false, the value is used to check "Check for Updates"
                                    // therefore the value needs to be inverted
                                    value = value.Equals(Constants.BOOLEAN_FALSE_VALUE) 
                                        ? Constants.BOOLEAN_TRUE_VALUE 
                                        : string.Empty;
                                }
                                else if (value.Equals(Constants.BOOLEAN_TRUE_VALUE))
                                {
                                    value = Constants.BOOLEAN_TRUE_VALUE;
                                }
                                else
                                {
                                    // Any other value gives "false" for NullableBool, which keeps
                                    // an explicit no, but an empty value for Bool, which leaves
                                    // the installer property unset.
                                    value = (configKeyProperties.Type == CustomerConfigKeysProperties.ConfigType.NullableBool) 
                                        ? Constants.BOOLEAN_FALSE_VALUE 
                                        : string.Empty;
                                }
                            }

                            session.Log("2, value from config: '{0}', {1}", configKeyProperties.KeyConfig, value);
                        }
                    }

                    session.Log("3, value from config: '{0}', {1}", configKeyProperties.KeyConfig, value);
                    // A null here means neither a parameter nor the file supplied a value, so the
                    // property is cleared with an empty string.
                    value = value ?? string.Empty;

                    // special case, because the meaning is vice versa - 
                    // there are to specified values, proxy address or blank for direct access
                    if (configKeyProperties.KeyConfig.Equals(Constants.CONFIG_NO_WEB_PROXY_FOR_URIS))
                    {
                        // The config stores a proxy-bypass URI, but the installer option is a
                        // flag, so any non-empty value, such as a stored URI, becomes "true".
                        value = string.IsNullOrEmpty(value) ? string.Empty : Constants.BOOLEAN_TRUE_VALUE;
                    }

                    // set the installer property if exists
                    if (!string.IsNullOrEmpty(configKeyProperties.KeyInstaller))
                    {
                        // Only entries with KeyInstaller update a UI property. Every entry updates
                        // its S_ property, and the S_ names are what the merge looks up in
                        // CustomActionData.
                        session[configKeyProperties.KeyInstaller] = value;
                    }

                    // set the silent installer property
                    session[configKeyProperties.KeySilent] = value;
                    session.Log("set value '{0}' to property '{1}'", value, string.IsNullOrEmpty(configKeyProperties.KeyInstaller) ? configKeyProperties.KeySilent : configKeyProperties.KeyInstaller);
                }



                return true;
            }
            catch (Exception ex)
            {
                session.Log(string.Format(
                    CultureInfo.InvariantCulture,
                    "Cannot read existing values '{0}'.\r\n{1}",
                    fullFilename,
                    ex.Message));

                return false;
            }
        }

        /*
         * Die neuen Werte müssen in die Konfigurationsdatei eingefügt werden
         */
        public static bool MergeAndUpdateValuesToCustomerConfig(Session session)
        {
            // All inputs come from CustomActionData; settings whose S_ key is missing from it are
            // left untouched in the file.
            IDictionary<string, string> propertyAndParamKeyToValueDictionary = GetResolvedKeyValuePairs(session);
            var existingConfigFile = string.Empty;
            try
            {
                // if no config file exists, stop updating
                if (!TryGetExistingConfigFile(session, propertyAndParamKeyToValueDictionary, out existingConfigFile))
                {
                    session.Log("No existing original config file, '{0}'", existingConfigFile);
                    // Returning here still runs the finally block, so Cleanup is attempted even
                    // though nothing was merged.
                    return false;
                }

                string tempPath;
                // S_TEMPPATH is recorded by Backup; without it the backup cannot be located and
                // the merge stops.
                if (!TryGetValueToKey(session, propertyAndParamKeyToValueDictionary, Constants.PROPERTY_S_TEMP_PATH, out tempPath))
                {
                    session.Log("temppath installer property not found: '{0}'", Constants.PROPERTY_S_TEMP_PATH);
                    return false;
                }

                string backupConfigFile;
                // The copy taken by Backup is preferred as the starting content; if it is absent,
                // the original file serves as the base.
                if (!TryGetBackupConfigFile(session, tempPath, out backupConfigFile))
                {
                    session.Log("No existing backup config file, '{0}', trying to use original config file", backupConfigFile);
                    backupConfigFile = existingConfigFile;
                }

                // Malformed XML throws and is caught below, while a document with a different root
                // returns null and ends the merge with false.
                var customerSettingsFileContent = CustomerSettingXmlHelper.ReadFile(backupConfigFile);
                if (customerSettingsFileContent == null)
                {
                    session.Log("Cannot read config file, '{0}'", backupConfigFile);
                    return false;
                }

                foreach (var configKeyProperties in CustomerConfigKeysProperties.KeysPropertiesList)
                {
                    session.Log(configKeyProperties.KeySilent);
                    // if the property in the param dictionary is found, go on. else go on with the remaining properties
                    string property;
                    if (!TryGetValueToKey(session, propertyAndParamKeyToValueDictionary, configKeyProperties.KeySilent, out property))
                    {
                        continue;
                    }

                    // CEP may be null
                    if (configKeyProperties.KeyConfig.Equals(Constants.CONFIG_CUSTOMER_EXPERIENCE_PROGRAM_ENABLED) 
                        && string.IsNullOrEmpty(property))
                    {
                        // An empty customer-experience value means no choice was made, so the key
                        // is neither added nor changed and any existing value stays.
                        session.Log("'{0}' value: NULL", configKeyProperties.KeySilent);
                    }
                    else
                    {
                        // if property is null or empty or {} then use default value
                        if (configKeyProperties.KeyConfig.Equals(Constants.CONFIG_NO_WEB_PROXY_FOR_URIS))
                        {
                            // Only "true" turns the bypass on and writes the fixed service URI;
                            // empty, "{}" or any other text writes the empty default.
                            property = (string.IsNullOrEmpty(property) || property.Equals(Constants.INSTALLER_EMPTY_VALUE))
                                ? configKeyProperties.DefaultValue
                                : property.Equals(Constants.BOOLEAN_TRUE_VALUE)
                                    ? Constants.NO_WEB_PROXY_FOR_URIS_VALUE
                                    : configKeyProperties.DefaultValue;
                        }
                        else if (configKeyProperties.KeyConfig.Equals(Constants.CONFIG_USE_WEB_PROXY_DEFAULT_CREDENTIALS))
                        {
                            // Example: "false", empty or "{}" give the empty default, while "true"
                            // or any other non-empty text gives "true".
                            property = (string.IsNullOrEmpty(property) || property.Equals(Constants.INSTALLER_EMPTY_VALUE))
                                ? configKeyProperties.DefaultValue
                                : property.Equals(Constants.BOOLEAN_FALSE_VALUE)
                                    ? configKeyProperties.DefaultValue
                                    : Constants.BOOLEAN_TRUE_VALUE;
                        }
                        else if (configKeyProperties.KeyConfig.Equals(Constants.CONFIG_LICENSE_ACCEPTED))
                        {
                            // The "Yes" match ignores case, and acceptance is recorded as the
                            // current user and local time rather than as a flag.
                            if (!string.IsNullOrEmpty(property) && property.Equals(Constants.LICENSE_ACCEPTED_TRUE_VALUE, StringComparison.InvariantCultureIgnoreCase))
                            {
                                property = GetLicenseAcceptedValue(session);
                            }
                            else
                            {
                                // When the license is not accepted the value is empty, but an
                                // existing non-empty acceptance in the file is kept further down.
                                property = string.Empty;
                            }
                        }
                        else if (configKeyProperties.Type != CustomerConfigKeysProperties.ConfigType.String)
                        {
                            // Example: a disable-updates value of "true", or any other non-empty
                            // text, writes "false"; empty or "{}" writes the default "true", which
                            // allows update checks.
                            if (configKeyProperties.InvertValue)
                            {
                                // if a property for instance "AllowCheckForApplicationUpdates" is false, the value is
                                // used to check "Check for updates" therefore the value needs to be inverted
                                property = (string.IsNullOrEmpty(property) || property.Equals(Constants.INSTALLER_EMPTY_VALUE))
                                    ? configKeyProperties.DefaultValue
                                    : Constants.BOOLEAN_FALSE_VALUE;
                            }
                            else
                            {
                                // Only the customer-experience entry reaches this branch; "{}"
                                // gives its empty default, and other text is written lowercased.
                                property = (string.IsNullOrEmpty(property) || property.Equals(Constants.INSTALLER_EMPTY_VALUE))
                                    ? configKeyProperties.DefaultValue
                                    : property.ToLowerInvariant();
                            }
                        }
                        else
                        {
                            // The shared settings path is the string setting that reaches this
                            // branch; it is stored lowercased, and empty or "{}" gives the empty
                            // default.
                            property = (string.IsNullOrEmpty(property) || property.Equals(Constants.INSTALLER_EMPTY_VALUE))
                                ? configKeyProperties.DefaultValue
                                : property.ToLowerInvariant();
                        }

                        // Keys are matched case-sensitively, and a setting that is absent from the
                        // file is appended at the end of the list.
                        var keyValue = customerSettingsFileContent.Settings.FirstOrDefault(p => p.Key.Equals(configKeyProperties.KeyConfig));
                        if (keyValue == null)
                        {
                            customerSettingsFileContent.Settings.Add(new CustomerSetting
                            {
                                Key = configKeyProperties.KeyConfig,
                                Value = property
                            });
                        }
                        else
                        {
                            // an already recorded license acceptance is kept

                            if (configKeyProperties.KeyConfig.Equals(Constants.CONFIG_LICENSE_ACCEPTED))
                            {
                                // An existing non-empty acceptance wins, so the first recorded
                                // user and time are kept and a new stamp is written only where
                                // none exists.
                                var licenseAcceptedValue = keyValue.Value;
                                if (!string.IsNullOrEmpty(licenseAcceptedValue))
                                {
                                    property = licenseAcceptedValue;
                                }
                            }

                            session.Log("new value: '{0}'", property);
                            keyValue.Value = property;
                        }
                    }
                }

                // The merged result is written to the original path, not to the backup it was read
                // from.
                CustomerSettingXmlHelper.WriteFile(customerSettingsFileContent, existingConfigFile);

                return true;
            }
            catch (Exception ex)
            {
                session.Log(string.Format(
                    CultureInfo.InvariantCulture,
                    "Cannot set the new values to '{0}'.\r\n{1}",
                    existingConfigFile,
                    ex.Message));

                return false;
            }
            finally
            {
                // cleanup code after writing the config file
                Cleanup(session);
            }
        }

        /// <summary>
        /// Parses CustomActionData of the form KEY,value|KEY,value into a dictionary. Example:
        /// "APPDIR,C:\App\|S_TEMPPATH,C:\Temp\" gives two entries. A pair with no comma or with
        /// more than one comma is dropped, so a value that contains a comma is lost, and when a key
        /// repeats, the first value wins. Empty or whitespace data yields an empty dictionary.
        /// </summary>
        private static IDictionary<string, string> GetResolvedKeyValuePairs(Session session)
        {
            IDictionary<string, string> dictionary = new Dictionary<string, string>();

            string customActionData = session[Constants.CUSTOM_ACTION_DATA_PROPERTY];
            if (string.IsNullOrWhiteSpace(customActionData))
            {
                return dictionary;
            }

            foreach (string keyValuePair in customActionData.Split('|'))
            {
                if (!string.IsNullOrWhiteSpace(keyValuePair))
                {
                    string[] keyValuePairArray = keyValuePair.Split(',');
                    if (keyValuePairArray.Length == 2 && !dictionary.ContainsKey(keyValuePairArray[0]))
                    {
                        dictionary.Add(keyValuePairArray[0], keyValuePairArray[1]);
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Looks a name up in the resolved pairs. On a miss it logs the name and sets value to an
        /// empty string, so callers can still use value after a false result.
        /// </summary>
        private static bool TryGetValueToKey(Session session, IDictionary<string, string> keyToValueDictionary, string propertyName, out string value)
        {
            if (keyToValueDictionary.TryGetValue(propertyName, out value))
            {
                return true;
            }

            session.Log(string.Format(
                CultureInfo.InvariantCulture,
                "Unable to resolve the value from '{0}'.",
                propertyName));

            value = string.Empty;
            return false;
        }

        /// <summary>
        /// Needs APPDIR in CustomActionData. It returns false both when APPDIR is missing, leaving
        /// the out value empty, and when the file is absent, in which case the out value still
        /// holds the computed path for logging.
        /// </summary>
        private static bool TryGetExistingConfigFile(Session session, IDictionary<string, string> keyToValueDictionary, out string existingConfig)
        {
            // check if config file exists
            string appDir;
            if (!TryGetValueToKey(session, keyToValueDictionary, Constants.PROPERTY_APP_DIR, out appDir))
            {
                existingConfig = string.Empty;
                return false;
            }

            existingConfig = Path.Combine(appDir, Constants.CUSTOMER_CONFIG_NAME);
            var existingConfigFile = new FileInfo(existingConfig);
            session.Log(string.Format(
                CultureInfo.InvariantCulture,
                "try to get config file '{0}', file exists: {1}.",
                existingConfig,
                existingConfigFile.Exists));

            return existingConfigFile.Exists;
        }

        /// <summary>
        /// Builds the backup path from the temp folder and the config file name with .bak appended,
        /// then reports whether that file exists; the path is set in either case.
        /// </summary>
        private static bool TryGetBackupConfigFile(Session session, string tempPath, out string configBackup)
        {
            configBackup = Path.Combine(tempPath, Constants.CUSTOMER_CONFIG_NAME);
            configBackup = string.Format(CultureInfo.InvariantCulture, "{0}{1}", configBackup, Constants.EXTENSION_BACKUP);

            var configBackupFile = new FileInfo(configBackup);

            session.Log(string.Format(
                CultureInfo.InvariantCulture,
                "using backup file '{0}', file exists: {1}.",
                configBackup,
                configBackupFile.Exists));

            return configBackupFile.Exists;
        }

        /// <summary>
        /// Turns a P_ parameter into either null, meaning nothing usable was passed, or a value the
        /// readers understand, choosing the rule by parameter name. Any exception is logged and
        /// treated as null.
        /// </summary>
        private static object ReadPassedPropertyValue(Session session, string paramName)
        {
            try
            {
                object readValue = session[paramName];

                switch (paramName)
                {
                    // Shared settings path: trimmed and lowercased, and empty or "{}" means not
                    // passed.
                    case Constants.PARAM_SHARED_SETTINGS_FULL_PATH:
                        var stringValue = readValue.ToString();
                        stringValue = string.IsNullOrEmpty(stringValue) ? string.Empty : stringValue.Trim().ToLowerInvariant();
                        readValue = string.IsNullOrEmpty(stringValue) || stringValue.Equals(Constants.INSTALLER_EMPTY_VALUE) ? null : stringValue;

                        break;
                    // License key: it must parse as a non-empty GUID and is returned as a Guid,
                    // not a string.
                    case Constants.PARAM_LICENSE:
                        Guid licenseKeyValue;
                        if (!Guid.TryParse(readValue.ToString(), out licenseKeyValue))
                        {
                            licenseKeyValue = Guid.Empty;
                        }

                        readValue = licenseKeyValue.Equals(Guid.Empty) ? null : (object)licenseKeyValue;
                        break;
                    // Customer-experience flag: "0" gives "false", and any other non-empty text
                    // except "{}" gives "true"; for example "yes" gives "true".
                    case Constants.PARAM_CUSTOMER_EXPERIENCE_PROGRAM_ENABLED:
                        var nullableBoolValue = readValue.ToString();
                        nullableBoolValue = string.IsNullOrEmpty(nullableBoolValue) ? null : nullableBoolValue.Trim().ToLowerInvariant();
                        session.Log("nullable bool value equals true? '{0}'", nullableBoolValue ?? "NULL");
                        readValue = string.IsNullOrEmpty(nullableBoolValue) || nullableBoolValue.Equals(Constants.INSTALLER_EMPTY_VALUE) ? null : (nullableBoolValue.Equals(Constants.PARAM_BOOLEAN_FALSE_VALUE) ? Constants.BOOLEAN_FALSE_VALUE : Constants.BOOLEAN_TRUE_VALUE);
                        break;
                    // Ordinary flags: only "1" gives "true". "0", empty, "{}" and anything else
                    // give null, so passing "0" leaves the value to the config file.
                    default:
                        var value = readValue.ToString();
                        value = string.IsNullOrEmpty(value) ? string.Empty : value.Trim().ToLowerInvariant();
                        session.Log("bool value equals true? '{0}'", value.Equals(Constants.PARAM_BOOLEAN_TRUE_VALUE));
                        readValue = string.IsNullOrEmpty(value) || value.Equals(Constants.INSTALLER_EMPTY_VALUE) ? null : (value.Equals(Constants.PARAM_BOOLEAN_FALSE_VALUE) ? null : (value.Equals(Constants.PARAM_BOOLEAN_TRUE_VALUE) ? Constants.BOOLEAN_TRUE_VALUE : null));
                        break;
                }

                session.Log("property '{0}', value '{1}'", paramName, readValue);

                return readValue;
            }
            catch (Exception ex)
            {
                session.Log(string.Format(CultureInfo.InvariantCulture, "Could not read value from passed parameter '{0}'.\r\n{1}", paramName, ex));
                return null;
            }
        }

        /// <summary>
        /// Builds the acceptance stamp from the current domain, user name and local time. If the
        /// environment cannot be read, the value is empty, and the merge writes that unless the
        /// file already holds an acceptance.
        /// </summary>
        private static string GetLicenseAcceptedValue(Session session)
        {
            try
            {
                var userName = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", Environment.UserDomainName, Environment.UserName);
                var timeStamp = DateTime.Now.ToString(Constants.DATETIME_FORMAT, CultureInfo.InvariantCulture);

                return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", userName, timeStamp); // "DOMAIN\name, dd.MM.yyyy HH:mm:ss.ffff"
            }
            catch (Exception ex)
            {
                session.Log("Could not read value from environment", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Deletes the temp backup made by Backup, finding it again through S_TEMPPATH in
        /// CustomActionData. A missing path or file only logs and returns, and a delete error is
        /// swallowed so it cannot change the merge's result.
        /// </summary>
        private static void Cleanup(Session session)
        {
            var configBackup = string.Empty;
            var propertyAndParamKeyToValueDictionary = GetResolvedKeyValuePairs(session);
            try
            {
                string tempPath;
                if (!TryGetValueToKey(session, propertyAndParamKeyToValueDictionary, Constants.PROPERTY_S_TEMP_PATH, out tempPath))
                {
                    session.Log("temppath installer property not found: '{0}'", Constants.PROPERTY_S_TEMP_PATH);
                    return;
                }

                if (!TryGetBackupConfigFile(session, tempPath, out configBackup))
                {
                    session.Log("No existing backup config file, '{0}'", configBackup);
                    return;
                }

                File.Delete(configBackup);
            }
            catch (Exception ex)
            {
                session.Log(string.Format(
                    CultureInfo.InvariantCulture,
                    "Cannot delete '{0}'.\r\n{1}",
                    configBackup,
                    ex.Message));
            }
        }

        /// <summary>
        /// Sets LICENSEKEY and S_LICENSEKEY from a valid passed P_LICENSEKEY, otherwise from the
        /// key file. A missing key file is not an error, content that does not parse clears both
        /// properties, and only a read failure returns false.
        /// </summary>
        public static bool ReadLicenseKey(Session session, string fullFilename)
        {
            var licenseKey = ReadPassedPropertyValue(session, Constants.PARAM_LICENSE);
            // A non-null value here already means a non-empty GUID, so both properties always
            // receive its text.
            if (licenseKey != null)
            {
                Guid licenseValue;
                if (!Guid.TryParse(licenseKey.ToString(), out licenseValue))
                {
                    licenseValue = Guid.Empty;
                }

                session[Constants.PROPERTY_LICENSE_KEY] = licenseValue.Equals(Guid.Empty) ? string.Empty : licenseValue.ToString();
                session[Constants.PROPERTY_S_LICENSE_KEY] = licenseValue.Equals(Guid.Empty) ? string.Empty : licenseValue.ToString();

                return true;
            }

            var existingLicenseKeyFile = new FileInfo(fullFilename);
            if (!existingLicenseKeyFile.Exists)
            {
                session.Log("No common license key file available");
                return true;
            }

            try
            {
                using (var streamReader = new StreamReader(fullFilename))
                {
                    Guid licenseKeyValue;
                    // The whole file content is parsed as one GUID; anything else leaves both
                    // properties empty.
                    if (!Guid.TryParse(streamReader.ReadToEnd(), out licenseKeyValue))
                    {
                        licenseKeyValue = Guid.Empty;
                    }

                    session[Constants.PROPERTY_LICENSE_KEY] = licenseKeyValue.Equals(Guid.Empty) ? string.Empty : licenseKeyValue.ToString();
                    session[Constants.PROPERTY_S_LICENSE_KEY] = licenseKeyValue.Equals(Guid.Empty) ? string.Empty : licenseKeyValue.ToString();
                }

                return true;
            }
            catch (Exception ex)
            {
                session.Log(string.Format(CultureInfo.InvariantCulture, "Cannot read the license key file '{0}'.\r\n{1}", fullFilename, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Writes S_LICENSEKEY from CustomActionData to the key file in APPDIR, replacing any
        /// existing file. A missing, unparsable or empty GUID, or a missing APPDIR, is logged and
        /// still returns true, so only a write failure fails the action.
        /// </summary>
        public static bool WriteLicenseKey(Session session)
        {
            IDictionary<string, string> propertyAndParamKeyToValueDictionary = GetResolvedKeyValuePairs(session);
            string licenseKeyContent;
            if (!TryGetValueToKey(session, propertyAndParamKeyToValueDictionary, Constants.PROPERTY_S_LICENSE_KEY, out licenseKeyContent))
            {
                session.Log("license key installer property not found: '{0}'", Constants.PROPERTY_S_LICENSE_KEY);
                return true;
            }

            Guid licenseKey;
            if (!Guid.TryParse(licenseKeyContent, out licenseKey))
            {
                session.Log("the license key is not valid: '{0}'", licenseKeyContent);
                return true;
            }

            if (licenseKey.Equals(Guid.Empty))
            {
                session.Log("the license key is not valid: '{0}'", licenseKeyContent);
                return true;
            }

            string appDir;
            if (!TryGetValueToKey(session, propertyAndParamKeyToValueDictionary, Constants.PROPERTY_APP_DIR, out appDir))
            {
                session.Log("appdir installer property not found: '{0}'", Constants.PROPERTY_APP_DIR);
                return true;
            }

            var licenseKeyPath = Path.Combine(appDir, Constants.TAX_KEY_FILE_NAME);
            try
            {
                using (var streamWriter = new StreamWriter(licenseKeyPath))
                {
                    // Guid.ToString produces the hyphenated 32-digit form, the same text that
                    // ReadLicenseKey parses back.
                    streamWriter.WriteLine(licenseKey.ToString());
                }

                return true;
            }
            catch (Exception ex)
            {
                session.Log(string.Format(CultureInfo.InvariantCulture, "Cannot write the license key file '{0}'.\r\n{1}",
                    licenseKeyPath, ex.Message));
                return false;
            }
        }
    }
}
