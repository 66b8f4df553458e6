// Stand-in for the host platform's custom vital parameters a practitioner sets for a patient, and their history.
using System;
using System.Linq;
using Nop.Core.Domain.OnlineNutritionists;

namespace Nop.Core.Domain.VitalParameters
{
    public class VitalParametersCustomCustomerMap : BaseEntity
    {
        public int CustomerId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string MeasureUnit { get; set; }
        public decimal? IntervalMin { get; set; }
        public decimal? IntervalMax { get; set; }
        public string ReferenceInterval { get; set; }
        public int PerDay { get; set; }
        /// <summary>Comma-separated "HH:mm" times, stored in UTC.</summary>
        public string PerDayTime { get; set; }
        /// <summary>Comma-separated English DayOfWeek names.</summary>
        public string Days { get; set; }
        public bool State { get; set; }
        public bool AddedToEmail { get; set; }
        /// <summary>A VitalParameterValueType value.</summary>
        public int ValueType { get; set; }
        public int CreatedById { get; set; }
        public OnlineNutritionist CreatedBy { get; set; }
        public DateTime CreatedAt { get; set; }
        public int LastEditedById { get; set; }
        public OnlineNutritionist LastEditedBy { get; set; }
        public DateTime LastEditedAt { get; set; }
        public DateTime? StartMeasurement { get; set; }
        public DateTime? EndMeasurement { get; set; }
    }

    /// <summary>A copy of a parameter as it was saved.</summary>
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

    public enum VitalParameterValueType
    {
        Numeric
    }
}
