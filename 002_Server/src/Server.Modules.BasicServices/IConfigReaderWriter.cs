/*
 * Declares how configuration entries are loaded as a sequence and how a list of properties is
 * saved under a named subsection.
 */
using Daltetec.Framework.Shared.Core.BasicServices.Configuration;
using System.Collections.Generic;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public interface IConfigReaderWriter
    {
        IEnumerable<ConfigurationPoco> LoadConfiguration();
        void SaveConfiguration(string subSection, List<ConfigurationPropertyPoco> properties);
    }
}
