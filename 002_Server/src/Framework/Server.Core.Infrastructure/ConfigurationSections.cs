using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Daltetec.Framework.Server.Core.Infrastructure {

    /// <summary>
    /// transactionDataConfiguration: the folder of the transaction data (dataSource).
    /// </summary>
    public class TransactionDataConfigurationSection : ConfigurationSection {

        [ConfigurationProperty("dataSource", DefaultValue = "")]
        public string DataSource {
            get { return (string)this["dataSource"]; }
            set { this["dataSource"] = value; }
        }

        public IEnumerable<Tuple<string, object>> GetAllConfigurationProperties() {
            return Properties.Cast<ConfigurationProperty>().Select(p => Tuple.Create(p.Name, this[p]));
        }

        /// <summary>Sets the property of that name (any case); false if there is none.</summary>
        public bool SetPropertyByName(string name, string value) {
            var property = Properties.Cast<ConfigurationProperty>().FirstOrDefault(p => String.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (property == null)
                return false;
            this[property] = property.Converter.ConvertFromInvariantString(value);
            return true;
        }
    }

    /// <summary>
    /// remoteAdminCredentialsConfiguration: user name and password hash of the remote administrator.
    /// </summary>
    public class RemoteAdminCredentialsConfigurationSection : ConfigurationSection {

        [ConfigurationProperty("userName", DefaultValue = "")]
        public string UserName {
            get { return (string)this["userName"]; }
            set { this["userName"] = value; }
        }

        [ConfigurationProperty("password", DefaultValue = "")]
        public string Password {
            get { return (string)this["password"]; }
            set { this["password"] = value; }
        }
    }
}
