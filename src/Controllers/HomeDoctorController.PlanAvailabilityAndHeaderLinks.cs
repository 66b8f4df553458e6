/*
 * Lets an active nutritionist mark a time window as available, busy or empty on one date and on
 * the same weekday in later weeks, and renders the header links and logo as child actions.
 * PlanAvailabilityForDate checks the caller, the dates and the hour window. It then checks that
 * free neighbouring slots still leave room for the shortest treatment course. For each weekly date
 * it rebuilds a full day of fixed-length slots and inserts or updates them through the doctor
 * service. Two helpers reject past slots and test the room around each slot; the room check reads
 * the startIndex and endIndex set inside the date loop. Results go back as JSON with a count of
 * rejected slots and the dd.MM dates they fell on.
 */
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Security;
using Nop.Web.Controllers;
using Nop.Web.Models.Common;
using Nop.Web.Areas.Medical.Models;
using CalteVel.Doctor.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;


namespace Doctor.Controllers
{

    public partial class HomeDoctorController : BasePublicController
    {
        #region Methods
        /// <summary>
        /// Every early exit returns either a redirect to the site root or a JSON object whose
        /// success is false. The valid field is 2 for bad dates and 3 for a bad window or too
        /// little room, and noRecord marks the room and treatment-course errors.
        /// </summary>
        [HttpPost]

        public ActionResult PlanAvailabilityForDate(string startDate, string endDate, ScheduleAppointmentDatesModel model)
        {
            // Guests are sent to the home page before any lookup or parsing happens.
            if (!_workContext.CurrentCustomer.IsRegistered())
                return Redirect("/");

            // The nutritionist is found through the customer account linked to it.
            var nutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            // While another account is impersonated, the lookup falls back to the real signed-in
            // customer.
            if (nutritionist == null && _workContext.OriginalCustomerIfImpersonated != null)
            {
                nutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.OriginalCustomerIfImpersonated.Id);
            }

            // A missing or inactive nutritionist gets the same redirect as a guest.
            if (nutritionist == null || nutritionist.Active == false)
                return Redirect("/");

            // The start is expected with a time part (dd/MM/yyyy HH:mm:ss) and the end as a plain
            // date, so the end value is midnight of its day.
            var startDateValid = DateTime.TryParseExact(startDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var startDateValue);
            var endDateValid = DateTime.TryParseExact(endDate, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var endDateValue);

