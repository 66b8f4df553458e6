// Stand-in for the host platform's date helper: the user's time zone is the server's.
using System;

namespace Nop.Services.Helpers
{
    public interface IDateTimeHelper
    {
        DateTime ConvertToUserTime(DateTime dt, DateTimeKind sourceDateTimeKind);
        DateTime ConvertToUtcTime(DateTime dt, DateTimeKind sourceDateTimeKind);
    }

    public class DateTimeHelper : IDateTimeHelper
    {
        public DateTime ConvertToUserTime(DateTime dt, DateTimeKind sourceDateTimeKind) =>
            sourceDateTimeKind == DateTimeKind.Utc ? DateTime.SpecifyKind(dt, DateTimeKind.Utc).ToLocalTime() : dt;

        public DateTime ConvertToUtcTime(DateTime dt, DateTimeKind sourceDateTimeKind) =>
            sourceDateTimeKind == DateTimeKind.Utc ? DateTime.SpecifyKind(dt, DateTimeKind.Utc) : DateTime.SpecifyKind(dt, DateTimeKind.Local).ToUniversalTime();
    }
}
