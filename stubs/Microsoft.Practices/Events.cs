// Stand-in for Microsoft.Practices.Composite.Events / .Presentation.Events (Prism 2), which no registry serves:
// only the members that Back end calls. Subscribers run synchronously on the publisher's thread
// (Prism's ThreadOption.PublisherThread), so a subscriber can veto through the payload before Publish returns.
using System;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Events;

namespace Microsoft.Practices.Composite.Events {

    public abstract class EventBase {
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events {

    public class CompositePresentationEvent<TPayload> : EventBase {
        private readonly List<Action<TPayload>> _Subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action) {
            lock (_Subscribers) {
                _Subscribers.Add(action);
            }
        }

        public void Publish(TPayload payload) {
            Action<TPayload>[] subscribers;
            lock (_Subscribers) {
                subscribers = _Subscribers.ToArray();
            }
            foreach (var subscriber in subscribers) {
                subscriber(payload);
            }
        }
    }
}
