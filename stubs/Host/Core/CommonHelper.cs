// Stand-in for the host platform's common helper: week days by name, as the server's culture writes them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Nop.Core
{
    public partial class CommonHelper
    {
        private static readonly DayOfWeek[] Week =
            { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday };

        /// <summary>The week from Monday: Item1 the English DayOfWeek name, Item2 the name shown (the store has one language).</summary>
        public static List<Tuple<string, string>> GetAllWeekDays(int languageId = 0) =>
            Week.Select(d => Tuple.Create(d.ToString(), CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(d))).ToList();

        /// <summary>A comma-separated list of English day names, as the names shown.</summary>
        public static string TranslateDays(string days, int languageId = 0) =>
            days == null ? null : string.Join(", ", days.Split(',').Select(d => d.Trim())
                .Select(d => GetAllWeekDays(languageId).FirstOrDefault(w => w.Item1.Equals(d, StringComparison.OrdinalIgnoreCase))?.Item2 ?? d));
    }
}
