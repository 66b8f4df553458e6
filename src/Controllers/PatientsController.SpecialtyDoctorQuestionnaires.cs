/*
 * Handles two posted, authorized requests about specialty-doctor questionnaires on a consultation.
 * The assignment action runs a chain of checks: questionnaire, consultation, caller's ownership,
 * no existing assignment, and a configured doctor/topic pairing. Only after every check passes
 * does it create responses and send notifications for each patient-side person. The answers action
 * loads a customer's specialty-doctor responses for a consultation and either delegates to
 * SpecialtyDoctorQuestionnaireAnswers for a single one or renders a list partial into JSON. Checks
 * fail with a JSON object holding Success false and a localized Message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Questionnaire;
using Nop.Services.Common;
using Nop.Services.Localization;
using Nop.Web.Controllers;

namespace Doctor.Controllers
{
    public partial class PatientsController : BasePublicController
    {
        /// <summary>
        /// Each guard returns before anything is inserted, so a failed request leaves no response
        /// headers, emails or inbox messages behind.
        /// </summary>
        [HttpPost]
        [Authorize]
        public ActionResult AssignSpecialtyDoctorQuestionnaireToConsultation(int questionnaireHeaderId, int consultationId)
        {
            var questionnaireHeader = _questionnaireService.GetQuestionnaireById(questionnaireHeaderId);
            if (questionnaireHeader == null)
            {
                return Json(new
                {
                    Success = false,
                    Message = _localizationService.GetResource("PatientQuestionnaire.None")
                });
            }

            var consultation = _doctorService.GetConsultationById(consultationId);
            if (consultation == null)
            {
                return Json(new
                {
                    Success = false,
                    Message = _localizationService.GetResource("Consultation.None")
                });
            }

            // The signed-in customer must map to a nutritionist record whose Id matches the
            // consultation's nutritionist; a missing record and a foreign consultation both get
            // the same message.
            var onlineNutritionist =
                _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            
            if (onlineNutritionist == null || consultation.OnlineNutritionistId != onlineNutritionist.Id)
            {
                return Json(new
                {
                    Success = false,
                    Message = _localizationService.GetResource("Questionnaire.SpecialtyDoctor.Assign.WrongConsultation")
                });
            }

            // This duplicate check comes before any insert, so posting the same questionnaire and
            // consultation twice fails the second time instead of creating a second set.
            var specialtyDoctorQuestionnaireAlreadyAssigned =
                _questionnaireService.IsSpecialtyDoctorQuestionnaireAssignedToConsultation(questionnaireHeaderId,
                    consultationId);
            if (specialtyDoctorQuestionnaireAlreadyAssigned)
            {
                return Json(new
                {
                    Success = false,
                    Message = _localizationService.GetResource("Questionnaire.SpecialtyDoctor.AlreadyAssigned")
                });
            }

            // The topic comes from the consultation's chosen consultation type through its topic
            // mapping, and is used to check that the questionnaire is configured for this
            // nutritionist and topic.
            var consultationTopicId =
                consultation.ChosenDoctorConsultationType.OnlineNutritionistTopicMapping.OnlineNutritionistTopicId;

            var questionnaireAssignedToDoctor =
                _questionnaireService.IsSpecialtyDoctorQuestionnaireAssignedToDoctorAndSpecialty(
                    questionnaireHeaderId, onlineNutritionist.Id, consultationTopicId);

            if (!questionnaireAssignedToDoctor)
            {
                return Json(new
                {
                    Success = false,
                    Message =
                        _localizationService.GetResource(
                            "Questionnaire.SpecialtyDoctor.NotAssignedToDoctorAndSpecialty")
                });
            }

            var consultationStartDate = consultation.GetAppointmentDateAndHour();

            // Participants with a null OnlineNutritionistId are treated as patient-side; those
            // with one set are left out of the recipients.
            List<Nop.Core.Domain.Customers.Customer> customersToAssignQuestionnaire =
                consultation.ConsultationParticipants
                    .Where(x => x.OnlineNutritionistId == null)
                    .Select(x => x.Customer)
                    .ToList();
            
            // The booking customer is appended after the filter, so two patient-side participants
            // plus the booker give three headers, three emails and three inbox messages.
            customersToAssignQuestionnaire.Add(consultation.Customer);

            foreach (Nop.Core.Domain.Customers.Customer c in customersToAssignQuestionnaire)
            {
                // The same customer is both assignee and subject, and IsEditable starts true.
                QuestionnaireResponseHeader questionnaireResponseHeaderToInsert = new QuestionnaireResponseHeader()
                {
                    QuestionnaireHeaderId = questionnaireHeaderId,
                    ConsultationId = consultationId,
                    AssignedToId = c.Id,
                    ForCustomerId = c.Id,
                    IsEditable = true,
                    CreatedOnUtc = DateTime.UtcNow,
                    UpdatedOnUtc = DateTime.UtcNow
                };
                _questionnaireService.InsertQuestionnaireResponseHeader(questionnaireResponseHeaderToInsert);

                // Language falls back from the customer's LanguageId attribute for the current
                // store to the default admin language, and drives both the email and the localized
                // inbox texts.
                var customerLanguageId =
                    c.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id) ??
                    _localizationSettings.DefaultAdminLanguageId;

                _workflowMessageService.SendCustomerNewSpecialtyDoctorQuestionnaireAssignedEmail(
                    consultation,
                    customerLanguageId, c);

                // Category and category type ids are looked up by system name; the
                // null-conditional leaves them null when no match exists. The body fills its
                // placeholders with the nutritionist name, consultation Id, start as "dd/MM/yyyy,
                // HH:mm" (empty when the start is null) and the store URL.
                MessageInbox message = new MessageInbox
                {
                    MessageInboxCategoryId = _messageInboxService
                        .GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.Questionnaires.ToString())
                        ?.Id,
                    MessageInboxCategoryTypeId =
                        _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes
                            .UserReceivesNewQuestionnaires.ToString())?.Id,
                    Subject = string.Format(
                        _localizationService.GetResource("Questionnaire.SpecialtyDoctor.Assigned.NotificationSubject",
                            customerLanguageId)
                        , onlineNutritionist.FullName),
                    Body = string.Format(
                        _localizationService.GetResource("Questionnaire.SpecialtyDoctor.Assigned.NotificationBody",
                            customerLanguageId)
                        , onlineNutritionist.FullName, consultation.Id, consultationStartDate?.ToString("dd/MM/yyyy, HH:mm"), _storeContext.CurrentStore.Url),
                    CreatedOnUtc = DateTime.UtcNow,
                    ToUserId = c.Id,
                    Notification = true
                };

                _messageInboxService.InsertMessage(message);
                // After storing the message, the customer's notifications for that category type
                // are refreshed, keyed by their GUID string and Id.
                _notificationsHubService.UpdateCustomerNotificationsByType(c.CustomerGuid.ToString(), c.Id,
                    message.MessageInboxCategoryTypeId);
            }

            // Success is reported only after every recipient has been processed.
            return Json(new
            {
                Success = true
            });
        }

        /// <summary>
        /// CanViewPatient gates access before any response is loaded.
        /// </summary>
        [HttpPost]
        [Authorize]
        public ActionResult SpecialtyDoctorQuestionnaireAnswersByConsultationId(int consultationId, int customerId)
        {
            if (!CanViewPatient(customerId))
                return new HttpUnauthorizedResult();

            List<QuestionnaireResponseHeader> questionnaireResponses =
                _questionnaireService.GetQuestionnaireResponseHeadersByConsultationIdAndType(
                    QuestionnaireTypes.SpecialtyDoctor, consultationId, false, false, customerId);

            // Exactly one response goes straight to the single-questionnaire answers action; zero
            // responses fall through and render an empty list.
            if (questionnaireResponses.Count == 1)
            {
                return SpecialtyDoctorQuestionnaireAnswers(questionnaireResponses.FirstOrDefault().Id);
            }

            // OrderBy on a bool puts false first, so non-editable responses come before editable
            // ones, each group oldest update first.
            questionnaireResponses = questionnaireResponses
                .OrderBy(x => x.IsEditable)
                .ThenBy(x => x.UpdatedOnUtc).ToList();

            List<Nop.Services.Questionnaire.Questionnaire> questionnaireList =
                new List<Nop.Services.Questionnaire.Questionnaire>();

            foreach (QuestionnaireResponseHeader qr in questionnaireResponses)
            {
                // Each response is built into a questionnaire in that sorted order, which the
                // partial receives unchanged.
                questionnaireList.Add(_questionnaireService.BuildQuestionnaire(qr));
            }

            return Json(new
            {
                Html = RenderPartialViewToString("_SpecialtyDoctorQuestionnairesList",
                    questionnaireList)
            });
        }
    }
}
