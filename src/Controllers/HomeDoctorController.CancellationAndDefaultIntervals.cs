/*
 * Cancels a consultation on the specialist's side and notifies everyone involved; separately, it
 * builds a default day of appointment slots from store settings. Cancellation first deactivates
 * the linked appointment, saves the new consultation status and a cancel-reason row, and only then
 * writes inbox messages and sends workflow notifications. Those go to the patients, the cancelling
 * specialist, the other participating specialists and the store owner, followed by an activity-log
 * entry and a JSON success result. Each recipient's language comes from their stored LanguageId
 * attribute for the current store, falling back to the default admin language. The slot builder
 * reads only two settings and shares no state with the cancellation path.
 */
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Doctors;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.MedicalAssistants;
using Nop.Services.Messages;
using Nop.Web.Controllers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;

namespace Doctor.Controllers
{
    public partial class HomeDoctorController : BasePublicController
    {
        /// <summary>
        /// doctorDetails is the specialist performing the cancellation, and cancelReason is copied
        /// unchanged into every message body. All saves happen before any message is sent, so a
        /// failure while notifying still leaves the consultation cancelled.
        /// </summary>
        private ActionResult CancelConsultation(Consultation consultation, OnlineNutritionist doctorDetails, string cancelReason)
        {
            if (consultation.DoctorAppointment != null)
            {
                // Both flags are cleared, so the appointment is neither active nor confirmed
                // afterwards.
                consultation.DoctorAppointment.Active = false;
                consultation.DoctorAppointment.Confirmed = false;

                _doctorService.UpdateDoctorAppointment(consultation.DoctorAppointment);
            }

            // The status stored here is PatientMissedAppointment, and both the updated and
            // cancelled timestamps take the current UTC time.
            consultation.ConsultationStatus = (int)ConsultationStatus.PatientMissedAppointment;
            consultation.UpdatedOnUtc = DateTime.UtcNow;
            consultation.CancelledOnUtc = DateTime.UtcNow;

            _doctorService.UpdateConsultation(consultation);

            // This one reason object links the consultation to the cancelling specialist and is
            // passed to every workflow send below, so all those notifications carry the same text.
            var consultationCancelReason = new ConsultationCancelReason()
            {
                Body = cancelReason,
                ConsultationId = consultation.Id,
                OnlineNutritionistId = doctorDetails.Id,
                CreatedOnUtc = DateTime.UtcNow
            };

            _doctorService.InsertConsultationCancelReason(consultationCancelReason);

            // The day comes first and the invariant culture is used, so the day/month/year order
            // does not change with the server culture.
            var appointmentDate = consultation.DoctorAppointment.AppointmentDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

            // The start time is the appointment date plus the StartHour of the first interval. The
            // "hh:mm tt" format uses the current culture and a 12-hour clock, so a 14:30 start
            // shows as 02:30 with the afternoon designator.
            var appointmentStartHour = (consultation.DoctorAppointment.AppointmentDate + consultation.DoctorAppointment.AppointmentIntervals.FirstOrDefault().StartHour).ToString("hh:mm tt");

            var customer = _customerService.GetCustomerById(consultation.CustomerId);

            if (customer != null)
            {
                // The booking customer is always first in the list, and the enqueue check below
                // depends on that.
                var customers = new List<Customer>() { customer };

                if (consultation.IsGroupConsultation)
                {
                    // In group consultations the other patients are appended, and each of them
                    // gets the same inbox message and notification.
                    customers.AddRange(_doctorService.GetConsultationPatients(consultation.Id));
                }

                foreach (var cust in customers)
                {
                    // Each patient gets their own language. A patient with no stored LanguageId
                    // falls back to DefaultAdminLanguageId.
                    var customerLanguageId = cust.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id);
                    var languageId = customerLanguageId.HasValue ? customerLanguageId.Value : _localizationSettings.DefaultAdminLanguageId;

                    var customerMessageInbox = new MessageInbox
                    {
                        ToUserId = cust.Id,
                        Subject = string.Format(_localizationService.GetResource("consultation.cancelled.customer.subject", languageId, true, "", false), appointmentDate),
                        Body = string.Format(_localizationService.GetResource("consultation.cancelled.customer.body", languageId, true, "", false),
                        cust.FirstName,
                        consultation.Id,
                        consultation.ChosenDoctorConsultationType.GetLocalized(x => x.Title),
                        consultation.OnlineNutritionist.FullName,
                        appointmentDate,
                        appointmentStartHour,
                         consultationCancelReason.Body),
                        CreatedOnUtc = DateTime.UtcNow,
                        ReadByReceiver = false,
                        DeletedByReceiver = false,
                        DeletedBySender = false,
                        MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.Notifications.ToString())?.Id,
                        MessageInboxCategoryTypeId = _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.Incoming.ToString())?.Id,
                    };

