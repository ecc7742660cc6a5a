/*
 * Keeps a handler list per topic in one dictionary, guarded by a single lock that Subscribe,
 * Unsubscribe and PublishAsync all take. PublishAsync copies a topic's handlers under the lock,
 * then invokes them outside it, one after another, inside one Task.Run.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Daltetec.Framework.Shared.Core.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Common;

namespace Daltetec.Framework.Server.Core.Infrastructure {

    /// <summary>
    /// Publishes changes by topic to the subscribers inside the server, on a pool thread.
    /// Remote clients would log on through a client channel that this server does not host, so no user is logged on.
    /// </summary>
    public class TopicBasedClientManager : ITopicBasedClientManager, ISubscribedTopicsFilter {
        /// <summary>
        /// Topic keys use default string comparison, so they are case-sensitive. A topic's list
        /// stays in the map even after its last handler is removed.
        /// </summary>
        private readonly Dictionary<string, List<TopicBasedPublishEventHandler<ChangeInfo>>> _Subscribers =
            new Dictionary<string, List<TopicBasedPublishEventHandler<ChangeInfo>>>();

        public void Subscribe(string topic, TopicBasedPublishEventHandler<ChangeInfo> handler) {
            lock (_Subscribers) {
                List<TopicBasedPublishEventHandler<ChangeInfo>> handlers;
                // Adding the same handler twice stores it twice, and each publish then calls it
                // twice.
                if (!_Subscribers.TryGetValue(topic, out handlers))
                    _Subscribers[topic] = handlers = new List<TopicBasedPublishEventHandler<ChangeInfo>>();
                handlers.Add(handler);
            }
        }

        public void Unsubscribe(string topic, TopicBasedPublishEventHandler<ChangeInfo> handler) {
            lock (_Subscribers) {
                List<TopicBasedPublishEventHandler<ChangeInfo>> handlers;
                if (_Subscribers.TryGetValue(topic, out handlers))
                    handlers.Remove(handler);
            }
        }

        public Task PublishAsync(string topic, List<ChangeInfo> changes) {
            TopicBasedPublishEventHandler<ChangeInfo>[] handlers;
            lock (_Subscribers) {
                List<TopicBasedPublishEventHandler<ChangeInfo>> subscribed;
                // The copy lets handlers subscribe or unsubscribe during delivery without changing
                // the array being enumerated. An unknown topic gives an empty array, so the task
                // completes without calling anything.
                handlers = _Subscribers.TryGetValue(topic, out subscribed) ? subscribed.ToArray() : new TopicBasedPublishEventHandler<ChangeInfo>[0];
            }
            // A throwing handler stops the remaining ones and faults the returned task instead of
            // throwing to the caller. All handlers receive the same changes list reference.
            return Task.Run(() => {
                foreach (var handler in handlers)
                    handler(topic, changes);
            });
        }

        public List<LoggedOnUserPoco> GetLoggedOnUsers() {
            return new List<LoggedOnUserPoco>();
        }
    }
}
