// Stand-in for the host platform's date helper: the user's time zone is the server's.
using System;
using System.Globalization;

namespace Nop.Services.Helpers
{
    public interface IDateTimeHelper
    {
        DateTime ConvertToUserTime(DateTime dt, DateTimeKind sourceDateTimeKind);
        DateTime ConvertToUtcTime(DateTime dt, DateTimeKind sourceDateTimeKind);
        string ConvertToDateFullMonthName(DateTime dt);
    }

    public class DateTimeHelper : IDateTimeHelper
    {
        public DateTime ConvertToUserTime(DateTime dt, DateTimeKind sourceDateTimeKind) =>
            sourceDateTimeKind == DateTimeKind.Utc ? DateTime.SpecifyKind(dt, DateTimeKind.Utc).ToLocalTime() : dt;

        public DateTime ConvertToUtcTime(DateTime dt, DateTimeKind sourceDateTimeKind) =>
            sourceDateTimeKind == DateTimeKind.Utc ? dt : DateTime.SpecifyKind(dt, DateTimeKind.Local).ToUniversalTime();

        /// <summary>The date as "d MMMM yyyy", e.g. "5 March 2026".</summary>
        public string ConvertToDateFullMonthName(DateTime dt) => dt.ToString("d MMMM yyyy", CultureInfo.InvariantCulture);
    }
}
