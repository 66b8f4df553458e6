/*
 * Serves two POST actions for the signed-in nutritionist's schedule: one builds a Monday-to-Sunday
 * week of appointment intervals, the other builds a single day with its booked consultations. Both
 * first reject a customer who is not registered or has no active nutritionist record, then parse
 * the posted date, and answer with an error code if either step fails. When stored intervals exist
 * for the range they are mapped to view models. Otherwise a generated default schedule stands in.
 * The result goes back as JSON carrying HTML from partial views, so the client swaps markup in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autofac;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Services.Doctors;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.OnlineNutritionists;
using Nop.Web.Controllers;
using Nop.Web.Areas.Medical.Models;
using System.Web.Mvc;
using Nop.Core.Domain.Common;
using Nop.Services.Customers;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Services.Configuration;
using Nop.Services.Logging;

namespace Doctor.Controllers
{
    public partial class HomeDoctorController : BasePublicController
    {
        #region Availability for week

        /// <summary>
        /// Returns the week containing the posted date as rendered HTML, together with the markup
        /// for the set-availability modal built for the same nutritionist and hour bounds.
        /// </summary>
        [HttpPost]
        public ActionResult AvailabilityForWeek(string date)
        {
            // Error code 1 is used both for an unregistered customer and for a missing or inactive
            // nutritionist, so the client cannot tell these cases apart.
            if (!_workContext.CurrentCustomer.IsRegistered())
                return Json(new
                {
                    success = false,
                    err = 1,
                    message = string.Empty
                });

            var onlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (onlineNutritionist == null || !onlineNutritionist.Active)
            {
                return Json(new
                {
                    success = false,
                    err = 1,
                    message = string.Empty
                });
            }

            DateTime convertedDate;
            // The first attempt accepts only a plain day/month/year string with slashes and no
            // time part.
            var success = DateTime.TryParseExact(
                date,
                "dd/MM/yyyy",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out convertedDate
            );

            // The fallback turns dots into slashes and requires a time part, so a dotted date
            // followed by a time such as 9:30:00 parses. That time of day then carries into every
            // date derived below.
            if (!success)
                success = DateTime.TryParseExact(
                    date.Replace(".", "/"),
                    "dd/MM/yyyy H:mm:ss",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out convertedDate
                );

            // Error code 2 marks a date string that neither format accepted.
            if (!success)
                return Json(new
                {
                    success = false,
                    weekDate = string.Empty,
                    err = 2,
                    message = "Invalid date selected"
                });

            var availabilityModel = new AppointmentsModel();

            // DayOfWeek numbers Sunday as 0. A Wednesday (3) gets 7 - 3 = 4 days added to reach
            // the next Sunday, and Monday is six days before that. A Sunday input is its own week
            // end, so the week always runs Monday through Sunday.
            var dayOfWeek = (int)convertedDate.DayOfWeek;
            var sunday = dayOfWeek != 0 ? convertedDate.AddDays(7 - dayOfWeek) : convertedDate;
            var monday = sunday.AddDays(-6);
            // Loads every stored interval for the nutritionist between Monday and Sunday. These
            // decide which of the two branches below builds the week.
            var intervals = _doctorService.GetDoctorScheduledAppointmentIntervalsForDateInterval(monday, sunday, onlineNutritionist.Id);
            // The duration is the one in force on the week's Sunday, so one value is applied to
            // the whole week.
            var oneOffConsultationDuration = _onlineNutritionistService.GetOneOffConsultationDurationForDate(onlineNutritionist.Id, sunday);
            if (intervals.Count > 0)
            {
                var weekDays = Enumerable.Range(0, 7)
                    .Select(days => monday.AddDays(days))
                    .ToList();

                // Collects the distinct ForDate values in ascending order. Only the earliest one
                // is used below.
                var orderedByDate = intervals.OrderBy(x => x.ForDate).GroupBy(x => x.ForDate).Select(g => new { Date = g.Key }).ToList();

                var orderedIntervals = new List<DoctorScheduledAppointmentInterval>();
                if (orderedByDate.Count > 0)
                {
                    // Loads all intervals of the earliest day that has any. They act as a template
                    // for the other days of the week that have no intervals of their own.
                    orderedIntervals = _doctorService.GetDoctorScheduledAppointmentIntervalsForDate(orderedByDate.FirstOrDefault().Date.Value, onlineNutritionist.Id).ToList();
                }

                foreach (var item in weekDays)
                {
                    var list = new List<DoctorScheduledAppointmentIntervalModel>();

                    // Matches on the calendar date alone, so a time of day carried in from parsing
                    // does not break the match. The day's slots are shown in DisplayOrder.
                    var orderedList = intervals.Where(x => x.ForDate.HasValue && x.ForDate.Value.Date == item.Date).OrderBy(x => x.DisplayOrder).ToList();
                    // A day with its own intervals keeps their Busy state. Its duration text comes
                    // from the week-level duration rather than from each interval's SlotDuration.
                    if (orderedList.Count > 0)
                        list = orderedList.Select(x => new DoctorScheduledAppointmentIntervalModel
                        {
                            Busy = x.Busy,
                            EndHour = x.EndHour.ToString("hh\\:mm"),
                            StartHour = x.StartHour.ToString("hh\\:mm"),
                            IsScheduledByDoctor = !x.DefaultGenerated,
                            DurationStr = oneOffConsultationDuration.ToString() + " " + _localizationService.GetResource("common.minutes"),
                            IsRestrictedForCreatingAvailability = IsIntervalRestrictedForCreatingAvailability(item, x.StartHour),
                            HasActiveAppointment = x.DoctorAppointments != null && x.DoctorAppointments.Any(y => y.Active),
                            Location = x.Location != null ? x.Location.Enabled ? x.Location.GetLocalized(y => y.Name) : string.Concat(x.Location.GetLocalized(y => y.Name), " ", _localizationService.GetResource("onlinenutritionist.profile.location.disabled")) : string.Empty,
                        })
                        .ToList();
                    else
                    {
                        // A day without intervals copies the template day's slots as free, not
                        // scheduled by the doctor, and with each slot's own SlotDuration. An
                        // active appointment counts only when its AppointmentDate equals this
                        // day's DateTime exactly, including the time part.
                        if (orderedIntervals.Count > 0)
                            list = orderedIntervals.Select(x => new DoctorScheduledAppointmentIntervalModel
                            {
                                Busy = false,
                                EndHour = x.EndHour.ToString("hh\\:mm"),
                                StartHour = x.StartHour.ToString("hh\\:mm"),
                                IsScheduledByDoctor = false,
                                DurationStr = x.SlotDuration.ToString() + " " + _localizationService.GetResource("common.minutes"),
                                IsRestrictedForCreatingAvailability = IsIntervalRestrictedForCreatingAvailability(item, x.StartHour),
                                HasActiveAppointment = x.DoctorAppointments != null && x.DoctorAppointments.Any(y => y.Active && y.AppointmentDate == item),
                                Location = x.Location != null ? x.Location.Enabled ? x.Location.GetLocalized(y => y.Name) : string.Concat(x.Location.GetLocalized(y => y.Name), " ", _localizationService.GetResource("onlinenutritionist.profile.location.disabled")) : string.Empty,
                            })
                            .ToList();
                    }

                    // DateStr is the first three letters of the culture's day name followed by
                    // day/month. A day name shorter than three characters would make Substring
                    // throw.
                    var availabilityModelWeek = new DoctorScheduledAppointmentDefaultIntervalModel
                    {
                        DateOfWeek = item,
                        DateStr = item.ToString("dddd").Substring(0, 3) + " " + item.ToString("dd/MM"),
                        DateStrFullDay = item.ToString("dddd") + " " + item.ToString("dd/MM"),
                        ScheduledAvailability = list,
                    };

                    availabilityModel.AvailabilityItems.Add(availabilityModelWeek);
                }
            }
            else
            {
                // When no intervals are stored for the week, the same default schedule is repeated
                // on all seven days and every slot is shown as free.
                var defaultSchedule =
                GetDefaultDoctorScheduledAppointmentIntervals(onlineNutritionist.Id, oneOffConsultationDuration);
                var weekDays = Enumerable.Range(0, 7)
                    .Select(days => monday.AddDays(days))
                    .ToList();

                foreach (var item in weekDays)
                {
                    var availabilityModelWeek = new DoctorScheduledAppointmentDefaultIntervalModel
                    {
                        DateOfWeek = item,
                        DateStr = item.ToString("dddd").Substring(0, 3) + " " + item.ToString("dd/MM"),
                        DateStrFullDay = item.ToString("dddd") + " " + item.ToString("dd/MM"),
                        ScheduledAvailability = defaultSchedule.Select(x => new DoctorScheduledAppointmentIntervalModel
                        {
                            Busy = false,
                            EndHour = x.EndHour.ToString("hh\\:mm"),
                            StartHour = x.StartHour.ToString("hh\\:mm"),
                            IsScheduledByDoctor = false,
                            DurationStr = x.SlotDuration.ToString() + " " + _localizationService.GetResource("common.minutes"),
                            IsRestrictedForCreatingAvailability = IsIntervalRestrictedForCreatingAvailability(item, x.StartHour),
                            HasActiveAppointment = x.DoctorAppointments != null && x.DoctorAppointments.Any(y => y.Active),
                            Location = x.Location != null ? x.Location.Enabled ? x.Location.GetLocalized(y => y.Name) : string.Concat(x.Location.GetLocalized(y => y.Name), " ", _localizationService.GetResource("onlinenutritionist.profile.location.disabled")) : string.Empty,
                        })
                        .ToList(),
                    };

                    availabilityModel.AvailabilityItems.Add(availabilityModelWeek);
                }
            }

            // Holds the same value as the duration computed earlier, since the arguments are the
            // same.
            availabilityModel.CurrentWeekIntervalDuration = _onlineNutritionistService.GetOneOffConsultationDurationForDate(onlineNutritionist.Id, sunday);
            // The disclaimer appears only when the duration in force at the week's end differs
            // from the nutritionist's current setting and a duration history exists.
            availabilityModel.ShowIntervalDurationDisclaimer = availabilityModel.CurrentWeekIntervalDuration != onlineNutritionist.OneOffConsultationDuration && _onlineNutritionistService.HasOneOffConsultationDurationHistory(onlineNutritionist.Id);
            availabilityModel.CurrentWeekIntervalDurationValidUntil = _onlineNutritionistService.GetOneOffConsultationDurationValidUntilForDate(onlineNutritionist.Id, sunday);

            // The hour bounds come from settings and drive both the week view and the modal built
            // on the next step.
            availabilityModel.StartProgramHour = _settingService.GetSettingByKey<int>("Availability.MinStartHour");
            availabilityModel.EndProgramHour = _settingService.GetSettingByKey<int>("Availability.MaxEndHour");

            availabilityModel.ScheduleAppointmentModel = PrepareSetAvailabilityModal(onlineNutritionist.Id, availabilityModel.StartProgramHour, availabilityModel.EndProgramHour, oneOffConsultationDuration);

            // Both partials are rendered on the server, so a success reply always carries the week
            // markup and the modal markup together.
            return Json(new
            {
                success = true,
                intervalsHtml = RenderPartialViewToString("_AvailabilityForWeek", availabilityModel),
                timesHtml = RenderPartialViewToString("_SetAvailabilityModal", availabilityModel.ScheduleAppointmentModel),
            });
        }

        /// <summary>
        /// Returns one day's intervals, each with its booked consultations, rendered as the
        /// day-appointments partial.
        /// </summary>
        [HttpPost]
        public ActionResult AppointmentsForDate(string date)
        {
            if (!_workContext.CurrentCustomer.IsRegistered())
                return Json(new
                {
                    success = false,
                    err = 1,
                    message = string.Empty
                });

            var onlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (onlineNutritionist == null || !onlineNutritionist.Active)
            {
                return Json(new
                {
                    success = false,
                    err = 1,
                    message = string.Empty
                });
            }

            DateTime convertedDate;
            var success = DateTime.TryParseExact(
                date,
                "dd/MM/yyyy",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out convertedDate
            );

            // Unlike the week action, this fallback keeps the date-only format. A dotted date
            // parses, but any value that includes a time ends in error 2.
            if (!success)
                success = DateTime.TryParseExact(
                    date.Replace(".", "/"),
                    "dd/MM/yyyy",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out convertedDate
                );

            if (!success)
                return Json(new
                {
                    success = false,
                    weekDate = string.Empty,
                    err = 2,
                    message = "Invalid date selected"
                });

            var availabilityModel = new AppointmentsModel();

            // Intervals are used in the order the service returns them. No DisplayOrder sort is
            // applied here.
            var intervals = _doctorService.GetDoctorScheduledAppointmentIntervalsForDate(convertedDate, onlineNutritionist.Id).ToList();
            if (intervals.Count > 0)
            {
                // The day's consultations are loaded once and handed to
                // PrepareIntervalConsultationsListModel for each interval. That method picks out
                // the consultations belonging to that interval.
                var dayConsultations = _doctorService.GetDoctorConsultationForDate(convertedDate, onlineNutritionist.Id).ToList();
                var list = intervals.Select(x => new DoctorScheduledAppointmentIntervalModel
                {
                    Busy = x.Busy,
                    EndHour = x.EndHour.ToString("hh\\:mm"),
                    StartHour = x.StartHour.ToString("hh\\:mm"),
                    IsScheduledByDoctor = !x.DefaultGenerated,
                    DurationStr = x.SlotDuration.ToString() + " " + _localizationService.GetResource("common.minutes"),
                    BookedConsultation = PrepareIntervalConsultationsListModel(x, dayConsultations, false)
                })
                .ToList();

                // DateOfWeek keeps only the date part. DateStrFullDay is left unset in this
                // action.
                var availabilityModelWeek = new DoctorScheduledAppointmentDefaultIntervalModel
                {
                    DateOfWeek = convertedDate.Date,
                    DateStr = convertedDate.ToString("dddd").Substring(0, 3) + " " + convertedDate.ToString("dd/MM"),
                    ScheduledAvailability = list,
                };

                // The same model object is assigned to both properties, so a change made through
                // one is visible through the other.
                availabilityModel.TodayAvailability = availabilityModelWeek;
                availabilityModel.TodaysAppointments = availabilityModelWeek;
            }
            else
            {
                // The duration is looked up for the requested day itself, whereas the week action
                // uses the week's Sunday.
                var oneOffConsultationDuration = _onlineNutritionistService.GetOneOffConsultationDurationForDate(onlineNutritionist.Id, convertedDate.Date);
                var defaultSchedule = GetDefaultDoctorScheduledAppointmentIntervals(onlineNutritionist.Id, oneOffConsultationDuration);
                // Default slots carry no BookedConsultation, because no consultations are looked
                // up when the day has no stored intervals.
                var list = defaultSchedule.Select(x => new DoctorScheduledAppointmentIntervalModel
                {
                    Busy = false,
                    EndHour = x.EndHour.ToString("hh\\:mm"),
                    StartHour = x.StartHour.ToString("hh\\:mm"),
                    IsScheduledByDoctor = false,
                    DurationStr = x.SlotDuration.ToString() + " " + _localizationService.GetResource("common.minutes"),
                })
                .ToList();

                var availabilityModelWeek = new DoctorScheduledAppointmentDefaultIntervalModel
                {
                    DateOfWeek = convertedDate.Date,
                    DateStr = convertedDate.ToString("dddd").Substring(0, 3) + " " + convertedDate.ToString("dd/MM"),
                    ScheduledAvailability = list,
                };

                availabilityModel.TodayAvailability = availabilityModelWeek;
                availabilityModel.TodaysAppointments = availabilityModelWeek;

            }

            // A success reply carries a single HTML fragment. Failures returned earlier carry an
            // error code and message instead of markup.
            return Json(new
            {
                success = true,
                appointmentsHtml = RenderPartialViewToString("_AppointmentsForDay", availabilityModel)
            });
        }
        #endregion
    }
}