                    _messageInboxService.InsertMessage(customerMessageInbox);

                    // This is a reference comparison, so enqueue is false only for the booking
                    // customer and true for every other patient.
                    var enqueue = cust != customer;
                    _workflowMessageService.SendCustomerCancelledConsultationByDoctorNotification(cust, doctorDetails, consultation, languageId, consultationCancelReason, enqueue);

                    // The hub update uses the category type id of the message just inserted, which
                    // is null if the Incoming type was not found.
                    _notificationsHubService.UpdateCustomerNotificationsByType(cust.CustomerGuid.ToString(), cust.Id, customerMessageInbox.MessageInboxCategoryTypeId);

                }
            }

            // This runs even when the booking customer was not found, and the patient's name is
            // then left empty. The specialist's own inbox message uses the default resource
            // language, not the specialist's stored language.
            var doctorMessageInbox = new MessageInbox()
            {
                CreatedOnUtc = DateTime.UtcNow,
                ReadByReceiver = false,
                Notification = true,
                DeletedByReceiver = false,
                DeletedBySender = false,
                ToUserId = doctorDetails.CustomerId,
                MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.Notifications.ToString())?.Id,
                Subject = string.Format(_localizationService.GetResource("consultation.cancelled.doctor.subject"), appointmentDate),
                Body = string.Format(_localizationService.GetResource("consultation.cancelled.doctor.body"),
                doctorDetails.FullName,
                consultation.Id,
                appointmentDate,
                consultation.ChosenDoctorConsultationType.GetLocalized(sv => sv.Title),
                customer?.FullName,
                 cancelReason),
                MessageInboxCategoryTypeId = _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.Incoming.ToString())?.Id,
                PreviousMessageId = 0
            };

            _messageInboxService.InsertMessage(doctorMessageInbox);

            // This collects every other specialist on the consultation except the one cancelling.
            var otherDoctors = new List<OnlineNutritionist>();

            // Only participant rows with an OnlineNutritionistId that differs from the canceller's
            // are kept, and the linked OnlineNutritionist is taken from each.
            otherDoctors.AddRange(consultation.ConsultationParticipants.Where(x => x.OnlineNutritionistId.HasValue && x.OnlineNutritionistId != doctorDetails.Id).Select(x => x.OnlineNutritionist));

            // If the canceller is not the consultation's own specialist, that specialist is told
            // as well.
            if (doctorDetails.Id != consultation.OnlineNutritionistId)
            {
                otherDoctors.Add(consultation.OnlineNutritionist);
            }

            foreach (var participant in otherDoctors)
            {
                // Unlike the canceller's inbox message, each other specialist's message is
                // localized to their own language.
                var participantLanguageId = participant.Customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id);
                var languageId = participantLanguageId.HasValue ? participantLanguageId.Value : _localizationSettings.DefaultAdminLanguageId;

                var messageInbox = new MessageInbox()
                {
                    CreatedOnUtc = DateTime.UtcNow,
                    ReadByReceiver = false,
                    Notification = true,
                    DeletedByReceiver = false,
                    DeletedBySender = false,
                    ToUserId = participant.CustomerId,
                    MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.Notifications.ToString())?.Id,
                    Subject = string.Format(_localizationService.GetResource("consultation.cancelled.otherdoctor.subject", languageId, true, "", false), appointmentDate),
                    Body = string.Format(_localizationService.GetResource("consultation.cancelled.otherdoctor.body", languageId, true, "", false),
                    participant.FullName,
                    consultation.Id,
                    consultation.ChosenDoctorConsultationType.GetLocalized(sv => sv.Title, languageId, true, true),
                    customer?.FullName,
                    appointmentDate + ' ' + appointmentStartHour,
                    doctorDetails.FullName,
                    cancelReason),
                    MessageInboxCategoryTypeId = _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.Incoming.ToString())?.Id,
                    PreviousMessageId = 0
                };

                // After the insert, the specialist's message counter is pushed through the hub.
                // For patients, the notifications-by-type update is used instead.
                _messageInboxService.InsertMessage(messageInbox);

                _notificationsHubService.UpdateSpecialistMessagesCounter(participant.Customer.CustomerGuid.ToString(), participant.CustomerId);
            }

            // The canceller's stored language is applied to the workflow notification only, not to
            // the inbox message built above.
            var doctorLanguageId = doctorDetails.Customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id);
            var doctorLanguageIdentifier = doctorLanguageId.HasValue ? doctorLanguageId.Value : _localizationSettings.DefaultAdminLanguageId;

            var medicalAssistant = _medicalAssistantService.GetMedicalAssistantByOnlineNutritionistId(doctorDetails.Id);

            // The current customer is passed as the acting user, and the medical assistant found
            // for this specialist goes along with the notification.
            _workflowMessageService.SendDoctorCancelledConsultationByDoctorNotification(_workContext.CurrentCustomer, doctorDetails, consultation, doctorLanguageIdentifier, consultationCancelReason, medicalAssistant);

            // The store owner is always addressed in the default admin language.
            _workflowMessageService.SendStoreOwnerConsultationCancelledByDoctorNotification(_workContext.CurrentCustomer, doctorDetails, consultation, _localizationSettings.DefaultAdminLanguageId, consultationCancelReason);

            _customerActivityService.InsertActivity("Consultation.CanceledBySpecialist", _localizationService.GetResource("ActivityLog.Consultation.CanceledBySpecialist"), consultation.Id);

            // The client only receives this fixed success payload. Failures are not reported
            // through a success = false result here.
            return Json(new { success = true, message = "Succes" });
        }

        /// <summary>
        /// Builds an in-memory list of consecutive slots covering the day between the MinStartHour
        /// and MaxEndHour settings (whole hours), all marked as generated, free and enabled for
        /// doctorDetailsId. Nothing is saved here. For example, hours 9 to 12 with slotInterval 30
        /// give six slots, 9:00–9:30 through 11:30–12:00, with DisplayOrder 1 to 6.
        /// </summary>
        protected IList<DoctorScheduledAppointmentInterval> GetDefaultDoctorScheduledAppointmentIntervals(int doctorDetailsId, int slotInterval)
        {
            var appointmentIntervals = new List<DoctorScheduledAppointmentInterval>();

            var minStartHour = _settingService.GetSettingByKey<int>("Availability.MinStartHour");
            var maxEndHour = _settingService.GetSettingByKey<int>("Availability.MaxEndHour");

            // DisplayOrder starts at 1 and grows by one for each slot.
            var i = 1;

            var start = new TimeSpan(minStartHour, 0, 0);
            var end = new TimeSpan(maxEndHour, 0, 0);

            var slotTimeSpan = TimeSpan.FromMinutes(slotInterval);

            // Only the slot's start is checked against the end. With hours 9 to 10 and
            // slotInterval 45, the second slot runs 9:45–10:30, past the end hour. If MinStartHour
            // is not below MaxEndHour, the list is empty. The loop ends only when slotInterval is
            // positive.
            while (start < end)
            {
                var doctorAppointmentInterval = new DoctorScheduledAppointmentInterval();
                var intervalStart = start;
                // start moves to the end of this slot, so each slot's EndHour is the next slot's
                // StartHour and there are no gaps.
                start = start.Add(slotTimeSpan);

                doctorAppointmentInterval.DefaultGenerated = true;
                doctorAppointmentInterval.Busy = false;
                doctorAppointmentInterval.DisplayOrder = i;
                // ForDate is left null, so these intervals are not bound to a specific date.
                doctorAppointmentInterval.ForDate = null;
                doctorAppointmentInterval.Enabled = true;
                doctorAppointmentInterval.NutritionistId = doctorDetailsId;
                doctorAppointmentInterval.StartHour = intervalStart;
                doctorAppointmentInterval.EndHour = start;
                doctorAppointmentInterval.SlotDuration = slotInterval;

                i++;

                appointmentIntervals.Add(doctorAppointmentInterval);
            }

            return appointmentIntervals;
        }
    }
}
