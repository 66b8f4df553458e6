// Stand-in for the host platform's SMS service: messages are recorded in the store (nothing leaves the machine).
using System;
using Host;
using Nop.Core.Domain.Messages;

namespace Nop.Services.Messages
{
    public interface ISmsService
    {
        void SendSms(string phoneNumber, string text);
    }

    public class SmsService : ISmsService
    {
        public void SendSms(string phoneNumber, string text) =>
            HostData.Insert(new QueuedEmail { Subject = "SMS", To = phoneNumber, Body = text, CreatedOnUtc = DateTime.UtcNow });
    }
}
