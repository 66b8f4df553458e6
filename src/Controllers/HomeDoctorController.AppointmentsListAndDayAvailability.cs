/*
 * Builds the specialist-facing list of consultations, the availability slots for one day, and the
 * option lists for the set-availability modal. AppointmentsList and AvailabilityForDate first map
 * the current customer to an active online nutritionist profile. If there is none, the first
 * redirects to the site root and the second returns a failure JSON. AvailabilityForDate uses the
 * intervals stored for the requested date when any exist. Otherwise it builds default intervals
 * from that date's one-off consultation duration. Either way, it renders the result through the
 * _AvailabilityForDay partial view into the JSON response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Nop.Core;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Domain.Customers;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Doctors;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.OnlineNutritionists;
using Nop.Services.Media;
using Nop.Services.Security;
using Nop.Web.Controllers;
using Doctor.Models;
using Nop.Web.Framework;
using Nop.Core.Caching;
using Nop.Services.Messages;
using Nop.Services.Customers;
using Nop.Core.Domain.Localization;
using Nop.Web.Areas.Medical.Models;
using CalteVel.Doctor.Model;

namespace Doctor.Controllers
{
    public partial class HomeDoctorController : BasePublicController
    {
        /// <summary>
        /// Fills only the dropdown sources for the modal, built from the program hours and the slot
        /// length passed in; no stored availability is read here.
        /// </summary>
        private ScheduleAppointmentDatesModel PrepareSetAvailabilityModal(int doctorId, int startProgramHour, int endProgramHour, int oneOffConsultationDuration)
        {
            var model = new ScheduleAppointmentDatesModel();

            model.NutritionistId = doctorId;


            model.AvailableAvailabilityStatuses.Add(new SelectListItem { Value = ((int)DoctorAvailableStatus.Available).ToString(), Text = _localizationService.GetResource("Admin.DoctorCalendar.Available") });
            model.AvailableAvailabilityStatuses.Add(new SelectListItem { Value = ((int)DoctorAvailableStatus.Busy).ToString(), Text = _localizationService.GetResource("Admin.DoctorCalendar.Busy") });
            model.AvailableAvailabilityStatuses.Add(new SelectListItem { Value = ((int)DoctorAvailableStatus.Empty).ToString(), Text = _localizationService.GetResource("Admin.DoctorCalendar.Empty") });

            // The only duration offered is the one-off consultation duration passed in.
            model.AvailableTimeSlotDurations.Add(new SelectListItem { Value = oneOffConsultationDuration.ToString(), Text = oneOffConsultationDuration.ToString() + " min" });

            model.AvailableRepeatOptions.Add(new SelectListItem { Value = "0", Text = "None" });
            model.AvailableRepeatOptions.Add(new SelectListItem { Value = "1", Text = "Repeat" });

            // Start hours run from startProgramHour to endProgramHour - 1 and are zero-padded to
            // two digits. With 8 and 18 both lists get "08" to "17". The end list then gets "18"
            // added below, so the closing hour can be chosen as an end but not as a start.
            for (int i = startProgramHour; i <= (endProgramHour - 1); i++)
            {
                var value = i <= 9 ? "0" + i.ToString() : i.ToString();
                model.AvailableStartHours.Add(new SelectListItem { Value = value, Text = value });
                model.AvailableEndHours.Add(new SelectListItem { Value = value, Text = value });
            }

            var lastItemValue = endProgramHour <= 9 ? "0" + endProgramHour.ToString() : endProgramHour.ToString();
            model.AvailableEndHours.Add(new SelectListItem { Value = lastItemValue, Text = lastItemValue });

            model.AvailableMinutes.Add(new SelectListItem { Value = "00", Text = "00" });
            // Minute options step by the consultation duration while below 60. With 20 the list is
            // "00", "20", "40"; with 15 it is "00", "15", "30", "45". Any duration of 60 or more
            // leaves only "00". Only the first entry is padded, so a duration of 5 yields "5", not
            // "05".
            for (int i = oneOffConsultationDuration; i < 60; i = i + oneOffConsultationDuration)
            {
                model.AvailableMinutes.Add(new SelectListItem { Value = i.ToString(), Text = i.ToString() });
            }

            // Locations are offered only when the doctor has at least one location and at least
            // one active treatment course includes the face-to-face session type.
            var locations = _onlineNutritionistService.GetAllLocationsByOnlineNutritionistId(doctorId);
            if (locations.Any())
            {
                var treatments = _onlineNutritionistService.GetAllActiveOnlineNutritionistTreatmentCoursesByOnlineNutritionistIds(new List<int>() { doctorId });

                // Treatment courses store session type ids, so the face-to-face type is looked up
                // by its enum name to get the id to compare against.
                var consultationTypeFaceToFaceDbValue = _onlineNutritionistService.GetOnlineNutritionistSessionTypeByName(ConsultationType.FaceToFace.ToString())?.Id;
                if (treatments.Exists(x => x.TreatmentCourseSessionTypes.Select(y => y.SessionTypeId).Contains(consultationTypeFaceToFaceDbValue.Value)))
                {
                    // The placeholder entry carries the literal string "null" as its value, which
                    // distinguishes it from every numeric location id.
                    model.AvailableLocations.Add(new SelectListItem { Value = "null", Text = _localizationService.GetResource("doctor.availability.selectlocation") });

                    foreach (var location in locations)
                    {
                        // Disabled locations stay selectable and are marked by appending the
                        // localized disabled text to their name.
                        model.AvailableLocations.Add(new SelectListItem
                        {
                            Value = location.Id.ToString(),
                            Text = location.Enabled ? location.GetLocalized(x => x.Name) : location.GetLocalized(x => x.Name) + " " + _localizationService.GetResource("onlinenutritionist.profile.location.disabled"),
                        });
                    }
                }
            }

            return model;
        }

        /// <summary>
        /// Beyond the Authorize attribute, unregistered customers and customers without an active
        /// specialist profile are sent to the site root.
        /// </summary>
        [Authorize]
        public ActionResult AppointmentsList()
        {
            if (!_workContext.CurrentCustomer.IsRegistered())
                return Redirect("/");

            var onlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (onlineNutritionist == null || !onlineNutritionist.Active)
                return Redirect("/");

            var consultations = _doctorService.GetConsultationsByOnlineNutritionistId(onlineNutritionist.Id, true);

            // The location column shows only when the profile maps a session type named after
            // FaceToFace and has at least one location mapping.
            var model = new AppointmentsListModel()
            {
                OnlineNutritionistId = onlineNutritionist.Id,
                ShowLocationColumn = onlineNutritionist.OnlineNutritionistSessionMappings
                    .Any(x => x.OnlineNutritionistSessionType.Name == ConsultationType.FaceToFace.ToString())
                    && onlineNutritionist.OnlineNutritionistLocationMapping.Any(),
            };

            foreach (var consultation in consultations)
            {
                // CurrentSpecialistIsMainSpecialist is false for any consultation whose
                // OnlineNutritionistId is not this specialist's id. Only CreationDate is converted
                // to the user's time; the appointment date, start and end are copied as stored.
                var item = new AppointmentsItemModel()
                {
                    ConsultationId = consultation.Id,
                    CustomerFullName = consultation.Customer.FullName,
                    ConsultationReason = consultation.ConsultationReason,
                    CurrentSpecialistIsMainSpecialist = consultation.OnlineNutritionistId == onlineNutritionist.Id,
                    CreationDate = _dateTimeHelper.ConvertToUserTime(consultation.CreatedOnUtc, DateTimeKind.Utc),
                    AppointmentDate = consultation.DoctorAppointment.AppointmentDate,
                    StartDate = consultation.StartDate,
                    EndTime = consultation.EndTime,
                };
                // A duration is computed only when both StartDate and EndTime are present;
                // otherwise the text is "Unknown".
                TimeSpan consultationTimes = (consultation.StartDate == null || consultation.EndTime == null) ? new TimeSpan() : consultation.EndTime.Value.Subtract(consultation.StartDate.Value);

                // The parts are not padded, so 1 hour 5 minutes 3 seconds shows as "1:5:3". Hours
                // is the TimeSpan component, so whole days are dropped: a 25-hour span shows hours
                // as 1.
                item.Duration = (consultation.StartDate == null || consultation.EndTime == null) ? "Unknown" : string.Format("{0}:{1}:{2}", consultationTimes.Hours, consultationTimes.Minutes, consultationTimes.Seconds);
                // The "0.##" format keeps up to two decimals without trailing zeros, so 12.50
                // gives "12.5" and 12.00 gives "12".
                item.FinalCost = consultation.FinalCost.ToString("0.##");

                model.AppointmentList.Add(item);
            }

            return View(model);
        }

        /// <summary>
        /// Answers with JSON for client-side use. targetId 1 marks a missing or inactive
        /// specialist, and 2 marks a date that could not be parsed.
        /// </summary>
        [HttpPost]
        public ActionResult AvailabilityForDate(string date)
        {
            if (!_workContext.CurrentCustomer.IsRegistered())
                return Json(new { success = false, targetId = 1, message = "" });

            var onlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (onlineNutritionist == null || !onlineNutritionist.Active)
                return Json(new { success = false, targetId = 1, message = "" });

            // The plain "dd/MM/yyyy" form is tried first. If it fails, dots are turned into
            // slashes and a form with a trailing 24-hour "H:mm:ss" time is tried, so dotted dates
            // are accepted only with a time part.
            var isDateConvertable = DateTime.TryParseExact(date, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime thisDay);
            if (!isDateConvertable)
                isDateConvertable = DateTime.TryParseExact(date.Replace(".", "/"), "dd/MM/yyyy H:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out thisDay);

            // When neither format matches, the raw input is logged and the request ends with
            // targetId 2 and the message "Invalid date selected".
            if (!isDateConvertable)
            {
                _logService.InsertLog(Nop.Core.Domain.Logging.LogLevel.Error, "slotfirst-selected", thisDay.ToString());
                _logService.InsertLog(Nop.Core.Domain.Logging.LogLevel.Error, "slotfirstttt", date.ToString());

                try
                {
                    DateTime.TryParseExact(date, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out thisDay);
                }
                catch (System.Exception exc)
                {
                    _logService.InsertLog(Nop.Core.Domain.Logging.LogLevel.Error, "slotfirst", exc.InnerException.Message);
                }
                try
                {
                    DateTime.TryParseExact(date.Replace(".", "/"), "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out thisDay);
                }
                catch (System.Exception exc)
                {
                    _logService.InsertLog(Nop.Core.Domain.Logging.LogLevel.Error, "slotscnd", exc.InnerException.Message);
                }

                return Json(new { success = false, htmlContent = "", targetId = 2, message = "Invalid date selected" });
            }

            var model = new AppointmentsModel();

            // Stored intervals are used as they are, keeping their Busy flag. IsScheduledByDoctor
            // is the inverse of DefaultGenerated, so generated slots are shown as not set by the
            // doctor.
            var onlineSpecialistAvailabilities = _doctorService.GetDoctorScheduledAppointmentIntervalsForDate(thisDay, onlineNutritionist.Id).ToList();

            if (onlineSpecialistAvailabilities.Count > 0)
            {
                // The escaped colon in the "hh\:mm" TimeSpan format prints a literal separator, so
                // 9 hours 30 minutes becomes "09:30".
                var availability = onlineSpecialistAvailabilities.Select(x => new DoctorScheduledAppointmentIntervalModel()
                {
                    Busy = x.Busy,
                    EndHour = x.EndHour.ToString(@"hh\:mm"),
                    StartHour = x.StartHour.ToString(@"hh\:mm"),
                    IsScheduledByDoctor = !x.DefaultGenerated,
                    DurationStr = $"{x.SlotDuration.ToString()} {_localizationService.GetResource("common.minutes")}",
                }).ToList();

                // DateStr takes the first three characters of the full day name in the current
                // culture, then a space and day/month, so a Monday reads "Mon" followed by the day
                // and month.
                var modelItem = new DoctorScheduledAppointmentDefaultIntervalModel()
                {
                    DateOfWeek = thisDay.Date,
                    DateStr = thisDay.ToString("dddd").Substring(0, 3) + " " + thisDay.ToString("dd/MM"),
                    ScheduledAvailability = availability,
                };
                model.TodayAvailability = modelItem;
            }
            else
            {
                // When nothing is stored for the date, default intervals are generated from the
                // consultation duration in effect on that date.
                var oneOffConsultationDuration = _onlineNutritionistService.GetOneOffConsultationDurationForDate(onlineNutritionist.Id, thisDay);

                var onlineSpecialistDefaultTimeIntervals = GetDefaultDoctorScheduledAppointmentIntervals(onlineNutritionist.Id, oneOffConsultationDuration);

                // Generated defaults are always shown as free and not scheduled by the doctor.
                var availability = onlineSpecialistDefaultTimeIntervals.Select(x => new DoctorScheduledAppointmentIntervalModel()
                {
                    Busy = false,
                    EndHour = x.EndHour.ToString(@"hh\:mm"),
                    StartHour = x.StartHour.ToString(@"hh\:mm"),
                    IsScheduledByDoctor = false,
                    DurationStr = $"{x.SlotDuration.ToString()} {_localizationService.GetResource("common.minutes")}",
                }).ToList();
                var modelItem = new DoctorScheduledAppointmentDefaultIntervalModel()
                {
                    DateOfWeek = thisDay.Date,
                    DateStr = thisDay.ToString("dddd").Substring(0, 3) + " " + thisDay.ToString("dd/MM"),
                    ScheduledAvailability = availability,
                };
                model.TodayAvailability = modelItem;
            }            

            // The partial view is rendered to a string and returned in htmlContent, for the caller
            // to insert into the page.
            return Json(new { success = true, htmlContent = RenderPartialViewToString("_AvailabilityForDay", model) });
        }
    }
}
