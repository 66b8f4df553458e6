/*
 * Builds the virtual waiting room page for a signed-in practitioner whose practitioner record is
 * active, and redirects everyone else to the site root. It first fills an availability dropdown.
 * It then turns two consultation lists into per-row view models: waiting consultations and those
 * due within a configured number of days. Both loops apply the same mapping of participants,
 * times, consultation type, location, files and questionnaires. Messages, counters and warning
 * flags are added afterwards. The warnings are computed only when nobody is impersonating the
 * customer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Configuration;
using System.Web.Mvc;
using Doctor.Models;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Domain.Questionnaire;
using Nop.Core.Domain.Security;
using Nop.Services;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Medical.Models;
using Nop.Web.Controllers;
using Nop.Web.Models.Message;

namespace Doctor.Controllers
{
    public partial class HomeDoctorController : BasePublicController
    {
        /// <summary>
        /// Disables output caching and browser storage, so every request rebuilds the page with
        /// current statuses and countdowns.
        /// </summary>
        [AuthorizeAttribute]
        [OutputCache(NoStore = true, Duration = 0)]
        public ActionResult Index()
        {
            // Unregistered visitors, such as guests, are redirected to the root rather than shown
            // an error.
            if (!_workContext.CurrentCustomer.IsRegistered())
            {
                return Redirect("/");
            }

            // Finds the practitioner record linked to the current customer account; it supplies
            // the Id used by every consultation query below.
            var doctorDetails = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);

            // A customer with no practitioner record, or with an inactive one, is redirected as
            // well, so the code below can rely on doctorDetails being non-null and active.
            if (doctorDetails == null || !doctorDetails.Active)
            {
                return Redirect("/");
            }

            // The current status is stored on the model, and the matching dropdown option is
            // preselected; a status other than Available or Busy leaves neither option selected.
            var model = new VirtualWaitingRoomModel();
            model.AvailableStatus = doctorDetails.AvailableStatus;
            model.AvailabilityStatuses.Add(new SelectListItem() { Value = ((int)OnlinePractitionerAvailableStatus.Available).ToString(), Text = "Available", Selected = doctorDetails.AvailableStatus == (int)OnlinePractitionerAvailableStatus.Available });
            model.AvailabilityStatuses.Add(new SelectListItem() { Value = ((int)OnlinePractitionerAvailableStatus.Busy).ToString(), Text = "Busy", Selected = doctorDetails.AvailableStatus == (int)OnlinePractitionerAvailableStatus.Busy });

            var consultations = new List<Nop.Core.Domain.Doctor.Consultation>();

            // Waiting consultations are ordered by the earliest start hour among their appointment
            // intervals, which is a time of day only, not a date. A consultation with no intervals
            // gets a null key, and null keys sort before all others.
            var waitingConsultations = _doctorService.GetWaitingPatientsByOnlineNutritionistID(doctorDetails.Id);
            consultations.AddRange(waitingConsultations.OrderBy(x => x.DoctorAppointment.AppointmentIntervals.OrderBy(c => c.StartHour).FirstOrDefault()?.StartHour));

            // Read once here so that both loops check the same flag for questionnaire data.
            model.ShowPatientQuestionnaires = _customerSettings.ShowPatientQuestionnaires;

            foreach (var consultation in consultations)
            {
                // IsCurrentDoctorMainDoctor is true only when the signed-in practitioner owns the
                // consultation rather than being an invited specialist.
                var waitingPatient = new WaitingPatient()
                {
                    PatientName = consultation.Customer.FullName,
                    MainSpecialistName = consultation.OnlineNutritionist.FullName,
                    IsGroupConsultation = consultation.IsGroupConsultation,
                    IsSpecialistsBoard = consultation.IsSpecialistsBoard,
                    IsCurrentDoctorMainDoctor = consultation.OnlineNutritionistId == doctorDetails.Id
                };

                // Patient-side participants are the entries with no practitioner id, plus the
                // consultation's own customer, added as an unsaved in-memory participant. For
                // example, a patient Zoe with guests Mark and Ann becomes "Ann, Mark, Zoe" after
                // sorting by full name.
                var allParticipants = consultation.ConsultationParticipants.Where(x => !x.OnlineNutritionistId.HasValue).ToList();
                allParticipants.Add(new ConsultationParticipant() { CustomerId = consultation.CustomerId, Customer = consultation.Customer });
                allParticipants = allParticipants.OrderBy(x => x.Customer.FullName).ToList();

                waitingPatient.ParticipantsNames = string.Join(", ", allParticipants.Select(x => x.Customer.FullName));
                waitingPatient.AllConsultationParticipants = allParticipants;

                // Specialist names exclude the signed-in practitioner, so the list always shows
                // the other specialists from the viewer's side.
                var participants = consultation.ConsultationParticipants.Where(x => x.OnlineNutritionistId.HasValue && x.OnlineNutritionistId != doctorDetails.Id).OrderBy(x => x.Customer.FullName).ToList();

                //Adding main doctor to participants list for all specialist conversation in Conversations tab of Client Chat Interface
                if (consultation.OnlineNutritionistId != doctorDetails.Id)
                {
                    participants.Add(new ConsultationParticipant() { CustomerId = consultation.OnlineNutritionist.CustomerId, Customer = consultation.OnlineNutritionist.Customer, OnlineNutritionistId = consultation.OnlineNutritionistId });
                }

                waitingPatient.SpecialistsNames = string.Join(", ", participants.Select(x => x.Customer.FullName));
                waitingPatient.ConsultationId = consultation.Id;
                // A null or empty reason is replaced by a localized placeholder text.
                waitingPatient.ReasonOfConsultation = !string.IsNullOrEmpty(consultation.ConsultationReason) ? consultation.ConsultationReason : _localizationService.GetResource("WaitingRoom.Consultation.Reason.None");

                // The earliest interval sets the start time, and its Location is used further down
                // for physical consultations.
                var schedulingInterval = consultation.DoctorAppointment.AppointmentIntervals.OrderBy(c => c.StartHour).FirstOrDefault();
                var date = consultation.DoctorAppointment.AppointmentDate;
                // The start is the appointment date plus the interval's start hour, and the end
                // adds the chosen type's duration in minutes. For example, a 09:30 start hour with
                // a duration of 45 gives an end of 10:15.
                var startDateTime = date + schedulingInterval?.StartHour;
                var endTime = startDateTime.Value.AddMinutes(consultation.ChosenDoctorConsultationType.Duration);
                // The server clock is converted to the user's time zone, so the comparisons below
                // treat the appointment date and hour as being in that zone.
                var currentTime = _dateTimeHelper.ConvertToUserTime(DateTime.Now, DateTimeKind.Local);
                // A consultation counts as passed only after its end time, not its start; a
                // running consultation is still not passed.
                waitingPatient.TimeOfConsultationPassed = currentTime > endTime;
                // HH gives a 24-hour clock, so 14:05 is not shown as 2:05.
                waitingPatient.TimeOfStart = string.Format("{0:HH:mm}", startDateTime);
                waitingPatient.Duration = consultation.ChosenDoctorConsultationType.Duration.ToString() + " " + _localizationService.GetResource("common.minutes");
                waitingPatient.CustomerGuid = consultation.Customer.CustomerGuid.ToString();
                waitingPatient.CustomerId = consultation.CustomerId;

                waitingPatient.ServiceType = consultation.ChosenDoctorConsultationType.GetLocalized(x => x.Title);

                // The session type's Name must exactly match a ConsultationType member name,
                // because Enum.Parse is case-sensitive here and throws ArgumentException for an
                // unknown name. The enum member's description then serves as the localization
                // resource key.
                var consultationTypeName = _onlineNutritionistService.GetOnlineNutritionistSessionTypeById(consultation.ConsultationType).Name;
                var consultationType = (ConsultationType)Enum.Parse(typeof(ConsultationType), consultationTypeName);
                waitingPatient.ConsultationType = _localizationService.GetResource(consultationType.GetDescription());
                // A location is shown only for physical consultations; the check compares the type
                // name as a string.
                if (consultationTypeName == ConsultationType.Physical.ToString())
                {
                    waitingPatient.Location = schedulingInterval.Location?.GetLocalized(x => x.Name);
                }

                // When the patient is represented by a legal supervisor, that supervisor's name is
                // shown with the row.
                var legalSupervisor = _customerService.GetLegalSupervisorByRepresentedCustomerId(consultation.CustomerId);
                if (legalSupervisor != null)
                {
                    waitingPatient.LegalSupervisor = legalSupervisor?.FullName;
                }

                // Minutes until the start are rounded up and then clamped at zero. For example, 90
                // seconds left gives 1.5, which becomes 2, while 3.2 minutes past the start gives
                // -3, which becomes 0.
                var minutesLeftFromConsultationStart = startDateTime - currentTime;
                var minutesLeft = (int)Math.Ceiling(minutesLeftFromConsultationStart.Value.TotalMinutes);
                if (minutesLeft < 0) minutesLeft = 0;
                waitingPatient.MinutesLeftInt = minutesLeft;
                waitingPatient.MinutesLeft = "in " + minutesLeft.ToString() + " min";

                // Only checks whether any file exists; the files themselves are not loaded into
                // the model.
                waitingPatient.HasFilesUploaded = _doctorService.GetConsultationFilesByConsultationId(consultation.Id).Any();
                if (model.ShowPatientQuestionnaires)
                {
                    // Every unfinished response is kept. For completed responses, only the first
                    // one returned for each questionnaire header is kept, and these are appended
                    // to the unfinished list.
                    var patientUnfinishedQuestionnaireHeadersResponses = _questionnaireService.GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes.Consultation, consultation.Id, isCompleted: false);
                    var patientfinishedQuestionnaireHeadersResponses =
                        from x in _questionnaireService.GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes.Consultation, consultation.Id, isCompleted: true)
                        group x by x.QuestionnaireHeaderId into g
                        select g.First();
                    patientUnfinishedQuestionnaireHeadersResponses.AddRange(patientfinishedQuestionnaireHeadersResponses);
                    foreach (var response in patientUnfinishedQuestionnaireHeadersResponses)
                    {
                        waitingPatient.SpecialtyDoctorQuestionnaires.Add(new PatientQuestionnaireModel()
                        {
                            QuestionnaireResponseHeaderId = response.Id,
                            QuestionnaireName = response.QuestionnaireHeader.GetLocalized(x => x.QuestionnaireName),
                            IsEditable = response.IsEditable,
                            DateOfCompletion = response.UpdatedOnUtc
                        });
                    }
                    // false sorts before true, so responses that can no longer be edited come
                    // first, each group ordered by last update time, oldest first.
                    waitingPatient.SpecialtyDoctorQuestionnaires = waitingPatient.SpecialtyDoctorQuestionnaires.OrderBy(x => x.IsEditable).ThenBy(x => x.DateOfCompletion).ToList();

                    // Questionnaire headers that are not yet assigned to this consultation are
                    // listed separately so they can be offered for assignment.
                    var patientUnassignedQuestionnaireHeadersResponses = _questionnaireService.GetUnassignedSpecialtyDoctorQuestionnaires(consultation);
                    foreach (var questionnaireHeader in patientUnassignedQuestionnaireHeadersResponses)
                    {
                        waitingPatient.UnassignedSpecialtyDoctorQuestionnaires.Add(new UnassignedSpecialtyDoctorQuestionnaireModel()
                        {
                            QuestionnaireHeaderId = questionnaireHeader.Id,
                            QuestionnaireName = questionnaireHeader.GetLocalized(x => x.QuestionnaireName)
                        });
                    }
                }
                model.WaitingPatients.Add(waitingPatient);
            }

            // The days interval is stored on the model as well as being used in the query, so the
            // view can show the same window that was queried.
            model.UpcomingAppointmentsDaysInterval = _onlinePractitionerSettings.WaitingroomFutureAppointmentsDaysInterval;
            var consultationsUpcoming = _doctorService.GetFutureAppointmentsByOnlineNutritionistId(doctorDetails.Id, model.UpcomingAppointmentsDaysInterval, true, true);

            // Upcoming rows use the same mapping as waiting rows, so a change to one loop usually
            // needs the same change in the other. This loop has no passed flag; it adds a day
            // label and a date string, and it puts the countdown text in parentheses.
            foreach (var consultation in consultationsUpcoming)
            {
                var appointment = new UpcomingAppointment()
                {
                    PatientName = consultation.Customer.FullName,
                    MainSpecialistName = consultation.OnlineNutritionist.FullName,
                    IsGroupConsultation = consultation.IsGroupConsultation,
                    IsSpecialistsBoard = consultation.IsSpecialistsBoard,
                    IsCurrentDoctorMainDoctor = consultation.OnlineNutritionistId == doctorDetails.Id
                };

                var allParticipants = consultation.ConsultationParticipants.Where(x => !x.OnlineNutritionistId.HasValue).ToList();
                allParticipants.Add(new ConsultationParticipant() { CustomerId = consultation.CustomerId, Customer = consultation.Customer });
                allParticipants = allParticipants.OrderBy(x => x.Customer.FullName).ToList();

                appointment.ParticipantsNames = string.Join(", ", allParticipants.Select(x => x.Customer.FullName));
                appointment.AllConsultationParticipants = allParticipants;

                // As in the waiting loop, the signed-in practitioner is excluded, and the main
                // doctor is appended when the viewer is not the main doctor.
                var participants = consultation.ConsultationParticipants.Where(x => x.OnlineNutritionistId.HasValue && x.OnlineNutritionistId != doctorDetails.Id).OrderBy(x => x.Customer.FullName).ToList();

                //Adding main doctor to participants list for all specialist conversation in Conversations tab of Client Chat Interface
                if (consultation.OnlineNutritionistId != doctorDetails.Id)
                {
                    participants.Add(new ConsultationParticipant() { CustomerId = consultation.OnlineNutritionist.CustomerId, Customer = consultation.OnlineNutritionist.Customer, OnlineNutritionistId = consultation.OnlineNutritionistId });
                }

                appointment.SpecialistsNames = string.Join(", ", participants.Select(x => x.Customer.FullName));
                appointment.ConsultationId = consultation.Id;
                appointment.ReasonOfConsultation = !string.IsNullOrEmpty(consultation.ConsultationReason) ? consultation.ConsultationReason : _localizationService.GetResource("WaitingRoom.Consultation.Reason.None");

                var schedulingInterval = consultation.DoctorAppointment.AppointmentIntervals.OrderBy(c => c.StartHour).FirstOrDefault();

                // The start time is built from the appointment date and the earliest interval's
                // start hour, as in the waiting loop, but here as a plain DateTime rather than a
                // nullable one.
                DateTime timeOfstart = consultation.DoctorAppointment.AppointmentDate + schedulingInterval.StartHour;
                appointment.TimeOfStart = string.Format("{0:HH:mm}", timeOfstart);
                appointment.Duration = consultation.ChosenDoctorConsultationType.Duration.ToString() + " " + _localizationService.GetResource("common.minutes");
                appointment.CustomerGuid = consultation.Customer.CustomerGuid.ToString();
                appointment.CustomerId = consultation.CustomerId;
                // The day label compares against the server's local date. Only today and tomorrow
                // get a label; other dates leave DayOfConsultation unset and rely on
                // AppointmentDate.
                if (consultation.DoctorAppointment.AppointmentDate.Date == DateTime.Today)
                    appointment.DayOfConsultation = _localizationService.GetResource("common.today");
                else if (consultation.DoctorAppointment.AppointmentDate.Date == DateTime.Today.AddDays(1))
                    appointment.DayOfConsultation = _localizationService.GetResource("common.tomorrow");
                // The countdown works as above, for example 125.4 minutes becomes 126, and any
                // negative value becomes 0.
                var currentTime = _dateTimeHelper.ConvertToUserTime(DateTime.Now, DateTimeKind.Local);
                var minutesLeftFromConsultationStart = timeOfstart - currentTime;
                var minutesLeft = (int)Math.Ceiling(minutesLeftFromConsultationStart.TotalMinutes);
                if (minutesLeft < 0) minutesLeft = 0;
                appointment.MinutesLeftInt = minutesLeft;
                appointment.MinutesLeft = "(in " + minutesLeft.ToString() + " min)";
                // The date is formatted day first with dashes, whatever the current culture.
                appointment.AppointmentDate = consultation.DoctorAppointment.AppointmentDate.ToString("dd-MM-yyyy");
                appointment.ServiceType = consultation.ChosenDoctorConsultationType.GetLocalized(x => x.Title);

                // Subject to the same exact-name rule as the waiting loop; a session type name
                // that does not match the enum stops the whole page with an exception.
                var consultationTypeName = _onlineNutritionistService.GetOnlineNutritionistSessionTypeById(consultation.ConsultationType).Name;
                var consultationType = (ConsultationType)Enum.Parse(typeof(ConsultationType), consultationTypeName);
                appointment.ConsultationType = _localizationService.GetResource(consultationType.GetDescription());
                if (consultationTypeName == ConsultationType.Physical.ToString())
                {
                    appointment.Location = schedulingInterval.Location?.GetLocalized(x => x.Name);
                }

                var legalSupervisor = _customerService.GetLegalSupervisorByRepresentedCustomerId(consultation.CustomerId);
                if (legalSupervisor != null)
                {
                    appointment.LegalSupervisor = legalSupervisor?.FullName;
                }

                appointment.HasFilesUploaded = _doctorService.GetConsultationFilesByConsultationId(consultation.Id).Any();

                // This builds the questionnaire lists in the same way as for waiting rows:
                // unfinished responses first in the list, then the first completed response per
                // header, then sorting and the unassigned headers.
                if (model.ShowPatientQuestionnaires)
                {
                    var patientUnfinishedQuestionnaireHeadersResponses = _questionnaireService.GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes.Consultation, consultation.Id, isCompleted: false);
                    var patientfinishedQuestionnaireHeadersResponses =
                        from x in _questionnaireService.GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes.Consultation, consultation.Id, isCompleted: true)
                        group x by x.QuestionnaireHeaderId into g
                        select g.First();
                    patientUnfinishedQuestionnaireHeadersResponses.AddRange(patientfinishedQuestionnaireHeadersResponses);
                    foreach (var response in patientUnfinishedQuestionnaireHeadersResponses)
                    {
                        appointment.SpecialtyDoctorQuestionnaires.Add(new PatientQuestionnaireModel()
                        {
                            QuestionnaireResponseHeaderId = response.Id,
                            QuestionnaireName = response.QuestionnaireHeader.GetLocalized(x => x.QuestionnaireName),
                            IsEditable = response.IsEditable,
                            DateOfCompletion = response.UpdatedOnUtc
                        });
                    }
                    appointment.SpecialtyDoctorQuestionnaires = appointment.SpecialtyDoctorQuestionnaires.OrderBy(x => x.IsEditable).ThenBy(x => x.DateOfCompletion).ToList();

                    var patientUnassignedQuestionnaireHeadersResponses = _questionnaireService.GetUnassignedSpecialtyDoctorQuestionnaires(consultation);
                    foreach (var questionnaireHeader in patientUnassignedQuestionnaireHeadersResponses)
                    {
                        appointment.UnassignedSpecialtyDoctorQuestionnaires.Add(new UnassignedSpecialtyDoctorQuestionnaireModel()
                        {
                            QuestionnaireHeaderId = questionnaireHeader.Id,
                            QuestionnaireName = questionnaireHeader.GetLocalized(x => x.QuestionnaireName)
                        });
                    }
                }

                model.UpcomingAppointments.Add(appointment);
            }

            // Messages are prepared for the practitioner's linked customer id, and the count is
            // taken from the prepared result.
            model.PatientsMessages = PreparePatientMessages(doctorDetails.CustomerId);
            model.PatientMessagesCount = model.PatientsMessages.Count();
            model.SpecialistCustomerId = _workContext.CurrentCustomer.Id;

            // These warnings are evaluated only when the practitioner is using their own session,
            // so impersonated views skip all four queries and leave the flags at their defaults.
            if (_workContext.OriginalCustomerIfImpersonated == null)
            {
                // Finished consultation ids are gathered once and reused for both the medical
                // report check and the medical document check.
                var finishedConsultationIds = _doctorService.GetFinishedConsultationsIds(doctorDetails.Id);
                // isMandatoryToChoose is passed as true, limiting the check to medical report
                // questionnaires marked as mandatory to choose.
                model.HasUnfinishedMedicalReports = _questionnaireService.HasUnfinishedQuestionnaire(finishedConsultationIds, QuestionnaireTypes.MedicalReport, isMandatoryToChoose: true);
                // This setting is read directly by its key string, not through the injected
                // settings object, so renaming the key breaks this lookup without any compile
                // error.
                var medicalDocumentsEnabled = _settingService.GetSettingByKey<bool>("onlinepractitionersettings.medicaldocumentsenabled");
                if (medicalDocumentsEnabled)
                {
                    model.ShowMedicalDocumentsWarning = _questionnaireService.HasUnfinishedMedicalDocuments(finishedConsultationIds, true);
                }

                // Warns when any past consultation of this practitioner is still open.
                model.ShowOpenedConsultationsWarning = _doctorService.GetPastOpenedConsultations(doctorDetails.Id).Any();
            }

            model.DisplaySendFileButton = _onlinePractitionerSettings.DisplaySendFileButton;

            // Renders the action's default view with the fully populated model.
            return View(model);
        }
    }
}
