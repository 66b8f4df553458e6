// Stand-in for the host platform's common helpers: ages, appointment dates, accents, week days, file signatures, the logo,
// enum descriptions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Nop.Core.Domain.Doctor;

namespace Nop.Core
{
    public static class CommonHelper
    {
        /// <summary>Full years since the date of birth.</summary>
        public static int GetAgeFromBirthDay(DateTime dateOfBirth)
        {
            var today = DateTime.Today;
            var age = today.Year - dateOfBirth.Year;
            return dateOfBirth.Date > today.AddYears(-age) ? age - 1 : age;
        }

        /// <summary>The appointment's day at the start time of its first interval; null without an appointment.</summary>
        public static DateTime? GetAppointmentDateAndHour(Consultation consultation)
        {
            var appointment = consultation.DoctorAppointment;
            if (appointment == null) return null;
            var interval = appointment.AppointmentIntervals.OrderBy(i => i.StartHour).FirstOrDefault();
            return interval == null ? appointment.AppointmentDate : appointment.AppointmentDate.Date + interval.StartHour;
        }

        /// <summary>The text without its accents ("Mié" gives "Mie"); null stays null.</summary>
        public static string RemoveDiacritics(string text)
        {
            if (text == null) return null;
            var chars = text.Normalize(NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark);
            return new string(chars.ToArray()).Normalize(NormalizationForm.FormC);
        }

        /// <summary>The week days from Monday: (English name, display name).</summary>
        public static List<Tuple<string, string>> GetAllWeekDays(int? languageId = null) =>
            new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday }
                .Select(d => Tuple.Create(d.ToString(), CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(d))).ToList();

        /// <summary>Comma-separated English day names in the display language.</summary>
        public static string TranslateDays(string days, int? languageId = null)
        {
            if (string.IsNullOrEmpty(days)) return days;
            var names = GetAllWeekDays(languageId);
            return string.Join(", ", days.Split(',').Select(d => d.Trim())
                .Select(d => names.FirstOrDefault(n => string.Equals(n.Item1, d, StringComparison.OrdinalIgnoreCase))?.Item2 ?? d));
        }

        private static readonly Dictionary<string, byte[][]> Signatures = new Dictionary<string, byte[][]>
        {
            [".pdf"] = new[] { new byte[] { 0x25, 0x50, 0x44, 0x46 } },
            [".png"] = new[] { new byte[] { 0x89, 0x50, 0x4E, 0x47 } },
            [".jpg"] = new[] { new byte[] { 0xFF, 0xD8, 0xFF } },
            [".jpeg"] = new[] { new byte[] { 0xFF, 0xD8, 0xFF } },
            [".gif"] = new[] { new byte[] { 0x47, 0x49, 0x46, 0x38 } },
            [".docx"] = new[] { new byte[] { 0x50, 0x4B, 0x03, 0x04 } },
            [".doc"] = new[] { new byte[] { 0xD0, 0xCF, 0x11, 0xE0 } },
        };

        /// <summary>Whether the stream starts with the magic bytes of the extension (extensions without a known signature pass).</summary>
        public static bool FileSignatureMatchesExtension(Stream stream, string extension)
        {
            if (!Signatures.TryGetValue(extension ?? "", out var signatures)) return true;
            if (!stream.CanSeek) return false;
            stream.Position = 0;
            var head = new byte[8];
            var read = stream.Read(head, 0, head.Length);
            stream.Position = 0;
            return signatures.Any(s => read >= s.Length && s.SequenceEqual(head.Take(s.Length)));
        }
    }

    public static class ConsultationExtensions
    {
        public static DateTime? GetAppointmentDateAndHour(this Consultation consultation) => CommonHelper.GetAppointmentDateAndHour(consultation);
    }

    public static class EnumHelper
    {
        /// <summary>The member's [Description] (a resource key), else its name.</summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute?.Description ?? value.ToString();
        }
    }
}
