/*
 * Defines the XML shape of the config file: a CustomerSettings root holding a Settings element
 * whose CustomerSetting children each carry Key and Value elements.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace AdvancedCustomAction.HelperObjects
{
    [Serializable]
    [XmlRoot("CustomerSettings")]
    public class CustomerSettings
    {
        [XmlArrayItem("CustomerSetting", IsNullable = false)]
        public List<CustomerSetting> Settings { get; set; }
    }

    [Serializable]
    public class CustomerSetting
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