            if (!startDateValid)
            {
                // The second start attempt accepts dots as separators and a one-digit hour.
                startDateValid = DateTime.TryParseExact(startDate.Replace(".", "/"), "dd/MM/yyyy H:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out startDateValue);
                if (!startDateValid)
                {
                    // TryParseExact leaves startDateValue at DateTime.MinValue after a failure, so
                    // only the second log entry carries the raw input.
                    _logService.InsertLog(LogLevel.Error, "slotfirst-selected", startDateValue.ToString());
                    _logService.InsertLog(LogLevel.Error, "slotfirstttt", startDate.ToString());

                    // The last two start attempts accept a date with no time part, with slash or
                    // dot separators.
                    startDateValid = DateTime.TryParseExact(startDate, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out startDateValue);
                    if (!startDateValid)
                    {
                        startDateValid = DateTime.TryParseExact(startDate.Replace(".", "/"), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out  startDateValue);
                    }
                }

            }
            if (!endDateValid)
            {
                // For the end date the dotted form is tried next, since the plain form has already
                // failed.
                endDateValid = DateTime.TryParseExact(endDate.Replace(".", "/"), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out endDateValue);
                if (!endDateValid)
                {
                    _logService.InsertLog(LogLevel.Error, "slotfirst-selected", endDateValue.ToString());
                    _logService.InsertLog(LogLevel.Error, "slotfirstttt", endDate.ToString());
                    endDateValid = DateTime.TryParseExact(endDate, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out endDateValue);
                    if (!endDateValid)
                    {
                        endDateValid = DateTime.TryParseExact(endDate.Replace(".", "/"), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out endDateValue);
                    }
                }

            }

            // The call fails only if some format matched neither value.
            if (!startDateValid || !endDateValid)
                return Json(new { success = false, valid = 2, message = _localizationService.GetResource("DoctorArea.CreateAvailability.InvalidDate") });

            //calculate the min duration
            var minDurationAvailable = _onlineNutritionistService.GetOneOffConsultationDurationForDate(nutritionist.Id, endDateValue);

            // These settings give the whole hours inside which slots may exist each day; they also
            // bound the day grid built below.
            var minStartHour = _settingService.GetSettingByKey<int>("Availability.MinStartHour"); // from between which hours to start
            var maxEndHour = _settingService.GetSettingByKey<int>("Availability.MaxEndHour");
            // These accumulate across all weekly dates and are returned in the success response.
            var slotsWithErrorsCount = 0;
            var datesWithErrors = new List<string>();

            //validations
            if (!(model.StartFromMinute >= 0 && model.StartFromMinute <= 59 && model.StartToMinute >= 0 && model.StartToMinute <= 59))
                return Json(new { success = false, valid = 3, message = _localizationService.GetResource("DoctorArea.CreateAvailability.InvalidMinutes") });

            // The start hour must lie in [MinStartHour, MaxEndHour) and the end hour may not pass
            // MaxEndHour. An end exactly at MaxEndHour must be on the hour. With 8 and 20, a
            // window of 19:30–20:00 passes and 19:30–20:15 fails.
            if (!((model.StartFromHour >= minStartHour && model.StartFromHour < maxEndHour && model.StartToHour <= maxEndHour && (model.StartToHour != maxEndHour || model.StartToMinute == 0) && model.StartFromHour < 24) && model.StartToHour < 24))
                return Json(new { success = false, valid = 3, message = _localizationService.GetResource("DoctorArea.CreateAvailability.InvalidHour") });

            // The end must be strictly later than the start, so an empty window such as
            // 10:00–10:00 fails.
            if ((model.StartToHour < model.StartFromHour) || (model.StartToHour == model.StartFromHour && model.StartToMinute <= model.StartFromMinute))
                return Json(new { success = false, valid = 3, message = _localizationService.GetResource("DoctorArea.CreateAvailability.StartHour.GreaterThan.EndHour") });

            //enter in the limitations of the program start/end
            var minStartHourForSelectedAvailability = TimeSpan.FromHours(minStartHour);
            var maxEndHourForSelectedAvailability = TimeSpan.FromHours(maxEndHour);

            // Window edges become times of day, for example 9:30 becomes 570 minutes.
            var selectedIntervalStartHourTimeSpan = TimeSpan.FromMinutes(model.StartFromHour * 60 + model.StartFromMinute);
            var selectedIntervalEndHourTimeSpan = TimeSpan.FromMinutes(model.StartToHour * 60 + model.StartToMinute);

            // SelectedTimeSlotDurationId is used as a length in minutes. The start must leave room
            // for one slot before the day's end, and the end must be at least one slot after the
            // day's start. With a 30-minute slot and a 20:00 end, a start of 19:45 fails.
            if (model.SelectedTimeSlotDurationId <= 0 ||
                !(selectedIntervalStartHourTimeSpan >= minStartHourForSelectedAvailability &&
                selectedIntervalStartHourTimeSpan <= maxEndHourForSelectedAvailability.Subtract(TimeSpan.FromMinutes(model.SelectedTimeSlotDurationId)) &&
                selectedIntervalEndHourTimeSpan >= minStartHourForSelectedAvailability.Add(TimeSpan.FromMinutes(model.SelectedTimeSlotDurationId))) ||
                selectedIntervalEndHourTimeSpan > maxEndHourForSelectedAvailability)
            {
                return Json(new { success = false, message = _localizationService.GetResource("DoctorArea.CreateAvailability.ProgramStartEnd.Disclaimer") });
            }

            // With no treatment courses there is no minimum length to test against, so the call
            // stops here.
            var treatmentCourses = _onlineNutritionistService.GetAllOnlineNutritionistTreatmentCoursesByOnlineNutritionistId(nutritionist.Id, true);
            if (!treatmentCourses.Any())
            {
                return Json(new { success = false, noRecord = true, message = _localizationService.GetResource("DoctorArea.CreateAvailability.NoTreatmentCourses.Warning") });
            }
            // courseSlots is how many slots the shortest course needs. A 45-minute course with a
            // 15-minute minimum slot gives ceil(3.0) = 3, and a 40-minute course also gives 3.
            var minCourseDuration = treatmentCourses.Min(x => x.Duration);
            var courseSlots = (int)Math.Ceiling((double)minCourseDuration / minDurationAvailable);
            // The minute difference may be negative. For 9:15–10:00 it gives 1 * 60 - 15 = 45
            // minutes, which is 3 slots of 15 minutes.
            var selectedStartHourTotal = model.StartToHour - model.StartFromHour;
            var selectedStartMinutesTotal = (model.StartToMinute - model.StartFromMinute);
            var maxSelectedMinutes = (selectedStartHourTotal * 60) + selectedStartMinutesTotal;
            var selectedSlots = (int)Math.Ceiling((double)maxSelectedMinutes / minDurationAvailable);
            // These two are overwritten only in the Available branch. They keep the positions
            // found for the latest weekly date, which the update step passes to
            // IsIntervalAvailableToBeEnabled.
            var startIndex = 0;
            var endIndex = 0;

            //check availability existing
            for (var currentDateTime = startDateValue.Date; currentDateTime <= endDateValue; currentDateTime = currentDateTime.AddDays(7))
            {
                // The loop steps seven days at a time from the start date up to the end date,
                // inclusive. Stored slots are reloaded for each date and ordered by start time, so
                // list positions follow the clock.
                var existingSlots = _doctorService
                    .GetDoctorScheduledAppointmentIntervalsForDate(currentDateTime, nutritionist.Id)
                    .OrderBy(x => x.StartHour).ToList();

                // If no stored slot starts exactly at the window start, this is null and IndexOf
                // below gives -1.
                var selectedStartSlot = existingSlots.FirstOrDefault(x => x.StartHour == selectedIntervalStartHourTimeSpan);


                //#1
                if (model.SelectedAvailabilityId == (int)DoctorAvailableStatus.Available)
                {
                    // The window covers list positions [startIndex, endIndex), one position per
                    // selected slot.
                    var selectedIndex = existingSlots.IndexOf(selectedStartSlot);
                    startIndex = selectedIndex;
                    endIndex = (existingSlots.IndexOf(selectedStartSlot) + selectedSlots);

                    // A window shorter than the shortest course is accepted only if free
                    // neighbours make up the difference.
                    if (selectedSlots < courseSlots)
                    {
                        //#2
                        var gapCount = selectedSlots;
                        //check before
                        if (selectedIndex > 0)
                        {
                            // A neighbour counts as free when it is user-set (not
                            // DefaultGenerated), not busy and has no active appointment. The
                            // backward walk stops at the first slot that is not free, at the list
                            // start, or once enough slots are counted.
                            var beforeSlot = existingSlots.ElementAt(--selectedIndex);

                            while (beforeSlot != null && gapCount < courseSlots && beforeSlot.DefaultGenerated == false &&
                                beforeSlot.Busy == false && !beforeSlot.DoctorAppointments.Any(x => x.Active))
                            {
                                gapCount++;
                                beforeSlot = selectedIndex > 0 ? existingSlots.ElementAt(--selectedIndex) : null;
                            }
                        }


                        if (gapCount < courseSlots)
                        {
                            // The forward walk starts at the first slot after the window and adds
                            // to the same count as the backward walk.
                            var afterSlotIndex = existingSlots.IndexOf(selectedStartSlot) + selectedSlots;

                            if (afterSlotIndex < existingSlots.Count)
                            {
                                for (var afterSlot = existingSlots.ElementAt(afterSlotIndex);
                                    afterSlot != null && gapCount < courseSlots && afterSlot.DefaultGenerated == false &&
                                    afterSlot.Busy == false && !afterSlot.DoctorAppointments.Any(x => x.Active); //have active appointments
                                    afterSlot = ++afterSlotIndex < existingSlots.Count ? existingSlots.ElementAt(afterSlotIndex) : null)
                                {
                                    gapCount++;
                                }
                            }
                            // For example, with courseSlots 3, a 2-slot window and no free
                            // neighbour on either side, the request fails here.
                            if (gapCount < courseSlots)
                                return Json(new { success = false, valid = 3, noRecord = true, message = _localizationService.GetResource("DoctorArea.CreateAvailability.MinimumDuration.Error") });
                        }
                    }
                }

                //#3, make the gaps after for overlapped
                else
                {
                    // For Busy or Empty, the window must not leave a free run next to it that is
                    // too short for a course. No free run at all is fine.
                    var gapCount = 0;
                    var selectedIndex = existingSlots.IndexOf(selectedStartSlot);

                    // This counts free slots directly before the window, stopping at courseSlots
                    // or at the first slot that is not free.
                    while (gapCount < courseSlots && selectedIndex > 0)
                    {
                        var beforeSlot = existingSlots.ElementAt(--selectedIndex);

                        if (beforeSlot.DefaultGenerated || beforeSlot.Busy || beforeSlot.DoctorAppointments.Any(x => x.Active))
                            break;

                        gapCount++;
                    }

                    // With courseSlots 3, one or two free slots just before the window fail; zero
                    // or three pass.
                    if (gapCount > 0 && gapCount < courseSlots)
                    {
                        return Json(new { success = false, valid = 3, noRecord = true, message = _localizationService.GetResource("DoctorArea.CreateAvailability.MinimumDuration.Error") });
                    }

                    gapCount = 0;

                    // The same test is repeated for the free run just after the window.
                    var afterSlotIndex = existingSlots.IndexOf(selectedStartSlot) + selectedSlots;
                    while (gapCount < courseSlots && afterSlotIndex < existingSlots.Count)
                    {
                        var afterSlot = existingSlots.ElementAt(afterSlotIndex++);

                        if (afterSlot.DefaultGenerated || afterSlot.Busy || afterSlot.DoctorAppointments.Any(x => x.Active))
                            break;

                        gapCount++;
                    }
                    if (gapCount > 0 && gapCount < courseSlots)
                    {
                        return Json(new { success = false, valid = 3, noRecord = true, message = _localizationService.GetResource("DoctorArea.CreateAvailability.MinimumDuration.Error") });
                    }
                }

                // A full day of slots is rebuilt from MinStartHour to MaxEndHour for the current
                // date. These new slots are then matched against the stored ones.
                var newIntervalSlots = new List<DoctorScheduledAppointmentInterval>();
                var displayOrder = 1;
                var currentTimeSpanHour = new TimeSpan(minStartHour, 0, 0);
                var maxEndHourForSlotGenerating = new TimeSpan(maxEndHour, 0, 0);
                var slotDurationMinutes = TimeSpan.FromMinutes(model.SelectedTimeSlotDurationId);

                // This collects stored slot ids that an Empty request must reset to
                // DefaultGenerated.
                var existingSlotDefaultGenerated = new List<int>();
                while (currentTimeSpanHour < maxEndHourForSlotGenerating)
                {
                    var currentTimeSpanHourCopy = currentTimeSpanHour;
                    currentTimeSpanHour = currentTimeSpanHour.Add(slotDurationMinutes);
                    var interval = new DoctorScheduledAppointmentInterval();

                    //defaultly generated if is out of the range of selected dates above, otherwise not
                    var defaultGenerated = true;
                    // A slot is user-set only when its start falls inside the window, judged by
                    // hour and then minute. For a 9:30–11:00 window, 9:00 is default (30 > 0),
                    // 10:30 is user-set, and 11:00 is default because its minutes (0) are not less
                    // than the end's minutes.
                    if (selectedIntervalStartHourTimeSpan.Hours <= currentTimeSpanHourCopy.Hours && currentTimeSpanHourCopy.Hours <= selectedIntervalEndHourTimeSpan.Hours)
                    {
                        defaultGenerated = false;

                        if (selectedIntervalStartHourTimeSpan.Hours == currentTimeSpanHourCopy.Hours && selectedIntervalStartHourTimeSpan.Minutes > currentTimeSpanHourCopy.Minutes ||
                          selectedIntervalEndHourTimeSpan.Hours == currentTimeSpanHourCopy.Hours && selectedIntervalEndHourTimeSpan.Minutes <= currentTimeSpanHourCopy.Minutes)
                            defaultGenerated = true;
                    }
                    else
                        defaultGenerated = true;


                    //check for existing interval
                    var alreadyExistInterval = _doctorService
                        .GetDoctorScheduledAppointmentIntervalsForDate(currentDateTime, nutritionist.Id)
                        .Where(x => x.StartHour == currentTimeSpanHourCopy && x.EndHour == currentTimeSpanHour).FirstOrDefault();


                    // A slot becomes busy only if it lies wholly in the window and the request is
                    // Busy.
                    var busy = false;
                    if (alreadyExistInterval != null)
                    {
                        // A stored slot inside the window takes its busy flag from the request.
                        if (alreadyExistInterval.StartHour >= selectedIntervalStartHourTimeSpan &&
                            alreadyExistInterval.EndHour <= selectedIntervalEndHourTimeSpan)
                        {
                            busy = currentTimeSpanHourCopy >= selectedIntervalStartHourTimeSpan &&
                                   currentTimeSpanHour <= selectedIntervalEndHourTimeSpan &&
                                   model.SelectedAvailabilityId == (int)DoctorAvailableStatus.Busy;
                        }
                        else
                        {
                            // A stored slot outside the window keeps its current busy flag.
                            busy = alreadyExistInterval.Busy;
                        }
                    }
                    else
                    {
                        busy = currentTimeSpanHourCopy >= selectedIntervalStartHourTimeSpan &&
                               currentTimeSpanHour <= selectedIntervalEndHourTimeSpan &&
                               model.SelectedAvailabilityId == (int)DoctorAvailableStatus.Busy;
                    }

                    // Empty turns slots in the window back into defaults. Stored ones are recorded
                    // because the update step normally never sets DefaultGenerated from false to
                    // true.
                    if (model.SelectedAvailabilityId == (int)DoctorAvailableStatus.Empty &&
                        currentTimeSpanHourCopy >= selectedIntervalStartHourTimeSpan &&
                            currentTimeSpanHour <= selectedIntervalEndHourTimeSpan)
                    {
                        defaultGenerated = true;
                        if (alreadyExistInterval != null)
                        {
                            existingSlotDefaultGenerated.Add(alreadyExistInterval.Id);
                        }
                    }

                    // Only Available slots inside the window take the chosen location, and a
                    // location of 0 clears it. Other slots keep their stored location, if any.
                    if (model.SelectedAvailabilityId == (int)DoctorAvailableStatus.Available && currentTimeSpanHourCopy >= selectedIntervalStartHourTimeSpan &&
                            currentTimeSpanHour <= selectedIntervalEndHourTimeSpan)
                    {
                        interval.LocationId = model.SelectedLocationId == 0 ? (int?)null : model.SelectedLocationId;
                    }
                    else
                    {
                        if (alreadyExistInterval != null && alreadyExistInterval.LocationId.HasValue)
                        {
                            interval.LocationId = alreadyExistInterval.LocationId.Value;
                        }
                    }

                    interval.DefaultGenerated = defaultGenerated;
                    interval.Busy = busy;
                    // DisplayOrder numbers the day's slots from 1 in time order.
                    interval.DisplayOrder = displayOrder;
                    interval.ForDate = currentDateTime.Date;
                    interval.Enabled = true;
                    interval.NutritionistId = nutritionist.Id;
                    interval.StartHour = currentTimeSpanHourCopy;
                    interval.EndHour = currentTimeSpanHour;
                    // Each slot records the length it was built with; the update step matches on
                    // this length.
                    interval.SlotDuration = model.SelectedTimeSlotDurationId;
                    displayOrder = displayOrder + 1;

                    newIntervalSlots.Add(interval);
                }

                // When the date has no stored slots, the whole day is inserted and no error checks
                // run.
                var storedSlots = _doctorService.GetDoctorScheduledAppointmentIntervalsForDate(currentDateTime, nutritionist.Id);

                if (storedSlots == null || !storedSlots.Any())
                {
                    foreach (var intervalSlot in newIntervalSlots)
                    {
                        _doctorService.InsertDoctorScheduledAppointmentInterval(intervalSlot);
                    }
                    continue;
                }

                // The window is clamped to the configured hours, so a window ending at MaxEndHour
                // takes in the day's last slot.
                var selectedStartHourTimeSpan = model.StartFromHour > minStartHour ? new TimeSpan(model.StartFromHour, model.StartFromMinute, 0) : new TimeSpan(minStartHour, 0, 0);
                var selectedEndHourTimeSpan = model.StartToHour < maxEndHour ? new TimeSpan(model.StartToHour, model.StartToMinute, 0) : new TimeSpan(maxEndHour, 0, 0);


                // do with the same length
                foreach (var newSlot in newIntervalSlots)
                {
                    // A stored slot matches only with the same length, start and end. Stored slots
                    // of another length never match, so the new slot is inserted beside them.
                    var existingSlot = storedSlots
                     .FirstOrDefault(x => x.SlotDuration == newSlot.SlotDuration && x.StartHour == newSlot.StartHour && x.EndHour == newSlot.EndHour);

                    if (existingSlot == null)
                    {
                        _doctorService.InsertDoctorScheduledAppointmentInterval(newSlot);
                        continue;
                    }

                    // A slot inside the window is rejected if its start has passed, if it has an
                    // active appointment, or if an Available request leaves it too little room.
                    var hasErrors = existingSlot.StartHour >= selectedStartHourTimeSpan && existingSlot.EndHour <= selectedEndHourTimeSpan &&
                        (IsIntervalRestrictedForCreatingAvailability(existingSlot.ForDate.Value, existingSlot.StartHour)
                         || (existingSlot.DoctorAppointments != null && existingSlot.DoctorAppointments.Any(x => x.Active))
                         || (model.SelectedAvailabilityId == (int)DoctorAvailableStatus.Available &&
                             !IsIntervalAvailableToBeEnabled(existingSlot, storedSlots, courseSlots, startIndex, endIndex)));

                    if (hasErrors)
                    {
                        slotsWithErrorsCount++;

                        // Error dates are kept once each, as day and month.
                        var existingDate = currentDateTime
                            .ToString("dd.MM");

                        if (!datesWithErrors.Contains(existingDate))
                        {
                            datesWithErrors.Add(existingDate);
                        }
                    }
                    else
                    {
                        // Busy is changed only on slots without errors. DefaultGenerated changes
                        // from true to false for a slot newly made available, or to true for a
                        // slot in the Empty list.
                        existingSlot.Busy = newSlot.Busy;

                        if ((!newSlot.DefaultGenerated && existingSlot.DefaultGenerated) ||
                            (existingSlotDefaultGenerated != null && existingSlotDefaultGenerated.Any() && existingSlotDefaultGenerated.Contains(existingSlot.Id)))
                        {
                            existingSlot.DefaultGenerated = newSlot.DefaultGenerated;
                        }
                    }



                    // These fields, including the location, are written even for rejected slots.
                    // The update then saves every matched slot.
                    existingSlot.DisplayOrder = newSlot.DisplayOrder;
                    existingSlot.ForDate = newSlot.ForDate;
                    existingSlot.Enabled = newSlot.Enabled;
                    existingSlot.NutritionistId = newSlot.NutritionistId;
                    existingSlot.StartHour = newSlot.StartHour;
                    existingSlot.EndHour = newSlot.EndHour;
                    existingSlot.SlotDuration = newSlot.SlotDuration;
                    existingSlot.LocationId = newSlot.LocationId;
                    _doctorService.UpdateDoctorScheduledAppointmentInterval(existingSlot);
                }
            }

            var tooManySlots = false;
            // This compares against the parsed start, which may carry a time of day. It becomes
            // true only when the end is at least seven days after that start.
            if (endDateValue >= startDateValue.AddDays(7))
            {
                tooManySlots = true;
            }

            // success is true even when some slots were rejected; count and dates report those
            // slots.
            return Json(new { success = true, isValid = true, count = slotsWithErrorsCount, tooManyDates = tooManySlots, dates = datesWithErrors, message = "Succes" });
        }

