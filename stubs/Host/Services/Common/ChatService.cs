// Stand-in for the host platform's chat service, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;

namespace Nop.Services.Common
{
    public interface IChatService
    {
        ChatUser GetChatUser(Guid customerGuid, int customerId, bool flag = false);
        List<ChatConnection> GetDoctorConnections(int chatUserId);
        ChatConnection GetDoctorChatConnection(int connectionId, int chatUserId);
        List<ChatMessage> GetChatMessageByConnId(int connectionId, bool? flag = null);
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

        public ChatConnection GetChatConnectionByConsultationId(int consultationId) =>
            HostData.Table<ChatConnection>().FirstOrDefault(c => c.ConsultationId == consultationId);
    }
}
