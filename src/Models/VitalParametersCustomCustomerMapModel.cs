/*
 * Describes a customer-defined vital parameter for one customer: name, unit, optional reference
 * bounds, daily measurement schedule, measurement window, audit fields, entries with the last one,
 * and value type. DataAnnotations cap the text lengths and keep PerDay between 1 and 12 when MVC
 * validates the bound model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Nop.Core.Domain.VitalParameters;

namespace Doctor.Models
{
    public partial class VitalParametersCustomCustomerMapModel
    {
        public int ParameterId { get; set; }
        [Required]
        public int CustomerId { get; set; }
        [Required]
        [StringLength(50)]
        public string Name { get; set; }
        public string Description { get; set; }
        [Required]
        [StringLength(50)]
        public string MeasureUnit { get; set; }
        public decimal? IntervalMin { get; set; }
        public decimal? IntervalMax { get; set; }
        public string ReferenceInterval { get; set; }
        [Required]
        [Range(1, 12)]
        public int PerDay { get; set; }
        [StringLength(100)]
        public string PerDayTime { get; set; }
        [Required]
        [StringLength(70)]
        public string Days { get; set; }
        public string DaysEN { get; set; }
        public DateTime? StartMeasurement { get; set; }
        public DateTime? EndMeasurement { get; set; }
        public bool State { get; set; }
        public int CreatedById { get; set; }
        public DateTime CreatedAt { get; set; }
        public string CreatedByName { get; set; }
        public DateTime LastEditedAt { get; set; }
        public string LastEditedByName { get; set; }
        public List<CustomerVitalParameterEntryModel> ParameterEntries { get; set; }
        public CustomerVitalParameterEntryModel LastEntry { get; set; }
        public VitalParameterValueType ValueType { get; set; }

        /// <summary>
        /// Prefers the numeric bounds: when both are set, each is written with up to two decimals,
        /// so 3.50 and 7 give "3.5 - 7". If either bound is null, it returns the ReferenceInterval
        /// text, which may itself be null. Interpolation uses the current culture, so the decimal
        /// separator follows it.
        /// </summary>
        public string GetReferenceInterval()
        {
            return (IntervalMin.HasValue && IntervalMax.HasValue)
                ? $"{IntervalMin.Value:0.##} - {IntervalMax.Value:0.##}"
                : ReferenceInterval;
        }
    }
}
