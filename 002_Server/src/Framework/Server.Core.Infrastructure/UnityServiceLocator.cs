using Microsoft.Practices.ServiceLocation;
using Unity;

namespace Daltetec.Framework.Server.Core.Infrastructure {

    /// <summary>
    /// IServiceLocator over a Unity container. Registers itself as IServiceLocator, so constructors can take it;
    /// unregistered concrete classes are built by Unity.
    /// </summary>
    public class UnityServiceLocator : IServiceLocator {
        private readonly IUnityContainer _Container;

        public UnityServiceLocator(IUnityContainer container) {
            _Container = container;
            _Container.RegisterInstance<IServiceLocator>(this);
        }

        public TService GetInstance<TService>() {
            return _Container.Resolve<TService>();
        }

        public TService GetInstance<TService>(string key) {
            return _Container.Resolve<TService>(key);
        }
    }
}
