/*
 * Builds the application server and runs it from the console. The constructor fills a Unity
 * container with singleton registrations and wraps it in a service locator. It then creates and
 * initialises the BasicServices module over that locator, so the module sees every registration
 * made before it, and runs the admin integrity check. OpenServices hosts the module's
 * LocalAndRemote contracts. Main reports the operation mode and any last error, then blocks on
 * console input. Leaving the using block aborts every host that was opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Daltetec.Framework.Server.Core.AccessControl;
using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Server.Modules.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices;
using Microsoft.Practices.ServiceLocation;
using Unity;

namespace Daltetec.Framework.Server.Host {

    /// <summary>
    /// The application server: the container with what the module's services need, the BasicServices module and its remote services.
    /// </summary>
    public sealed class Server : IDisposable {
        /// <summary>The database version this server works with (the target of a database update).</summary>
        public static readonly VersionPoco DatabaseTargetVersion = new VersionPoco(1, 0, 0, 0);

        /// <summary>
        /// Filled by OpenServices and emptied by nothing; Dispose aborts whatever it holds, which
        /// is nothing if OpenServices never ran.
        /// </summary>
        private readonly List<ServiceHost> _ServiceHosts = new List<ServiceHost>();

        public Server() {
            Container = new UnityContainer();
            ServiceLocator = new UnityServiceLocator(Container);
            // Singleton lifetime means every resolve of each event type yields the same instance,
            // so all resolvers share it.
            ServiceLocator.RegisterType<PerformIntegrityCheckEvent, PerformIntegrityCheckEvent>(ContainerExtensions.LifetimePolicy.Singleton);
            ServiceLocator.RegisterType<ServerOperationModeChangingEvent, ServerOperationModeChangingEvent>(ContainerExtensions.LifetimePolicy.Singleton);
            ServiceLocator.RegisterType<ServerOperationModeChangedEvent, ServerOperationModeChangedEvent>(ContainerExtensions.LifetimePolicy.Singleton);
            ServiceLocator.RegisterType<ServerConfigurationChangedEvent, ServerConfigurationChangedEvent>(ContainerExtensions.LifetimePolicy.Singleton);
            ServiceLocator.RegisterType<IExceptionManager, ExceptionManager>(ContainerExtensions.LifetimePolicy.Singleton);
            ServiceLocator.RegisterType<IDatabaseConnectionsManager, DatabaseConnectionsManager>(ContainerExtensions.LifetimePolicy.Singleton);
            ServiceLocator.RegisterType<IPrincipalDataLayer, PrincipalDataLayer>(ContainerExtensions.LifetimePolicy.Singleton);
            // The one TopicBasedClientManager object is registered under both interfaces, so
            // callers of ITopicBasedClientManager and of ISubscribedTopicsFilter work on the same
            // state.
            var clientManager = new TopicBasedClientManager();
            ServiceLocator.RegisterInstance<ITopicBasedClientManager>(clientManager, ContainerExtensions.LifetimePolicy.Singleton);
            ServiceLocator.RegisterInstance<ISubscribedTopicsFilter>(clientManager, ContainerExtensions.LifetimePolicy.Singleton);
            // Registered under its own type, VersionPoco, so anything resolving a VersionPoco from
            // the container gets this target version.
            ServiceLocator.RegisterInstance(DatabaseTargetVersion, ContainerExtensions.LifetimePolicy.Singleton);

            // Module creation and Initialize must follow all registrations above, since the module
            // resolves through this same locator.
            Module = new BasicServicesModule(ServiceLocator);
            Module.Initialize();
            // IAdminServices is resolved only after Initialize, so the module must have made it
            // resolvable by then.
            ServiceLocator.GetInstance<IAdminServices>().IntegrityCheck();
        }

        public IUnityContainer Container { get; private set; }
        public IServiceLocator ServiceLocator { get; private set; }
        public BasicServicesModule Module { get; private set; }

        /// <summary>
        /// Hosts the module's LocalAndRemote services (one instance each) at the addresses of the .config.
        /// </summary>
        public void OpenServices() {
            // Only attributes declared on the module class itself (inherit is false) and of kind
            // LocalAndRemote are hosted; contracts of any other kind are not.
            foreach (var contract in Module.GetType().GetCustomAttributes(typeof(ModuleServiceContractAttribute), false)
                .Cast<ModuleServiceContractAttribute>().Where(a => a.ServiceKind == ModuleServiceKind.LocalAndRemote)) {
                // Passing a resolved object builds a host over that single instance; WCF requires
                // InstanceContextMode.Single for such a host, which the next line sets before
                // Open.
                var serviceHost = new ServiceHost(Container.Resolve(contract.Contract));
                serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
                serviceHost.Open();
                _ServiceHosts.Add(serviceHost);
                // Endpoints and their addresses come from the configuration file; one console line
                // is printed per endpoint.
                serviceHost.Description.Endpoints.ToList().ForEach(e => Console.WriteLine("{0} at {1}", contract.Contract.Name, e.Address));
            }
        }

        public void Dispose() {
            // Abort ends each host at once without waiting for calls in progress, unlike Close.
            _ServiceHosts.ForEach(h => h.Abort());
        }

        public static void Main() {
            // Makes relative paths resolve against the program folder, wherever the process was
            // started from.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            using (var server = new Server()) {
                server.OpenServices();
                var administrationSvc = server.ServiceLocator.GetInstance<IAdministrationSvc>();
                var operationMode = administrationSvc.GetServerOperationMode();
                Console.WriteLine("Operation mode: {0}", operationMode);
                var lastError = administrationSvc.GetLastError();
                // Printed only when the server is not Running and an error is recorded. The
                // message uses the resource key, or the constant if the key is null, followed by
                // the constants of its parameters joined by spaces; a null parameter list adds
                // nothing.
                if (operationMode != ServerOperationMode.Running && lastError != null)
                    Console.WriteLine("Last error: {0} {1}", lastError.ErrorMessageResourceKey ?? lastError.ErrorMessageConstant,
                        String.Join(" ", (lastError.ErrorMessageParameter ?? new List<Shared.Core.BasicServices.Common.ErrorInfo>()).Select(p => p.ErrorMessageConstant)));
                Console.WriteLine("Server runs; Ctrl+C or end of input stops it.");
                // Typed lines are discarded. The loop ends only when ReadLine returns null at end
                // of input, and then the using block aborts the hosts.
                while (Console.In.ReadLine() != null) {
                }
            }
        }
    }
}
