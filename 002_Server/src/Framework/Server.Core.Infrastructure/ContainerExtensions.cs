/*
 * Adds registration methods to IServiceLocator by resolving the IUnityContainer behind it, so code
 * that holds only the locator can register types and instances. This works only for a locator
 * backed by a Unity container. Singleton maps to SingletonLifetimeManager and ContainerControlled
 * to ContainerControlledLifetimeManager.
 */
using Microsoft.Practices.ServiceLocation;
using Unity;
using Unity.Lifetime;

namespace Daltetec.Framework.Server.Core.Infrastructure {

    /// <summary>
    /// Registration through the service locator: reaches the Unity container behind it (Unity registers itself as IUnityContainer).
    /// </summary>
    public static class ContainerExtensions {

        public enum LifetimePolicy {
            Singleton,
            ContainerControlled
        }

        public static void RegisterType<TFrom, TTo>(this IServiceLocator serviceLocator, LifetimePolicy lifetimePolicy) where TTo : TFrom {
            // A null name makes the default, unnamed registration.
            RegisterType<TFrom, TTo>(serviceLocator, null, lifetimePolicy);
        }

        public static void RegisterType<TFrom, TTo>(this IServiceLocator serviceLocator, string name, LifetimePolicy lifetimePolicy) where TTo : TFrom {
            // The cast selects Unity's overload that takes a type lifetime manager; both managers
            // created below implement that interface.
            serviceLocator.GetInstance<IUnityContainer>().RegisterType<TFrom, TTo>(name, (ITypeLifetimeManager)CreateLifetimeManager(lifetimePolicy));
        }

        public static void RegisterInstance<T>(this IServiceLocator serviceLocator, T instance, LifetimePolicy lifetimePolicy) {
            RegisterInstance(serviceLocator, null, instance, lifetimePolicy);
        }

        public static void RegisterInstance<T>(this IServiceLocator serviceLocator, string name, T instance, LifetimePolicy lifetimePolicy) {
            serviceLocator.GetInstance<IUnityContainer>().RegisterInstance(name, instance, (IInstanceLifetimeManager)CreateLifetimeManager(lifetimePolicy));
        }

        public static bool IsRegistered<T>(this IServiceLocator serviceLocator) {
            return serviceLocator.GetInstance<IUnityContainer>().IsRegistered<T>();
        }

        /// <summary>
        /// A SingletonLifetimeManager keeps one instance for the root container even when
        /// registered in a child; a ContainerControlledLifetimeManager ties the instance to the
        /// container it was registered in.
        /// </summary>
        private static LifetimeManager CreateLifetimeManager(LifetimePolicy lifetimePolicy) {
            if (lifetimePolicy == LifetimePolicy.Singleton)
                return new SingletonLifetimeManager();
            return new ContainerControlledLifetimeManager();
        }
    }
}
