// Stand-in for the host platform's practitioner service, over the in-memory store.
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.OnlineNutritionists;

namespace Nop.Services.OnlineNutritionists
{
    public interface IOnlineNutritionistService
    {
        OnlineNutritionist GetOnlineNutritionistByCustomerId(int customerId);
        OnlineNutritionistSessionType GetOnlineNutritionistSessionTypeById(int sessionTypeId);
        IEnumerable<OnlineNutritionist> GetAllOnlineNutritionists();
        List<int> GetOnlineNutritionistTopicIdsByNutritionistId(int onlineNutritionistId);
    }

    public class OnlineNutritionistService : IOnlineNutritionistService
    {
        public OnlineNutritionist GetOnlineNutritionistByCustomerId(int customerId) =>
            HostData.Table<OnlineNutritionist>().FirstOrDefault(n => n.CustomerId == customerId);

        public OnlineNutritionistSessionType GetOnlineNutritionistSessionTypeById(int sessionTypeId) =>
            HostData.Table<OnlineNutritionistSessionType>().FirstOrDefault(t => t.Id == sessionTypeId);

        public IEnumerable<OnlineNutritionist> GetAllOnlineNutritionists() => HostData.Table<OnlineNutritionist>().ToList();

        public List<int> GetOnlineNutritionistTopicIdsByNutritionistId(int onlineNutritionistId) =>
            HostData.Table<OnlineNutritionistTopicMapping>().Where(m => m.OnlineNutritionistId == onlineNutritionistId).Select(m => m.OnlineNutritionistTopicId).ToList();
    }
}
