// Stand-in for the host platform's history of the custom vital parameters, over the in-memory store.
using Host;
using Nop.Core.Domain.VitalParameters;

namespace Nop.Services.VitalParameters
{
    public interface IVitalParametersCustomCustomerMapHistoryService
    {
        void InsertCustomParameterHistory(VitalParametersCustomCustomerMapHistory history);
    }

    public class VitalParametersCustomCustomerMapHistoryService : IVitalParametersCustomCustomerMapHistoryService
    {
        public void InsertCustomParameterHistory(VitalParametersCustomCustomerMapHistory history) => HostData.Insert(history);
    }
}
