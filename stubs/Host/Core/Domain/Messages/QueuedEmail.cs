// Stand-in for the host platform's e-mail queue: e-mails are kept in the store, nothing is sent.
using System;

namespace Nop.Core.Domain.Messages
{
    public class QueuedEmail : BaseEntity
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}
