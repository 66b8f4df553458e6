// Stand-in for the host platform's vital parameters: the standard ones, a customer's own (custom) ones, and the
// values the customer entered for them.
using System;
using System.Globalization;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;

namespace Nop.Core.Domain.VitalParameters
{
    public class VitalParameterStandard : BaseEntity
    {
        public string Name { get; set; }
        public string MeasureUnit { get; set; }
        public string Description { get; set; }
        public decimal IntervalMin { get; set; }
        public decimal IntervalMax { get; set; }
        public bool Active { get; set; }
    }

    public class VitalParametersCustomCustomerMap : BaseEntity
    {
        public int CustomerId { get; set; }
        public string Name { get; set; }
        public string MeasureUnit { get; set; }
        public decimal? IntervalMin { get; set; }
        public decimal? IntervalMax { get; set; }
        public string ReferenceInterval { get; set; }
        public string Description { get; set; }
        public int PerDay { get; set; }
        /// <summary>Times of day in UTC, "HH:mm" separated by commas.</summary>
        public string PerDayTime { get; set; }
        /// <summary>English day names separated by commas.</summary>
        public string Days { get; set; }
        public bool State { get; set; }
        public DateTime? StartMeasurement { get; set; }
        public DateTime? EndMeasurement { get; set; }
        public int ValueType { get; set; }
        public int CreatedById { get; set; }
        public DateTime LastEditedAt { get; set; }
        public int LastEditedById { get; set; }
        public Customer LastEditedBy { get; set; }
    }

    public enum VitalParameterValueType
    {
        Numeric = 0,
        Text = 1
    }

    public class CustomerVitalParameterEntry : BaseEntity
    {
        public int CustomerId { get; set; }
        public int? VitalParameterStandardId { get; set; }
        public VitalParameterStandard VitalParameterStandard { get; set; }
        public int? VitalParametersCustomCustomerMapId { get; set; }
        public VitalParametersCustomCustomerMap VitalParametersCustomCustomerMap { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime MeasuredOnUtc { get; set; }
        public string Details { get; set; }
        public string Value { get; set; }
        public bool Normal { get; set; }
        public int? DownloadId { get; set; }
        public Download Download { get; set; }
    }

    public static class CustomerVitalParameterEntryExtensions
    {
        public static string GetVitalParameterName(this CustomerVitalParameterEntry entry) =>
            entry.VitalParameterStandard?.Name ?? entry.VitalParametersCustomCustomerMap?.Name;

        /// <summary>Whether the value lies within the standard parameter's interval.</summary>
        public static bool IsValueNormal(this CustomerVitalParameterEntry entry)
        {
            var standard = entry.VitalParameterStandard;
            if (standard == null || !decimal.TryParse(entry.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                return entry.Normal;
            return value >= standard.IntervalMin && value <= standard.IntervalMax;
        }
    }
}
