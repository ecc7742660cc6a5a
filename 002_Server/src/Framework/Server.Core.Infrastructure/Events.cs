using System;
using System.ComponentModel;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Common;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Daltetec.Framework.Server.Core.Infrastructure {

    /// <summary>
    /// Published during the integrity check with the database version; a subscriber may veto (Cancel, ErrorInfo).
    /// </summary>
    public class PerformIntegrityCheckEvent : CompositePresentationEvent<PerformIntegrityCheckEventArgs> {
    }

    public class PerformIntegrityCheckEventArgs : CancelEventArgs {
        public VersionPoco DatabaseVersion { get; set; }
        public ErrorInfo ErrorInfo { get; set; }
    }

    public class ServerOperationModeEventArgs : EventArgs {
        public ServerOperationMode OperationMode { get; set; }
    }

    public class ServerOperationModeChangingEvent : CompositePresentationEvent<ServerOperationModeEventArgs> {
    }

    public class ServerOperationModeChangedEvent : CompositePresentationEvent<ServerOperationModeEventArgs> {
    }

    /// <summary>
    /// Published after the changes of an administrative round were applied.
    /// </summary>
    public class ServerConfigurationChangedEvent : CompositePresentationEvent<EventArgs> {
    }
}
