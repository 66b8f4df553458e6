/*
 * Carries one chat connection together with its list of chat messages as a single model.
 */
using Nop.Core.Domain.Common;
using System.Collections.Generic;

namespace Nop.Doctor.Model
{
    public class ConnectionHistoryModel
    {
        public List<ChatMessage> Messages { get; set; }
        public ChatConnection Connection { get; set; }
    }
}
