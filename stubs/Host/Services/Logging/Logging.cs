// Stand-in for the host platform's log and activity log services: entries recorded in the store.
using System;
using Host;
using Nop.Core;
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
        public Log InsertLog(LogLevel logLevel, string shortMessage, string fullMessage = "", Customer customer = null) =>
            HostData.Insert(new Log { LogLevelId = (int)logLevel, ShortMessage = shortMessage, FullMessage = fullMessage, CustomerId = customer?.Id, CreatedOnUtc = DateTime.UtcNow });
    }

    public interface ICustomerActivityService
    {
        ActivityLog InsertActivity(string systemKeyword, string comment, params object[] commentParams);
    }

    public class CustomerActivityService : ICustomerActivityService
    {
        private readonly IWorkContext workContext;

        public CustomerActivityService(IWorkContext workContext) => this.workContext = workContext;

        public ActivityLog InsertActivity(string systemKeyword, string comment, params object[] commentParams) =>
            HostData.Insert(new ActivityLog { SystemKeyword = systemKeyword, Comment = string.Format(comment, commentParams), CustomerId = workContext.CurrentCustomer.Id, CreatedOnUtc = DateTime.UtcNow });
    }
}
