// Stand-in for the host platform's log: entries recorded in the store.
using System;
using Host;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Logging;

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Log InsertLog(LogLevel logLevel, string shortMessage, string fullMessage = "", Customer customer = null);
    }

    public class DefaultLogger : ILogger
    {
        /// <summary>
        /// Records no IP or page URL, unlike the host's logger.
        /// </summary>
        public Log InsertLog(LogLevel logLevel, string shortMessage, string fullMessage = "", Customer customer = null) =>
            HostData.Insert(new Log { LogLevelId = (int)logLevel, ShortMessage = shortMessage, FullMessage = fullMessage, CustomerId = customer?.Id, CreatedOnUtc = DateTime.UtcNow });
    }
}
