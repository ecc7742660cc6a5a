/*
 * Runs an action or function so that no exception escapes: any exception is logged as an error
 * through LoggingHelper and turned into false or the caller's default value. A function that
 * simply returns that default looks the same to the caller as one that failed.
 */
using System;
using System.Diagnostics;
using Daltetec.Framework.Shared.Core.SharedFunctions;

namespace Daltetec.Framework.Server.Core.Infrastructure.DataAccess {

    public class ExceptionManager : IExceptionManager {

        public bool Process(Action action) {
            try {
                action();
                return true;
            } catch (Exception ex) {
                LoggingHelper.Write(TraceEventType.Error, ex);
                return false;
            }
        }

        public T Process<T>(Func<T> func, T defaultValue) {
            try {
                return func();
            } catch (Exception ex) {
                LoggingHelper.Write(TraceEventType.Error, ex);
                return defaultValue;
            }
        }
    }
}