        /// <summary>
        /// A slot counts as past if its date is before today, or it is today and its start is
        /// before now. At 14:20, a 14:15 start is restricted and a 14:20 start is not.
        /// </summary>
        private bool IsIntervalRestrictedForCreatingAvailability(DateTime date, TimeSpan startHour)
        {
            return date < DateTime.Today ||
                   (date == DateTime.Today &&
                    (startHour.Hours < DateTime.Now.Hour ||
                     (startHour.Hours == DateTime.Now.Hour &&
                      startHour.Minutes < DateTime.Now.Minute)));
        }

        //#1
        public bool IsIntervalAvailableToBeEnabled(DoctorScheduledAppointmentInterval interval, IList<DoctorScheduledAppointmentInterval> intervalsList,
                                                    int minNecessaryAvailableSlots, int startIndex, int endIndex)
        {
            // The slot itself counts as one, so only the remaining slots are looked for in its
            // neighbours. For example, 3 needed means 2 neighbours.
            if (minNecessaryAvailableSlots == 1)
                return true;
            minNecessaryAvailableSlots--;

            var slotsBeforeNewInterval = 0;
            var slotsAfterNewInterval = 0;
            // The list is the date's stored slots as the service returns them, not the caller's
            // sorted copy; startIndex and endIndex come from the caller.
            var intervalIndex = intervalsList.IndexOf(interval);
            // The backward count runs only when the slot lies after startIndex, and then it may
            // reach the list start. It stops only at a slot with an active appointment; busy or
            // default slots still count.
            for (var i = intervalIndex - 1; intervalIndex > startIndex && i >= 0; i--)
            {
                var itemBefore = intervalsList.ElementAt(i);

                if (itemBefore.DoctorAppointments != null && itemBefore.DoctorAppointments.Any(x => x.Active))
                    break;

                slotsBeforeNewInterval++;

                // With 3 needed, a slot at index 5 and free slots at 4 and 3, the function returns
                // true after index 3.
                if (slotsBeforeNewInterval == minNecessaryAvailableSlots)
                {
                    return true;
                }
            }

            // The forward count stops before endIndex and adds to the backward count.
            for (var i = intervalIndex + 1; i < endIndex; i++)
            {
                var itemAfter = intervalsList.ElementAt(i);

                if (itemAfter.DoctorAppointments != null && itemAfter.DoctorAppointments.Any(x => x.Active))
                    break;

                slotsAfterNewInterval++;

                if (slotsBeforeNewInterval + slotsAfterNewInterval == minNecessaryAvailableSlots)
                    return true;
            }

            // The test fails when the neighbours with no active appointment, before and within the
            // window, fall short.
            return false;
        }

