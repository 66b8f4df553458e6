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
        string ConvertPerDayTimeToUserTime(string perDayTime);
    }

    public class VitalParametersService : IVitalParametersService
    {
        public List<VitalParametersStandardNomenclator> GetActiveStandardParams() =>
            HostData.Table<VitalParametersStandardNomenclator>().Where(p => p.Active).ToList();

        /// <summary>Comma-separated "HH:mm" UTC times of day in the user's (the server's) time.</summary>
        public string ConvertPerDayTimeToUserTime(string perDayTime)
        {
            if (string.IsNullOrEmpty(perDayTime)) return perDayTime;
            return string.Join(",", perDayTime.Split(',').Select(t => DateTime.TryParseExact(t.Trim(), "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)
                ? DateTime.SpecifyKind(DateTime.UtcNow.Date + time.TimeOfDay, DateTimeKind.Utc).ToLocalTime().ToString("HH:mm") : t.Trim()));
        }
    }
}
