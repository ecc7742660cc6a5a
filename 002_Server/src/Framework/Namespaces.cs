// Namespaces that the module's files import without using a type from them.
namespace Daltetec.Framework.Server.Modules.BasicServices.Properties {
}
