using System;
using System.Collections.Generic;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Common;

namespace Daltetec.Framework.Server.Core.Infrastructure {

    /// <summary>
    /// The administration service as the server's own components use it.
    /// </summary>
    public interface IAdminServices {
        /// <summary>Checks configuration and database and sets the server's operation mode.</summary>
        void IntegrityCheck();
        /// <summary>Registers a database update task that runs, ordered by version and order id, when a global administrative round is applied.</summary>
        void RegisterTask(int taskOrderId, IDBUpdateTask dbUpdateTask);
    }

    public interface IDBUpdateTask {
        string TaskMessageResourceKey { get; }
        string TaskMessageResourceBaseKey { get; }
        /// <summary>The versions between actual and target for which the task has to run (null: none).</summary>
        IEnumerable<VersionPoco> GetExecutingVersions(VersionPoco actualVersion, VersionPoco targetVersion);
        /// <summary>Runs the task for the version, reporting (detail message resource key, percent complete); returns null or the error.</summary>
        ErrorInfo Execute(Action<string, int> progress, VersionPoco version);
    }
}
