// Stand-in for the host platform's chat service, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;

namespace Nop.Services.Common
{
    public interface IChatService
    {
        ChatUser GetChatUser(Guid customerGuid, int customerId, bool flag = false);
        List<ChatConnection> GetDoctorConnections(int chatUserId);
        ChatConnection GetDoctorChatConnection(int connectionId, int chatUserId);
        List<ChatMessage> GetChatMessageByConnId(int connectionId, bool? flag = null);
        ChatConnection GetDoctorOpenedConnection(int chatUserId);
        ChatUser GetChatUserByGuid(string guid);
        ChatUser GetChatUserById(int id);
        ChatUser GetChatUserByCustomerId(int customerId);
        bool CheckIfOpenedConnections(int chatUserId, bool asOperator = true);
        IEnumerable<ChatConnection> GetConnections(int chatUserId, bool asOperator, int? consultationId = null);
        void CloseConversation(string connectionGuid);
        void InsertConnection(ChatConnection connection);
        IEnumerable<ChatUser> GetChatUsersIdsByParticipants(List<ConsultationParticipant> participants);
        ChatConnection GetChatConnectionByConsultationId(int consultationId);
    }

    public class ChatService : IChatService
    {
        /// <summary>The customer's chat user, made on first use.</summary>
        public ChatUser GetChatUser(Guid customerGuid, int customerId, bool flag = false) =>
            HostData.Table<ChatUser>().FirstOrDefault(u => u.CustomerId == customerId)
            ?? HostData.Insert(new ChatUser { CustomerId = customerId, CustomerGuid = customerGuid });

        public List<ChatConnection> GetDoctorConnections(int chatUserId) =>
            HostData.Table<ChatConnection>().Where(c => c.OperatorId == chatUserId).OrderByDescending(c => c.StartDateTime).ToList();

        public ChatConnection GetDoctorChatConnection(int connectionId, int chatUserId) =>
            HostData.Table<ChatConnection>().FirstOrDefault(c => c.Id == connectionId && c.OperatorId == chatUserId);

        public List<ChatMessage> GetChatMessageByConnId(int connectionId, bool? flag = null) =>
            HostData.Table<ChatMessage>().Where(m => m.ChatConnectionId == connectionId).OrderBy(m => m.DateMessage).ToList();

        /// <summary>The doctor's opened connection with the main patient of its consultation (the newest one).</summary>
        public ChatConnection GetDoctorOpenedConnection(int chatUserId) =>
            GetConnections(chatUserId, true).FirstOrDefault(c => c.ConnectionState == ConnectionState.OPENED
                && (c.Consultation == null || GetChatUserById(c.CustomerId ?? 0)?.CustomerId == c.Consultation.CustomerId));

        public ChatUser GetChatUserByGuid(string guid) =>
            Guid.TryParse(guid, out var customerGuid) ? HostData.Table<ChatUser>().FirstOrDefault(u => u.CustomerGuid == customerGuid) : null;

        public ChatUser GetChatUserById(int id) => HostData.Table<ChatUser>().FirstOrDefault(u => u.Id == id);

        public ChatUser GetChatUserByCustomerId(int customerId) => HostData.Table<ChatUser>().FirstOrDefault(u => u.CustomerId == customerId);

        /// <summary>Whether the chat user has an opened connection, as the doctor (operator) or as the patient.</summary>
        public bool CheckIfOpenedConnections(int chatUserId, bool asOperator = true) =>
            GetConnections(chatUserId, asOperator).Any(c => c.ConnectionState == ConnectionState.OPENED);

        /// <summary>The chat user's connections, as the doctor (operator) or as the patient, newest first.</summary>
        public IEnumerable<ChatConnection> GetConnections(int chatUserId, bool asOperator, int? consultationId = null) =>
            HostData.Table<ChatConnection>()
                .Where(c => (asOperator ? c.OperatorId == chatUserId : c.CustomerId == chatUserId) && (consultationId == null || c.ConsultationId == consultationId))
                .OrderByDescending(c => c.StartDateTime).ToList();

        public void CloseConversation(string connectionGuid)
        {
            foreach (var connection in HostData.Table<ChatConnection>().Where(c => c.ConnectionGuid.ToString() == connectionGuid))
            {
                connection.ConnectionState = ConnectionState.CLOSED;
                connection.EndDateTime = DateTime.Now;
            }
        }

        public void InsertConnection(ChatConnection connection) => HostData.Insert(connection);

        /// <summary>The chat users of the participants' customers (made on first use).</summary>
        public IEnumerable<ChatUser> GetChatUsersIdsByParticipants(List<ConsultationParticipant> participants) =>
            participants.Select(p => p.Customer ?? HostData.Table<Customer>().FirstOrDefault(c => c.Id == p.CustomerId))
                .Where(c => c != null).Select(c => GetChatUser(c.CustomerGuid, c.Id)).ToList();

        /// <summary>The consultation's first connection.</summary>
        public ChatConnection GetChatConnectionByConsultationId(int consultationId) =>
            HostData.Table<ChatConnection>().Where(c => c.ConsultationId == consultationId).OrderBy(c => c.Id).FirstOrDefault();
    }
}
