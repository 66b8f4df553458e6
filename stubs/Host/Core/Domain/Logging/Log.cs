// Stand-in for the host platform's log entries.
using System;

namespace Nop.Core.Domain.Logging
{
    public enum LogLevel
    {
        Debug = 10,
        Information = 20,
        Warning = 30,
        Error = 40,
        Fatal = 50
    }

    /// <summary>
    /// Lacks nopCommerce's IpAddress, PageUrl and ReferrerUrl.
    /// </summary>
    public class Log : BaseEntity
    {
        public int LogLevelId { get; set; }
        public string ShortMessage { get; set; }
        public string FullMessage { get; set; }
        public int? CustomerId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}
