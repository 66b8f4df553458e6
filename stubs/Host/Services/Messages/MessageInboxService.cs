// Stand-in for the host platform's inbox service: messages and their categories, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Messages;

namespace Nop.Services.Messages
{
    public interface IMessageInboxService
    {
        IEnumerable<MessageInboxCategory> GetMessageInboxCategories(bool showHidden);
        IEnumerable<MessageInboxCategoryType> GetMessageInboxCategoryTypes();
        MessageInboxCategory GetMessageInboxCategoryBySysName(string systemName);
        MessageInboxCategoryType GetMessageInboxCategoryTypeBySysName(string systemName);
        List<MessageInbox> GetMessagesByToUserId(int userId, bool deleted, bool notificationsOnly);
        List<MessageInbox> GetMessagesByFromUserId(int userId, bool deleted, bool notificationsOnly);
        IList<MessageInbox> SearchMessages(int fromUserId, int toUserId, string keyword, IEnumerable<int> stateIds,
            IEnumerable<int> categoryIds = null, IEnumerable<int> categoryTypeIds = null, bool deleted = true);
        MessageInbox GetMessageById(int id);
        void InsertMessage(MessageInbox message);
        void UpdateMessage(MessageInbox message);
        SharedPatient GetSharedPatientByMessageInboxId(int messageInboxId);
        void DeleteMessagesByIds(int[] ids, int customerId);
        void RestoreMessagesByIds(int[] ids, int customerId);
        void MarkReadUnreadMessagesByIds(List<MessageInbox> messages, bool read);
        void MarkDeletedRestoredMessagesByIds(List<MessageInbox> messages, bool deleted, int customerId);
        List<MessageInbox> GetNewMedicalDocumentForAllNutritionistsMessages(DateTime sinceUtc);
        IEnumerable<MessageInbox> GetPreviousMessagesByParentMessageId(MessageInbox message);
    }

    public class MessageInboxService : IMessageInboxService
    {
        private static IEnumerable<MessageInbox> Messages => HostData.Table<MessageInbox>().OrderByDescending(m => m.CreatedOnUtc);

        public IEnumerable<MessageInboxCategory> GetMessageInboxCategories(bool showHidden) =>
            HostData.Table<MessageInboxCategory>().Where(c => showHidden || c.Active).OrderBy(c => c.DisplayOrder).ToList();

        public IEnumerable<MessageInboxCategoryType> GetMessageInboxCategoryTypes() =>
            HostData.Table<MessageInboxCategoryType>().OrderBy(t => t.DisplayOrder).ToList();

        public MessageInboxCategory GetMessageInboxCategoryBySysName(string systemName) =>
            HostData.Table<MessageInboxCategory>().FirstOrDefault(c => c.SystemName == systemName);

        public MessageInboxCategoryType GetMessageInboxCategoryTypeBySysName(string systemName) =>
            HostData.Table<MessageInboxCategoryType>().FirstOrDefault(t => t.SystemName == systemName);

        /// <summary>The messages the customer received, in his bin or not; all of them or only the notifications.</summary>
        public List<MessageInbox> GetMessagesByToUserId(int userId, bool deleted, bool notificationsOnly) =>
            Messages.Where(m => m.ToUserId == userId && m.DeletedByReceiver == deleted && (!notificationsOnly || m.Notification)).ToList();

        public List<MessageInbox> GetMessagesByFromUserId(int userId, bool deleted, bool notificationsOnly) =>
            Messages.Where(m => m.FromUserId == userId && m.DeletedBySender == deleted && (!notificationsOnly || m.Notification)).ToList();

        /// <summary>
        /// The messages to toUserId (from fromUserId unless 0) in his bin (deleted) or not, whose subject or body holds the keyword,
        /// in any of the states (New, Read, Deleted), categories and category types given; an empty list doesn't filter.
        /// </summary>
        public IList<MessageInbox> SearchMessages(int fromUserId, int toUserId, string keyword, IEnumerable<int> stateIds,
            IEnumerable<int> categoryIds = null, IEnumerable<int> categoryTypeIds = null, bool deleted = true)
        {
            var states = (stateIds ?? new int[0]).Cast<MessageInboxState>().ToList();
            return Messages.Where(m => m.ToUserId == toUserId && m.DeletedByReceiver == deleted && (fromUserId == 0 || m.FromUserId == fromUserId)
                    && (string.IsNullOrEmpty(keyword) || (m.Subject ?? "").IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0 || (m.Body ?? "").IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                    && (states.Count == 0 || states.Any(s => s == MessageInboxState.New ? !m.ReadByReceiver : s == MessageInboxState.Read ? m.ReadByReceiver : m.DeletedByReceiver))
                    && (categoryIds == null || !categoryIds.Any() || categoryIds.Contains(m.MessageInboxCategoryId ?? 0))
                    && (categoryTypeIds == null || !categoryTypeIds.Any() || categoryTypeIds.Contains(m.MessageInboxCategoryTypeId ?? 0)))
                .ToList();
        }

        public MessageInbox GetMessageById(int id) => HostData.Table<MessageInbox>().FirstOrDefault(m => m.Id == id);

        public void InsertMessage(MessageInbox message) => HostData.Insert(message);

        public void UpdateMessage(MessageInbox message) => HostData.Link(message);

        public SharedPatient GetSharedPatientByMessageInboxId(int messageInboxId) =>
            HostData.Table<SharedPatient>().FirstOrDefault(s => s.MessageInboxId == messageInboxId);

        public void DeleteMessagesByIds(int[] ids, int customerId) => SetDeleted(ids, customerId, true);

        public void RestoreMessagesByIds(int[] ids, int customerId) => SetDeleted(ids, customerId, false);

        public void MarkReadUnreadMessagesByIds(List<MessageInbox> messages, bool read) => messages.ForEach(m => m.ReadByReceiver = read);

        public void MarkDeletedRestoredMessagesByIds(List<MessageInbox> messages, bool deleted, int customerId) =>
            SetDeleted(messages.Select(m => m.Id).ToArray(), customerId, deleted);

        /// <summary>Moves the messages into (or out of) the customer's bin: as receiver, as sender, or both.</summary>
        private void SetDeleted(int[] ids, int customerId, bool deleted)
        {
            foreach (var message in HostData.Table<MessageInbox>().Where(m => ids != null && ids.Contains(m.Id)))
            {
                if (message.ToUserId == customerId) message.DeletedByReceiver = deleted;
                if (message.FromUserId == customerId) message.DeletedBySender = deleted;
            }
        }

        /// <summary>The administration's messages to every practitioner (no receiver) since the date.</summary>
        public List<MessageInbox> GetNewMedicalDocumentForAllNutritionistsMessages(DateTime sinceUtc) =>
            Messages.Where(m => m.ToUserId == null && m.FromUserId == null && m.CreatedOnUtc >= sinceUtc).ToList();

        /// <summary>The earlier messages of the thread, each the one the previous answered, latest first.</summary>
        public IEnumerable<MessageInbox> GetPreviousMessagesByParentMessageId(MessageInbox message)
        {
            var thread = new List<MessageInbox>();
            for (var previous = GetMessageById(message.PreviousMessageId); previous != null && !thread.Contains(previous); previous = GetMessageById(previous.PreviousMessageId))
                thread.Add(previous);
            return thread;
        }
    }
}
