/*
 * A WCF service that serves settings, their definitions, pages, categories, drop-down values and
 * help topics. The read methods forward to the setting data layer and turn the results into lists.
 * ModifySetting applies either a delete or an insert/update inside one database transaction. It
 * mirrors the same change into a legacy per-user settings store, keyed by the setting key and a
 * numeric principal id. After the commit, it publishes the resulting ChangeInfo on the SettingPoco
 * topic. Setting definitions are changed without an explicit transaction and without publishing
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Microsoft.Practices.ServiceLocation;
using Daltetec.Framework.Server.Core.Setting;
using Daltetec.Framework.Server.Core.AccessControl;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Common;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Daltetec.Framework.Shared.Modules.BasicServices;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    /// <summary>
    /// This lets WCF run calls on this instance concurrently. The data-layer and publisher
    /// references are assigned only in the constructor, and each ModifySetting call opens its own
    /// connection and transaction.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode=ConcurrencyMode.Multiple)]
    public class SettingService : ISettingService, IModuleServiceContract
    {
        protected IServiceLocator ServiceLocator { get; private set; }
        /// <summary>
        /// Every setting, definition, help-topic and legacy-store read or write in this class goes
        /// through this data layer.
        /// </summary>
        private ISettingDataLayer _SettingDataLayer;

        /// <summary>
        /// Publishes ChangeInfo batches under the SettingPoco type name once a setting change has
        /// been committed.
        /// </summary>
        private ITopicBasedClientManager _TopicBasedClientManager;
        private ITimeoutSettings _TimeoutSettings;

        #region Constructor and Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SettingService(IServiceLocator serviceLocator)
        {
            ServiceLocator = serviceLocator;
            _SettingDataLayer = ServiceLocator.GetInstance<ISettingDataLayer>();
            _TopicBasedClientManager = serviceLocator.GetInstance<ITopicBasedClientManager>();
        }

        #endregion

        /// <summary>
        /// Load all Settings
        /// </summary>
        /// <returns>Returns List of all Setting</returns>
        public List<SettingDefinitionPoco> GetAllSettingDefinition()
        {
            GenerateResources();
            return _SettingDataLayer.GetAllSettingDefinition().ToList();
        }

        /// <summary>
        /// Load all settings by principal and company
        /// </summary>
        /// <returns>Returns List of all Setting</returns>
        public List<SettingPoco> GetAllSettingByPrincipalAndCompany(Boolean isDefault, Guid? sYSt_Principal_Id, Guid? company_Id)
        {
            return _SettingDataLayer.GetAllSettingByPrincipalAndCompany(isDefault, sYSt_Principal_Id, company_Id).ToList();
        }

        /// <summary>
        /// Load all SettingPages
        /// </summary>
        /// <returns>Returns List of all SettingPage</returns>
        public List<SettingPagePoco> GetAllSettingPage()
        {
            return _SettingDataLayer.GetAllSettingPage().ToList();
        }

        /// <summary>
        /// Load all SettingCategorys
        /// </summary>
        /// <returns>Returns List of all SettingCategory</returns>
        public List<SettingCategoryPoco> GetAllSettingCategory()
        {
            return _SettingDataLayer.GetAllSettingCategory().ToList();
        }

        /// <summary>
        /// Load all SettingDropDownValues
        /// </summary>
        /// <returns>Returns List of all SettingDropDownValue</returns>
        public List<SettingDropDownValuePoco> GetAllSettingDropDownValue()
        {
            return _SettingDataLayer.GetAllSettingDropDownValue().ToList();
        }

        /// <summary>
        /// Load settings by SettingDefinition
        /// </summary>
        public List<SettingPoco> GetAllSettingByDefinition(Boolean isDefault, Guid? sYSt_SettingDefinition_Id)
        {
            return _SettingDataLayer.GetAllSettingByDefinition(isDefault, sYSt_SettingDefinition_Id).ToList();
        }

        public List<SettingPoco> GetAllSettingByIsDefault(Boolean isDefault)
        {
            return _SettingDataLayer.GetAllSettingByDefault(isDefault).ToList();
        }

        /// <summary>
        /// Removes the legacy row for a setting key, but only when the legacy store defines an
        /// option for that key; the row lookup always passes dlKey 1. SingleOrDefault throws if
        /// more than one option or row matches, and that exception aborts the caller's transaction.
        /// </summary>
        private void TryDeleteLegacySetting(IDatabaseConnection connection, int? flMitarbeiter, string dcSubKey)
        {
            var legacyOption = _SettingDataLayer.GetAllLegacyOptionByKey(connection, dcSubKey).SingleOrDefault();
            if (legacyOption != null)
            {
                var legacySetting = _SettingDataLayer.GetAllLegacyUserSettingByKeyAndPrincipal(connection, 
                    1, dcSubKey, flMitarbeiter).SingleOrDefault();
                if (legacySetting != null)
                    _SettingDataLayer.DeletePreparedLegacyUserSetting(connection, legacySetting.AsEnumerable());
            }
        }

        /// <summary>
        /// Writes a setting value into the legacy store within the caller's transaction. Nothing is
        /// written when no legacy option exists for the key. An existing row for the principal is
        /// updated; otherwise a new row is built.
        /// </summary>
        private void TryUpdateLegacySetting(IDatabaseConnection connection, int dlKey, string dcSubKey, 
            int? flMitarbeiter, string settingValue)
        {
            var legacyOption = _SettingDataLayer.GetAllLegacyOptionByKey(connection, dcSubKey).SingleOrDefault();
            if (legacyOption != null)
            {
                var legacySetting = _SettingDataLayer.GetAllLegacyUserSettingByKeyAndPrincipal(connection, dlKey, dcSubKey, 
                    flMitarbeiter).SingleOrDefault();
                if (legacySetting == null)
                {
                    // A new row has identity 0 and no timestamp. Its type copies the option's
                    // datatype, except that any datatype above 99 is stored as 8: for example, 120
                    // becomes 8 while 11 stays 11.
                    legacySetting = new LegacyUserSettingPoco
                    {
                        IDUserSettings = 0, Timestamp = null,
                        dlKey = 1,
                        dcSubKey = dcSubKey,
                        flMitarbeiter = flMitarbeiter,
                        dlTyp = legacyOption.dlDatatype > 99 ? 
                            8 :
                            legacyOption.dlDatatype,
                        ddErstellt = DateTime.UtcNow,
                    };
                }

                Boolean boolValue;
                // For datatype 11, a value that parses as a Boolean is rewritten: "True" becomes
                // "-1" and "false" becomes "0". A value such as "yes" fails to parse and is stored
                // unchanged. All other datatypes keep the value as given.
                legacySetting.dmValue = ((legacyOption.dlDatatype == 11) &&
                    Boolean.TryParse(settingValue, out boolValue)) ?
                    (boolValue ? "-1" : "0") :
                    settingValue;

                // Only a returned row is logged; a null result is not treated as an error here.
                var preparedSetting = _SettingDataLayer.InsertOrUpdatePreparedLegacyUserSetting(connection, 
                    legacySetting.AsEnumerable()).SingleOrDefault();
                if (preparedSetting != null)
                    LoggingHelper.Write(TraceEventType.Verbose, "updated legacy setting {0}", preparedSetting.dcSubKey);
            }
        }

        /// <summary>
        /// Applies one setting change and returns the stored SettingPoco. The legacy-store write
        /// and the setting write share one connection and transaction, so the rollback below undoes
        /// both if anything fails. Subscribers are notified only after a successful commit.
        /// </summary>
        public SettingPoco ModifySetting(ChangeInfo changeInfo)
        {
            var conManager = ServiceLocator.GetInstance<IDatabaseConnectionsManager>();

            using (var connection = conManager.CreateConnection())
            {
                try
                {
                    connection.BeginTransaction();
                    SettingPoco poco = null;

                    // Delete path: changeInfo.Ids must hold at least five entries. They are read
                    // by position as setting id, principal, company, definition and, at index 4,
                    // the setting key name. Optional ids without a value leave those fields
                    // unassigned.
                    if (changeInfo.ChangeKind.HasFlag(ChangeKind.Delete))
                    {
                        // The stored row is read first to get its principal and key for the legacy
                        // delete. Single throws if the id matches no row or several, which aborts
                        // before anything is deleted.
                        var sourcePoco = _SettingDataLayer.GetAllSetting(changeInfo.Ids[0].Id).Single();
                        TryDeleteLegacySetting(connection, GetPsId(sourcePoco), sourcePoco.SettingKey);

                        // Delete Setting
                        poco = new SettingPoco
                        {
                            SYSt_Setting_Id = changeInfo.Ids[0].Id,
                            SettingKey = changeInfo.Ids[4].Name,
                            RowVersion = changeInfo.RowVersion
                        };

                        if (changeInfo.Ids[1].HasValue)
                        {
                            poco.SYSt_Principal_Id = changeInfo.Ids[1].Id;
                        }

                        if (changeInfo.Ids[2].HasValue)
                        {
                            poco.Company_Id = changeInfo.Ids[2].Id;
                        }

                        if (changeInfo.Ids[3].HasValue)
                        {
                            poco.SYSt_SettingDefinition_Id = changeInfo.Ids[3].Id;
                        }

                        _SettingDataLayer.DeletePreparedSetting(connection, poco.AsEnumerable());
                        // The outgoing notification is rebuilt from the deleted poco, so it
                        // describes the row that was just removed.
                        changeInfo = SettingCmcBase.CreateChangeInfo(changeInfo.ChangeKind, poco);
                    }
                    else if (changeInfo.ChangeKind.IsFlag(ChangeKind.Delete))
                    {
                        SettingPoco restoredPoco = (SettingPoco)changeInfo.Deserialize();
                        // The legacy write uses the principal's numeric id, or null when the
                        // setting has no principal.
                        TryUpdateLegacySetting(connection, 1, restoredPoco.SettingKey, 
                            GetPsId(restoredPoco), restoredPoco.SettingValue);

                        // Insert
                        poco = _SettingDataLayer.InsertOrUpdatePreparedSetting(connection, restoredPoco.AsEnumerable()).SingleOrDefault();
                        if (poco != null)
                        {
                            changeInfo = SettingCmcBase.CreateChangeInfo(changeInfo.ChangeKind, poco);
                        }
                        else
                        {
                            // If the insert or update returns no row, the client receives a fault
                            // with the DB_ID_Mismatch resource key, and the catch below rolls the
                            // transaction back.
                            throw new ErrorInfo("DB_ID_Mismatch", "Daltetec.Framework.Client.Core.Infrastructure.ManualDefinedResources").CreateFaultException();
                        }
                    }
                    else
                    {
                        // A change kind that matches neither branch is rejected here and rolled
                        // back.
                        throw new ArgumentException();  // illegal action
                    }
                    connection.CommitTransaction();

                    // Publishing happens only after the commit, so subscribers never see a change
                    // that was rolled back. The returned task is not awaited.
                    _TopicBasedClientManager.PublishAsync(typeof(SettingPoco).FullName, changeInfo.AsEnumerable().ToList());

                    return poco;
                }
                catch
                {
                    // Every failure, including the faults thrown above, is logged, rolls back all
                    // open transactions on this connection, and is rethrown unchanged to the
                    // caller.
                    LoggingHelper.Write(TraceEventType.Verbose, "Rollback {0}", typeof(SettingPoco).FullName);
                    connection.RollbackAllTransactions();
                    throw;
                }
            }
        }

        /// <summary>
        /// Maps a setting's principal Guid to the numeric id the legacy store uses. It returns null
        /// when the setting has no principal and looks up the id anew on each call.
        /// </summary>
        private int? GetPsId(SettingPoco poco)
        {
            int? result = null;
            if (poco.SYSt_Principal_Id.HasValue)
                result = ServiceLocator.GetInstance<IPrincipalDataLayer>().GetPsId(poco.SYSt_Principal_Id.Value);
            return result;
        }

        /// <summary>
        /// Unlike ModifySetting, this opens no connection or transaction itself and publishes
        /// nothing. A delete needs only Ids[0] and returns null. The other branch returns the first
        /// stored row, or null when none comes back.
        /// </summary>
        public SettingDefinitionPoco ModifySettingDefinition(ChangeInfo changeInfo)
        {
            if (changeInfo.ChangeKind.HasFlag(ChangeKind.Delete))
            {
                var poco = new SettingDefinitionPoco() { SYSt_SettingDefinition_Id = changeInfo.Ids[0].Id };
                _SettingDataLayer.DeletePreparedSettingDefinition(poco.AsEnumerable());
                return null;
            }
            else if (changeInfo.ChangeKind.IsFlag(ChangeKind.Delete))
            {
                SettingDefinitionPoco restoredPoco = (SettingDefinitionPoco)changeInfo.Deserialize();
                return _SettingDataLayer.InsertOrUpdatePreparedSettingDefinition(restoredPoco.AsEnumerable()).FirstOrDefault();
            }
            // A change kind that matches neither branch returns null instead of throwing.
            return null;
        }

        public void SetTimeoutSettings(ITimeoutSettings settings)
        {
            _TimeoutSettings = settings;
        }

        public List<Daltetec.Framework.Shared.Core.BasicServices.Settings.HelpTopicPoco> GetAllHelpTopic()
        {
            return this._SettingDataLayer.GetAllHelpTopic().ToList();
        }

        private void GenerateResources()
        {

        }
    }
}
