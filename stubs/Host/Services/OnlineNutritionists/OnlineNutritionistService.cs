// Stand-in for the host platform's practitioner service, over the in-memory store.
using System.Linq;
using Host;
using Nop.Core.Domain.OnlineNutritionists;

namespace Nop.Services.OnlineNutritionists
{
    public interface IOnlineNutritionistService
    {
        OnlineNutritionist GetOnlineNutritionistByCustomerId(int customerId);
    }

    public class OnlineNutritionistService : IOnlineNutritionistService
    {
        public OnlineNutritionist GetOnlineNutritionistByCustomerId(int customerId) =>
            HostData.Table<OnlineNutritionist>().FirstOrDefault(n => n.CustomerId == customerId);
    }
}
