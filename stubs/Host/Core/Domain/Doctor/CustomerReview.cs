// Stand-in for the host platform's review of a practitioner by a customer.
using System;
using Nop.Core.Domain.Customers;

namespace Nop.Core.Domain.Doctor
{
    public class CustomerReview : BaseEntity
    {
        public int? ConsultationId { get; set; }
        public int? ConsQuality { get; set; }
        public int? WaitTimeRating { get; set; }
        public int? OverAllRating { get; set; }
        public int OnlineNutritionistId { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public DateTime DateCreated { get; set; }
        public string Content { get; set; }
    }
}
