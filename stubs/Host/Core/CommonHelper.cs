// Stand-in for the host platform's common helpers: ages, appointment times, week days, enum descriptions, the
// site logo and the web helper.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web.Hosting;
using Nop.Core.Domain.Doctor;

namespace Nop.Core
{
    public class CommonHelper
    {
        public static int GetAgeFromBirthDay(DateTime birthDay)
        {
            var today = DateTime.Today;
            var age = today.Year - birthDay.Year;
            return birthDay.Date > today.AddYears(-age) ? age - 1 : age;
        }

        /// <summary>The appointment's day at the start of its first interval; null without an appointment.</summary>
        public static DateTime? GetAppointmentDateAndHour(Consultation consultation)
        {
            var appointment = consultation?.DoctorAppointment;
            if (appointment == null) return null;
            return appointment.AppointmentDate.Date + (appointment.AppointmentIntervals.FirstOrDefault()?.StartHour ?? TimeSpan.Zero);
        }

        /// <summary>Monday first; Item1 is the day's number (1-7), Item2 its name.</summary>
        public static IList<Tuple<int, string>> GetAllWeekDays() => GetAllWeekDays(0);

        public static IList<Tuple<int, string>> GetAllWeekDays(int languageId)
        {
            var names = CultureInfo.InvariantCulture.DateTimeFormat.DayNames;
            return Enumerable.Range(1, 7).Select(i => Tuple.Create(i, names[i % 7])).ToList();
        }

        /// <summary>English day names separated by commas, in the working language (the site has one).</summary>
        public static string TranslateDays(string days)
        {
            if (string.IsNullOrEmpty(days)) return days;
            var names = CultureInfo.InvariantCulture.DateTimeFormat.DayNames;
            return string.Join(", ", days.Split(',').Select(d => d.Trim())
                .Select(d => names.FirstOrDefault(n => n.Equals(d, StringComparison.OrdinalIgnoreCase)) ?? d));
        }

        /// <summary>The path of the site's logo file.</summary>
        public string Logo(bool forEmail) => HostingEnvironment.MapPath("~/Content/Images/logo.png");
    }

    public static class EnumHelper
    {
        /// <summary>The member's [Description] (a resource key), else its name.</summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().FirstOrDefault();
            return attribute?.Description ?? value.ToString();
        }
    }

    public interface IWebHelper
    {
        string GetStoreLocation();
    }

    public class WebHelper : IWebHelper
    {
        public string GetStoreLocation() => System.Web.HttpContext.Current?.Request.Url.GetLeftPart(UriPartial.Authority) + "/";
    }
}
