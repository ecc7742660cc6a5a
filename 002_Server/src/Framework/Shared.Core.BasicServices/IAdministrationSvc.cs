/*
 * Declares a WCF duplex contract for administering the server, with callbacks to the client
 * through IAdministrationSvcCallback on the same channel. Every operation appears twice: as a
 * synchronous method and as a Begin/End pair marked AsyncPattern, which WCF treats as one
 * operation under one name, so a proxy can use either form. The operations that change state take
 * a Guid legitimation. RequestAdministrativeMode is the only operation here that returns a Guid.
 * The callback carries notices tied to a legitimation: whether changes were applied and the
 * progress of database updates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Daltetec.Framework.Shared.Core.BasicServices.Common;
using Daltetec.Framework.Shared.Core.BasicServices.Configuration;

namespace Daltetec.Framework.Shared.Core.BasicServices {

    public enum ServerOperationMode {
        ServerNotConfigured,
        DatabaseVersionMissmatch,
        Running,
        AdministrationMode,
        AdministratorOnlineMode,
        ApplyingChanges
    }

    [DataContract]
    public class LoggedOnUserPoco {
    }

    /// <summary>
    /// Administration of the application server (configuration, database update). Duplex: the client receives IAdministrationSvcCallback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IAdministrationSvcCallback))]
    public interface IAdministrationSvc {
        [OperationContract]
        ErrorInfo GetLastError();
        /// <summary>
        /// AsyncPattern makes WCF pair this Begin method with EndGetLastError by name and expose
        /// both under the operation name GetLastError; the End method needs no OperationContract of
        /// its own.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetLastError(AsyncCallback callback, object asyncState);
        ErrorInfo EndGetLastError(IAsyncResult result);

        /// <summary>
        /// FaultContract lets the service send an ErrorInfo as a typed fault, which the client
        /// receives as FaultException&lt;ErrorInfo&gt;. The Begin form repeats the attribute
        /// because an async pair declares its faults on the Begin method.
        /// </summary>
        [OperationContract, FaultContract(typeof(ErrorInfo))]
        Guid RequestAdministrativeMode(bool global);
        [OperationContract(AsyncPattern = true), FaultContract(typeof(ErrorInfo))]
        IAsyncResult BeginRequestAdministrativeMode(bool global, AsyncCallback callback, object asyncState);
        Guid EndRequestAdministrativeMode(IAsyncResult result);

        [OperationContract, FaultContract(typeof(ErrorInfo))]
        void CancelAdministrativeMode(Guid legitimation);
        [OperationContract(AsyncPattern = true), FaultContract(typeof(ErrorInfo))]
        IAsyncResult BeginCancelAdministrativeMode(Guid legitimation, AsyncCallback callback, object asyncState);
        void EndCancelAdministrativeMode(IAsyncResult result);

        /// <summary>
        /// Takes the legitimation and a count of seconds. ChangesApplied, which carries the same
        /// kind of legitimation, is the callback that reports whether pending changes were applied.
        /// </summary>
        [OperationContract, FaultContract(typeof(ErrorInfo))]
        void StopAdministrativeModeAndApplyChanges(Guid legitimation, int seconds);
        [OperationContract(AsyncPattern = true), FaultContract(typeof(ErrorInfo))]
        IAsyncResult BeginStopAdministrativeModeAndApplyChanges(Guid legitimation, int seconds, AsyncCallback callback, object asyncState);
        void EndStopAdministrativeModeAndApplyChanges(IAsyncResult result);

        [OperationContract]
        List<ConfigurationPoco> ReadConfiguration(string configurationSection);
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginReadConfiguration(string configurationSection, AsyncCallback callback, object asyncState);
        List<ConfigurationPoco> EndReadConfiguration(IAsyncResult result);

        [OperationContract, FaultContract(typeof(ErrorInfo))]
        void WriteConfiguration(Guid legitimation, List<ConfigurationPoco> properties);
        [OperationContract(AsyncPattern = true), FaultContract(typeof(ErrorInfo))]
        IAsyncResult BeginWriteConfiguration(Guid legitimation, List<ConfigurationPoco> properties, AsyncCallback callback, object asyncState);
        void EndWriteConfiguration(IAsyncResult result);

        [OperationContract]
        List<LoggedOnUserPoco> GetLoggedOnUsers(bool global);
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetLoggedOnUsers(bool global, AsyncCallback callback, object asyncState);
        List<LoggedOnUserPoco> EndGetLoggedOnUsers(IAsyncResult result);

        [OperationContract]
        ServerOperationMode GetServerOperationMode();
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetServerOperationMode(AsyncCallback callback, object asyncState);
        ServerOperationMode EndGetServerOperationMode(IAsyncResult result);

        /// <summary>
        /// messageResourceKey, taskId and parameter reappear in the ExternalDatabaseUpdate
        /// callback. Unlike the other operations that take a legitimation, this one declares no
        /// FaultContract, so it cannot deliver an ErrorInfo as a typed fault.
        /// </summary>
        [OperationContract]
        void QueueDatabaseTask(Guid legitimation, string messageResourceKey, int taskId, int taskOrderId, List<string> parameter);
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginQueueDatabaseTask(Guid legitimation, string messageResourceKey, int taskId, int taskOrderId, List<string> parameter, AsyncCallback callback, object asyncState);
        void EndQueueDatabaseTask(IAsyncResult result);

        [OperationContract]
        void ClearConnectionPool();
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginClearConnectionPool(AsyncCallback callback, object asyncState);
        void EndClearConnectionPool(IAsyncResult result);
    }

    /// <summary>
    /// Has no ServiceContract attribute; WCF reads its operations through the CallbackContract
    /// setting on IAdministrationSvc. ExternalDatabaseUpdate is its only two-way operation, so the
    /// server's call waits for the client's ErrorInfo reply.
    /// </summary>
    public interface IAdministrationSvcCallback {
        /// <summary>The pending changes were applied (error == null) or not.</summary>
        [OperationContract(IsOneWay = true)]
        void ChangesApplied(Guid legitimation, ErrorInfo error);

        /// <summary>The client runs a queued database task; returns null or the error.</summary>
        [OperationContract]
        ErrorInfo ExternalDatabaseUpdate(Guid legitimation, string messageResourceKey, int percentComplete, int taskId, List<string> parameter);

        /// <summary>
        /// One-way, so the server does not wait while the client handles the status. The null
        /// default of detailMessageParameter only spares C# callers from passing it; the parameter
        /// stays in the contract.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DatabaseUpdateStatusChanged(Guid legitimation, string taskMessageResourceBaseKey, string taskMessageResourceKey,
            List<ErrorInfo> taskMessageParameter, int taskPercentComplete, string detailMessageResourceKey, int detailPercentComplete,
            List<ErrorInfo> detailMessageParameter = null);
    }
}
