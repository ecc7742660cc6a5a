using System;

namespace Daltetec.Framework.Shared.Core.BasicServices {

    public enum ModuleServiceKind {
        /// <summary>Used inside the server only.</summary>
        Local,
        /// <summary>Used inside the server and hosted for remote clients.</summary>
        LocalAndRemote
    }

    /// <summary>
    /// Names a service contract that a module offers; the host hosts the LocalAndRemote ones.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleServiceContractAttribute : Attribute {
        public ModuleServiceContractAttribute(Type contract, ModuleServiceKind serviceKind) {
            Contract = contract;
            ServiceKind = serviceKind;
        }

        public Type Contract { get; private set; }
        public ModuleServiceKind ServiceKind { get; private set; }
    }

    public interface ITimeoutSettings {
    }

    public interface IModuleServiceContract {
        void SetTimeoutSettings(ITimeoutSettings settings);
    }
}
