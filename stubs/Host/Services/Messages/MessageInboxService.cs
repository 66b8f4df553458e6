// Stand-in for the host platform's inbox service, over the in-memory store.
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Messages;

namespace Nop.Services.Messages
{
    public interface IMessageInboxService
    {
        MessageInbox GetMessageById(int messageId);
        IEnumerable<MessageInbox> GetMessagesFromPatients(int toCustomerId, int categoryId);
        MessageInboxCategory GetMessageInboxCategoryBySysName(string systemName);
        MessageInboxCategoryType GetMessageInboxCategoryTypeBySysName(string systemName);
        void InsertMessage(MessageInbox message);
        void UpdateMessage(MessageInbox message);
    }

    public class MessageInboxService : IMessageInboxService
    {
        public MessageInbox GetMessageById(int messageId) => HostData.Table<MessageInbox>().FirstOrDefault(m => m.Id == messageId);

        /// <summary>The messages of that category sent to the customer and still shown in the waiting room, newest first.</summary>
        public IEnumerable<MessageInbox> GetMessagesFromPatients(int toCustomerId, int categoryId) =>
            HostData.Table<MessageInbox>().Where(m => m.ToUserId == toCustomerId && m.MessageInboxCategoryId == categoryId && m.ShowInWaitingRoom && !m.DeletedByReceiver)
                .OrderByDescending(m => m.CreatedOnUtc).ToList();

        public MessageInboxCategory GetMessageInboxCategoryBySysName(string systemName) =>
            HostData.Table<MessageInboxCategory>().FirstOrDefault(c => c.SystemName == systemName);

        public MessageInboxCategoryType GetMessageInboxCategoryTypeBySysName(string systemName) =>
            HostData.Table<MessageInboxCategoryType>().FirstOrDefault(c => c.SystemName == systemName);

        public void InsertMessage(MessageInbox message) => HostData.Insert(message);

        public void UpdateMessage(MessageInbox message) => HostData.Link(message);
    }
}
