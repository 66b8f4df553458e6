// Stand-in for the host platform's medical assistant service, over the in-memory store.
using System.Linq;
using Host;
using Nop.Core.Domain.MedicalAssistants;

namespace Nop.Services.MedicalAssistants
{
    public interface IMedicalAssistantService
    {
        MedicalAssistant GetMedicalAssistantByOnlineNutritionistId(int onlineNutritionistId);
    }

    public class MedicalAssistantService : IMedicalAssistantService
    {
        public MedicalAssistant GetMedicalAssistantByOnlineNutritionistId(int onlineNutritionistId) =>
            HostData.Table<MedicalAssistant>().FirstOrDefault(a => a.OnlineNutritionistId == onlineNutritionistId);
    }
}