        [ChildActionOnly]
        public ActionResult AdminHeaderLinks()
        {
            var customer = _workContext.CurrentCustomer;
            // The email is shown only for a registered customer. The impersonation flag is true
            // whenever an original customer is stored in the work context.
            var model = new AdminHeaderLinksModel
            {
                ImpersonatedCustomerEmailUsername = customer.IsRegistered() ? customer.Email : "",
                IsCustomerImpersonated = _workContext.OriginalCustomerIfImpersonated != null,

                DisplayAdminLink = _permissionService.Authorize(StandardPermissionProvider.AccessAdminPanel),
                EditPageUrl = _pageHeadBuilder.GetEditPageUrl()
            };

            return PartialView(model);
        }

        [ChildActionOnly]
        public ActionResult HeaderLinks()
        {
            var customer = _workContext.CurrentCustomer;
            // Guests get empty strings rather than null. Unread messages and alert text are always
            // empty here.
            var model = new HeaderLinksModel
            {
                IsAuthenticated = customer.IsRegistered(),
                CustomerEmailUsername = customer.IsRegistered() ? customer.Email : "",
                UnreadPrivateMessages = "",
                AlertMessage = "",
                PhoneNumber = _commonSettings.PhoneNumber
            };

            return PartialView(model);
        }


        [ChildActionOnly]
        public ActionResult Logo(bool transparentLogo = false)
        {
            var model = new LogoModel
            {
                StoreName = _storeContext.CurrentStore.GetLocalized(x => x.Name)
            };
            // The logo path comes from a CommonHelper resolved from the MVC dependency resolver,
            // which picks the transparent variant on request.
            model.LogoPath = DependencyResolver.Current.GetService<Nop.Web.Helpers.CommonHelper>().Logo(transparentLogo);
            return PartialView(model);
        }
        #endregion
    }
}
