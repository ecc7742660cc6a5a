/*
 * Maps the datastoresConfiguration section to classes. The section's default collection holds
 * datastore elements keyed by name, and each datastore is itself a collection of keyword children
 * keyed by name. DatabaseConnectionsManager reads the section through these classes.
 * GetAllConfigurationProperties and SetPropertyByName list and set a datastore's attributes by
 * name. The Unmerge and SerializeElement overrides carry a datastore's own attributes through a
 * save of the file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace Daltetec.Framework.Server.Core.Infrastructure {

    /// <summary>
    /// The section naming the databases:
    /// &lt;datastoresConfiguration&gt;
    ///   &lt;datastore name="Daltetec.Framework.Server.Core.DataAccess.DefaultDatabase" dataSource="..." database="..." provider="System.Data.SqlClient"&gt;
    ///     &lt;keyword name="application name" value="..."/&gt;
    ///   &lt;/datastore&gt;
    /// &lt;/datastoresConfiguration&gt;
    /// </summary>
    public class DatastoresConfigurationSection : ConfigurationSection {

        /// <summary>
        /// An empty property name together with IsDefaultCollection lets datastore elements sit
        /// directly under the section, without a wrapping element.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public DatastoreConfigurationCollection DataStoreConfigurations {
            get { return (DatastoreConfigurationCollection)base[""]; }
        }
    }

    public class DatastoreConfigurationCollection : ConfigurationElementCollection {

        public override ConfigurationElementCollectionType CollectionType {
            // BasicMap makes the collection read and write plain datastore elements rather than
            // add, remove and clear tags.
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName {
            get { return "datastore"; }
        }

        public void Add(DatastoreConfiguration datastore) {
            BaseAdd(datastore);
        }

        public void Remove(DatastoreConfiguration datastore) {
            // Removal is by key, so it removes whichever entry has that name, not necessarily this
            // very instance.
            BaseRemove(GetElementKey(datastore));
        }

        protected override ConfigurationElement CreateNewElement() {
            return new DatastoreConfiguration();
        }

        protected override object GetElementKey(ConfigurationElement element) {
            // The name is the key, and it is what Remove looks up.
            return ((DatastoreConfiguration)element).Name;
        }
    }

    /// <summary>
    /// One datastore: its attributes (dataSource, database, provider: the ADO.NET invariant name) and its further
    /// connection string keywords as child elements.
    /// </summary>
    public class DatastoreConfiguration : ConfigurationElementCollection {
        /// <summary>
        /// These are the attributes that GetAllConfigurationProperties lists and SetPropertyByName
        /// may set; name is not among them, so SetPropertyByName("name", ...) returns false.
        /// </summary>
        private static readonly string[] _PropertyNames = { "dataSource", "database", "provider" };

        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        [ConfigurationProperty("dataSource")]
        public string DataSource {
            get { return (string)base["dataSource"]; }
            set { base["dataSource"] = value; }
        }

        [ConfigurationProperty("database")]
        public string Database {
            get { return (string)base["database"]; }
            set { base["database"] = value; }
        }

        /// <summary>
        /// Without a provider attribute, connections are made through System.Data.SqlClient.
        /// </summary>
        [ConfigurationProperty("provider", DefaultValue = "System.Data.SqlClient")]
        public string Provider {
            get { return (string)base["provider"]; }
            set { base["provider"] = value; }
        }

        /// <summary>
        /// The new keyword hides the base indexer so keywords come back typed; BaseGet gives null
        /// for an unknown name.
        /// </summary>
        public new DatastoreConfigurationKeyword this[string name] {
            get { return (DatastoreConfigurationKeyword)BaseGet(name); }
        }

        public override ConfigurationElementCollectionType CollectionType {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName {
            get { return "keyword"; }
        }

        public void Add(DatastoreConfigurationKeyword keyword) {
            BaseAdd(keyword);
        }

        public void Remove(DatastoreConfigurationKeyword keyword) {
            BaseRemove(keyword.Name);
        }

        /// <summary>The attributes other than the name, as (name, value).</summary>
        public IEnumerable<Tuple<string, object>> GetAllConfigurationProperties() {
            foreach (string name in _PropertyNames) {
                // Values come through the base indexer, so an absent provider attribute yields its
                // default, System.Data.SqlClient.
                yield return Tuple.Create(name, base[name]);
            }
        }

        /// <returns>false if the datastore has no attribute of that name (then it is a keyword).</returns>
        public bool SetPropertyByName(string name, string value) {
            foreach (string propertyName in _PropertyNames) {
                // Case is ignored: "DataSource" and "datasource" both set dataSource, and the
                // value is stored as given.
                if (string.Equals(propertyName, name, StringComparison.OrdinalIgnoreCase)) {
                    base[propertyName] = value;
                    return true;
                }
            }
            return false;
        }

        // Mono's ConfigurationElementCollection neither carries a collection element's own attributes into the saved copy
        // (Unmerge) nor writes them (SerializeElement): a saved datastore would lose name, dataSource and database.
        protected override void Unmerge(ConfigurationElement sourceElement, ConfigurationElement parentElement, ConfigurationSaveMode saveMode) {
            // The base copies the keyword children; the loop then copies each of the source's
            // attributes onto the element being saved.
            base.Unmerge(sourceElement, parentElement, saveMode);
            var source = (DatastoreConfiguration)sourceElement;
            foreach (ConfigurationProperty property in Properties) {
                base[property] = source[property];
            }
        }

        protected override bool SerializeElement(System.Xml.XmlWriter writer, bool serializeCollectionKey) {
            // Attributes are written only on the Mono runtime, and only when the element itself is
            // written rather than just its key. Values equal to their default, such as the
            // provider System.Data.SqlClient, are left out.
            if (writer != null && !serializeCollectionKey && Type.GetType("Mono.Runtime") != null) {
                foreach (ConfigurationProperty property in Properties) {
                    if (base[property] != null && !Equals(base[property], property.DefaultValue)) {
                        writer.WriteAttributeString(property.Name, property.Converter.ConvertToInvariantString(base[property]));
                    }
                }
            }
            // The result tells the caller whether anything was written; with a writer it is always
            // true, even when the base wrote nothing.
            return base.SerializeElement(writer, serializeCollectionKey) || writer != null;
        }

        protected override ConfigurationElement CreateNewElement() {
            return new DatastoreConfigurationKeyword();
        }

        protected override object GetElementKey(ConfigurationElement element) {
            // Keywords are keyed by name, which is what the indexer and Remove look up.
            return ((DatastoreConfigurationKeyword)element).Name;
        }
    }

    /// <summary>A further connection string keyword of a datastore, e.g. "application name".</summary>
    public class DatastoreConfigurationKeyword : ConfigurationElement {

        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        [ConfigurationProperty("value")]
        public string Value {
            get { return (string)base["value"]; }
            set { base["value"] = value; }
        }
    }
}
