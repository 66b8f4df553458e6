// Stand-in for the host platform's vital parameter services: standard parameters, a customer's custom ones, and
// the entered values, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Host;
using Nop.Core.Domain.VitalParameters;

namespace Nop.Services.VitalParameters
{
    public interface IVitalParametersService
    {
        IEnumerable<VitalParameterStandard> GetActiveStandardParams();
        string ConvertPerDayTimeToUserTime(string perDayTime);
    }

    public interface IVitalParametersCustomCustomerMapService
    {
        IEnumerable<VitalParametersCustomCustomerMap> GetCustomParametersByCustomerId(int customerId);
    }

    public interface ICustomerVitalParameterEntryService
    {
        List<CustomerVitalParameterEntry> GetCustomerEntriesForCustomParameterByDateInterval(int customerId, int parameterId, DateTime? startDate = null, DateTime? endDate = null);
        List<CustomerVitalParameterEntry> GetCustomerEntriesForStandardParameterByDateInterval(int customerId, int parameterId, DateTime? startDate = null, DateTime? endDate = null);
        IEnumerable<CustomerVitalParameterEntry> GetCustomerVitalParameterEntriesByCustomerIdAndDate(int customerId, DateTime date);
    }

    public class VitalParametersService : IVitalParametersService
    {
        public IEnumerable<VitalParameterStandard> GetActiveStandardParams() => HostData.Table<VitalParameterStandard>().Where(p => p.Active).ToList();

        /// <summary>"HH:mm" times in UTC, separated by commas, as the user's (local) times.</summary>
        public string ConvertPerDayTimeToUserTime(string perDayTime)
        {
            if (string.IsNullOrWhiteSpace(perDayTime)) return perDayTime;
            return string.Join(",", perDayTime.Split(',').Select(t => t.Trim()).Select(t =>
                TimeSpan.TryParse(t, CultureInfo.InvariantCulture, out var time)
                    ? DateTime.SpecifyKind(DateTime.UtcNow.Date + time, DateTimeKind.Utc).ToLocalTime().ToString("HH:mm", CultureInfo.InvariantCulture)
                    : t));
        }
    }

    public class VitalParametersCustomCustomerMapService : IVitalParametersCustomCustomerMapService
    {
        public IEnumerable<VitalParametersCustomCustomerMap> GetCustomParametersByCustomerId(int customerId) =>
            HostData.Table<VitalParametersCustomCustomerMap>().Where(p => p.CustomerId == customerId).ToList();
    }

    public class CustomerVitalParameterEntryService : ICustomerVitalParameterEntryService
    {
        /// <summary>Measured within [startDate, endDate] (either end open when null), oldest first.</summary>
        private static List<CustomerVitalParameterEntry> Between(IEnumerable<CustomerVitalParameterEntry> entries, DateTime? startDate, DateTime? endDate) =>
            entries.Where(e => (startDate == null || e.MeasuredOnUtc >= startDate.Value.Date) && (endDate == null || e.MeasuredOnUtc < endDate.Value.Date.AddDays(1)))
                .OrderBy(e => e.MeasuredOnUtc).ToList();

        public List<CustomerVitalParameterEntry> GetCustomerEntriesForCustomParameterByDateInterval(int customerId, int parameterId, DateTime? startDate = null, DateTime? endDate = null) =>
            Between(HostData.Table<CustomerVitalParameterEntry>().Where(e => e.CustomerId == customerId && e.VitalParametersCustomCustomerMapId == parameterId), startDate, endDate);

        public List<CustomerVitalParameterEntry> GetCustomerEntriesForStandardParameterByDateInterval(int customerId, int parameterId, DateTime? startDate = null, DateTime? endDate = null) =>
            Between(HostData.Table<CustomerVitalParameterEntry>().Where(e => e.CustomerId == customerId && e.VitalParameterStandardId == parameterId), startDate, endDate);

        public IEnumerable<CustomerVitalParameterEntry> GetCustomerVitalParameterEntriesByCustomerIdAndDate(int customerId, DateTime date) =>
            HostData.Table<CustomerVitalParameterEntry>().Where(e => e.CustomerId == customerId && e.MeasuredOnUtc.Date == date.Date).OrderBy(e => e.MeasuredOnUtc).ToList();
    }
}
