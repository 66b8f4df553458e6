// Stand-in for the host platform's patient shared by one practitioner with another (through an inbox message).
using System;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.OnlineNutritionists;

namespace Nop.Core.Domain.Doctor
{
    public class SharedPatient : BaseEntity
    {
        public int SharingPractitionerId { get; set; }
        public OnlineNutritionist SharingPractitioner { get; set; }
        public int SharedToPractitionerId { get; set; }
        public OnlineNutritionist SharedToPractitioner { get; set; }
        public int SharedCustomerId { get; set; }
        public Customer SharedCustomer { get; set; }
        public int SharedPatientId { get => SharedCustomerId; set => SharedCustomerId = value; }
        public int? MessageInboxId { get; set; }
        public int? SharedMessageInboxId { get => MessageInboxId; set => MessageInboxId = value; }
        public string SharedMessage { get; set; }
        public DateTime ShareStartDate { get; set; }
        public DateTime? ShareEndDate { get; set; }
    }
}
