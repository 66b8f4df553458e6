// Stand-in for the host platform's consultation between a practitioner and a customer.
using System;
using Nop.Core.Domain.Customers;

namespace Nop.Core.Domain.Doctor
{
    public class Consultation : BaseEntity
    {
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public int OnlineNutritionistId { get; set; }
        /// <summary>A ConsultationStatus value.</summary>
        public int ConsultationStatus { get; set; }
        /// <summary>The appointment's start, local time.</summary>
        public DateTime? StartDate { get; set; }
    }
}
