// Stand-in for the host platform's inbox service: messages and their categories, over the in-memory store.
using System.Linq;
using Host;
using Nop.Core.Domain.Messages;

namespace Nop.Services.Messages
{
    public interface IMessageInboxService
    {
        MessageInboxCategory GetMessageInboxCategoryBySysName(string systemName);
        MessageInboxCategoryType GetMessageInboxCategoryTypeBySysName(string systemName);
        void InsertMessage(MessageInbox message);
    }

    public class MessageInboxService : IMessageInboxService
    {
        public MessageInboxCategory GetMessageInboxCategoryBySysName(string systemName) =>
            HostData.Table<MessageInboxCategory>().FirstOrDefault(c => c.SystemName == systemName);

        public MessageInboxCategoryType GetMessageInboxCategoryTypeBySysName(string systemName) =>
            HostData.Table<MessageInboxCategoryType>().FirstOrDefault(c => c.SystemName == systemName);

        public void InsertMessage(MessageInbox message) => HostData.Insert(message);
    }
}
