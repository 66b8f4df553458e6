// Stand-in for the host platform's practitioner record of a customer.
using Nop.Core.Domain.Customers;

namespace Nop.Core.Domain.OnlineNutritionists
{
    public class OnlineNutritionist : BaseEntity
    {
        public bool Active { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
    }
}
