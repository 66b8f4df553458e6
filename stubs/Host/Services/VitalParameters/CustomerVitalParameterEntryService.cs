// Stand-in for the host platform's service of a customer's measured vital parameter entries, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.VitalParameters;

namespace Nop.Services.VitalParameters
{
    public interface ICustomerVitalParameterEntryService
    {
        CustomerVitalParameterEntry GetLastEntryByCustomerIdAndParameterId(int customerId, int? standardParameterId = null, int? customParameterId = null);
        List<CustomerVitalParameterEntry> GetCustomerEntriesForCustomParameterByDateInterval(int customerId, int customParameterId, DateTime? fromUtc = null, DateTime? toUtc = null);
        List<CustomerVitalParameterEntry> GetCustomerEntriesForStandardParameterByDateInterval(int customerId, int standardParameterId, DateTime? fromUtc = null, DateTime? toUtc = null);
        IEnumerable<CustomerVitalParameterEntry> GetCustomerVitalParameterEntriesByCustomerIdAndDate(int customerId, DateTime date);
    }

    public class CustomerVitalParameterEntryService : ICustomerVitalParameterEntryService
    {
        /// <summary>The customer's entries measured from fromUtc to the end of toUtc's day.</summary>
        private static IEnumerable<CustomerVitalParameterEntry> Entries(int customerId, DateTime? fromUtc, DateTime? toUtc) =>
            HostData.Table<CustomerVitalParameterEntry>().Where(e => e.CustomerId == customerId
                && (fromUtc == null || e.MeasuredOnUtc >= fromUtc) && (toUtc == null || e.MeasuredOnUtc < toUtc.Value.Date.AddDays(1)));

        /// <summary>The latest measured entry of the standard or custom parameter.</summary>
        public CustomerVitalParameterEntry GetLastEntryByCustomerIdAndParameterId(int customerId, int? standardParameterId = null, int? customParameterId = null) =>
            Entries(customerId, null, null).Where(e => (standardParameterId == null || e.StandardParameterId == standardParameterId)
                && (customParameterId == null || e.CustomParameterId == customParameterId)).OrderByDescending(e => e.MeasuredOnUtc).FirstOrDefault();

        public List<CustomerVitalParameterEntry> GetCustomerEntriesForCustomParameterByDateInterval(int customerId, int customParameterId, DateTime? fromUtc = null, DateTime? toUtc = null) =>
            Entries(customerId, fromUtc, toUtc).Where(e => e.CustomParameterId == customParameterId).ToList();

        public List<CustomerVitalParameterEntry> GetCustomerEntriesForStandardParameterByDateInterval(int customerId, int standardParameterId, DateTime? fromUtc = null, DateTime? toUtc = null) =>
            Entries(customerId, fromUtc, toUtc).Where(e => e.StandardParameterId == standardParameterId).ToList();

        /// <summary>The customer's entries measured on that day.</summary>
        public IEnumerable<CustomerVitalParameterEntry> GetCustomerVitalParameterEntriesByCustomerIdAndDate(int customerId, DateTime date) =>
            Entries(customerId, date.Date, date).OrderBy(e => e.MeasuredOnUtc).ToList();
    }
}
