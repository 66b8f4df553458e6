// Stand-in for the host platform's service of the custom vital parameters set for a customer, over the in-memory store.
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.VitalParameters;

namespace Nop.Services.VitalParameters
{
    public interface IVitalParametersCustomCustomerMapService
    {
        List<VitalParametersCustomCustomerMap> GetCustomParametersByCustomerId(int customerId);
    }

    public class VitalParametersCustomCustomerMapService : IVitalParametersCustomCustomerMapService
    {
        public List<VitalParametersCustomCustomerMap> GetCustomParametersByCustomerId(int customerId) =>
            HostData.Table<VitalParametersCustomCustomerMap>().Where(p => p.CustomerId == customerId).ToList();
    }
}
