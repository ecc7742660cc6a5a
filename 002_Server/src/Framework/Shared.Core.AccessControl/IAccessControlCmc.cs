namespace Daltetec.Framework.Shared.Core.AccessControl {

    /// <summary>
    /// Access control of the client module; created once by the administration service when the server runs, if registered.
    /// </summary>
    public interface IAccessControlCmc {
    }
}
