/*
 * Registers the module's setting and administration services and a set of named config
 * reader/writers in the service locator, and defines two of those reader/writers. Loading turns a
 * configuration section into ConfigurationPoco objects made of name/value
 * ConfigurationPropertyPoco entries. Saving takes the same shape back: it opens the configuration,
 * creates the section if it is absent, applies the properties, saves, and refreshes the section so
 * later reads in this AppDomain see the new values. The datastore writer runs only while
 * IAdministrationSvc reports ServerOperationMode.ApplyingChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Microsoft.Practices.ServiceLocation;
using Daltetec.Framework.Server.Core.Setting;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Microsoft.Practices.Composite.Modularity;
using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Modules.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Configuration;
using System.Configuration;
namespace Daltetec.Framework.Server.Modules.BasicServices
{
  /// <summary>
  /// ISettingService is exposed locally only and IAdministrationSvc both locally and remotely. The
  /// access control module must load first, and OnDemand = false makes the module load at startup
  /// rather than on request.
  /// </summary>
  [ModuleServiceContract(typeof(ISettingService), ModuleServiceKind.Local)]
  [ModuleServiceContract(typeof(IAdministrationSvc), ModuleServiceKind.LocalAndRemote)]
  [ModuleDependency("Daltetec.Pelriro.Shared.Core.ServiceInterface.AccessControlModule")]
  [Module(ModuleName = "BasicServicesModule", OnDemand = false)]
  public class BasicServicesModule : IModule
  {
    protected IServiceLocator ServiceLocator { get; private set; }

    public BasicServicesModule(IServiceLocator serviceLocator)
    {
      this.ServiceLocator = serviceLocator;
    }

    #region IModule Members

    /// <summary>
    /// Order matters here: every registration must come before the resolve at the end, because that
    /// resolve constructs AdministrationSvc immediately.
    /// </summary>
    public void Initialize()
    {
      // Register the services exposed by this module.
      ServiceLocator.RegisterType<ISettingService, SettingService>(ContainerExtensions.LifetimePolicy.Singleton);

      // Register ISettingDataLayer interface.
      ServiceLocator.RegisterType<ISettingDataLayer, SettingDataLayer>(ContainerExtensions.LifetimePolicy.Singleton);

      // register SettingCmc global and for this client with its prefix
      ServiceLocator.RegisterType<ISettingCmc, SettingCmcAggregator>(ContainerExtensions.LifetimePolicy.Singleton);
      // The unnamed registration makes a plain ISettingCmc resolve to the aggregator, while
      // resolving with SettingCmcBase.Prefix as the name yields the server-specific
      // ServerSettingCmc.
      ServiceLocator.RegisterType<ISettingCmc, ServerSettingCmc>(SettingCmcBase.Prefix, ContainerExtensions.LifetimePolicy.Singleton);

      // Register config reader/writer.
      ServiceLocator.RegisterType<IConfigReaderWriter, ServiceModelConfigReaderWriter>("system.serviceModel/services", ContainerExtensions.LifetimePolicy.Singleton);
      // Each reader/writer is keyed by the name of the configuration section it handles, matching
      // the section names the classes below read and write.
      ServiceLocator.RegisterType<IConfigReaderWriter, DatastoresConfigReaderWriter>("datastoresConfiguration", ContainerExtensions.LifetimePolicy.Singleton);
      ServiceLocator.RegisterType<IConfigReaderWriter, RemoteAdminCredentialsConfigReaderWriter>("remoteAdminCredentialsConfiguration", ContainerExtensions.LifetimePolicy.Singleton);
      ServiceLocator.RegisterType<IConfigReaderWriter, TransactionDataConfigReaderWriter>("transactionDataConfiguration", ContainerExtensions.LifetimePolicy.Singleton);

      // Register IAdministrationSvc interface.
      ServiceLocator.RegisterType<IAdministrationSvc, AdministrationSvc>(ContainerExtensions.LifetimePolicy.Singleton);

      // Resolves the singleton AdministrationSvc and registers that same object as IAdminServices,
      // so both interfaces share one instance. The cast throws InvalidCastException if
      // AdministrationSvc does not implement IAdminServices.
      ServiceLocator.RegisterInstance<IAdminServices>((IAdminServices)ServiceLocator.GetInstance<IAdministrationSvc>(), ContainerExtensions.LifetimePolicy.Singleton);
    }

    #endregion
  }

  public class DatastoresConfigReaderWriter : IConfigReaderWriter
  {
    #region Properties

    protected IServiceLocator ServiceLocator { get; private set; }

    #endregion

    #region IConfigReaderWriter Members

    // Constructor.
    public DatastoresConfigReaderWriter(IServiceLocator serviceLocator)
    {
      this.ServiceLocator = serviceLocator;
    }

    /// <summary>
    /// Produces one ConfigurationPoco per datastore entry, with the datastore name as the
    /// subsection. Typed properties come first, with null values kept as null strings, followed by
    /// keyword elements. For example, a datastore "Main" with two typed properties and one keyword
    /// yields one poco holding three properties.
    /// </summary>
    public IEnumerable<ConfigurationPoco> LoadConfiguration()
    {
      return ConfigurationHelper.GetConfigurationSectionInfo("datastoresConfiguration", (DatastoresConfigurationSection section) =>
      {
        List<ConfigurationPoco> Datastores = new List<ConfigurationPoco>();
        foreach (DatastoreConfiguration datastoreitem in section.DataStoreConfigurations)
        {
          ConfigurationPoco config = new ConfigurationPoco { ConfigurationSection = "datastoresConfiguration", ConfigurationProperties = new List<ConfigurationPropertyPoco>() };
          config.ConfigurationSubSection = datastoreitem.Name;
          foreach (var property in datastoreitem.GetAllConfigurationProperties())
          {
            ConfigurationPropertyPoco poco = new ConfigurationPropertyPoco { ConfigurationPropertyName = property.Item1, ConfigurationPropertyValue = property.Item2 != null ? property.Item2.ToString() : null };
            config.ConfigurationProperties.Add(poco);
          }

          foreach (DatastoreConfigurationKeyword element in datastoreitem)
          {
            ConfigurationPropertyPoco poco = new ConfigurationPropertyPoco { ConfigurationPropertyName = element.Name, ConfigurationPropertyValue = element.Value };
            config.ConfigurationProperties.Add(poco);
          }
          Datastores.Add(config);
        }
        return Datastores;
      });
    }

    public void SaveConfiguration(string configurationName, List<ConfigurationPropertyPoco> configurationProperties)
    {
      // Saving is refused unless the administration service is currently in ApplyingChanges mode,
      // so this writer can only run as part of that service's change cycle.
      if (this.ServiceLocator.GetInstance<IAdministrationSvc>().GetServerOperationMode() != ServerOperationMode.ApplyingChanges)
        throw new System.InvalidOperationException("UpdateConfiguration must not be called from outside IAdministrationSvc.");

      // A null or empty name falls back to the default database entry.
      if (String.IsNullOrEmpty(configurationName))
        configurationName = "Daltetec.Framework.Server.Core.DataAccess.DefaultDatabase";

      Configuration config = ConfigurationHelper.GetConfiguration();
      DatastoresConfigurationSection DatastoreSection = config.GetSection("datastoresConfiguration") as DatastoresConfigurationSection;
      if (DatastoreSection == null)
      {
        DatastoreSection = new DatastoresConfigurationSection();
        config.Sections.Add("datastoresConfiguration", DatastoreSection);
      }

      //Check if Confighuration DatastoreName already exist then remove it and create it again
      DatastoreConfiguration dsConfig = DatastoreSection.DataStoreConfigurations.OfType<DatastoreConfiguration>().FirstOrDefault(c => c.Name.Equals(configurationName));
      // The whole entry is replaced, not merged. Any property missing from the new list is
      // therefore dropped, and the name match is case-sensitive.
      if (dsConfig != null)
        DatastoreSection.DataStoreConfigurations.Remove(dsConfig);

      //Add Datastore configuration
      dsConfig = new DatastoreConfiguration();
      dsConfig.Name = configurationName;
      DatastoreSection.DataStoreConfigurations.Add(dsConfig);

      foreach (ConfigurationPropertyPoco property in configurationProperties)
      {
        // Names that match a typed datastore property are set directly. Every other name is stored
        // as a free-form keyword element.
        bool propfound = dsConfig.SetPropertyByName(property.ConfigurationPropertyName, property.ConfigurationPropertyValue);
        if (!propfound)
        {
          DatastoreConfigurationKeyword keyword = new DatastoreConfigurationKeyword() { Name = property.ConfigurationPropertyName, Value = property.ConfigurationPropertyValue };
          // The entry is new, so a keyword already exists only if the input list repeats a name.
          // In that case the later value wins: "Timeout"=10 followed by "Timeout"=20 leaves 20.
          if (dsConfig[property.ConfigurationPropertyName] != null)
            dsConfig.Remove(keyword);
          dsConfig.Add(keyword);
        }
      }

      // Modified mode writes only the sections that changed. RefreshSection then drops the cached
      // copy, otherwise ConfigurationManager would keep returning the old values.
      config.Save(ConfigurationSaveMode.Modified);

      //ensure read access to modified config of this AppDomain
      ConfigurationManager.RefreshSection("datastoresConfiguration");
    }

    #endregion
  }

  public class TransactionDataConfigReaderWriter : IConfigReaderWriter
  {
    #region IConfigReaderWriter Members

    /// <summary>
    /// Returns an empty list when the section is missing. Otherwise it returns exactly one poco
    /// with a fixed subsection name holding every section property.
    /// </summary>
    public IEnumerable<ConfigurationPoco> LoadConfiguration()
    {
      List<ConfigurationPoco> transactionDataConfigurations = new List<ConfigurationPoco>();
      Configuration config = ConfigurationHelper.GetConfiguration();
      TransactionDataConfigurationSection tdsSection = config.GetSection("transactionDataConfiguration") as TransactionDataConfigurationSection;
      if (tdsSection == null)
        return transactionDataConfigurations;

      List<ConfigurationPropertyPoco> transactionDataConfigProperties = new List<ConfigurationPropertyPoco>();

      var properties = tdsSection.GetAllConfigurationProperties();

      foreach (var property in properties)
      {
        transactionDataConfigProperties.Add(new ConfigurationPropertyPoco { ConfigurationPropertyName = property.Item1, ConfigurationPropertyValue = property.Item2 != null ? property.Item2.ToString() : null });
      }
      transactionDataConfigurations.Add(new ConfigurationPoco
      {
        ConfigurationSection = tdsSection.SectionInformation.SectionName,
        ConfigurationSubSection = "Daltetec.Framework.Server.Core.DataAccess.TransactionData",
        ConfigurationProperties = transactionDataConfigProperties
      });

      return transactionDataConfigurations;
    }

    /// <summary>
    /// Properties go straight onto the section through SetPropertyByName. Unlike the datastore
    /// writer there is no keyword fallback and no check of the server operation mode.
    /// </summary>
    public void SaveConfiguration(string subSection, List<ConfigurationPropertyPoco> properties)
    {
      Configuration config = ConfigurationHelper.GetConfiguration();
      TransactionDataConfigurationSection tdsSection = config.GetSection("transactionDataConfiguration") as TransactionDataConfigurationSection;
      if (tdsSection == null)
      {
        tdsSection = new TransactionDataConfigurationSection();
        config.Sections.Add("transactionDataConfiguration", tdsSection);
      }

      // set all properties
      foreach (ConfigurationPropertyPoco property in properties)
      {
        tdsSection.SetPropertyByName(property.ConfigurationPropertyName, property.ConfigurationPropertyValue);
      }

      config.Save(ConfigurationSaveMode.Modified);

      //ensure read access to modified config of this AppDomain
      ConfigurationManager.RefreshSection(tdsSection.SectionInformation.SectionName);
    }

    #endregion
  }
}
