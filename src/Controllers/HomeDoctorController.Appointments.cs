/*
 * Builds the page model for a signed-in practitioner's appointments page and renders it. Requests
 * from customers who are not registered, or who have no active online nutritionist record, are
 * sent to the site root. Consultations are loaded twice: once with the active statuses over one
 * day window, and once with the refunded or voided statuses over another. The slot grid for the
 * current Monday-to-Sunday week is then built twice in the same way. The first pass fills
 * AvailabilityItems and TodayAvailability, and the second also attaches booked consultations and
 * fills ThisWeekAppointments and TodaysAppointments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Nop.Core;
using Nop.Core.Domain;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Services.Configuration;
using Nop.Services.Doctors;
using Nop.Services.Localization;
using Nop.Services.OnlineNutritionists;
using Nop.Web.Areas.Medical.Models;
using Nop.Web.Controllers;

namespace Doctor.Controllers
{
    public partial class HomeDoctorController : BasePublicController
    {
        [Authorize]
        public ActionResult Appointments()
        {
            // The Authorize attribute only requires a signed-in user, so guest or unregistered
            // customers are also turned away here.
            if (!_workContext.CurrentCustomer.IsRegistered())
                return Redirect("/");

            // Only customers linked to a nutritionist record get past this point, and the record
            // must also be Active.
            var onlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);

            if (onlineNutritionist == null || !onlineNutritionist.Active)
                return Redirect("/");

            var model = new AppointmentsModel();
            // This flag is true when the practitioner settings allow creating availabilities, or
            // when the current customer is being impersonated. Either condition alone is enough.
            model.IsImpersonatedDoctor = _onlinePractitionerSettings.AllowPractitionerToCreateAvailabilities 
                || _workContext.OriginalCustomerIfImpersonated != null;
            // The dropdown entries below are marked Selected by comparing against the same stored
            // integer, so at most one of the two entries is preselected.
            model.AvailableStatus = onlineNutritionist.AvailableStatus;
            model.AvailabilityStatuses.Add(new SelectListItem
            {
                Value = ((int)OnlinePractitionerAvailableStatus.Available).ToString(),
                Text = "Available",
                Selected = onlineNutritionist.AvailableStatus == (int)OnlinePractitionerAvailableStatus.Available
            });
            model.AvailabilityStatuses.Add(new SelectListItem
            {
                Value = ((int)OnlinePractitionerAvailableStatus.Busy).ToString(),
                Text = "Busy",
                Selected = onlineNutritionist.AvailableStatus == (int)OnlinePractitionerAvailableStatus.Busy
            });
            // DateTime.Now.Date uses server local time and drops the time of day, so the page's
            // idea of today follows the server clock.
            model.TodayDate = DateTime.Now.Date;
            // This gives the full month name from the current culture, followed by the four-digit
            // year.
            model.CurrentMonth = $"{model.TodayDate.ToString("MMMM")} {model.TodayDate.Year}";

            // Both hour bounds fall back to 0 when the setting key is missing, and they are passed
            // on later to PrepareSetAvailabilityModal.
            model.StartProgramHour = _settingService.GetSettingByKey("Availability.MinStartHour", 0);
            model.EndProgramHour = _settingService.GetSettingByKey("Availability.MaxEndHour", 0);
            // Two separate look-back windows are used: the appointment window applies to the
            // active list and the consultation window applies to the refunded or voided list.
            var appointmentDaysDifference = _onlinePractitionerSettings.DoctorAppointmentsDaysDifference;
            var consultationDaysDifference = _onlinePractitionerSettings.DoctorConsultationsDaysDifference;
            // These seven statuses, including Cancelled and Complete, all go into AppointmentList.
            var activeStatuses = new List<ConsultationStatus>
            {
                ConsultationStatus.Complete,
                ConsultationStatus.Booked,
                ConsultationStatus.Pending,
                ConsultationStatus.PaymentConfirmed,
                ConsultationStatus.Cancelled,
                ConsultationStatus.InProgress,
                ConsultationStatus.PartiallyRefunded
            };
            // Refunded and voided consultations are kept apart and shown in ConsultationList
            // instead.
            var notActiveStatuses = new List<ConsultationStatus>
            {
                ConsultationStatus.Refund,
                ConsultationStatus.Voided
            };
            var consultations = _doctorService.GetConsultationsByOnlineNutritionistIdAndDays(
                onlineNutritionist.Id, activeStatuses, appointmentDaysDifference);
            var notActiveConsultations = _doctorService.GetConsultationsByOnlineNutritionistIdAndDays(
                onlineNutritionist.Id, notActiveStatuses, consultationDaysDifference);

            model.AppListModel = new AppointmentsListModel();
            // The location column is shown only if at least one session mapping's type name equals
            // the FaceToFace enum name and the practitioner also has at least one location
            // mapping.
            model.AppListModel.ShowLocationColumn = onlineNutritionist.OnlineNutritionistSessionMappings.Any(x => x.OnlineNutritionistSessionType.Name == ConsultationType.FaceToFace.ToString())
                    && onlineNutritionist.OnlineNutritionistLocationMapping.Any();
            model.AppListModel.AppointmentList = AddConsultationsToListModel(consultations);
            model.AppListModel.ConsultationList = AddConsultationsToListModel(notActiveConsultations);


            model.SpecialistAvailabilitiesSystem = _storeInformationSettings.SpecialistAvailabilitiesSystem;
            var today = DateTime.Today;
            var currentDayOfWeek = (int)today.DayOfWeek;
            // DayOfWeek counts Sunday as 0, so subtracting it gives the Sunday that starts the
            // current week. On Wednesday the 10th (value 3) that is Sunday the 7th, and Monday is
            // the 8th. A Sunday ends its week: on Sunday the 14th, Monday is the 8th too.
            DateTime sunday = today.AddDays(currentDayOfWeek == 0 ? -7 : -currentDayOfWeek);
            // Monday is the day after the computed Sunday. That Sunday is reused below for the
            // week's end.
            var monday = sunday.AddDays(1);

            model.CurrentWeekMonday = monday;
            // sunday now means the last day of this week, six days after Monday, not the Sunday
            // before it.
            sunday = monday.AddDays(6);
            // With the Monday the 8th example above, this reads as "Mon 08 - Sun 14", using the
            // first three letters of each culture day name.
            model.CurrentWeek = $"{monday.ToString("dddd").Substring(0, 3)} {monday.ToString("dd")} - {sunday.ToString("dddd").Substring(0, 3)} {sunday.ToString("dd")}";
            
            // The one-off duration is looked up once for the week's last day. It labels every
            // fallback and default slot on all seven days.
            int oneOffConsultationDuration = _onlineNutritionistService.GetOneOffConsultationDurationForDate(onlineNutritionist.Id, sunday);
            // This fetches every scheduled interval between Monday and Sunday. Whether it is empty
            // decides which of the two branches below builds each grid.
            var scheduledAppointmentIntervals = _doctorService.GetDoctorScheduledAppointmentIntervalsForDateInterval(monday, sunday, onlineNutritionist.Id);
            
            // At least one day this week has explicit intervals, so days that have their own
            // intervals show them as stored. Days without them fall back to a template.
            if (scheduledAppointmentIntervals.Count > 0)
            {

                var weekDates = Enumerable.Range(0, 7).Select(days => monday.AddDays(days)).ToList();
                // The intervals are grouped by ForDate and put in date order, so the first group
                // holds the earliest date that has intervals.
                var distinctDateIntervals = scheduledAppointmentIntervals.OrderBy(x => x.ForDate)
                    .GroupBy(x => x.ForDate)
                    .Select(g => new { date = g.Key })
                    .ToList();
                var doctorAppointmentIntervals = new List<DoctorScheduledAppointmentInterval>();
                if (distinctDateIntervals.Count > 0)
                {
                    //Get doctor scheduled intervals
                    doctorAppointmentIntervals = _doctorService.GetDoctorScheduledAppointmentIntervalsForDate(distinctDateIntervals.FirstOrDefault().date.Value, onlineNutritionist.Id).ToList();
                }

                foreach (var item in weekDates)
                {
                    var availabletime = new List<DoctorScheduledAppointmentIntervalModel>();
                    
                    // Matching is done on the date part only, and slots keep the order given by
                    // DisplayOrder.
                    var intervals = scheduledAppointmentIntervals.Where(x => x.ForDate.HasValue && x.ForDate.Value.Date == item.Date).OrderBy(x => x.DisplayOrder).ToList();
                    // Stored intervals keep their own Busy flag and slot duration. A slot counts
                    // as doctor-scheduled when it was not default-generated.
                    if (intervals.Count > 0)
                        availabletime = intervals.Select(x => new DoctorScheduledAppointmentIntervalModel
                        {
                            Busy = x.Busy,
                            EndHour = x.EndHour.ToString(@"hh\:mm"),
                            StartHour = x.StartHour.ToString(@"hh\:mm"),
                            IsScheduledByDoctor = !x.DefaultGenerated,
                            DurationStr = x.SlotDuration + " " + _localizationService.GetResource("common.minutes"),
                            IsRestrictedForCreatingAvailability = IsIntervalRestrictedForCreatingAvailability(item, x.StartHour),
                            HasActiveAppointment = x.DoctorAppointments != null && x.DoctorAppointments.Any(y => y.Active)
                        }).ToList();
                    else
                    {
                        List<DoctorScheduledAppointmentIntervalModel> list = new List<DoctorScheduledAppointmentIntervalModel>();
                        // If the template day has no intervals, this day is left with an empty
                        // slot list.
                        if (doctorAppointmentIntervals.Count > 0)
                        {
                            // Template slots are never busy or doctor-scheduled, and they use the
                            // one-off duration. Since they come from another date, only active
                            // appointments whose AppointmentDate equals this day count.
                            list = doctorAppointmentIntervals.Select(x => new DoctorScheduledAppointmentIntervalModel
                            {
                                Busy = false,
                                EndHour = x.EndHour.ToString(@"hh\:mm"),
                                StartHour = x.StartHour.ToString(@"hh\:mm"),
                                IsScheduledByDoctor = false,
                                DurationStr = oneOffConsultationDuration + " " + _localizationService.GetResource("common.minutes"),
                                IsRestrictedForCreatingAvailability = IsIntervalRestrictedForCreatingAvailability(item, x.StartHour),
                                HasActiveAppointment = x.DoctorAppointments != null && x.DoctorAppointments.Any(y => y.Active && y.AppointmentDate == item)
                            }).ToList();
                        }
                        availabletime = list;
                    }
                    
                    // DateStr holds the three-letter day name followed by the day and month, for
                    // example "Wed 10/03".
                    var weekDoctorScheduledAppointmentIntervalModel = new DoctorScheduledAppointmentDefaultIntervalModel()
                    {
                        DateOfWeek = item,
                        DateStr = $"{item.ToString("dddd").Substring(0, 3)} {item.ToString("dd/MM")}",
                        ScheduledAvailability = availabletime,
                    };
                    // Monday to Sunday always contains today, so in either branch exactly one day
                    // is also stored as TodayAvailability.
                    if (item.Date == today.Date)
                    {
                        model.TodayAvailability = weekDoctorScheduledAppointmentIntervalModel; 
                    }
                    model.AvailabilityItems.Add(weekDoctorScheduledAppointmentIntervalModel);
                }

            }
            else
            {
                // No day this week has intervals, so one set of default intervals is fetched and
                // repeated on all seven days. Only the per-date restriction flag differs between
                // days.
                var defaultIntervals = GetDefaultDoctorScheduledAppointmentIntervals(onlineNutritionist.Id, oneOffConsultationDuration);
                var weekDates = Enumerable.Range(0, 7).Select(days => monday.AddDays(days)).ToList();
                foreach (var item in weekDates)
                {
                    var weekDoctorScheduledAppointmentIntervalModel = new DoctorScheduledAppointmentDefaultIntervalModel()
                    {
                        DateOfWeek = item,
                        DateStr = $"{item.ToString("dddd").Substring(0, 3)} {item.ToString("dd/MM")}",
                        ScheduledAvailability = defaultIntervals.Select(x => new DoctorScheduledAppointmentIntervalModel
                        {
                            Busy = false,
                            EndHour = x.EndHour.ToString(@"hh\:mm"),
                            StartHour = x.StartHour.ToString(@"hh\:mm"),
                            IsScheduledByDoctor = false,
                            DurationStr = oneOffConsultationDuration + " " + _localizationService.GetResource("common.minutes"),
                            IsRestrictedForCreatingAvailability = IsIntervalRestrictedForCreatingAvailability(item, x.StartHour),
                            HasActiveAppointment = x.DoctorAppointments != null && x.DoctorAppointments.Any(y => y.Active)
                        }).ToList()
                    };
                    if (item.Date == today.Date)
                    {
                        model.TodayAvailability = weekDoctorScheduledAppointmentIntervalModel;
                    }
                    model.AvailabilityItems.Add(weekDoctorScheduledAppointmentIntervalModel);
                }
            }
            //prepare availability
            model.ScheduleAppointmentModel = PrepareSetAvailabilityModal(onlineNutritionist.Id, model.StartProgramHour,
                model.EndProgramHour, oneOffConsultationDuration);



            // The second pass repeats the first pass's branch choice and template logic. It
            // differs only in adding the day's consultations to each stored interval and in
            // writing to the appointment properties.
            if (scheduledAppointmentIntervals.Count > 0)
            {

                // This reuses the Monday computed above, so both week lists cover the same seven dates.
                var weekDates = Enumerable.Range(0, 7).Select(days => monday.AddDays(days)).ToList();
                var distinctDateIntervals = scheduledAppointmentIntervals.OrderBy(x => x.ForDate)
                    .GroupBy(x => x.ForDate)
                    .Select(g => new { date = g.Key })
                    .ToList();
                var doctorAppointmentIntervals = new List<DoctorScheduledAppointmentInterval>();
                if (distinctDateIntervals.Count > 0)
                {
                    //Get doctor scheduled intervals
                    doctorAppointmentIntervals = _doctorService.GetDoctorScheduledAppointmentIntervalsForDate(distinctDateIntervals.FirstOrDefault().date.Value, onlineNutritionist.Id).ToList();
                }
                // Consultations in these statuses are passed to the lookup as statuses to ignore,
                // so they do not fill BookedConsultation.
                var statusesToIgnore = new List<ConsultationStatus>
                {
                    ConsultationStatus.Refund,
                    ConsultationStatus.Failed,
                    ConsultationStatus.Complete
                };

                // This loop makes one consultation lookup per day, so seven calls for the week.
                foreach (var item in weekDates)
                {
                    // Each day's consultations are loaded once and then shared by every stored
                    // interval of that day through PrepareIntervalConsultationsListModel.
                    var dayConsultations = _doctorService.GetDoctorConsultationForDate(item, onlineNutritionist.Id, true, statusesToIgnore).ToList();
                    var availabletime = new List<DoctorScheduledAppointmentIntervalModel>();
                    
                    var intervals = scheduledAppointmentIntervals.Where(x => x.ForDate.HasValue && x.ForDate.Value.Date == item.Date).OrderBy(x => x.DisplayOrder).ToList();
                    // Only intervals stored for this exact date get BookedConsultation. Template
                    // and default slots leave it unset.
                    if (intervals.Count > 0)
                        availabletime = intervals.Select(x => new DoctorScheduledAppointmentIntervalModel
                        {
                            Busy = x.Busy,
                            EndHour = x.EndHour.ToString(@"hh\:mm"),
                            StartHour = x.StartHour.ToString(@"hh\:mm"),
                            IsScheduledByDoctor = !x.DefaultGenerated,
                            DurationStr = x.SlotDuration + " " + _localizationService.GetResource("common.minutes"),
                            BookedConsultation = PrepareIntervalConsultationsListModel(x, dayConsultations, true),
                            IsRestrictedForCreatingAvailability = IsIntervalRestrictedForCreatingAvailability(item, x.StartHour),
                            HasActiveAppointment = x.DoctorAppointments != null && x.DoctorAppointments.Any(y => y.Active)
                        }).ToList();
                    else
                    {
                        List<DoctorScheduledAppointmentIntervalModel> list = new List<DoctorScheduledAppointmentIntervalModel>();
                        if (doctorAppointmentIntervals.Count > 0)
                        {
                            // This mirrors the first pass: template slots from the earliest date
                            // count only active appointments dated on this day.
                            list = doctorAppointmentIntervals.Select(x => new DoctorScheduledAppointmentIntervalModel
                            {
                                Busy = false,
                                EndHour = x.EndHour.ToString(@"hh\:mm"),
                                StartHour = x.StartHour.ToString(@"hh\:mm"),
                                IsScheduledByDoctor = false,
                                DurationStr = oneOffConsultationDuration + " " + _localizationService.GetResource("common.minutes"),
                                IsRestrictedForCreatingAvailability = IsIntervalRestrictedForCreatingAvailability(item, x.StartHour),
                                HasActiveAppointment = x.DoctorAppointments != null && x.DoctorAppointments.Any(y => y.Active && y.AppointmentDate == item)
                            }).ToList();
                        }
                        availabletime = list;
                    }


                    // The day entry is built the same way as in the first pass, but it is added to
                    // the appointment collections instead.
                    var appointmentsDoctorScheduledAppointmentIntervalModel = new DoctorScheduledAppointmentDefaultIntervalModel()
                    {
                        DateOfWeek = item,
                        DateStr = $"{item.ToString("dddd").Substring(0, 3)} {item.ToString("dd/MM")}",
                        ScheduledAvailability = availabletime,
                    };
                    // As before, today always falls inside the week, so TodaysAppointments is
                    // always set.
                    if (item.Date == today.Date)
                    {
                        model.TodaysAppointments = appointmentsDoctorScheduledAppointmentIntervalModel;
                    }
                    model.ThisWeekAppointments.Add(appointmentsDoctorScheduledAppointmentIntervalModel);
                }

            }
            else
            {
                // The defaults are fetched again here with the same arguments, instead of reusing
                // the first pass's result.
                var defaultIntervals = GetDefaultDoctorScheduledAppointmentIntervals(onlineNutritionist.Id, oneOffConsultationDuration);

                // Same Monday as above, so both week lists cover the same seven dates.
                var weekDates = Enumerable.Range(0, 7).Select(days => monday.AddDays(days)).ToList();

                foreach (var item in weekDates)
                {
                    // The default slots carry no BookedConsultation, so in this branch no
                    // consultations are attached to any day.
                    var appointmentsDoctorScheduledAppointmentIntervalModel = new DoctorScheduledAppointmentDefaultIntervalModel()
                    {
                        DateOfWeek = item,
                        DateStr = $"{item.ToString("dddd").Substring(0, 3)} {item.ToString("dd/MM")}",
                        ScheduledAvailability = defaultIntervals.Select(x => new DoctorScheduledAppointmentIntervalModel
                        {
                            Busy = false,
                            EndHour = x.EndHour.ToString(@"hh\:mm"),
                            StartHour = x.StartHour.ToString(@"hh\:mm"),
                            IsScheduledByDoctor = false,
                            DurationStr = oneOffConsultationDuration + " " + _localizationService.GetResource("common.minutes"),
                            IsRestrictedForCreatingAvailability = IsIntervalRestrictedForCreatingAvailability(item, x.StartHour),
                            HasActiveAppointment = x.DoctorAppointments != null && x.DoctorAppointments.Any(y => y.Active)
                        }).ToList()
                    };
                    if (item.Date == today.Date)
                    {
                        model.TodaysAppointments = appointmentsDoctorScheduledAppointmentIntervalModel;
                    }
                    model.ThisWeekAppointments.Add(appointmentsDoctorScheduledAppointmentIntervalModel);
                }
            }
            // The model is rendered with the default view for this action.
            return View(model);
        }

    }
}
