/*
 * Data contracts that carry one configuration section, its optional subsection and the section's
 * properties as string name/value pairs; both classes only hold values and contain no logic.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daltetec.Framework.Shared.Core.BasicServices.Configuration {

    /// <summary>
    /// The properties of one (sub)section of the server's configuration file.
    /// </summary>
    [DataContract]
    public class ConfigurationPoco {
        [DataMember]
        public string ConfigurationSection { get; set; }
        [DataMember]
        public string ConfigurationSubSection { get; set; }
        /// <summary>
        /// Stays null unless a caller assigns a list; nothing here creates one.
        /// </summary>
        [DataMember]
        public List<ConfigurationPropertyPoco> ConfigurationProperties { get; set; }
    }

    [DataContract]
    public class ConfigurationPropertyPoco {
        [DataMember]
        public string ConfigurationPropertyName { get; set; }
        [DataMember]
        public string ConfigurationPropertyValue { get; set; }
    }
}
