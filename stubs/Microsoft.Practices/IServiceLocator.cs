// Stand-in for Microsoft.Practices.ServiceLocation (CommonServiceLocator 1.x), which no registry serves:
// only the members that Back end calls. The framework backs it with the Unity container.
namespace Microsoft.Practices.ServiceLocation {

    public interface IServiceLocator {
        TService GetInstance<TService>();
        TService GetInstance<TService>(string key);
    }
}
