// Stand-in for the host platform's e-mail queue: e-mails are recorded in the store, nothing is sent.
using Host;
using Nop.Core.Domain.Messages;

namespace Nop.Services.Messages
{
    public interface IQueuedEmailService
    {
        void InsertQueuedEmail(QueuedEmail queuedEmail);
    }

    public class QueuedEmailService : IQueuedEmailService
    {
        public void InsertQueuedEmail(QueuedEmail queuedEmail) => HostData.Insert(queuedEmail);
    }
}
