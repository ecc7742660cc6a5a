using System;
using System.Threading;

namespace Daltetec.Framework.Server.Core.Infrastructure {

    /// <summary>
    /// The IAsyncResult of a Begin method: carries the delegate that runs the call (Target) and the result of its BeginInvoke.
    /// </summary>
    public class AsyncResultWrapper<T> : IAsyncResult {

        public AsyncResultWrapper(T target, object asyncState) {
            Target = target;
            AsyncState = asyncState;
        }

        public T Target { get; private set; }
        public IAsyncResult WrappedResult { get; set; }
        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle {
            get { return WrappedResult.AsyncWaitHandle; }
        }

        public bool CompletedSynchronously {
            get { return WrappedResult.CompletedSynchronously; }
        }

        public bool IsCompleted {
            get { return WrappedResult.IsCompleted; }
        }
    }
}
