// Stand-in for the host platform's medical assistant of a practitioner.
using Nop.Core.Domain.Customers;

namespace Nop.Core.Domain.MedicalAssistants
{
    public class MedicalAssistant : BaseEntity
    {
        public int OnlineNutritionistId { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
    }
}
