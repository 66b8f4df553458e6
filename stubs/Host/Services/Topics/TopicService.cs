// Stand-in for the host platform's topic service, over the in-memory store.
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Topics;

namespace Nop.Services.Topics
{
    public interface ITopicService
    {
        IList<Topic> GetAllTopics(int storeId);
    }

    public class TopicService : ITopicService
    {
        public IList<Topic> GetAllTopics(int storeId) =>
            HostData.Table<Topic>().Where(t => t.StoreId == 0 || t.StoreId == storeId).OrderBy(t => t.SystemName).ToList();
    }
}
