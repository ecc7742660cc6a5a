/*
 * Exposes the remote admin credentials section of the application configuration as a single entry
 * holding a user name and a masked password, and writes back a new user name and password. Loading
 * reads the section returned by ConfigurationHelper. Saving takes the last UserName and Password
 * entries from the list and stores the password as an MD5 hash, turned into a string by
 * HashHelper. It then saves the modified configuration and refreshes the section so that later
 * reads in this process see the new values.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.Remoting;
using System.Collections;
using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Shared.Core.BasicServices.Configuration;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Microsoft.Practices.ServiceLocation;
using System.Security.Cryptography;
using System.Text;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public class RemoteAdminCredentialsConfigReaderWriter : IConfigReaderWriter
    {
        public IEnumerable<ConfigurationPoco> LoadConfiguration()
        {
            var results = new List<ConfigurationPoco>();

            var config = ConfigurationHelper.GetConfiguration();
            var section = config.GetSection("remoteAdminCredentialsConfiguration") as RemoteAdminCredentialsConfigurationSection;

            var properties = new List<ConfigurationPropertyPoco>();

            properties.Add(new ConfigurationPropertyPoco
            {
                ConfigurationPropertyName = "UserName",
                ConfigurationPropertyValue = section.UserName
            });
            // The stored password is never put in the result; a fixed placeholder takes its place.
            properties.Add(new ConfigurationPropertyPoco
            {
                ConfigurationPropertyName = "Password",
                ConfigurationPropertyValue = "<hidden>"
            });

            results.Add(new ConfigurationPoco
           {
               ConfigurationSection = section.SectionInformation.SectionName,
               ConfigurationSubSection = "Credentials",
               ConfigurationProperties = properties
           });
            return results;
        }

        public void SaveConfiguration(string subSection, List<ConfigurationPropertyPoco> properties)
        {
            var config = ConfigurationHelper.GetConfiguration();
            var section = config.GetSection("remoteAdminCredentialsConfiguration") as RemoteAdminCredentialsConfigurationSection;

            string username = null;
            string password = null;

            // Entries are matched by exact name; if a name appears more than once the last one
            // wins, and any other names are passed over.
            properties.AllExecute(p=>
            {
                if (p.ConfigurationPropertyName == "UserName")
                {
                    username = p.ConfigurationPropertyValue;
                }
                if (p.ConfigurationPropertyName == "Password")
                {
                    password = p.ConfigurationPropertyValue;
                }
            });

            // A Password entry must be present: a null password makes Encoding.UTF8.GetBytes throw
            // before anything is saved.
            using (MD5 md5 = MD5.Create())
            {
                password = HashHelper.Hash2String(md5.ComputeHash(Encoding.UTF8.GetBytes(password)));
            }

            section.UserName = username;
            section.Password = password;
            
            // Modified mode writes only the changed settings, and RefreshSection makes
            // ConfigurationManager reload this section on its next read.
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection(section.SectionInformation.SectionName);
        }
    }
}
