// Stand-in for the host platform's activity log entry of a customer.
using System;

namespace Nop.Core.Domain.Logging
{
    public class ActivityLog : BaseEntity
    {
        public string SystemKeyword { get; set; }
        public string Comment { get; set; }
        public int EntityId { get; set; }
        public int CustomerId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}
