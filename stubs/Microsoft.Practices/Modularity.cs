// Stand-in for Microsoft.Practices.Composite.Modularity (Prism 2 / Composite Application Library), which no registry serves:
// only the members that Back end calls. Modules are created and initialized by the host program itself (no module catalog).
using System;

namespace Microsoft.Practices.Composite.Modularity {

    public interface IModule {
        void Initialize();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute {
        public string ModuleName { get; set; }
        public bool OnDemand { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute {
        public ModuleDependencyAttribute(string moduleName) {
            ModuleName = moduleName;
        }

        public string ModuleName { get; private set; }
    }
}
