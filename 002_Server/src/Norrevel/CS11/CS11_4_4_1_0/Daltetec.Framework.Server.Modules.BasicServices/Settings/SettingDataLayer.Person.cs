namespace Daltetec.Framework.Server.Modules.BasicServices
{
}
