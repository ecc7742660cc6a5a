using System;
using System.Collections.Generic;
using Microsoft.Practices.ServiceLocation;

using Daltetec.Framework.Shared.Core.BasicServices.Common;

using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;

using Daltetec.Framework.Shared.Core.SharedFunctions;
using Daltetec.Framework.Shared.Core.AccessControl;
using System.Diagnostics;

using System.Threading;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Configuration;

using System.Threading.Tasks;
using Microsoft.Practices.Composite.Events;

using System.Runtime.CompilerServices;
using System.ServiceModel;

using System.Linq;
using System.Data;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    public class AdministrationSvc : IAdministrationSvc, IModuleServiceContract, IAdminServices
    {
        #region Fields
        /// <summary>
        /// Resolved once in the constructor; IntegrityCheck and ServerConfigured run risky steps
        /// through it and act on its return value instead of catching exceptions themselves.
        /// </summary>
        private IExceptionManager _ExceptionManager;
        /// <summary>
        /// Current state of the server; starts as ServerNotConfigured and is changed by
        /// IntegrityCheck, the administrative-mode methods, OnApplyChangesElapsed and
        /// EnableDatabaseBroker. ClearPool and RequestAdministrativeMode branch on it.
        /// </summary>
        private ServerOperationMode _OperationMode;
        /// <summary>
        /// Token of the open administrative session; Guid.Empty means no session. Set by
        /// RequestAdministrativeMode, reset at the end of CancelAdministrativeMode, and compared
        /// against the caller's value by each session-bound method.
        /// </summary>
        private Guid _Legitimation;
        /// <summary>
        /// Configuration edits buffered during a session; created by RequestAdministrativeMode,
        /// appended by WriteConfiguration, saved only in PerformDatabaseUpdateAndPendingChanges and
        /// set to null by CancelAdministrativeMode.
        /// </summary>
        private List<ConfigurationPoco> _PendingChanges;
        /// <summary>
        /// Non-null only between StopAdministrativeModeAndApplyChanges arming it and
        /// OnApplyChangesElapsed disposing it, so it also marks that an apply is already scheduled.
        /// </summary>
        private Timer _ApplyChangesTimer;

        /// <summary>
        /// Error of the most recent integrity or configuration check, handed to clients through
        /// GetLastError; null after a check whose event args carried no error.
        /// </summary>
        private ErrorInfo _LastError;
        /// <summary>
        /// Guard so that a call to IntegrityCheck made while one is running returns at once.
        /// </summary>
        private bool _IntegrityCheckInProgress;
        /// <summary>
        /// Set after IAccessControlCmc has been resolved once following a successful check, so
        /// later checks do not resolve it again.
        /// </summary>
        private bool _CmcInitialized;
        /// <summary>
        /// Which part of the configuration check failed last; ServerConfigured sets it and resets
        /// it to None on success.
        /// </summary>
        private NotConfiguredDetails _NotConfiguredDetails = NotConfiguredDetails.None;
        private ITimeoutSettings _TimeoutSettings;

        #endregion
        #region Properties

        protected IServiceLocator ServiceLocator { get; private set; }

        /// <summary>
        /// Client-side update steps queued by QueueDatabaseTask, keyed by taskOrderId and
        /// enumerated in ascending key order; the tuple holds taskId, message resource key and
        /// parameter list. Keys below 50 run before the internal tasks, keys above 999 after the
        /// version row is written.
        /// </summary>
        private SortedList<int, Tuple<int, string, List<string>>> _ExternalTasks =
            new SortedList<int, Tuple<int, string, List<string>>>();
        /// <summary>
        /// Server-side update tasks registered through RegisterTask, keyed by an order id that
        /// breaks ties between tasks scheduled for the same version.
        /// </summary>
        private Dictionary<int, IDBUpdateTask> _InternalTasks = new Dictionary<int, IDBUpdateTask>();
        /// <summary>
        /// Lookup key of the row that stores the database version, read by GettLookUpDatabaseEntry
        /// and rewritten after a database update.
        /// </summary>
        private readonly string _DatabaseVersionKey = "_dbVersion";

        #endregion
        #region Constructor

        /// <summary>
        /// Starts with no session and in ServerNotConfigured; the mode reflects the real state only
        /// after the first IntegrityCheck.
        /// </summary>
        public AdministrationSvc(IServiceLocator serviceLocator)
        {
            ServiceLocator = serviceLocator;
            _Legitimation = Guid.Empty;
            _OperationMode = ServerOperationMode.ServerNotConfigured;
            _ExceptionManager = ServiceLocator.GetInstance<IExceptionManager>();
        }

        #endregion
        #region IAdministrationSvc specified

        /// <summary>
        /// Rechecks the server and derives the operation mode: if ServerConfigured fails the mode
        /// becomes ServerNotConfigured; otherwise the stored version is read, registered and
        /// offered to PerformIntegrityCheckEvent subscribers, and any cancellation on the way
        /// yields DatabaseVersionMissmatch, else Running. Subscribers hear about it only when the
        /// mode differs from the one at entry.
        /// </summary>
        public void IntegrityCheck()
        {
            if (_IntegrityCheckInProgress)
            {
                LoggingHelper.Write(TraceEventType.Verbose, "IntegrityCheck in progress, nothing to do");
                return;
            }

            LoggingHelper.Write(TraceEventType.Verbose, "START IntegrityCheck");
            // Shared with every event subscriber; any step may set Cancel and ErrorInfo on it, and
            // later steps skip their work once Cancel is set.
            var eventArgs = new PerformIntegrityCheckEventArgs();
            // Captured before any change so the mode is published only on an actual transition; a
            // check that goes from Running to Running publishes nothing.
            var previousOperationMode = _OperationMode;
            _IntegrityCheckInProgress = true;
            if (ServerConfigured())
            {
                // Cleared before the read so that a missing row or a read that throws inside the
                // exception manager is recognised below as no version.
                eventArgs.DatabaseVersion = null;
                _ExceptionManager.Process(() =>
                {
                    var tLookUpDatabaseEntry = GettLookUpDatabaseEntry();
                    if (tLookUpDatabaseEntry != null)
                    {
                        // Es ist annähernd unmöglich, das zu testen und zu simulieren.
                        eventArgs.DatabaseVersion = this.GetDatabaseVersion(tLookUpDatabaseEntry);
                        // A non-empty comment in the version row marks the database as unusable;
                        // the error carries one parameter built as "<comment> <version>" from the
                        // row's comment and the version just read.
                        if (!tLookUpDatabaseEntry.dcComment.IsNullOrEmpty())
                        {
                            eventArgs.ErrorInfo = new ErrorInfo(
                                "InvalidDatabaseVersion",
                                "Daltetec.Framework.Client.Core.Infrastructure.ConfigurationResources");
                            eventArgs.ErrorInfo.Severity = ErrorInfoSeverity.Error;
                            eventArgs.ErrorInfo.ErrorMessageParameter = new List<ErrorInfo>();
                            eventArgs.ErrorInfo.ErrorMessageParameter.Add(new ErrorInfo(String.Format("{0} {1}",
                                tLookUpDatabaseEntry.dcComment, eventArgs.DatabaseVersion.ToString())));
                            // Cancelling here skips the version registration and the event, and
                            // ends in DatabaseVersionMissmatch.
                            eventArgs.Cancel = true;
                        }
                    }
                });

                if (!eventArgs.Cancel)
                {
                    // No version means the database could not be read, whether the row was absent
                    // or the read failed.
                    if (eventArgs.DatabaseVersion == default(VersionPoco))
                    {
                        eventArgs.Cancel = true;
                        LoggingHelper.Write(TraceEventType.Warning, "Read of database-version faild");
                    }
                    else
                    {
                        // Registers the read version under the default database name for later
                        // resolution; the update path resolves its target version from the unnamed
                        // VersionPoco registration instead.
                        ServiceLocator.RegisterInstance(
                            "Daltetec.Framework.Server.Core.DataAccess.DefaultDatabase",
                            eventArgs.DatabaseVersion,
                            ContainerExtensions.LifetimePolicy.ContainerControlled);
                    }
                }
                // Subscribers can veto by setting Cancel; a subscriber exception, reported as a
                // false result from the exception manager, cancels as well.
                if (!eventArgs.Cancel && !_ExceptionManager.Process(() =>
                {
                    ServiceLocator.GetInstance<PerformIntegrityCheckEvent>().Publish(eventArgs);
                }))
                {
                    eventArgs.Cancel = true;
                }
                // Overwrites the error set by ServerConfigured on an earlier failed check, so a
                // successful check clears it unless a subscriber supplied one.
                _LastError = eventArgs.ErrorInfo;
                if (eventArgs.Cancel)
                {
                    // Used only for the log; stays empty when no ErrorInfo was supplied, and a
                    // resource constant is logged as it is.
                    var text = String.Empty;
                    if (eventArgs.ErrorInfo != null)
                    {
                        if (!eventArgs.ErrorInfo.ErrorMessageConstant.IsNullOrEmpty())
                        {
                            // In diesem Fall muss im Clientcore die Resourcen ausgewertet werden.
                            text = eventArgs.ErrorInfo.ErrorMessageConstant;
                        }
                        else
                        {
                            text = "Versions of Database and transaction data are different";
                        }
                    }
                    LoggingHelper.Write(TraceEventType.Warning, text);

                    // Any cancellation lands here, including a missing version row or a subscriber
                    // exception, not only a real version difference.
                    _OperationMode = ServerOperationMode.DatabaseVersionMissmatch;
                }
                else
                {
                    LoggingHelper.Write(TraceEventType.Verbose, "Applikationserver-Operationmode=running");
                    _OperationMode = ServerOperationMode.Running;
                    // Can drop the mode back to ServerNotConfigured if the broker procedure fails,
                    // which the condition below then sees.
                    EnableDatabaseBroker();
                    // Resolving the access-control service is the only action taken; it happens
                    // once per instance and only when the service is registered and the mode is
                    // still Running after EnableDatabaseBroker.
                    if (!_CmcInitialized && _OperationMode == ServerOperationMode.Running &&
                        ServiceLocator.IsRegistered<IAccessControlCmc>())
                    {
                        ServiceLocator.GetInstance<IAccessControlCmc>();
                        _CmcInitialized = true;

                    }
                }
            }
            else
            {
                _OperationMode = ServerOperationMode.ServerNotConfigured;
                LoggingHelper.Write(TraceEventType.Warning, "ApplikationServer not configured");
            }
            if (previousOperationMode != _OperationMode)
            {
                PublishOperationMode();
            }

            _IntegrityCheckInProgress = false;
            LoggingHelper.Write(TraceEventType.Verbose, "END IntegrityCheck");

        }

        /// <summary>
        /// Publishes the already-updated mode twice with the same args object, first as
        /// ServerOperationModeChangingEvent and then as ServerOperationModeChangedEvent; both fire
        /// after the field has changed.
        /// </summary>
        private void PublishOperationMode()
        {
            var eventArgs = new ServerOperationModeEventArgs()
            {
                OperationMode = _OperationMode
            };
            ServiceLocator.GetInstance<ServerOperationModeChangingEvent>().Publish(eventArgs);
            ServiceLocator.GetInstance<ServerOperationModeChangedEvent>().Publish(eventArgs);
        }

        /// <summary>
        /// Adds a server-side update task; Dictionary.Add throws when a task with the same order id
        /// is already registered.
        /// </summary>
        public void RegisterTask(int taskOrderId, IDBUpdateTask dbUpdateTask)
        {
            _InternalTasks.Add(taskOrderId, dbUpdateTask);
        }

        /// <summary>
        /// Takes the instance lock like the other synchronized methods, so it waits while an
        /// administrative call or the apply timer callback holds it.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ErrorInfo GetLastError()
        {
            return _LastError;
        }

        /// <summary>
        /// Opens or rejoins the administrative session and returns its token. An unconfigured
        /// server admits only a non-global request, a version mismatch admits both kinds, and
        /// Running or either administrative mode admits both; ApplyingChanges and any other mode is
        /// refused with InvalidServerOperationMode. A global request leads to
        /// AdministratorOnlineMode, which later makes the apply step run database updates, and a
        /// local one leads to AdministrationMode.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Guid RequestAdministrativeMode(bool global)
        {
            LoggingHelper.Write(TraceEventType.Verbose,
                                "RequestAdministrativeMode(global:{0} Time:{1})",
                                global, DateTime.Now.TimeOfDay.ToString());
            var canEnter = false;
            var reason = String.Empty;
            switch (_OperationMode)
            {
                // Example: global=true on an unconfigured server leaves canEnter false and faults
                // with reason ServerNotConfigured, while global=false enters and the reason goes
                // unused.
                case ServerOperationMode.ServerNotConfigured:
                    reason = "ServerNotConfigured";
                    if (!global)
                    {
                        canEnter = true;
                    }
                    break;
                case ServerOperationMode.DatabaseVersionMissmatch:
                    canEnter = true;
                    break;
                case ServerOperationMode.Running:
                case ServerOperationMode.AdministrationMode:
                case ServerOperationMode.AdministratorOnlineMode:
                    canEnter = true;
                    break;
                default:
                    canEnter = false;
                    reason = "InvalidServerOperationMode";
                    break;
            }
            if (!canEnter)
            {
                LoggingHelper.Write(TraceEventType.Warning,
                    "Administrative mode not possible, reason: {0}", reason);
                // The fault is built from a resource key and base name so the client resolves the
                // reason text from its resources.
                throw new ErrorInfo(reason, "Daltetec.Framework.Client.Core.Infrastructure.ConfigurationResources").CreateFaultException();
            }

            // Runs on every admitted call, a rejoin included, and does nothing while the server is
            // unconfigured.
            ClearPool();

            // A second request returns the same token without changing the mode, even when its
            // global flag differs from the first one.
            if (_Legitimation != Guid.Empty)
            {
                // Nochmal aufgerufen weil der Client vermutlich ein Reconnect gemacht hat.
                // (.ReconnectTransparent)
                // Keine weiteren Aktionen ausfuehren
                return _Legitimation;
            }
            // A new token per session; tokens from an earlier session no longer match once that
            // session has ended.
            _Legitimation = Guid.NewGuid();
            var previousOperationMode = _OperationMode;
            if (global)
            {
                _OperationMode = ServerOperationMode.AdministratorOnlineMode;
            }
            else
            {
                _OperationMode = ServerOperationMode.AdministrationMode;
            }
            // A fresh buffer per session, so edits from a cancelled session are not carried over.
            _PendingChanges = new List<ConfigurationPoco>();
            // Entering administration from ServerNotConfigured is not published; from any other
            // mode the new mode is announced.
            if (previousOperationMode != ServerOperationMode.ServerNotConfigured)
            {
                PublishOperationMode();
            }

            LoggingHelper.Write(TraceEventType.Verbose,
                                "Administrative mode requested: guid={0}, operation mode={1}",
                                _Legitimation, _OperationMode.ToString());
            return _Legitimation;
        }

        /// <summary>
        /// Ends the session without applying anything: validates the token, drops the buffered
        /// edits, reruns IntegrityCheck to restore a computed mode, and only then clears the token.
        /// A repeated call after the session has ended returns quietly instead of faulting.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void CancelAdministrativeMode(Guid legitimation)
        {
            LoggingHelper.Write(TraceEventType.Verbose,
                                "START CancelAdministrativeMode: guid={0} operation mode={1} Time:{2}",
                                legitimation, _OperationMode.ToString(), DateTime.Now.TimeOfDay.ToString());

            ErrorInfo errorInfo = null;
            if (_Legitimation == Guid.Empty)
            {
                // Nochmal aufgerufen weil der Client vermutlich ein Reconnect gemacht hat.
                // (.ReconnectTransparent)
                LoggingHelper.Write(TraceEventType.Verbose,
                   "AdministrativeMode already canceled: guid={0} operation mode={1} Time:{2}",
                   legitimation, _OperationMode.ToString(), DateTime.Now.TimeOfDay.ToString());
                // Keine weiteren Aktionen ausfuehren.
                return;
            }
            else
            {
                // A wrong or empty token faults with InvalidLegitimation and leaves the session
                // open.
                if (legitimation == Guid.Empty || legitimation != _Legitimation)
                {
                    errorInfo = new ErrorInfo("InvalidLegitimation", "Daltetec.Framework.Client.Core.Infrastructure.ConfigurationResources");
                }
            }
            if (errorInfo != null)
            {
                LoggingHelper.Write(TraceEventType.Error,
                    "Error while CancelAdministrativeMode, reason: {0}", errorInfo.ErrorMessageResourceKey);
                throw errorInfo.CreateFaultException();
            }
            _PendingChanges = null;
            // Unless a check is already in progress, this replaces the administrative mode with
            // Running, DatabaseVersionMissmatch or ServerNotConfigured, and since it differs from
            // the administrative mode, the new mode is published.
            IntegrityCheck();
            LoggingHelper.Write(TraceEventType.Verbose,
                                "END CancelAdministrativeMode: guid={0} operation mode={1} Time:{2}",
                                legitimation, _OperationMode.ToString(), DateTime.Now.TimeOfDay.ToString());
            // Cleared after the check, so the check runs while the token is still set;
            // OnApplyChangesElapsed relies on this call to end the session.
            _Legitimation = Guid.Empty;
        }

        /// <summary>
        /// Validates the session and schedules the apply: announces the coming change on the
        /// Administration topic together with the delay in seconds, keeps the caller's callback
        /// channel and arms a one-shot timer that calls OnApplyChangesElapsed after the delay. The
        /// session stays open until that callback finishes.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void StopAdministrativeModeAndApplyChanges(Guid legitimation, int seconds)
        {
            LoggingHelper.Write(TraceEventType.Verbose,
                                "StopAdministrativeModeAndApplyChanges: guid={0} operation mode={1} seconds={2}",
                                legitimation, _OperationMode.ToString(), seconds);
            ErrorInfo errorInfo = null;
            if (legitimation == Guid.Empty || legitimation != _Legitimation)
            {
                errorInfo = new ErrorInfo("InvalidLegitimation", "Daltetec.Framework.Client.Core.Infrastructure.ConfigurationResources");
            }
            // Checks run in order and each failure overwrites errorInfo, so the last failing check
            // decides the reason: a wrong token while the timer is already armed reports
            // TimerAlreadyStarted.
            if (_OperationMode != ServerOperationMode.AdministratorOnlineMode &&
                _OperationMode != ServerOperationMode.AdministrationMode)
            {
                errorInfo = new ErrorInfo("InvalidServerOperationMode", "Daltetec.Framework.Client.Core.Infrastructure.ConfigurationResources");
            }
            // Prevents a second schedule within the same session; the field is cleared only when
            // the timer fires.
            if (_ApplyChangesTimer != null)
            {
                errorInfo = new ErrorInfo("TimerAlreadyStarted", "Daltetec.Framework.Client.Core.Infrastructure.ConfigurationResources");
            }
            if (errorInfo != null)
            {
                LoggingHelper.Write(TraceEventType.Error,
                    "Error while StopAdministrativeModeAndApplyChanges, reason: {0}", errorInfo.ErrorMessageResourceKey);
                throw errorInfo.CreateFaultException();
            }

            var changes = new List<ChangeInfo>();
            // The notification identifies the session by its token and receives the delay through
            // Serialize before it is published.
            var changesAppliedNotification = new ChangeInfo
            {
                ChangeKind = ChangeKind.AdministrationMode,
                Ids = new List<IdInfo>(
                    new IdInfo[] { new IdInfo { Id = legitimation, HasValue = true, Name = "Legitimation" } })
            };
            changesAppliedNotification.Serialize(seconds);
            changes.Add(changesAppliedNotification);
            var clientManager = ServiceLocator.GetInstance<ITopicBasedClientManager>();
            // Published asynchronously, so this method does not wait for the clients to receive
            // it.
            clientManager.PublishAsync("Administration", changes);

            // Taken now because OperationContext.Current belongs to the service call's thread; the
            // timer callback receives the channel as its state object.
            var channel = OperationContext.Current.GetCallbackChannel<IAdministrationSvcCallback>();
            // Only the online mode, which runs database updates with progress callbacks over this
            // channel, gets the longer operation timeout.
            if (_OperationMode == ServerOperationMode.AdministratorOnlineMode)
            {
                var clientChannel = channel as IContextChannel;
                clientChannel.OperationTimeout = new TimeSpan( // 3 Stunden
                    3, // Hours
                    0, // Minutes
                    0);  // Seconds
            }


            LoggingHelper.Write(TraceEventType.Verbose, "Apply changes in {0} seconds", seconds.ToString());
            // Created stopped and armed afterwards with an infinite period, so the field is
            // assigned before it can fire and it fires once. A delay of 0 fires at once, but the
            // callback waits for this synchronized method to return; a negative delay makes
            // Timer.Change throw.
            _ApplyChangesTimer = new Timer(OnApplyChangesElapsed, channel, Timeout.Infinite, Timeout.Infinite);
            _ApplyChangesTimer.Change(TimeSpan.FromSeconds(seconds),
                                           Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Returns the section's configuration as a new list, loaded through the
        /// IConfigReaderWriter registered under the section name; an empty name throws
        /// ArgumentNullException too. It needs no session and takes no lock, and ServerConfigured
        /// relies on it for its checks.
        /// </summary>
        public List<ConfigurationPoco> ReadConfiguration(string configurationSection)
        {
            LoggingHelper.Write(TraceEventType.Verbose, "ReadConfiguration");
            if (string.IsNullOrEmpty(configurationSection))
            {
                throw new ArgumentNullException("configurationSection");
            }
            var result = new List<ConfigurationPoco>();
            result.AddRange(
                ServiceLocator.GetInstance<IConfigReaderWriter>(configurationSection).LoadConfiguration());
            return result;
        }

        /// <summary>
        /// Buffers configuration edits for the open session; nothing is saved until the apply timer
        /// fires, and a cancelled session discards them.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void WriteConfiguration(Guid legitimation, List<ConfigurationPoco> properties)
        {
            LoggingHelper.Write(TraceEventType.Verbose, "WriteConfiguration");
            ErrorInfo errorInfo = null;
            if (legitimation == Guid.Empty || legitimation != _Legitimation)
            {
                errorInfo = new ErrorInfo("InvalidLegitimation", "Daltetec.Framework.Client.Core.Infrastructure.ConfigurationResources");
            }
            // The mode check runs second and overwrites a token error, so
            // AdministrativeModeNotRequested is reported when both fail.
            if (_OperationMode != ServerOperationMode.AdministratorOnlineMode &&
                _OperationMode != ServerOperationMode.AdministrationMode)
            {
                errorInfo = new ErrorInfo("AdministrativeModeNotRequested", "Daltetec.Framework.Client.Core.Infrastructure.ConfigurationResources");
            }
            if (errorInfo != null)
            {
                throw errorInfo.CreateFaultException();
            }
            // A null list is accepted and adds nothing; repeated writes append, so entries for one
            // subsection are later saved in the order they arrived.
            if (properties != null)
            {
                _PendingChanges.AddRange(properties);
            }
        }

        public List<LoggedOnUserPoco> GetLoggedOnUsers(bool global)
        {
            var clientManager = ServiceLocator.GetInstance<ITopicBasedClientManager>();
            return clientManager.GetLoggedOnUsers();
        }

        /// <summary>
        /// Read without the instance lock, so it returns whatever mode is set at that moment,
        /// ApplyingChanges included while an update runs.
        /// </summary>
        public ServerOperationMode GetServerOperationMode()
        {
            return _OperationMode;
        }

        #endregion
        #region IAdministrationSvc QueueDatabaseTask specified

        /// <summary>
        /// Queues a client-side update step that the apply step later asks the client to run
        /// through ExternalDatabaseUpdate. Only the token is checked, not the mode. taskOrderId
        /// sets both order and phase: below 50 the step runs before the internal tasks, above 999
        /// after the version row is written. An already queued taskOrderId makes SortedList.Add
        /// throw.
        /// </summary>
        public void QueueDatabaseTask(
            Guid legitimation, string messageResourceKey, int taskId, int taskOrderId, List<String> parameter)
        {
            if (legitimation == Guid.Empty || legitimation != _Legitimation)
            {
                throw new ErrorInfo("InvalidLegitimation", "Daltetec.Framework.Client.Core.Infrastructure.ConfigurationResources").CreateFaultException();
            }
            _ExternalTasks.Add(taskOrderId, Tuple.Create<int, string, List<string>>(taskId, messageResourceKey, parameter));
        }

        #endregion
        #region IAdministrationSvc ClearConnectionPool specified

        /// <summary>
        /// Synchronous form behind BeginClearConnectionPool; does nothing while the server is
        /// unconfigured.
        /// </summary>
        public void ClearConnectionPool()
        {
            ClearPool();
        }

        /// <summary>
        /// Runs ClearConnectionPool on a thread-pool thread through the delegate's BeginInvoke and
        /// hands callers the wrapper rather than the delegate's own IAsyncResult, so the End method
        /// can recover the delegate from it. Every Begin method below repeats this shape with its
        /// own delegate type.
        /// </summary>
        public IAsyncResult BeginClearConnectionPool(AsyncCallback callback, object asyncState)
        {
            AsyncResultWrapper<Action> result =
                new AsyncResultWrapper<Action>(this.ClearConnectionPool, asyncState);

            result.WrappedResult = result.Target.BeginInvoke(
                (ar) =>
                {
                    // Assigned again inside the completion callback because the call can finish
                    // before BeginInvoke returns and the outer assignment runs; the user callback
                    // must find the delegate's result in the wrapper.
                    result.WrappedResult = ar;
                    if (callback != null)
                    {
                        callback(result);
                    }
                }, result);
            return result;
        }

        /// <summary>
        /// Needs the wrapper returned by BeginClearConnectionPool; any other IAsyncResult makes the
        /// as-cast yield null and the next line throw NullReferenceException. EndInvoke blocks
        /// until completion and rethrows an exception raised by the target method.
        /// </summary>
        public void EndClearConnectionPool(IAsyncResult result)
        {
            var typedResult = result as AsyncResultWrapper<Action>;
            typedResult.Target.EndInvoke(typedResult.WrappedResult);
        }

        #endregion
        #region IAdministrationSvc GetLastError specified

        /// <summary>
        /// Same pattern around GetLastError; the wrapper's delegate type must match the cast in
        /// EndGetLastError exactly.
        /// </summary>
        public IAsyncResult BeginGetLastError(AsyncCallback callback, object asyncState)
        {
            AsyncResultWrapper<Func<ErrorInfo>> result =
                new AsyncResultWrapper<Func<ErrorInfo>>(GetLastError, asyncState);

            result.WrappedResult = result.Target.BeginInvoke(
                (ar) =>
                {
                    result.WrappedResult = ar;
                    if (callback != null)
                    {
                        callback(result);
                    }
                }, result);
            return result;
        }

        /// <summary>
        /// Returns the error that GetLastError read under the instance lock on the worker thread.
        /// </summary>
        public ErrorInfo EndGetLastError(IAsyncResult result)
        {
            var typedResult = result as AsyncResultWrapper<Func<ErrorInfo>>;
            return typedResult.Target.EndInvoke(typedResult.WrappedResult);
        }

        #endregion
        #region IAdministrationSvc RequestAdministrativeMode specified

        /// <summary>
        /// Same pattern; a refused request faults on the worker thread, and the fault surfaces when
        /// EndRequestAdministrativeMode calls EndInvoke.
        /// </summary>
        public IAsyncResult BeginRequestAdministrativeMode(bool global, AsyncCallback callback, object asyncState)
        {
            AsyncResultWrapper<Func<bool, Guid>> result =
                new AsyncResultWrapper<Func<bool, Guid>>(this.RequestAdministrativeMode, asyncState);

            result.WrappedResult = result.Target.BeginInvoke(global,
                (ar) =>
                {
                    result.WrappedResult = ar;
                    if (callback != null)
                    {
                        callback(result);
                    }
                }, result);
            return result;
        }

        /// <summary>
        /// Returns the session token, the same one when the request rejoined an open session.
        /// </summary>
        public Guid EndRequestAdministrativeMode(IAsyncResult result)
        {
            var typedResult = result as AsyncResultWrapper<Func<bool, Guid>>;
            return typedResult.Target.EndInvoke(typedResult.WrappedResult);
        }

        #endregion
        #region IAdministrationSvc CancelAdministrativeMode specified

        /// <summary>
        /// Wraps CancelAdministrativeMode, whose IntegrityCheck can make this call last as long as
        /// a full configuration and database check.
        /// </summary>
        public IAsyncResult BeginCancelAdministrativeMode(Guid legitimation, AsyncCallback callback, object asyncState)
        {
            AsyncResultWrapper<Action<Guid>> result =
                new AsyncResultWrapper<Action<Guid>>(this.CancelAdministrativeMode, asyncState);

            result.WrappedResult = result.Target.BeginInvoke(legitimation,
                (ar) =>
                {
                    result.WrappedResult = ar;
                    if (callback != null)
                    {
                        callback(result);
                    }
                }, result);
            return result;
        }

        public void EndCancelAdministrativeMode(IAsyncResult result)
        {
            var typedResult = result as AsyncResultWrapper<Action<Guid>>;
            typedResult.Target.EndInvoke(typedResult.WrappedResult);
        }

        #endregion
        #region IAdministrationSvc StopAdministrativeModeAndApplyChanges specified

        /// <summary>
        /// Wraps StopAdministrativeModeAndApplyChanges in the same pattern; the result of the apply
        /// itself is reported separately through the callback channel's ChangesApplied.
        /// </summary>
        public IAsyncResult BeginStopAdministrativeModeAndApplyChanges(Guid legitimation, int seconds, AsyncCallback callback, object asyncState)
        {
            AsyncResultWrapper<Action<Guid, int>> result =
                new AsyncResultWrapper<Action<Guid, int>>(this.StopAdministrativeModeAndApplyChanges, asyncState);

            result.WrappedResult = result.Target.BeginInvoke(legitimation, seconds,
                (ar) =>
                {
                    result.WrappedResult = ar;
                    if (callback != null)
                    {
                        callback(result);
                    }
                }, result);
            return result;
        }

        public void EndStopAdministrativeModeAndApplyChanges(IAsyncResult result)
        {
            var typedResult = result as AsyncResultWrapper<Action<Guid, int>>;
            typedResult.Target.EndInvoke(typedResult.WrappedResult);
        }

        #endregion
        #region IAdministrationSvc ReadConfiguration specified

        /// <summary>
        /// Wraps ReadConfiguration; an empty section name surfaces as the ArgumentNullException
        /// rethrown by EndReadConfiguration.
        /// </summary>
        public IAsyncResult BeginReadConfiguration(string configurationSection, AsyncCallback callback, object asyncState)
        {
            AsyncResultWrapper<Func<String, List<ConfigurationPoco>>> result =
                new AsyncResultWrapper<Func<String, List<ConfigurationPoco>>>(this.ReadConfiguration, asyncState);

            result.WrappedResult = result.Target.BeginInvoke(configurationSection,
                (ar) =>
                {
                    result.WrappedResult = ar;
                    if (callback != null)
                    {
                        callback(result);
                    }
                }, result);
            return result;
        }

        public List<ConfigurationPoco> EndReadConfiguration(IAsyncResult result)
        {
            var typedResult = result as AsyncResultWrapper<Func<String, List<ConfigurationPoco>>>;
            return typedResult.Target.EndInvoke(typedResult.WrappedResult);
        }

        #endregion
        #region IAdministrationSvc WriteConfiguration specified

        /// <summary>
        /// Wraps WriteConfiguration; on completion the edits are buffered, not saved.
        /// </summary>
        public IAsyncResult BeginWriteConfiguration(Guid legitimation, List<ConfigurationPoco> properties, AsyncCallback callback, object asyncState)
        {
            AsyncResultWrapper<Action<Guid, List<ConfigurationPoco>>> result =
                new AsyncResultWrapper<Action<Guid, List<ConfigurationPoco>>>(this.WriteConfiguration, asyncState);

            result.WrappedResult = result.Target.BeginInvoke(legitimation, properties,
                (ar) =>
                {
                    result.WrappedResult = ar;
                    if (callback != null)
                    {
                        callback(result);
                    }
                }, result);
            return result;
        }

        public void EndWriteConfiguration(IAsyncResult result)
        {
            var typedResult = result as AsyncResultWrapper<Action<Guid, List<ConfigurationPoco>>>;
            typedResult.Target.EndInvoke(typedResult.WrappedResult);
        }

        #endregion
        #region IAdministrationSvc GetLoggedOnUsers specified

        /// <summary>
        /// Wraps GetLoggedOnUsers with the same delegate pattern.
        /// </summary>
        public IAsyncResult BeginGetLoggedOnUsers(bool global, AsyncCallback callback, object asyncState)
        {
            AsyncResultWrapper<Func<bool, List<LoggedOnUserPoco>>> result =
                new AsyncResultWrapper<Func<bool, List<LoggedOnUserPoco>>>(this.GetLoggedOnUsers, asyncState);

            result.WrappedResult = result.Target.BeginInvoke(global,
                (ar) =>
                {
                    result.WrappedResult = ar;
                    if (callback != null)
                    {
                        callback(result);
                    }
                }, result);
            return result;
        }

        public List<LoggedOnUserPoco> EndGetLoggedOnUsers(IAsyncResult result)
        {
            var typedResult = result as AsyncResultWrapper<Func<bool, List<LoggedOnUserPoco>>>;
            return typedResult.Target.EndInvoke(typedResult.WrappedResult);
        }

        #endregion
        #region IAdministrationSvc GetServerOperationMode specified

        /// <summary>
        /// Wraps GetServerOperationMode, which reads the mode without taking the lock.
        /// </summary>
        public IAsyncResult BeginGetServerOperationMode(AsyncCallback callback, object asyncState)
        {
            AsyncResultWrapper<Func<ServerOperationMode>> result =
                new AsyncResultWrapper<Func<ServerOperationMode>>(this.GetServerOperationMode, asyncState);

            result.WrappedResult = result.Target.BeginInvoke(
                (ar) =>
                {
                    result.WrappedResult = ar;
                    if (callback != null)
                    {
                        callback(result);
                    }
                }, result);
            return result;
        }

        public ServerOperationMode EndGetServerOperationMode(IAsyncResult result)
        {
            var typedResult = result as AsyncResultWrapper<Func<ServerOperationMode>>;
            return typedResult.Target.EndInvoke(typedResult.WrappedResult);
        }

        #endregion
        #region IAdministrationSvc QueueDatabaseTask specified

        /// <summary>
        /// Wraps QueueDatabaseTask; a duplicate taskOrderId or a wrong token surfaces as the
        /// exception rethrown by EndQueueDatabaseTask.
        /// </summary>
        public IAsyncResult BeginQueueDatabaseTask(Guid legitimation, string messageResourceKey, int taskId, int taskOrderId, List<string> parameter, AsyncCallback callback, object asyncState)
        {
            AsyncResultWrapper<Action<Guid, string, int, int, List<string>>> result =
                     new AsyncResultWrapper<Action<Guid, string, int, int, List<string>>>(this.QueueDatabaseTask, asyncState);

            result.WrappedResult = result.Target.BeginInvoke(
                legitimation, messageResourceKey, taskId, taskOrderId, parameter,
                (ar) =>
                {
                    result.WrappedResult = ar;
                    if (callback != null)
                    {
                        callback(result);
                    }
                }, result);
            return result;
        }

        public void EndQueueDatabaseTask(IAsyncResult result)
        {
            var typedResult = result as AsyncResultWrapper<Action<Guid, string, int, int, List<string>>>;
            typedResult.Target.EndInvoke(typedResult.WrappedResult);
        }

        #endregion

        /// <summary>
        /// Timer callback that performs the scheduled apply under the instance lock. It disposes
        /// the timer, checks that an administrative mode is still active, switches to
        /// ApplyingChanges and runs the update and configuration save, then clears the queued
        /// client steps, ends the session through CancelAdministrativeMode, announces the
        /// configuration change and tells the client the outcome.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnApplyChangesElapsed(object state)
        {
            LoggingHelper.Write(TraceEventType.Verbose, "START OnApplyChangesElapsed, time: {0}",
                                DateTime.Now.TimeOfDay.ToString());
            // A null timer means the apply already ran or was never armed, so a late callback does
            // nothing.
            if (_ApplyChangesTimer != null)
            {
                var channel = (IAdministrationSvcCallback)state;
                // Taken before CancelAdministrativeMode clears the field, so the same token
                // reaches the cancel call and the client notification.
                var legitimation = _Legitimation;
                ErrorInfo errorInfo = null;

                // Cleared before the work so the guard in StopAdministrativeModeAndApplyChanges no
                // longer sees a pending apply and the null check above stops any repeated
                // callback.
                _ApplyChangesTimer.Dispose();
                _ApplyChangesTimer = null;

                // Jetzt die gepufferten änderungen schreiben.
                if (_OperationMode != ServerOperationMode.AdministratorOnlineMode &&
                    _OperationMode != ServerOperationMode.AdministrationMode)
                {
                    errorInfo = new ErrorInfo("AdministrativeModeNotRequested", "Daltetec.Framework.Client.Core.Infrastructure.ConfigurationResources");
                }
                if (errorInfo == null)
                {
                    // Only a global session runs database updates; a local AdministrationMode
                    // session only saves the buffered configuration.
                    var administratorOnline = _OperationMode == ServerOperationMode.AdministratorOnlineMode;
                    // Visible to the lock-free GetServerOperationMode during the work, and the
                    // mode IntegrityCheck compares against when the session is cancelled below.
                    _OperationMode = ServerOperationMode.ApplyingChanges;
                    // Datenbankberichtigung und -aktualisierung
                    errorInfo = PerformDatabaseUpdateAndPendingChanges(administratorOnline, channel, legitimation);
                }
                else
                {
                    LoggingHelper.Write(TraceEventType.Error,
                        "OnApplyChangesElapsed error, reason: {0}", errorInfo.ErrorMessageResourceKey);
                }
                // Queued steps are dropped whatever the outcome, so the next session starts with
                // an empty queue.
                if (_ExternalTasks != null)
                {
                    _ExternalTasks.Clear();
                }
                // Uses the captured token, which still matches, so this clears the buffer, reruns
                // IntegrityCheck, publishes the resulting mode and ends the session, after a
                // failed update as well.
                this.CancelAdministrativeMode(legitimation);
                // Raised after the session has ended, so handlers see the mode computed by the new
                // integrity check.
                ServiceLocator.GetInstance<ServerConfigurationChangedEvent>().Publish(EventArgs.Empty);

                // Reported from a thread-pool task so this callback, which holds the instance
                // lock, does not wait on the client; an exception from ChangesApplied is swallowed
                // inside the task.
                Task.Run(() =>
                {
                    try { channel.ChangesApplied(legitimation, errorInfo); }
                    catch { }
                }).ContinueWith((errorTask) =>
                {
                    LoggingHelper.Write(
                        TraceEventType.Error,
                        "An error occurs while action \"channel.ChangesApplied\": {0}",
                        errorTask.Exception.Message);
                },
                TaskContinuationOptions.OnlyOnFaulted);

                LoggingHelper.Write(TraceEventType.Verbose, "END OnApplyChangesElapsed, time: {0}",
                                    DateTime.Now.TimeOfDay.ToString());
            }
        }

        /// <summary>
        /// Does the apply work and returns null on success or the first ErrorInfo. With
        /// databaseUpdateRequested it runs client steps keyed below 50, clears the pool, runs
        /// internal tasks per version in version and order-id order, writes the target version into
        /// the version row, clears the pool, then runs client steps keyed above 999. The buffered
        /// configuration is saved afterwards in either case; an error return or an exception skips
        /// the save.
        /// </summary>
        private ErrorInfo PerformDatabaseUpdateAndPendingChanges(bool databaseUpdateRequested, IAdministrationSvcCallback channel, Guid legitimation)
        {
            LoggingHelper.Write(TraceEventType.Verbose, "START PerformDatabaseUpdateAndPendingChanges, time: {0}",
                                            DateTime.Now.TimeOfDay.ToString());
            ErrorInfo result = null;
            try
            {
                if (databaseUpdateRequested)
                {
                    LoggingHelper.Write(TraceEventType.Verbose, "Start database update: legitimation={0} time: {1}",
                                        legitimation, DateTime.Now.TimeOfDay.ToString());

                    // Source version read fresh from the version row; a missing row gives a
                    // default-constructed VersionPoco.
                    var actualDbVersion = this.GetDatabaseVersion();
                    // Target version is the unnamed VersionPoco registration in the locator, not
                    // the named one IntegrityCheck registers.
                    var targetDbVersion = this.ServiceLocator.GetInstance<VersionPoco>();
                    LoggingHelper.Write(TraceEventType.Verbose,
                                        "Source version:{0} target version:{1}",
                                         actualDbVersion.ToString(),
                                         targetDbVersion.ToString());

                    // One entry per version a task reports for the source-to-target range, so a
                    // task reporting three versions runs three times, once per version; a null
                    // answer adds nothing.
                    var orderedInternalTasks = new List<Tuple<VersionPoco, int, IDBUpdateTask>>();
                    foreach (var internalTask in _InternalTasks)
                    {

                        var executingVersions = internalTask.Value.GetExecutingVersions(actualDbVersion, targetDbVersion);

                        if (executingVersions != null)
                        {
                            foreach (var v in executingVersions)
                            {
                                orderedInternalTasks.Add(
                                    Tuple.Create<VersionPoco, int, IDBUpdateTask>(
                                    v, internalTask.Key, internalTask.Value));
                            }
                        }
                    }

                    string taskMessageResourceKey = null;
                    string taskMessageResourceBaseKey = null;


                    // Denominator for overall progress, counting every queued client step and
                    // every internal entry. Example: 2 client steps and 3 internal entries give 5,
                    // so the first step reports 1*100/5 = 20 and the fifth reports 100.
                    var countTasks = _ExternalTasks.Count + orderedInternalTasks.Count;
                    var index = 0;
                    var taskPercentComplete = 0;

                    LoggingHelper.Write(TraceEventType.Verbose, "Start execute external tasks - first step");
                    // Aktualisierungstasks, welche vor der DB-Aktualisierung ausgeführt werden sollen.
                    // Alle Taks mit einer ID kleiner 50
                    // Return value null or errorInfo
                    foreach (var item in _ExternalTasks)
                    {
                        // Keys below 50 form the first client phase, run by the client through the
                        // callback before any internal task; the first non-null result aborts the
                        // whole update.
                        if (item.Key < 50)
                        {
                            index++;
                            // Integer division rounds down, e.g. 1 of 3 gives 33, and the cap
                            // keeps the value at most 100.
                            taskPercentComplete = (index * 100 / countTasks);
                            if (taskPercentComplete > 100) taskPercentComplete = 100;

                            LoggingHelper.Write(TraceEventType.Verbose, "execute external task: {0}",
                               item.Value.Item2);
                            result = channel.ExternalDatabaseUpdate(legitimation, item.Value.Item2, taskPercentComplete,
                                item.Value.Item1, item.Value.Item3);
                            if (result != null) { return result; }
                        }
                    }
                    // Trennung der zu erhaltende SQL-Connections
                    LoggingHelper.Write(TraceEventType.Verbose, "End execute external tasks - first step");
                    // Pooled connections are discarded after the client steps and before the
                    // internal tasks start.
                    ClearPool();

                    // Aktualisierungstasks, welche innerhalb der DB-Aktualisierung ausgeführt werden sollen.
                    // Return value ErrorInfo only if a task encounter an known error.
                    LoggingHelper.Write(TraceEventType.Verbose, "Start execute internal tasks");
                    // Sorted by version first and registration order id second: an entry for
                    // version 2.0 with id 5 runs before one for 2.1 with id 1, and within 2.0 id 1
                    // runs before id 5.
                    foreach (var internalTask in orderedInternalTasks.OrderBy(t => t.Item1).ThenBy(t => t.Item2))
                    {

                        index++;
                        taskPercentComplete = (index * 100 / countTasks);
                        if (taskPercentComplete > 100) taskPercentComplete = 100;
                        var version = internalTask.Item1;
                        var task = internalTask.Item3;

                        LoggingHelper.Write(TraceEventType.Verbose, "execute internal task: {0} Version:{1}",
                                task.TaskMessageResourceKey, internalTask.Item1.ToString());
                        // Kept in locals captured by the progress lambda so each status report
                        // names the task currently running.
                        taskMessageResourceKey = task.TaskMessageResourceKey;
                        taskMessageResourceBaseKey = task.TaskMessageResourceBaseKey;
                        List<ErrorInfo> messageParameter = new List<ErrorInfo>();
                        messageParameter.Add(new ErrorInfo(version.ToString()));


                        // The task gets the version it should apply and reports its own detail
                        // progress through this callback, which forwards it with the overall
                        // percentage; failures to reach the client are ignored so they cannot stop
                        // the task.
                        result = task.Execute(
                            (detailMessageResourceKey, detailPercentComplete) =>
                            {
                                try
                                {
                                    channel.DatabaseUpdateStatusChanged(
                                        legitimation,
                                        taskMessageResourceBaseKey,
                                        taskMessageResourceKey,
                                        messageParameter,
                                        taskPercentComplete,
                                        detailMessageResourceKey,
                                        detailPercentComplete,
                                        null);
                                }
                                catch { }
                            },
                        version);
                        // A non-null result stops the update at this task; the log detail is the
                        // first parameter's constant when parameters exist, otherwise the result's
                        // own constant.
                        if (result != null)
                        {
                            var additionalErrorInfo = string.Empty;
                            if (result.ErrorMessageParameter != null &&
                                result.ErrorMessageParameter.Count() > 0)
                            {
                                additionalErrorInfo = result.ErrorMessageParameter[0].ErrorMessageConstant;
                            }
                            else
                            {
                                additionalErrorInfo = result.ErrorMessageConstant;
                            }
                            LoggingHelper.Write(TraceEventType.Error,
                                                "error occur while execute internal tasks {0}{1}{2}", task.TaskMessageResourceKey,
                                                Environment.NewLine, additionalErrorInfo);
                            return result;
                        }
                    }
                    LoggingHelper.Write(TraceEventType.Verbose, "End execute internal tasks");

                    var tlookupDalc = ServiceLocator.GetInstance<AdminSvcDataLayer>();
                    // The version row is rewritten only when it exists; Neben is stored as 0 and
                    // the target Minor goes into Revision, matching the branch in
                    // GetDatabaseVersion for a zero Neben. The comment is cleared, so
                    // IntegrityCheck no longer rejects the database for it.
                    var tLookup = tlookupDalc.GetAllTLookup(_DatabaseVersionKey).FirstOrDefault();
                    if (tLookup != null)
                    {
                        tLookup.dcBuild = targetDbVersion.Build;
                        tLookup.dcComment = null;
                        tLookup.dcVersionHaupt = targetDbVersion.Major;
                        tLookup.dcVersionNeben = 0;
                        tLookup.dcVersionRevision = targetDbVersion.Minor;
                        tlookupDalc.UpdatePreparedTLookup(new List<TLookUpPoco>() { tLookup });
                    }

                    // Trennung der zu erhaltende SQL-Connections
                    ClearPool();

                    LoggingHelper.Write(TraceEventType.Verbose, "Start execute external tasks - second step");
                    // Keys above 999 form the last client phase, run after the version row has
                    // been updated; keys from 50 to 999 belong to neither phase.
                    foreach (var item in _ExternalTasks)
                    {
                        if (item.Key > 999)
                        {
                            index++;
                            taskPercentComplete = (index * 100 / countTasks);
                            if (taskPercentComplete > 100) taskPercentComplete = 100;

                            LoggingHelper.Write(TraceEventType.Verbose, "execute external task: {0}",
                                item.Value.Item2);
                            result = channel.ExternalDatabaseUpdate(legitimation, item.Value.Item2, taskPercentComplete,
                                item.Value.Item1, item.Value.Item3);
                            if (result != null) { return result; }
                        }
                    }
                    LoggingHelper.Write(TraceEventType.Verbose, "End execute external tasks - second step");
                    ClearPool();
                }
                // Saves each buffered edit through the IConfigReaderWriter for its section and
                // subsection, in the order written; this also runs when no database update was
                // requested.
                this._PendingChanges.AllExecute(c =>
                {
                    ServiceLocator.GetInstance<IConfigReaderWriter>(c.ConfigurationSection).SaveConfiguration(c.ConfigurationSubSection, c.ConfigurationProperties);
                });

                LoggingHelper.Write(TraceEventType.Verbose, "END PerformDatabaseUpdateAndPendingChanges, time: {0}",
										DateTime.Now.TimeOfDay.ToString());
                return null;
            }
            catch (Exception ex)
            {
                // Any exception clears the queued steps and becomes an ErrorInfo whose text is the
                // exception message plus the inner message on a new line, so the caller reports it
                // to the client instead of throwing.
                if (_ExternalTasks != null)
                {
                    _ExternalTasks.Clear();
                }
                var additionalErrorInfo = ex.Message;
                if (ex.InnerException != null)
                {
                    additionalErrorInfo = String.Format("{0}{1}{2}", additionalErrorInfo, Environment.NewLine, ex.InnerException.Message);
                }
                LoggingHelper.Write(TraceEventType.Error, additionalErrorInfo);
                return new ErrorInfo(additionalErrorInfo);
            }
        }

        private int TaskVersionSort(Tuple<VersionPoco, int, IDBUpdateTask> v1, Tuple<VersionPoco, int, IDBUpdateTask> v2)
        {
            if (v1.Item1 > v2.Item1)
            {
                return 1;
            }
            if (v1.Item1 < v2.Item1)
            {
                return -1;
            }
            if (v1.Item1 == v2.Item1)
            {
                if (v1.Item2 == v2.Item2)
                {
                    return 0;
                }
                if (v1.Item2 > v2.Item2)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Discards pooled connections for the configured database by opening a connection and
        /// asking the connections manager to clear its pool, then disposing the connection. Skipped
        /// while the server is unconfigured.
        /// </summary>
        private void ClearPool()
        {
            if (_OperationMode != ServerOperationMode.ServerNotConfigured)
            {
                // connection should be closed after use
                var dbc = ServiceLocator.GetInstance<IDatabaseConnectionsManager>();
                using (var connection = dbc.CreateConnection())
                {
                    if (connection != null)
                    {
                        dbc.ClearPool(connection);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a VersionPoco from the version row, reading the row when no entry is passed. When
        /// Neben is 0 the Revision column is passed as the second constructor argument and 0 as the
        /// third; otherwise Neben is second and Revision third, with Haupt first and Build fourth
        /// in both cases. A missing row gives a default-constructed VersionPoco.
        /// </summary>
        private VersionPoco GetDatabaseVersion(TLookUpPoco tLookUpDatabaseEntry = null)
        {
            VersionPoco result = null;
            if (tLookUpDatabaseEntry == null)
            {
                tLookUpDatabaseEntry = GettLookUpDatabaseEntry();
            }
            if (tLookUpDatabaseEntry != null)
            {
                var minor = Convert.ToInt32(tLookUpDatabaseEntry.dcVersionNeben);
                if (minor == 0)
                {
                    result = new VersionPoco(
                        Convert.ToInt32(tLookUpDatabaseEntry.dcVersionHaupt),
                        Convert.ToInt32(tLookUpDatabaseEntry.dcVersionRevision),
                        minor,
                        Convert.ToInt32(tLookUpDatabaseEntry.dcBuild));
                }
                else
                {
                    result = new VersionPoco(
                        Convert.ToInt32(tLookUpDatabaseEntry.dcVersionHaupt),
                        minor,
                        Convert.ToInt32(tLookUpDatabaseEntry.dcVersionRevision),
                        Convert.ToInt32(tLookUpDatabaseEntry.dcBuild));
                }
            }
            else
            {
                result = new VersionPoco();
            }
            return result;
        }

        /// <summary>
        /// Returns the first lookup row stored under the version key, or null when there is none.
        /// </summary>
        private TLookUpPoco GettLookUpDatabaseEntry()
        {
            var tLookupDalc = ServiceLocator.GetInstance<AdminSvcDataLayer>();
            return tLookupDalc.GetAllTLookup(_DatabaseVersionKey).FirstOrDefault();
        }

        /// <summary>
        /// Checks, in order, the default database's dataSource and database entries, the
        /// transaction-data folder, a connection to the database and, when an application name is
        /// configured, whether another process already uses the database. It stops at the first
        /// failure, records which part failed and sets _LastError from a resource key and
        /// parameters; a pass resets the details to None.
        /// </summary>
        private bool ServerConfigured()
        {
            // Default key for failures that set no key of their own, such as missing database or
            // transaction-data entries.
            var messageResourceKey = "ServerNotConfigured";
            var messageResourceBaseKey = "Daltetec.Framework.Client.Core.Infrastructure.ConfigurationResources";
            string text = null;
            List<ErrorInfo> messageParameter = null;
            ConfigurationPropertyPoco cpDataSource = null;
            ConfigurationPropertyPoco cpDatabase = null;
            ConfigurationPropertyPoco cpApplicationName = null;
            var result = true;
            LoggingHelper.Write(TraceEventType.Verbose, "START Check server configuration, time: {0}",
                                DateTime.Now.TimeOfDay.ToString());
            // A null or empty result, including a read that failed inside the exception manager,
            // counts as missing database information.
            var dbConfig = _ExceptionManager.Process(() => ReadConfiguration("datastoresConfiguration"), null);
            if (dbConfig != null && dbConfig.Count > 0)
            {
                // Property names match case-insensitively and need a non-empty value. The lookup
                // runs inside the exception manager, so a missing default-database subsection,
                // which makes the chained call throw, is not raised here.
                cpDataSource = _ExceptionManager.Process(() => dbConfig.
                    FirstOrDefault(s => s.ConfigurationSubSection == "Daltetec.Framework.Server.Core.DataAccess.DefaultDatabase").ConfigurationProperties.
                    Where(p => p.ConfigurationPropertyName.ToUpper() == "dataSource".ToUpper() &&
                               p.ConfigurationPropertyValue.Length > 0).FirstOrDefault(),
                    null);

                if (cpDataSource == null)
                {
                    _NotConfiguredDetails = NotConfiguredDetails.MissingDatabaseInformations;
                    text = "databaseproperties: missing or empty dataSource property";
                    LoggingHelper.Write(TraceEventType.Warning, text);
                    result = false;
                }
                if (result)
                {
                    cpDatabase = _ExceptionManager.Process(() => dbConfig.
                        FirstOrDefault(s => s.ConfigurationSubSection == "Daltetec.Framework.Server.Core.DataAccess.DefaultDatabase").ConfigurationProperties.
                        Where(p => p.ConfigurationPropertyName.ToUpper() == "database".ToUpper() &&
                                   p.ConfigurationPropertyValue.Length > 0).FirstOrDefault(),
                        null);
                    if (cpDatabase == null)
                    {
                        _NotConfiguredDetails = NotConfiguredDetails.MissingDatabaseInformations;
                        text = "databaseproperties: missing or empty database property";
                        LoggingHelper.Write(TraceEventType.Warning, text);
                        result = false;
                    }

                }
                if (result)
                {
                    // The application name is optional: without it the in-use check below is
                    // skipped rather than failed.
                    cpApplicationName = _ExceptionManager.Process(() => dbConfig.
                        FirstOrDefault(s => s.ConfigurationSubSection == "Daltetec.Framework.Server.Core.DataAccess.DefaultDatabase").ConfigurationProperties.
                        Where(p => p.ConfigurationPropertyName.ToUpper() == "application name".ToUpper() &&
                                   p.ConfigurationPropertyValue.Length > 0).FirstOrDefault(),
                        null);
                }
            }
            else
            {
                _NotConfiguredDetails = NotConfiguredDetails.MissingDatabaseInformations;
                text = "databaseproperties: missing or empty database property";
                LoggingHelper.Write(TraceEventType.Warning, text);
                result = false;
            }


            if (result)
            {
                // Read only after the database entries passed; its dataSource must name a folder
                // and is taken from the entry whose section is transactionDataConfiguration.
                var transactionDataConfiguration = _ExceptionManager.Process(() => ReadConfiguration("transactionDataConfiguration"), null);
                if (transactionDataConfiguration != null && transactionDataConfiguration.Count > 0)
                {
                    var tdDataSource = _ExceptionManager.Process(() => transactionDataConfiguration.
                        FirstOrDefault(s => s.ConfigurationSection == "transactionDataConfiguration").ConfigurationProperties.
                        Where(p => p.ConfigurationPropertyName.ToUpper() == "dataSource".ToUpper() &&
                                   p.ConfigurationPropertyValue.Length > 0).FirstOrDefault(),
                        null);
                    if (tdDataSource == null)
                    {
                        _NotConfiguredDetails = NotConfiguredDetails.MissingTransactionDataInformations;
                        text = "transactionData dataSource: missing or empty dataSource property";
                        LoggingHelper.Write(TraceEventType.Warning, text);
                        result = false;
                    }
                    else
                    {
                        // Proves write access by creating and deleting a file with a random Guid
                        // name; a missing folder or any IO exception counts as not accessible.
                        var valideDirectory = false;
                        try
                        {
                            if (System.IO.Directory.Exists(tdDataSource.ConfigurationPropertyValue))
                            {
                                var fileName = tdDataSource.ConfigurationPropertyValue + "/" + Guid.NewGuid().ToString() + ".txt";
                                using (System.IO.File.Create(fileName)) { }
                                System.IO.File.Delete(fileName);
                                valideDirectory = true;
                            }
                        }
                        catch (Exception)
                        {
                            valideDirectory = false;
                        }
                        if (!valideDirectory)
                        {
                            // This failure carries its own key, TransactionDataAccessDenied, with
                            // the folder path as its only parameter.
                            _NotConfiguredDetails = NotConfiguredDetails.MissingTransactionDataInformations;
                            messageParameter = new List<ErrorInfo>();
                            messageParameter.Add(new ErrorInfo(tdDataSource.ConfigurationPropertyValue));
                            text = "Access to Transactiondata \"{0}\" denied.".FormatWith(tdDataSource.ConfigurationPropertyValue);
                            messageResourceKey = "TransactionDataAccessDenied";
                            LoggingHelper.Write(TraceEventType.Warning, text);
                            result = false;
                        }
                    }
                }
                else
                {
                    _NotConfiguredDetails = NotConfiguredDetails.MissingTransactionDataInformations;
                    text = "Section \"transactionDataConfiguration\" not found";
                    LoggingHelper.Write(TraceEventType.Warning, text);
                    result = false;
                }
            }

            if (result)
            {
                //... zweiter Test ist der Verbindungsaufbau zur Datenbank
                try
                {
                    // Opens a connection and reads the server version; any exception fails the
                    // check with DatabaseConnectionFaild and logs dataSource\database together
                    // with the exception message.
                    var db = ServiceLocator.GetInstance<IDatabaseConnectionsManager>();
                    using (var conn = db.CreateConnection())
                    {
                        conn.GetDatabaseVersion();
                    }
                }
                catch (Exception ex)
                {
                    result = false;
                    messageResourceKey = "DatabaseConnectionFaild";
                    if (cpDataSource != null && cpDatabase != null)
                    {
                        text = "Access to database {0}\\{1} faild.".FormatWith(cpDataSource.ConfigurationPropertyValue, cpDatabase.ConfigurationPropertyValue);
                    }
                    else
                    {
                        text = messageResourceKey;
                    }
                    text = text + Environment.NewLine + ex.Message;
                    LoggingHelper.Write(TraceEventType.Warning, text);
                }
                // Both database entries are set at this point, since getting here needs dataSource
                // and database to have passed.
                if (result && cpApplicationName != null)
                {
                    var sys_process_Dalc = ServiceLocator.GetInstance<AdminSvcDataLayer>();

                    var processList = sys_process_Dalc.GetAllUserSysProcesses(cpApplicationName.ConfigurationPropertyValue, cpDatabase.ConfigurationPropertyValue);
                    // More than one session with this application name on the database means
                    // another process shares it; one session is counted as this server's own.
                    // Example: two sessions, one from this process and one from another host,
                    // report that host's name and process id as parameters.
                    if (processList != null && processList.Count() > 1)
                    {
                        messageParameter = new List<ErrorInfo>();
                        messageParameter.Add(new ErrorInfo(cpDatabase.ConfigurationPropertyValue));
                        var processId = System.Diagnostics.Process.GetCurrentProcess().Id;
                        // Falls mehrere Processe eine Konnection zur DB haben (einfach nur anzeigen für debugging z.B. während der Entwicklung)
                        var sys_process = processList.FirstOrDefault(item => item.HostProcessId != processId);
                        if (sys_process != null)
                        {
                            messageParameter.Add(new ErrorInfo(sys_process.HostName));
                            messageParameter.Add(new ErrorInfo(sys_process.HostProcessId.ToString()));
                        }
                        else
                        {
                            // Placeholders keep the parameter count at three when every session
                            // belongs to this process.
                            messageParameter.Add(new ErrorInfo("not found"));
                            messageParameter.Add(new ErrorInfo("not found"));
                        }

                        _NotConfiguredDetails = NotConfiguredDetails.DatabaseAlreadyInUse;
                        messageResourceKey = "DatabaseAlreadyInUse";
                        LoggingHelper.Write(TraceEventType.Warning, "Database \"{0}\" already in use.".FormatWith(cpDatabase.ConfigurationPropertyValue));
                        result = false;
                    }

                }
            }
            if (result)
            {
                _NotConfiguredDetails = NotConfiguredDetails.None;
                LoggingHelper.Write(TraceEventType.Verbose, "Server configuration correct");
            }
            else
            {
                LoggingHelper.Write(TraceEventType.Verbose, "Server configuration faulty");
                if (!String.IsNullOrEmpty(messageResourceKey) && !String.IsNullOrEmpty(messageResourceBaseKey))
                {
                    // Clients get the resource key, base name and parameters, e.g.
                    // DatabaseAlreadyInUse with database, host and process id; the text goes only
                    // to the log.
                    _LastError = new ErrorInfo(messageResourceKey, messageResourceBaseKey, messageParameter);
                }
                else
                {
                    _LastError = new ErrorInfo(text);
                }
            }
            LoggingHelper.Write(TraceEventType.Verbose, "END Check server configuration, time: {0}",
                DateTime.Now.TimeOfDay.ToString());
            return result;
        }

        /// <summary>
        /// Runs the SYSp_EnableDatabaseBroker stored procedure, only while Running. A failure is
        /// logged and drops the mode to ServerNotConfigured, which IntegrityCheck then publishes as
        /// the resulting mode.
        /// </summary>
        private void EnableDatabaseBroker()
        {
            if (this._OperationMode != ServerOperationMode.Running)
            {
                return;
            }
            try
            {
                using (var connection = ServiceLocator.GetInstance<IDatabaseConnectionsManager>().CreateConnection())
                {
                    if (connection != null)
                    {
                        connection.ExecuteNonQuery("[dbo].[SYSp_EnableDatabaseBroker]", CommandType.StoredProcedure);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.Write(TraceEventType.Error, ex);
                _OperationMode = ServerOperationMode.ServerNotConfigured;
            }
        }

        public void SetTimeoutSettings(ITimeoutSettings settings)
        {
            _TimeoutSettings = settings;
        }

        /// <summary>
        /// Reason codes for the last failed configuration check, as set by ServerConfigured.
        /// </summary>
        private enum NotConfiguredDetails
        {
            None = 0,
            MissingDatabaseInformations = 1,
            MissingTransactionDataInformations = 2,
            DatabaseConnectionFaild = 3,
            DatabaseAlreadyInUse = 4,
        }

    }
}
