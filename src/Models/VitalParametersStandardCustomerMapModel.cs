/*
 * Describes a standard vital parameter mapped to one customer, with required numeric bounds, a
 * daily schedule, audit fields and its entries. Unlike the custom model, it has no value type or
 * measurement window and carries an optional map id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Doctor.Models
{
    public partial class VitalParametersStandardCustomerMapModel
    {
        [Required]
        public int ParameterId { get; set; }
        [Required]
        public int CustomerId { get; set; }
        public string Name { get; set; }
        public string MeasureUnit { get; set; }
        public string Description { get; set; }
        [Required]
        public decimal IntervalMin { get; set; }
        [Required]
        public decimal IntervalMax { get; set; }
        /// <summary>
        /// Read-only text rebuilt from both bounds on every read, with up to two decimals in the
        /// current culture; bounds 60 and 100 give "60 - 100".
        /// </summary>
        public string ReferenceInterval { get { return $"{IntervalMin:0.##} - {IntervalMax:0.##}"; } }
        [Required]
        [Range(1, 12)]
        public int PerDay { get; set; }
        [StringLength(100)]
        public string PerDayTime { get; set; }
        [Required]
        [StringLength(70)]
        public string Days { get; set; }
        public string DaysEN { get; set; }
        public bool State { get; set; }
        public DateTime CreatedAt { get; set; }
        public string CreatedByName { get; set; }
        public DateTime LastEditedAt { get; set; }
        public string LastEditedByName { get; set; }
        public int? ParameterMapId { get; set; }
        public IList<CustomerVitalParameterEntryModel> ParameterEntries { get; set; }
        public CustomerVitalParameterEntryModel LastEntry { get; set; }
    }
}
