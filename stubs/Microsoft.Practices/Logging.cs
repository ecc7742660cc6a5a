// Stand-in for Microsoft.Practices.Composite.Logging (Prism 2), which no registry serves: Back end imports the
// namespace but uses none of its members.
namespace Microsoft.Practices.Composite.Logging {
}
