using System.Collections.Generic;
using System.Threading.Tasks;
using Daltetec.Framework.Shared.Core.BasicServices.Common;

namespace Daltetec.Framework.Shared.Core.BasicServices {

    public delegate void TopicBasedPublishEventHandler<T>(string topic, List<T> changes);

    /// <summary>
    /// Publishes changes by topic to the subscribers and knows the logged-on users.
    /// </summary>
    public interface ITopicBasedClientManager {
        Task PublishAsync(string topic, List<ChangeInfo> changes);
        List<LoggedOnUserPoco> GetLoggedOnUsers();
    }

    /// <summary>
    /// Subscriptions of the server's own components to the published topics.
    /// </summary>
    public interface ISubscribedTopicsFilter {
        void Subscribe(string topic, TopicBasedPublishEventHandler<ChangeInfo> handler);
        void Unsubscribe(string topic, TopicBasedPublishEventHandler<ChangeInfo> handler);
    }
}
