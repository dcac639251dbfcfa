/*
 * Reads and writes the customer config file through XmlSerializer for CustomerSettings. ReadFile
 * returns null instead of throwing when the document's root does not match that type, so callers
 * must check for null. WriteFile replaces the target file with indented XML.
 */
using System.Xml;
using System.Xml.Serialization;

namespace AdvancedCustomAction.HelperObjects
{
    internal class CustomerSettingXmlHelper
    {
        public static CustomerSettings ReadFile(string fullFilename)
        {
            var xmlSerializer = new XmlSerializer(typeof(CustomerSettings));
            CustomerSettings settings = null;

            using (var xmlReader = new XmlTextReader(fullFilename))
            {
                // With no resolver set, external entities and DTDs referenced by the file are not
                // fetched.
                xmlReader.XmlResolver = null;
                if (xmlSerializer.CanDeserialize(xmlReader))
                {
                    settings = (CustomerSettings)xmlSerializer.Deserialize(xmlReader);
                }
            }

            return settings;
        }

        public static void WriteFile(CustomerSettings settings, string fullFilename)
        {
            var xmlSerializer = new XmlSerializer(typeof(CustomerSettings));
            using (var xmlWriter = XmlWriter.Create(fullFilename, new XmlWriterSettings { Indent = true, NewLineOnAttributes = true}))
            {
                xmlSerializer.Serialize(xmlWriter, settings);
            }
        }
    }
}
