// Stand-in for the host platform's standard vital parameters service, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Host;
using Nop.Core.Domain.VitalParameters;

namespace Nop.Services.VitalParameters
{
    public interface IVitalParametersService
    {
        List<VitalParametersStandardNomenclator> GetActiveStandardParams();
        string ConvertPerDayTimeToUserTime(string perDayTime, bool toStored = false);
    }

    public class VitalParametersService : IVitalParametersService
    {
        public List<VitalParametersStandardNomenclator> GetActiveStandardParams() =>
            HostData.Table<VitalParametersStandardNomenclator>().Where(p => p.Active).ToList();

        /// <summary>
        /// Comma-separated "HH:mm" UTC times of day in the user's (the server's) time, or (toStored) the user's times in UTC;
        /// no times give an empty text.
        /// </summary>
        public string ConvertPerDayTimeToUserTime(string perDayTime, bool toStored = false)
        {
            if (string.IsNullOrEmpty(perDayTime)) return string.Empty;
            return string.Join(",", perDayTime.Split(',').Select(t => DateTime.TryParseExact(t.Trim(), "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)
                ? (toStored ? DateTime.SpecifyKind(DateTime.Now.Date + time.TimeOfDay, DateTimeKind.Local).ToUniversalTime()
                    : DateTime.SpecifyKind(DateTime.UtcNow.Date + time.TimeOfDay, DateTimeKind.Utc).ToLocalTime()).ToString("HH:mm") : t.Trim()));
        }
    }
}
