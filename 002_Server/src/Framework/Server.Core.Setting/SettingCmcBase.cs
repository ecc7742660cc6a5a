/*
 * Reads settings through the subclass's ProcessServiceFunc, which wraps the ISettingService call,
 * and can keep them in a cache keyed by setting key, principal and company. The cache exists only
 * while IsCacheEnabled is true, and every read or write of it happens under _CacheLock.
 * OnSettingChanged keeps it current from published change lists whose ChangeInfo layout
 * CreateChangeInfo fixes. SettingCmcAggregator passes every call on to the cmc registered under
 * the name "Server" and resolves that cmc anew on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daltetec.Framework.Shared.Core.BasicServices.Common;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Modules.BasicServices;
using Microsoft.Practices.ServiceLocation;

namespace Daltetec.Framework.Server.Core.Setting {

    /// <summary>
    /// Settings as a component sees them: read and changed through the setting service, optionally cached.
    /// </summary>
    public interface ISettingCmc {
        bool IsCacheEnabled { get; set; }
        /// <summary>The (non-default) setting of the key for the principal and company, null if there is none.</summary>
        SettingPoco GetSetting(string settingKey, Guid? principalId, Guid? companyId);
        SettingPoco ModifySetting(ChangeInfo changeInfo);
    }

    public abstract class SettingCmcBase : ISettingCmc {
        /// <summary>Registration name of the server's own setting cmc.</summary>
        public const string Prefix = "Server";

        private readonly object _CacheLock = new object();
        /// <summary>
        /// Null means caching is off. Misses are not stored, so a key with no setting goes to the
        /// service on every call.
        /// </summary>
        private Dictionary<Tuple<string, Guid?, Guid?>, SettingPoco> _Cache;

        protected SettingCmcBase(IServiceLocator serviceLocator) {
            ServiceLocator = serviceLocator;
        }

        protected IServiceLocator ServiceLocator { get; private set; }

        public bool IsCacheEnabled {
            get { return _Cache != null; }
            set {
                // Setting the current value again does nothing and calls neither hook.
                if (value == IsCacheEnabled)
                    return;
                if (value) {
                    // OnCacheEnabling runs before the cache exists, and OnCacheDisabled runs after
                    // it is gone.
                    OnCacheEnabling();
                    lock (_CacheLock)
                        _Cache = new Dictionary<Tuple<string, Guid?, Guid?>, SettingPoco>();
                } else {
                    lock (_CacheLock)
                        _Cache = null;
                    OnCacheDisabled();
                }
            }
        }

        protected virtual void OnCacheEnabling() {
        }

        protected virtual void OnCacheDisabled() {
        }

        protected abstract TResult ProcessServiceFunc<TResult>(Func<ISettingService, TResult> func);

        public SettingPoco GetSetting(string settingKey, Guid? principalId, Guid? companyId) {
            var key = Tuple.Create(settingKey, principalId, companyId);
            SettingPoco result;
            lock (_CacheLock) {
                if (_Cache != null && _Cache.TryGetValue(key, out result))
                    return result;
            }
            // The service is called outside the lock for all the settings it returns for the
            // principal and company, and the first one with a matching key is taken. A cache hit
            // avoids this round trip.
            result = ProcessServiceFunc(s => s.GetAllSettingByPrincipalAndCompany(false, principalId, companyId))
                .FirstOrDefault(s => s.SettingKey == settingKey);
            lock (_CacheLock) {
                // Checked again under the lock, because caching may have been switched off during
                // the service call; a null result is never cached.
                if (_Cache != null && result != null)
                    _Cache[key] = result;
            }
            return result;
        }

        public SettingPoco ModifySetting(ChangeInfo changeInfo) {
            // The result is not written to the cache; the cache changes only through
            // OnSettingChanged.
            return ProcessServiceFunc(s => s.ModifySetting(changeInfo));
        }

        /// <summary>
        /// Keeps the cache in step with the published setting changes.
        /// </summary>
        protected void OnSettingChanged(string topic, List<ChangeInfo> changes) {
            lock (_CacheLock) {
                if (_Cache == null)
                    return;
                foreach (var change in changes) {
                    // Every cached entry holding this setting id (Ids[0]) is removed, whatever key
                    // it was stored under, so a setting whose key, principal or company changed
                    // leaves no stale entry behind.
                    foreach (var entry in _Cache.Where(e => e.Value.SYSt_Setting_Id == change.Ids[0].Id).ToList())
                        _Cache.Remove(entry.Key);
                    // For a change that is not a delete, the deserialized poco is cached again
                    // under its own key, principal and company; default settings are not cached.
                    if (!change.ChangeKind.HasFlag(ChangeKind.Delete)) {
                        var poco = (SettingPoco)change.Deserialize();
                        if (!poco.IsDefault)
                            _Cache[Tuple.Create(poco.SettingKey, poco.SYSt_Principal_Id, poco.Company_Id)] = poco;
                    }
                }
            }
        }

        /// <summary>
        /// The change of a setting: Ids are [0] setting, [1] principal, [2] company, [3] definition, [4] key (Name); the poco travels serialized.
        /// </summary>
        public static ChangeInfo CreateChangeInfo(ChangeKind changeKind, SettingPoco poco) {
            // OnSettingChanged reads index 0 as the setting id, so the order of Ids must stay as
            // it is. An absent principal, company or definition id is sent as Guid.Empty with
            // HasValue false.
            var result = new ChangeInfo {
                ChangeKind = changeKind,
                RowVersion = poco.RowVersion,
                Ids = new List<IdInfo> {
                    new IdInfo { Id = poco.SYSt_Setting_Id, HasValue = true, Name = "SYSt_Setting_Id" },
                    new IdInfo { Id = poco.SYSt_Principal_Id ?? Guid.Empty, HasValue = poco.SYSt_Principal_Id.HasValue, Name = "SYSt_Principal_Id" },
                    new IdInfo { Id = poco.Company_Id ?? Guid.Empty, HasValue = poco.Company_Id.HasValue, Name = "Company_Id" },
                    new IdInfo { Id = poco.SYSt_SettingDefinition_Id ?? Guid.Empty, HasValue = poco.SYSt_SettingDefinition_Id.HasValue, Name = "SYSt_SettingDefinition_Id" },
                    new IdInfo { Name = poco.SettingKey }
                }
            };
            // The whole poco travels serialized, so receivers such as OnSettingChanged can rebuild
            // it with Deserialize.
            result.Serialize(poco);
            return result;
        }
    }

    /// <summary>
    /// The setting cmc of the whole server: hands on to the server's own cmc (registered under SettingCmcBase.Prefix).
    /// </summary>
    public class SettingCmcAggregator : ISettingCmc {
        private readonly IServiceLocator _ServiceLocator;

        public SettingCmcAggregator(IServiceLocator serviceLocator) {
            _ServiceLocator = serviceLocator;
        }

        /// <summary>
        /// Resolved on every access, so the aggregator holds no state of its own; IsCacheEnabled
        /// and GetSetting act on whatever instance is registered under the name "Server".
        /// </summary>
        private ISettingCmc ServerCmc {
            get { return _ServiceLocator.GetInstance<ISettingCmc>(SettingCmcBase.Prefix); }
        }

        public bool IsCacheEnabled {
            get { return ServerCmc.IsCacheEnabled; }
            set { ServerCmc.IsCacheEnabled = value; }
        }

        public SettingPoco GetSetting(string settingKey, Guid? principalId, Guid? companyId) {
            return ServerCmc.GetSetting(settingKey, principalId, companyId);
        }

        public SettingPoco ModifySetting(ChangeInfo changeInfo) {
            return ServerCmc.ModifySetting(changeInfo);
        }
    }
}
