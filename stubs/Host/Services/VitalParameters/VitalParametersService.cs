// Stand-in for the host platform's vital parameters service: the measuring times of a day, between the user's time and UTC.
using System;
using System.Globalization;
using System.Linq;

namespace Nop.Services.VitalParameters
{
    public interface IVitalParametersService
    {
        string ConvertPerDayTimeToUserTime(string perDayTime, bool toStored = false);
    }

    public class VitalParametersService : IVitalParametersService
    {
        /// <summary>Comma-separated "HH:mm" times of today: from UTC to the user's time, or (toStored) from the user's time to UTC.</summary>
        public string ConvertPerDayTimeToUserTime(string perDayTime, bool toStored = false)
        {
            if (string.IsNullOrWhiteSpace(perDayTime))
                return string.Empty;
            return string.Join(",", perDayTime.Split(',').Select(part =>
            {
                var time = DateTime.Today.Add(TimeSpan.Parse(part.Trim(), CultureInfo.InvariantCulture));
                var converted = toStored ? DateTime.SpecifyKind(time, DateTimeKind.Local).ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime();
                return converted.ToString("HH:mm", CultureInfo.InvariantCulture);
            }));
        }
    }
}
