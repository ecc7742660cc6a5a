using System;

namespace Daltetec.Framework.Server.Core.Infrastructure.DataAccess {

    /// <summary>
    /// Runs an action or a function, logs an exception it throws and hands back the default instead.
    /// </summary>
    public interface IExceptionManager {
        /// <returns>false if the action threw.</returns>
        bool Process(Action action);
        T Process<T>(Func<T> func, T defaultValue);
    }
}
