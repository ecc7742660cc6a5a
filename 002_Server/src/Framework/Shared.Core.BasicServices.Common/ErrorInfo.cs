/*
 * Carries an error for a WCF client either as a constant text or as a resource key and base key
 * with nested ErrorInfo parameters. It wraps itself in a FaultException<ErrorInfo> for throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Daltetec.Framework.Shared.Core.BasicServices.Common {

    /// <summary>
    /// No constructor sets Severity, so a new ErrorInfo reports Information, the member with value
    /// 0.
    /// </summary>
    public enum ErrorInfoSeverity {
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// An error for the client: either a plain text (constant) or a resource key with its resource base and parameters.
    /// </summary>
    [DataContract]
    public class ErrorInfo {

        public ErrorInfo(string errorMessageConstant) {
            ErrorMessageConstant = errorMessageConstant;
        }

        /// <summary>
        /// Leaves ErrorMessageParameter null; the constant stays null with both resource
        /// constructors.
        /// </summary>
        public ErrorInfo(string errorMessageResourceKey, string errorMessageResourceBaseKey)
            : this(errorMessageResourceKey, errorMessageResourceBaseKey, null) {
        }

        public ErrorInfo(string errorMessageResourceKey, string errorMessageResourceBaseKey, List<ErrorInfo> errorMessageParameter) {
            ErrorMessageResourceKey = errorMessageResourceKey;
            ErrorMessageResourceBaseKey = errorMessageResourceBaseKey;
            ErrorMessageParameter = errorMessageParameter;
        }

        [DataMember]
        public ErrorInfoSeverity Severity { get; set; }
        [DataMember]
        public List<ErrorInfo> ErrorMessageParameter { get; set; }
        [DataMember]
        public string ErrorMessageConstant { get; private set; }
        [DataMember]
        public string ErrorMessageResourceKey { get; private set; }
        [DataMember]
        public string ErrorMessageResourceBaseKey { get; private set; }

        /// <summary>
        /// The fault reason is the constant when set, otherwise the resource key; for example, new
        /// ErrorInfo("K", "B") gives the reason "K".
        /// </summary>
        public Exception CreateFaultException() {
            return new FaultException<ErrorInfo>(this, ErrorMessageConstant ?? ErrorMessageResourceKey);
        }
    }
}
