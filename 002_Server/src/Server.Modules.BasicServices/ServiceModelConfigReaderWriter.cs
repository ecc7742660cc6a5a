/*
 * Presents the base address of the services configured under system.serviceModel/services as
 * scheme, host, port, default-port flag and local path. On save it rebuilds a base address from
 * those parts. Loading looks only at the first base address of the first service, while saving
 * writes one rebuilt URI to every base address of every service. Both directions use the
 * configuration object from ConfigurationHelper, and a save ends by persisting the modified file
 * and refreshing the section.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel.Configuration;
using System.Runtime.Remoting;
using System.Collections;
using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Shared.Core.BasicServices.Configuration;
using System.Text;
using Daltetec.Framework.Shared.Core.SharedFunctions;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public class ServiceModelConfigReaderWriter: IConfigReaderWriter
    {
        public IEnumerable<ConfigurationPoco> LoadConfiguration()
        {
            var results = new List<ConfigurationPoco>();

            var config = ConfigurationHelper.GetConfiguration();
            var section = config.GetSection("system.serviceModel/services") as ServicesSection;
            
            // The break at the end of this loop means only the first service is read; with no
            // services configured the result list is empty.
            foreach (ServiceElement serviceElement in section.Services)
            {
                var properties = new List<ConfigurationPropertyPoco>();
                // Only the first base address is split into properties; a service without base
                // addresses still yields an entry, with an empty property list.
                foreach (BaseAddressElement baseAdressElement in serviceElement.Host.BaseAddresses)
                {
                    var uri = new Uri(baseAdressElement.BaseAddress);
                    
                    properties.Add(new ConfigurationPropertyPoco 
                    {
                        ConfigurationPropertyName = "Scheme",
                        ConfigurationPropertyValue = uri.Scheme
                    });
                    properties.Add(new ConfigurationPropertyPoco
                    {
                        ConfigurationPropertyName = "Host",
                        ConfigurationPropertyValue = uri.Host
                    });
                    properties.Add(new ConfigurationPropertyPoco
                    {
                        ConfigurationPropertyName = "Port",
                        ConfigurationPropertyValue = uri.Port.ToString()
                     });
                    // IsDefaultPort travels with Port so that SaveConfiguration can tell whether
                    // the port belongs in the rebuilt address.
                    properties.Add(new ConfigurationPropertyPoco 
                    {
                        ConfigurationPropertyName = "IsDefaultPort",
                        ConfigurationPropertyValue = uri.IsDefaultPort.ToString()
                     });
                    properties.Add(new ConfigurationPropertyPoco 
                    {
                        ConfigurationPropertyName = "LocalPath",
                        ConfigurationPropertyValue = uri.LocalPath
                     });
                   
                    break;
                }
                results.Add(new ConfigurationPoco
                {
                    ConfigurationSection =  "system.serviceModel/services",
                    ConfigurationSubSection = "services",
                    ConfigurationProperties = properties
                });
                break;
            }
            return results;
        }

        public void SaveConfiguration(string subSection, List<ConfigurationPropertyPoco> properties)
        {
            var config = ConfigurationHelper.GetConfiguration();
            var section = config.GetSection("system.serviceModel/services") as ServicesSection;

            string scheme = null;
            string host = null;
            int? port = null;
            string localPath = null;
            // Starts as true, so if the caller sends no IsDefaultPort entry the port is left out
            // of the address.
            bool isDefaultPort = true;
            properties.AllExecute(p =>
            {
                if (p.ConfigurationPropertyName == "Scheme")
                {
                    scheme = p.ConfigurationPropertyValue;
                }
                if (p.ConfigurationPropertyName == "Host")
                {
                    host = p.ConfigurationPropertyValue;
                }
                // A Port value that does not parse as an integer is ignored and leaves port null.
                if (p.ConfigurationPropertyName == "Port")
                {
                    int value = 0;
                    if (int.TryParse(p.ConfigurationPropertyValue, out value))
                    {
                        port = value;
                    }
                }
                if (p.ConfigurationPropertyName == "LocalPath")
                {
                    localPath = p.ConfigurationPropertyValue;
                }
                if (p.ConfigurationPropertyName == "IsDefaultPort")
                {
                    // bool.Parse accepts only True or False, in any case, and throws on any other
                    // text, null included.
                    isDefaultPort = bool.Parse(p.ConfigurationPropertyValue);
                }
            });

            // A default port is dropped even when Port carries a number: with IsDefaultPort True
            // and Port 8523 the address gets no port.
            if (isDefaultPort)
            {
                port = null;
            }

            var uriBuilder = new StringBuilder();
            uriBuilder.Append(scheme ?? "net.tcp");
            uriBuilder.Append("://");
            uriBuilder.Append(host ?? "localhost");
            if (port.HasValue)
            {
                uriBuilder.Append(":" + port);
            }
            var authority = new Uri(uriBuilder.ToString());
            var uri = new Uri(authority, localPath);

            // Every base address of every service gets the same URI, although loading showed only
            // the first one.
            foreach (ServiceElement serviceElement in section.Services)
            {
                foreach (BaseAddressElement baseAdressElement in serviceElement.Host.BaseAddresses)
                {
                    baseAdressElement.BaseAddress = uri.ToString();
                }
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection(section.SectionInformation.SectionName);
        }

        public ServiceModelConfigReaderWriter()
        { 
        }
    }
}
