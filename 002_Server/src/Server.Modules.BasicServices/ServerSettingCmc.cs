/*
 * A server-side settings client. Every service call that the base class routes through
 * ProcessServiceFunc goes straight to one ISettingService, which is resolved once at construction.
 * While caching is enabled, the client subscribes to change notifications on the SettingPoco
 * topic, which SettingService publishes to after each committed modification. It unsubscribes when
 * caching is disabled.
 */
using System;
using Microsoft.Practices.ServiceLocation;
using Daltetec.Framework.Server.Core.Setting;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Common;
using Daltetec.Framework.Shared.Core.BasicServices.Configuration;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Daltetec.Framework.Shared.Modules.BasicServices;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    /// <summary>
    /// Server side command client
    /// </summary>
    public class ServerSettingCmc : SettingCmcBase
    {
        private ISettingService _SettingService;

        public ServerSettingCmc(IServiceLocator serviceLocator)
            : base(serviceLocator)
        {
            _SettingService = base.ServiceLocator.GetInstance<ISettingService>();
        }

        protected override void OnCacheEnabling()
        {
            base.OnCacheEnabling();

            // The topic key is the full SettingPoco type name, which is the same string
            // SettingService uses when it publishes changes.
            ServiceLocator.GetInstance<ISubscribedTopicsFilter>().Subscribe(typeof(SettingPoco).FullName,
                new TopicBasedPublishEventHandler<ChangeInfo>(OnSettingChanged));
        }

        protected override void OnCacheDisabled()
        {
            base.OnCacheDisabled();

            // This uses the same topic key as the subscription in OnCacheEnabling, so the enable
            // and disable steps stay paired.
            ServiceLocator.GetInstance<ISubscribedTopicsFilter>().Unsubscribe(typeof(SettingPoco).FullName,
                new TopicBasedPublishEventHandler<ChangeInfo>(OnSettingChanged));
        }

        /// <summary>
        /// The function runs synchronously against the service resolved in the constructor, and its
        /// result is returned unchanged.
        /// </summary>
        protected override TResult ProcessServiceFunc<TResult>(Func<ISettingService, TResult> func)
        {
            return func(_SettingService);
        }
    }
}
