// Stand-in for the host platform's chat entities: users, connections between a doctor and a patient, messages.
using System;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;

namespace Nop.Core.Domain.Common
{
    public class ChatUser : BaseEntity
    {
        public int? CustomerId { get; set; }
        public Guid CustomerGuid { get; set; }
        public Customer Customer { get; set; }
    }

    public class ChatConnection : BaseEntity
    {
        /// <summary>Chat user of the patient or participant.</summary>
        public int? CustomerId { get; set; }
        /// <summary>Chat user of the doctor.</summary>
        public int OperatorId { get; set; }
        public int ConsultationId { get; set; }
        public Consultation Consultation { get; set; }
        public DateTime StartDateTime { get; set; }
        public ConnectionState ConnectionState { get; set; }
        public string ConnectionType { get; set; }
        public Guid ConnectionGuid { get; set; }
        public int TimePayed { get; set; }
        public DateTime? EndDateTime { get; set; }
    }

    public enum ConnectionState
    {
        OPENED = 1,
        CLOSED = 2
    }

    public class ChatMessage : BaseEntity
    {
        public int ChatConnectionId { get; set; }
        public int? FromChatUserId { get; set; }
        public ChatUser FromChatUser { get; set; }
        public string Message { get; set; }
        public DateTime DateMessage { get; set; }
    }
}
