// Stand-in for the host platform's service of the custom vital parameters set for a customer, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.VitalParameters;

namespace Nop.Services.VitalParameters
{
    public interface IVitalParametersCustomCustomerMapService
    {
        List<VitalParametersCustomCustomerMap> GetCustomParametersByCustomerId(int customerId);
        VitalParametersCustomCustomerMap GetCustomParameterByCustomerIdAndName(int customerId, string name, int excludeParameterId = 0);
        VitalParametersCustomCustomerMap GetCustomParameterById(int id);
        void InsertCustomParameter(VitalParametersCustomCustomerMap parameter);
        void UpdateCustomParameter(VitalParametersCustomCustomerMap parameter);
    }

    public class VitalParametersCustomCustomerMapService : IVitalParametersCustomCustomerMapService
    {
        public List<VitalParametersCustomCustomerMap> GetCustomParametersByCustomerId(int customerId) =>
            HostData.Table<VitalParametersCustomCustomerMap>().Where(p => p.CustomerId == customerId).ToList();

        /// <summary>The customer's parameter of that name (case ignored), other than the one excluded.</summary>
        public VitalParametersCustomCustomerMap GetCustomParameterByCustomerIdAndName(int customerId, string name, int excludeParameterId = 0) =>
            HostData.Table<VitalParametersCustomCustomerMap>().FirstOrDefault(p => p.CustomerId == customerId && p.Id != excludeParameterId
                && string.Equals(p.Name?.Trim(), name?.Trim(), StringComparison.OrdinalIgnoreCase));

        public VitalParametersCustomCustomerMap GetCustomParameterById(int id) => HostData.Table<VitalParametersCustomCustomerMap>().FirstOrDefault(p => p.Id == id);

        public void InsertCustomParameter(VitalParametersCustomCustomerMap parameter) => HostData.Insert(parameter);

        public void UpdateCustomParameter(VitalParametersCustomCustomerMap parameter) => HostData.Link(parameter);
    }
}
