/*
 * Opens the executable's configuration file and passes a typed section of it to a function; every
 * call opens the file anew.
 */
using System;
using System.Configuration;

namespace Daltetec.Framework.Server.Core.Infrastructure {

    public static class ConfigurationHelper {

        /// <summary>
        /// The program's configuration file, opened for reading and saving.
        /// </summary>
        public static Configuration GetConfiguration() {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }

        public static TResult GetConfigurationSectionInfo<TSection, TResult>(string sectionName, Func<TSection, TResult> func)
            where TSection : ConfigurationSection {
            // A missing section reaches func as null; a section of another type makes the cast
            // throw.
            return func((TSection)GetConfiguration().GetSection(sectionName));
        }
    }
}
