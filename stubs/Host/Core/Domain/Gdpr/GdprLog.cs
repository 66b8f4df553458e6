// Stand-in for the host platform's GDPR log of what was done with a customer's data.
using System;

namespace Nop.Core.Domain.Gdpr
{
    public enum GdprRequestType
    {
        ShareAccessGranted = 1
    }

    public class GdprLog : BaseEntity
    {
        public int CustomerId { get; set; }
        public string CustomerInfo { get; set; }
        public GdprRequestType RequestType { get; set; }
        public string RequestDetails { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}
