/*
 * Serves a doctor's weekly appointment calendar and week navigation through JSON POST actions.
 * AppointmentsForWeek requires a registered customer linked to an active online nutritionist. It
 * moves the posted date to its Monday-to-Sunday week and fills seven day entries from that week's
 * stored intervals, a template day or default intervals. It then returns the rendered
 * "_AppointmentsForWeek" partial inside JSON. GetPreviousWeek and GetNextWeek only shift a posted
 * date by seven days and echo it back in the format they accept, so the client can chain
 * navigation calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Services.Directory;
using Nop.Services.Doctors;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Web.Controllers;
using Nop.Web.Areas.Medical.Models;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Media;
using System.Web;
using Nop.Core.Domain.Media;
using Nop.Services.Messages;
using Nop.Core.Domain.Messages;
using Nop.Services.Medical.Localization;
using Nop.Services.OnlineNutritionists;
using Nop.Core.Domain.OnlineNutritionists;
using System.Web.UI;

namespace Doctor.Controllers
{
    public partial class HomeDoctorController : BasePublicController
    {
        #region Methods
        [HttpPost]
        public ActionResult AppointmentsForWeek(string date)
        {
	        // Both authorization failures below return code 1 with an empty message, so the client
	        // cannot tell an anonymous visitor from a customer without an active nutritionist
	        // profile.
	        if (!_workContext.CurrentCustomer.IsRegistered())
            {
                return Json(new
                {
                    success = false,
                    code = 1,
                    message = ""
                });
            }

            OnlineNutritionist doctorOnlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (doctorOnlineNutritionist == null || !doctorOnlineNutritionist.Active)
            {
                return Json(new
                {
                    success = false,
                    code = 1,
                    message = ""
                });
            }

            // The date must be exactly day/month/four-digit year; a dotted input such as
            // "05.03.2024" fails this first pass and is retried with the dots turned into slashes.
            var success = DateTime.TryParseExact(date, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateSelected);
            if (!success)
                success = DateTime.TryParseExact(date.Replace(".", "/"), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateSelected);
            // An unparsable date returns code 2 with a message in Romanian or English, chosen by
            // CommonSettings.Language.
            if (!success)
                return Json(new
                {
                    success = false,
                    content = "",
                    code = 2,
                    message = CommonSettings.Language == SettingsLanguage.RO ? "Dată invalidă selectată" : "Invalid date selected"
                });

            AppointmentsModel model = new AppointmentsModel();

            // DayOfWeek counts Sunday as 0, so subtracting it lands on the Sunday before the
            // selected date's week and adding one day gives its Monday. A Sunday ends its week,
            // so it steps back seven days.
            var dow = (int)dateSelected.DayOfWeek;
            var monday = dateSelected.AddDays(dow == 0 ? -7 : -dow);
            monday = monday.AddDays(1);

            // Worked through: a Wednesday has DayOfWeek 3, so it steps back three days to Sunday
            // and forward one to Monday; adding six more gives the Sunday that ends the displayed
            // week.
            var endIntervalDate = monday.AddDays(6);

            // The duration is looked up for the week's last day, so a duration change taking
            // effect mid-week is reported with the value valid on Sunday.
            var oneOffConsultationDuration = _onlineNutritionistService.GetOneOffConsultationDurationForDate(doctorOnlineNutritionist.Id, endIntervalDate);
            
            // The lookup covers the same Monday to Sunday that is displayed.
            var doctorScheduledAppointmentIntervals = _doctorService.GetDoctorScheduledAppointmentIntervalsForDateInterval(monday, endIntervalDate, doctorOnlineNutritionist.Id);

            //has schedule for this week
            if (doctorScheduledAppointmentIntervals.Count > 0)
            {
                List<DateTime> weekDays = Enumerable.Range(0, 7).Select(days => monday.AddDays(days)).ToList();
                
                // Grouping a non-empty list always yields at least one group; the ordering makes
                // FirstOrDefault pick the earliest ForDate that has stored intervals.
                var groupedAppointmentsPerDay = doctorScheduledAppointmentIntervals.OrderBy(x=> x.ForDate).GroupBy(g => g.ForDate).Select(g => new { Date = g.Key }).ToList();

                List<DoctorScheduledAppointmentInterval> intervalsGeneratedByDoctor = new List<DoctorScheduledAppointmentInterval>();
                //the doctor has load schedule, but it seted up a free day for this week

                if (groupedAppointmentsPerDay.Count > 0)
                {
                    // Every interval of that earliest scheduled day is reloaded as a template,
                    // used below for days of this week that have no intervals of their own.
                    intervalsGeneratedByDoctor = _doctorService.GetDoctorScheduledAppointmentIntervalsForDate(groupedAppointmentsPerDay.FirstOrDefault().Date.Value, doctorOnlineNutritionist.Id).ToList();
                }

                // These three statuses are passed with the flag true to the per-day consultation
                // lookup, which is called once for each of the seven days.
                var statusesToIgnore = new List<ConsultationStatus>
                {
                    ConsultationStatus.Finished,
                    ConsultationStatus.RejectedByDoctor,
                    ConsultationStatus.Cancelled
                };

                foreach (var item in weekDays)
                {
                    var dayConsultations = _doctorService.GetDoctorConsultationForDate(item, doctorOnlineNutritionist.Id, true, statusesToIgnore).ToList();

                    List<DoctorScheduledAppointmentIntervalModel> list = new List<DoctorScheduledAppointmentIntervalModel>();

                    // A day's own intervals are matched by calendar date, ignoring time, and shown
                    // in DisplayOrder; intervals with no ForDate never match any day.
                    var actualInterval = doctorScheduledAppointmentIntervals.Where(x => x.ForDate.HasValue && x.ForDate.Value.Date == item.Date).OrderBy(x => x.DisplayOrder).ToList();
                    if (actualInterval.Count > 0)
                    {
                        // IsScheduledByDoctor is the inverse of DefaultGenerated, and each slot
                        // shows its own SlotDuration; booked consultations are attached from the
                        // day's consultation list.
                        list = actualInterval.Select(x => new DoctorScheduledAppointmentIntervalModel
                        {
                            Busy = x.Busy,
                            EndHour = x.EndHour.ToString(@"hh\:mm"),
                            StartHour = x.StartHour.ToString(@"hh\:mm"),
                            IsScheduledByDoctor = !x.DefaultGenerated,
                            DurationStr = x.SlotDuration + " " + _localizationService.GetResource("common.minutes"),
                            BookedConsultation = PrepareIntervalConsultationsListModel(x, dayConsultations, true)
                        }).ToList();
                    }
                    else
                    {
                        // Template slots are shown as free and not scheduled by the doctor, and
                        // carry the week's one-off duration rather than their own slot duration.
                        // If no template exists, the day keeps an empty list.
                        if (intervalsGeneratedByDoctor.Count > 0)
                        {
                            list = intervalsGeneratedByDoctor.Select(x => new DoctorScheduledAppointmentIntervalModel
                            {
                                Busy = false,//because it is free day
                                EndHour = x.EndHour.ToString(@"hh\:mm"),
                                StartHour = x.StartHour.ToString(@"hh\:mm"),
                                IsScheduledByDoctor = false,
                                DurationStr = oneOffConsultationDuration + " " + _localizationService.GetResource("common.minutes")
                            }).ToList();
                        }
                    }
                        
                    // DateStr is the first three letters of the current culture's day name
                    // followed by day/month.
                    var weekActivity = new DoctorScheduledAppointmentDefaultIntervalModel
                    {
                        DateOfWeek = item,
                        DateStr = item.ToString("dddd").Substring(0, 3) + " " + item.ToString("dd/MM"),
                        ScheduledAvailability = list
                    };

                    model.ThisWeekAppointments.Add(weekActivity);
                }

            }
            else
            {
                // With no stored intervals for the week, one set of default intervals is built
                // once and every day gets the same list instance, so changing one day's list would
                // change all seven.
                var intervals = GetDefaultDoctorScheduledAppointmentIntervals(doctorOnlineNutritionist.Id, oneOffConsultationDuration);
                List<DateTime> weekDays = Enumerable.Range(0, 7).Select(days => monday.AddDays(days)).ToList();
                List<DoctorScheduledAppointmentIntervalModel> list = intervals.Select(x => new DoctorScheduledAppointmentIntervalModel
                {
                    Busy = false,
                    EndHour = x.EndHour.ToString(@"hh\:mm"),
                    StartHour = x.StartHour.ToString(@"hh\:mm"),
                    IsScheduledByDoctor = false,
                    DurationStr = oneOffConsultationDuration + " " + _localizationService.GetResource("common.minutes")
                }).ToList();
                foreach (var day in weekDays)
                {
                    var weekActivity = new DoctorScheduledAppointmentDefaultIntervalModel
                    {
                        DateOfWeek = day,
                        DateStr = day.ToString("dddd").Substring(0, 3) + " " + day.ToString("dd/MM"),
                        ScheduledAvailability = list
                    };

                    model.ThisWeekAppointments.Add(weekActivity);
                }
                
            }

            // This repeats the earlier duration lookup for the same nutritionist and end date.
            model.CurrentWeekIntervalDuration = _onlineNutritionistService.GetOneOffConsultationDurationForDate(doctorOnlineNutritionist.Id, endIntervalDate);
            // The disclaimer appears only when the week's duration differs from the nutritionist's
            // current setting and a duration history exists.
            model.ShowIntervalDurationDisclaimer = model.CurrentWeekIntervalDuration != doctorOnlineNutritionist.OneOffConsultationDuration &&
                                                   _onlineNutritionistService.HasOneOffConsultationDurationHistory(
                                                       doctorOnlineNutritionist.Id);
            // The valid-until value is also taken for the week's Sunday, matching the duration
            // shown.
            model.CurrentWeekIntervalDurationValidUntil = _onlineNutritionistService.GetOneOffConsultationDurationValidUntilForDate(doctorOnlineNutritionist.Id, endIntervalDate);

            // The grid is returned as HTML inside JSON; success responses carry content and no
            // code.
            return Json(new
            {
                success = true,
                content = RenderPartialViewToString("_AppointmentsForWeek", model)
            });
        }

        [HttpPost]
        public ActionResult GetPreviousWeek(string date)
        {
            // Navigation dates carry a time part; the fallback accepts dotted separators and a
            // one-digit hour, such as "05.03.2024 9:00:00".
            var success = DateTime.TryParseExact(date, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateSelected);
            if (!success)
                success = DateTime.TryParseExact(date.Replace(".", "/"), "dd/MM/yyyy H:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateSelected);
            if (!success)
                return Json(new
                {
                    success = false,
                    message = CommonSettings.Language == SettingsLanguage.RO ? "Dată invalidă selectată" : "Invalid date selected"
                });

            // The shift keeps the posted weekday rather than realigning to Monday: a Wednesday
            // input gives a Wednesday-to-Tuesday range one week earlier.
            var previousWeek = dateSelected.AddDays(-7);
            var lastDayOfWeek = previousWeek.AddDays(6);


            // The label joins the three-letter day names with day-of-month numbers, so a range
            // crossing a month shows only the two day numbers.
            var oneWeekString = previousWeek.ToString("dddd").Substring(0, 3) + " " + previousWeek.ToString("dd") + " - " +
                                lastDayOfWeek.ToString("dddd").Substring(0, 3) + " " + lastDayOfWeek.ToString("dd");
            // oneMonth uses the first day's month and year. weekStr is formatted for the next
            // navigation call, while weekUrlParams gives the same day as year-month-day.
            return Json(new
            {
                success = true,
                oneWeekString,
                oneMonth = previousWeek.ToString("MMMM") + " " + previousWeek.Year,
                weekStr = previousWeek.ToString("dd/MM/yyyy HH:mm:ss"),
                weekUrlParams = previousWeek.ToString("yyyy-MM-dd")
            });
        }
        
        [HttpPost]
        public ActionResult GetNextWeek(string date)
        {
            var success = DateTime.TryParseExact(date, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateSelected);
            if (!success)
                success = DateTime.TryParseExact(date.Replace(".", "/"), "dd/MM/yyyy H:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateSelected);
            if (!success)
                return Json(new
                {
                    success = false,
                    message = CommonSettings.Language == SettingsLanguage.RO ? "Dată invalidă selectată" : "Invalid date selected"
                });

            // Mirrors GetPreviousWeek: the posted weekday is kept and the range starts seven days
            // later, ending six days after that.
            var nextWeek = dateSelected.AddDays(7);
            var lastDayOfWeek = nextWeek.AddDays(6);


            var oneWeekString = nextWeek.ToString("dddd").Substring(0, 3) + " " + nextWeek.ToString("dd") + " - " +
                                lastDayOfWeek.ToString("dddd").Substring(0, 3) + " " + lastDayOfWeek.ToString("dd");
            return Json(new
            {
                success = true,
                oneWeekString,
                oneMonth = nextWeek.ToString("MMMM") + " " + nextWeek.Year,
                weekStr = nextWeek.ToString("dd/MM/yyyy HH:mm:ss"),
                weekUrlParams = nextWeek.ToString("yyyy-MM-dd")
            });
        }
        #endregion
    }
}
