// Stand-in for the host platform's vital parameters: the standard ones, the custom ones a practitioner sets
// for a customer, and the customer's measured entries.
using System;
using System.Globalization;
using System.Linq;
using Host;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.OnlineNutritionists;

namespace Nop.Core.Domain.VitalParameters
{
    public enum VitalParameterValueType
    {
        Numeric = 1,
        Text = 2
    }

    public class VitalParametersStandardNomenclator : BaseEntity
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
        public string Description { get; set; }
        public string MeasureUnit { get; set; }
        public string ReferenceInterval { get; set; }
        public decimal? IntervalMin { get; set; }
        public decimal? IntervalMax { get; set; }
        public int PerDay { get; set; }
        /// <summary>Times of day, comma separated, "HH:mm" in UTC.</summary>
        public string PerDayTime { get; set; }
        /// <summary>Week days, comma separated, in English.</summary>
        public string Days { get; set; }
        public bool State { get; set; }
        public DateTime? StartMeasurement { get; set; }
        public DateTime? EndMeasurement { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime LastEditedAt { get; set; }
        public int CreatedById { get; set; }
        public OnlineNutritionist CreatedBy { get; set; }
        public int LastEditedById { get; set; }
        public OnlineNutritionist LastEditedBy { get; set; }
        public bool AddedToEmail { get; set; }
        /// <summary>A VitalParameterValueType value.</summary>
        public int ValueType { get; set; }
    }

    /// <summary>A copy of a custom parameter as it was saved.</summary>
    public class VitalParametersCustomCustomerMapHistory : VitalParametersCustomCustomerMap
    {
        public int VitalParametersCustomCustomerMapId { get; set; }

        public VitalParametersCustomCustomerMapHistory()
        {
        }

        public VitalParametersCustomCustomerMapHistory(VitalParametersCustomCustomerMap source)
        {
            foreach (var property in typeof(VitalParametersCustomCustomerMap).GetProperties().Where(p => p.CanWrite))
                property.SetValue(this, property.GetValue(source));
            VitalParametersCustomCustomerMapId = source.Id;
        }
    }

    public class CustomerVitalParameterEntry : BaseEntity
    {
        public int CustomerId { get; set; }
        public int? StandardParameterId { get; set; }
        public VitalParametersStandardNomenclator StandardParameter { get; set; }
        public int? CustomParameterId { get; set; }
        public VitalParametersCustomCustomerMap CustomParameter { get; set; }
        public VitalParametersStandardNomenclator VitalParameterStandard => StandardParameter;
        public VitalParametersCustomCustomerMap VitalParametersCustomCustomerMap => CustomParameter;
        public DateTime CreatedOnUtc { get; set; }
        public DateTime MeasuredOnUtc { get; set; }
        public string Value { get; set; }
        public string Details { get; set; }
        public bool Normal { get; set; }
        public int? DownloadId { get; set; }
        public Download Download { get; set; }

        public string GetVitalParameterName() => StandardParameter?.Name ?? CustomParameter?.Name;

        public string GetVitalParameterReferenceInterval() => StandardParameter != null
            ? $"{StandardParameter.IntervalMin:0.##} - {StandardParameter.IntervalMax:0.##}"
            : CustomParameter?.ReferenceInterval;

        /// <summary>A numeric value inside the standard parameter's interval.</summary>
        public bool IsValueNormal() => StandardParameter != null
            && decimal.TryParse(Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var value)
            && value >= StandardParameter.IntervalMin && value <= StandardParameter.IntervalMax;
    }
}
