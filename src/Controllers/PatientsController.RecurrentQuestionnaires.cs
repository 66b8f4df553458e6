/*
 * Serves a doctor's patient screens: sending medical letters, showing questionnaire answers and
 * managing recurring questionnaire assignments for a patient. The letter actions check the text
 * length and pass the model to SendMedicalDocumentsForConsultation with a letter type, then answer
 * with JSON success or error. The questionnaire actions load data through _questionnaireService
 * and return a partial view rendered to a string inside JSON. For recurrences, the Prepare methods
 * fill dropdowns and list rows, and AssignRecurrence validates input, stores a new association,
 * notifies the patient and returns both lists re-rendered. Weekday numbers are 1-based positions
 * in CommonHelper.GetAllWeekDays, and the dropdown, the list and the notification all share that
 * mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nop.Core;
using Nop.Core.Domain;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Questionnaire;
using Nop.Core.Domain.Doctor;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Doctors;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Questionnaire;
using Nop.Web.Controllers;
using System.Web.Mvc;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Services.OnlineNutritionists;
using Nop.Web.Framework.Mvc;
using Doctor.Models;
using Nop.Core.Domain.Localization;
using Nop.Web.Models.Questionnaire;

namespace Doctor.Controllers
{
    public partial class PatientsController : BasePublicController
    {
        #region Medical Document

        public ActionResult SendMedicalRecommendations(MedicalDocumentModel medicalDocumentModel)
        {
            // The letter body is required, and a blank or whitespace-only body is rejected before
            // any length check.
            if (String.IsNullOrWhiteSpace(medicalDocumentModel.LetterContent))
            {
                return Json(new { success = false, message = _localizationService.GetResource("RequiredFields.Error") });
            }

            // The optional fields use ?. so a null field skips its check, because null > 500
            // evaluates to false. Only LetterContent has the larger limit of 1000.
            if (medicalDocumentModel.ReasonMedicalHistory?.Length > 500 ||
                medicalDocumentModel.Diagnosis?.Length > 500 ||
                medicalDocumentModel.ClinicalExam?.Length > 500 ||
                medicalDocumentModel.LetterContent?.Length > 1000)
            {
                return Json(new { success = false, message = _localizationService.GetResource("MedicalDocuments.InternalLetter.Observations.TooLong") });
            }

            // A non-empty string from the helper is treated as a user-facing error, and an empty
            // or null string means the letter was sent.
            var error = SendMedicalDocumentsForConsultation(medicalDocumentModel, MedicalDocumentTypeName.ExternalLetter);

            if (!String.IsNullOrWhiteSpace(error))
            {
                return Json(new { success = false, message = error });
            }

            return Json(new { success = true, message = "Success" });
        }
        public ActionResult SendMedicalRecommendationsConclusions(MedicalDocumentModel medicalDocumentModel)
        {
            if (String.IsNullOrWhiteSpace(medicalDocumentModel.LetterContent))
            {
                return Json(new { success = false, message = _localizationService.GetResource("RequiredFields.Error") });
            }

            // Unlike SendMedicalRecommendations, the limit comes from settings rather than a fixed
            // number, and only LetterContent is measured.
            var completionCharactersQty = _onlinePractitionerSettings.MedicalDocumentInputCharacterLimit;

            if (medicalDocumentModel.LetterContent.Length > completionCharactersQty)
            {
                return Json(new { success = false, message = _localizationService.GetResource("MedicalDocuments.InternalLetter.Observations.TooLong") });
            }

            var error = SendMedicalDocumentsForConsultation(medicalDocumentModel, MedicalDocumentTypeName.ConclusionsLetter);

            if (!String.IsNullOrWhiteSpace(error))
            {
                return Json(new { success = false, message = error });
            }

            return Json(new { success = true, message = "Success" });
        }

        #endregion

        #region Recurrent Questionnaires

        [HttpPost]
        [Authorize]
        public ActionResult SpecialtyDoctorQuestionnaireAnswers(int questionnaireResponseHeaderId)
        {
            // An empty questionnaire is the default, so the partial always gets a model even when
            // the header id matches nothing.
            var survey = new Nop.Services.Questionnaire.Questionnaire();
            var questionnaireResponseHeader = _questionnaireService.GetQuestionnaireResponseHeaderById(questionnaireResponseHeaderId);

            // Access is checked against the patient the responses belong to, and only when the
            // header exists. A missing header falls through and renders the empty survey.
            if (questionnaireResponseHeader != null && !CanViewPatient(questionnaireResponseHeader.ForCustomerId))
                return new HttpUnauthorizedResult();

            if (questionnaireResponseHeader != null)
            {
                survey = _questionnaireService.BuildQuestionnaire(questionnaireResponseHeader, false, false);
            }

            return Json(new { status = RenderPartialViewToString("_SpecialtyDoctorQuestionnaireAnswers", survey) });
        }

        [HttpPost]
        [Authorize]
        public ActionResult UnassignedSpecialtyDoctorQuestionnaire(int questionnaireHeaderId, int consultationId)
        {
            var questionnaireHeader = _questionnaireService.GetQuestionnaireById(questionnaireHeaderId);

            // Stays null when the header is not found, and the partial view then receives a null
            // model.
            Nop.Services.Questionnaire.Questionnaire questionnaire = null;

            if (questionnaireHeader != null)
            {
                questionnaire = _questionnaireService.BuildQuestionnaire(questionnaireHeader);
                questionnaire.ConsultationId = consultationId;
                var consultation = _doctorService.GetConsultationById(consultationId);
                // A missing consultation gives a null doctor id, which makes
                // IsCurrentDoctorMainDoctor false below.
                var assignedDoctorId = consultation?.OnlineNutritionistId;
                var loggedDoctor = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
                var currentDoctorId = loggedDoctor?.Id;
                // True only when both ids are present and equal. A logged-in customer who is not a
                // nutritionist yields a null id and so false.
                questionnaire.IsCurrentDoctorMainDoctor = assignedDoctorId.HasValue && currentDoctorId.HasValue && assignedDoctorId == currentDoctorId;
                questionnaire.MainSpecialistName = consultation?.OnlineNutritionist?.FullName;
                questionnaire.ForGroupConsultation = consultation?.IsGroupConsultation ?? false;
                questionnaire.NotAnswered = false;
                // Editing is allowed only for questionnaires whose type system name matches the
                // SpecialtyDoctor enum name.
                questionnaire.IsEditable = questionnaireHeader.QuestionnaireType.SystemName == QuestionnaireTypes.SpecialtyDoctor.ToString();
            }

            return Json(new { status = RenderPartialViewToString("_UnassignedSpecialtyDoctorQuestionnaire", questionnaire) });
        }

        [HttpPost]
        [Authorize]
        public ActionResult GetRecurrentQuestionnaireAnswersForQuestion(int questionnaireId, int sectionId, int questionId, int customerId)
        {
            // The patient id comes from the request, so this check is what limits which patient's
            // answers can be read.
            if (!CanViewPatient(customerId))
                return new HttpUnauthorizedResult();

            var result = _questionnaireService.GetRecurrentQuestionnaireAnswers(questionnaireId, sectionId, questionId, customerId);

            return Json(new { status = RenderPartialViewToString("_RecurrentQuestionnaireAnswersList", result) });
        }

        [HttpPost]
        [Authorize]
        public ActionResult ViewUnassignedRecurrentQuestionnaire(int questionnaireHeaderId)
        {
            var questionnaireHeader = _questionnaireService.GetQuestionnaireById(questionnaireHeaderId);

            // Stays null when the header id matches nothing, and the view is rendered with a null
            // model.
            Nop.Services.Questionnaire.Questionnaire questionnaire = null;

            if (questionnaireHeader != null)
            {
                questionnaire = _questionnaireService.BuildQuestionnaire(questionnaireHeader);
            }

            return Json(new { status = RenderPartialViewToString("_RecurrentQuestionnaireView", questionnaire) });
        }
        [HttpGet]
        [Authorize]
        public ActionResult GetQuestionnaireRecurrence(int recurrenceId)
        {
            var recurrence = _questionnaireService.GetQuestionnaireRecurrenceById(recurrenceId);

            if (recurrence != null)
            {
                // Dates are short-date strings with every '.' replaced by '/', so a culture that
                // prints dd.MM.yyyy yields dd/MM/yyyy. GET is allowed for this JSON response
                // through AllowGet.
                return Json(new { success = true, questionnaireId = recurrence.QuestionnaireId, questionnaireName = recurrence.Questionnaire.GetLocalized(qst => qst.QuestionnaireName), type = recurrence.RecurrenceType, day = recurrence.RecurrenceDay, fromDate = recurrence.FromDate.ToShortDateString().Replace('.', '/'), toDate = recurrence.ToDate.ToShortDateString().Replace('.', '/') }, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(new { success = false, message = _localizationService.GetResource("Assign.Recurrence.NoQuestionnaire") }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Returns the rendered list rather than an ActionResult, so AssignRecurrence can embed the
        /// markup in its JSON response.
        /// </summary>
        public string GetUnassignedRecurrentQuestionnairesForCustomer(int customerId, int doctorId)
        {
            var result = new List<QuestionnaireHeader>();
            // The doctor's topic ids are passed so the service can limit questionnaires to those
            // topics.
            var associatedTopicIds = _onlineNutritionistService.GetOnlineNutritionistTopicIdsByNutritionistId(doctorId);
            var unassignedRecurrent = _questionnaireService.GetUnassignedRecurrentQuestionnaires(customerId, doctorId, associatedTopicIds);

            foreach (var item in unassignedRecurrent)
            {
                result.Add(item);
            }

            return RenderPartialViewToString("../Patients/_UnassignedRecurrentQuestionnairesList", result);
        }

        public string GetAssignedRecurrentQuestionnairesForCustomer(int customerId, int doctorId)
        {
            var result = PrepareAssignedRecurrentQuestionnaires(customerId, doctorId);

            return RenderPartialViewToString("../Patients/_AssignedRecurrentQuestionnairesList", result);
        }

        /// <summary>
        /// Fills the patient model in place and appends to its existing lists, so calling it twice
        /// on one model would duplicate entries.
        /// </summary>
        public void PrepareCustomerUnassignedQuestionnaires(int customerId, PatientModel patientModel, int doctorId)
        {
            var associatedTopicIds = _onlineNutritionistService.GetOnlineNutritionistTopicIdsByNutritionistId(doctorId);
            var unassignedRecurrent = _questionnaireService.GetUnassignedRecurrentQuestionnaires(customerId, doctorId, associatedTopicIds);

            // A placeholder entry with value 0 goes first, so nothing is preselected. Its id is 0
            // and matches no questionnaire.
            patientModel.QuestionnaireRecurrenceModel.UnassignedRecurrentQuestionnaires.Add(new SelectListItem() { Text = _localizationService.GetResource("Recurrent.Questionnaires.Select.Title"), Value = "0" });

            foreach (var item in unassignedRecurrent)
            {
                // Overwrites the name on the returned entity in memory with the localized one, so
                // the plain list also shows localized names.
                item.QuestionnaireName = item.GetLocalized(qst => qst.QuestionnaireName);
                patientModel.UnassignedRecurrentQuestionnairesList.Add(item);
                patientModel.QuestionnaireRecurrenceModel.UnassignedRecurrentQuestionnaires.Add(new SelectListItem() { Text = item.GetLocalized(qst => qst.QuestionnaireName), Value = item.Id.ToString() });
            }

            // Each RecurrenceTypes value becomes an option whose value is its integer and whose
            // text is the localized resource named by its description.
            foreach (var item in Enum.GetValues(typeof(RecurrenceTypes)))
            {
                patientModel.QuestionnaireRecurrenceModel.AvailableRecurrenceTypes.Add(new SelectListItem() { Value = ((int)item).ToString(), Text = _localizationService.GetResource(EnumHelper.GetDescription((RecurrenceTypes)item)) });
            }

            var allDays = CommonHelper.GetAllWeekDays();

            // Option values are 1-based, so position 0 in GetAllWeekDays gets value "1".
            // PrepareAssignedRecurrentQuestionnaires and AssignRecurrence subtract 1 to read the
            // same entry.
            for (int i = 0; i < allDays.Count; i++)
            {
                patientModel.QuestionnaireRecurrenceModel.RecurrentWeekDays.Add(new SelectListItem() { Text = allDays[i].Item2, Value = (i + 1).ToString() });
            }

            // Offers 1 to 31 whatever the month, so month length is not considered here.
            for (int i = 1; i <= 31; i++)
            {
                patientModel.QuestionnaireRecurrenceModel.RecurrentMonthDays.Add(new SelectListItem() { Text = i.ToString(), Value = i.ToString() });
            }
        }

        /// <summary>
        /// Builds one display row per assigned recurrence for the given patient and doctor, limited
        /// by the doctor's topic ids.
        /// </summary>
        public List<QuestionnaireRecurrenceItemModel> PrepareAssignedRecurrentQuestionnaires(int customerId, int doctorId)
        {
            var result = new List<QuestionnaireRecurrenceItemModel>();
            var associatedTopicIds = _onlineNutritionistService.GetOnlineNutritionistTopicIdsByNutritionistId(doctorId);
            var assignedRecurrent = _questionnaireService.GetAssignedRecurrentQuestionnaires(customerId, doctorId, associatedTopicIds);
            var allDays = CommonHelper.GetAllWeekDays();

            foreach (var item in assignedRecurrent)
            {
                // Types other than Weekly and Monthly keep "-" as the day text.
                var recurrenceDayName = "-";

                switch (item.RecurrenceType)
                {
                    case (int)RecurrenceTypes.Weekly:
                        // RecurrenceDay is 1-based. For example, a stored day of 3 reads
                        // allDays[2]. A null day throws here through .Value.
                        recurrenceDayName = allDays[item.RecurrenceDay.Value - 1].Item2;
                        break;
                    case (int)RecurrenceTypes.Monthly:
                        recurrenceDayName = item.RecurrenceDay.ToString();
                        break;
                }

                result.Add(new QuestionnaireRecurrenceItemModel()
                {
                    RecurrenceAssociationId = item.Id,
                    QuestionnaireName = item.Questionnaire.GetLocalized(qst => qst.QuestionnaireName),
                    RecurrenceTypeName = _localizationService.GetResource(EnumHelper.GetDescription((RecurrenceTypes)item.RecurrenceType)),
                    RecurrenceDayName = recurrenceDayName,
                    FromDate = item.FromDate.ToShortDateString().Replace('.', '/'),
                    ToDate = item.ToDate.ToShortDateString().Replace('.', '/'),
                    Active = item.FromDate <= DateTime.UtcNow.Date && item.ToDate >= DateTime.UtcNow.Date
                });
            }

            return result;
        }

        [HttpPost]
        [Authorize]
        public ActionResult AssignRecurrence(QuestionnaireRecurrenceModel model)
        {
            // An invalid model skips all work and ends with the generic common.error response.
            if (ModelState.IsValid)
            {
                try
                {
                    var customer = _customerService.GetCustomerById(model.CustomerId);

                    if (customer == null)
                    {
                        return Json(new { success = false, message = _localizationService.GetResource("Assign.Recurrence.NoPatient") });
                    }

                    var doctor = _onlineNutritionistService.GetOnlineNutritionistById(model.DoctorId);

                    // The doctor must exist and belong to the logged-in customer, so one doctor
                    // cannot assign in another's name.
                    if (doctor == null || doctor.CustomerId != _workContext.CurrentCustomer.Id)
                    {
                        return Json(new { success = false, message = _localizationService.GetResource("Assign.Recurrence.NoDoctor") });
                    }

                    var questionnaire = _questionnaireService.GetQuestionnaireById(model.QuestionnaireId);

                    if (questionnaire == null)
                    {
                        return Json(new { success = false, message = _localizationService.GetResource("Assign.Recurrence.NoQuestionnaire") });
                    }

                    // Equal dates pass, and only an end before the start is rejected.
                    if (model.ToDate < model.FromDate)
                    {
                        return Json(new { success = false, message = _localizationService.GetResource("Assign.Recurrence.Date.Error") });
                    }

                    // A weekly day must be present and no more than 7, matching the seven 1-based
                    // options built from GetAllWeekDays.
                    if (model.RecurrenceType == (int)RecurrenceTypes.Weekly && (model.RecurrenceDay == null || model.RecurrenceDay > 7))
                    {
                        return Json(new { success = false, message = _localizationService.GetResource("Assign.Recurrence.Day.Error") });
                    }

                    // A monthly day must be present and no more than 31. Shorter months are not
                    // checked.
                    if (model.RecurrenceType == (int)RecurrenceTypes.Monthly && (model.RecurrenceDay == null || model.RecurrenceDay > 31))
                    {
                        return Json(new { success = false, message = _localizationService.GetResource("Assign.Recurrence.Day.Error") });
                    }

                    // A Single recurrence must start after today's date and end after the current
                    // time. Both are compared with local DateTime.Today, not UTC.
                    if (model.RecurrenceType == (int)RecurrenceTypes.Single && (model.FromDate.Date <= DateTime.Today || model.ToDate <= DateTime.Today))
                    {
                        return Json(new { success = false, message = _localizationService.GetResource("Assign.Recurrent.Dates.Error") });
                    }

                    // Only one live assignment per patient and questionnaire is expected. The
                    // lookup decides between a duplicate error and an edit.
                    var existentRecurrence = _questionnaireService.GetRecurrentQuestionnaireAssigned(model.CustomerId, model.QuestionnaireId);

                    if (existentRecurrence != null)
                    {
                        // Editing does not change the old row. It is stamped with InvalidatedOnUtc
                        // and kept, and a fresh association is inserted below with the new values.
                        if (model.EditRecurrence)
                        {
                            existentRecurrence.InvalidatedOnUtc = DateTime.UtcNow;

                            _questionnaireService.UpdateQuestionnaireRecurrenceDoctorAssociation(existentRecurrence);
                        }
                        else
                        {
                            return Json(new { success = false, message = _localizationService.GetResource("Assign.Recurrence.Already.Assigned") });
                        }
                    }

                    // InvalidatedOnUtc is null, which marks this association as the current one
                    // for the patient and questionnaire.
                    var newRecurrence = new QuestionnaireRecurrenceDoctorAssociation()
                    {
                        QuestionnaireId = model.QuestionnaireId,
                        CustomerId = model.CustomerId,
                        DoctorId = model.DoctorId,
                        RecurrenceType = model.RecurrenceType,
                        RecurrenceDay = model.RecurrenceDay,
                        FromDate = model.FromDate,
                        ToDate = model.ToDate,
                        CreatedOnUtc = DateTime.UtcNow,
                        InvalidatedOnUtc = null,
                    };

                    _questionnaireService.InsertQuestionnaireRecurrenceDoctorAssociation(newRecurrence);

                    // Messages use the patient's saved language for this store and fall back to
                    // the default admin language when none is set.
                    var languageId = customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id) ?? _localizationSettings.DefaultAdminLanguageId;

                    var recurrenceType = _localizationService.GetResource(EnumHelper.GetDescription((RecurrenceTypes)newRecurrence.RecurrenceType), languageId, true);
                    // Starts as the localized type name. Weekly and Monthly append the day, giving
                    // text such as "<type>, <weekday name>" or "<type>, 15".
                    var recurrenceDayName = recurrenceType;

                    switch (newRecurrence.RecurrenceType)
                    {
                        case (int)RecurrenceTypes.Weekly:
                            var allDays = CommonHelper.GetAllWeekDays(languageId);
                            // Uses the same 1-based index as the list view, but with day names in
                            // the patient's language.
                            recurrenceDayName = $"{recurrenceDayName}, {allDays[newRecurrence.RecurrenceDay.Value - 1].Item2}";
                            break;
                        case (int)RecurrenceTypes.Monthly:
                            recurrenceDayName = $"{recurrenceDayName}, {newRecurrence.RecurrenceDay.ToString()}";
                            break;
                    }

                    // The inbox message is a notification from the doctor to the patient. Its
                    // category and category type ids are null when no entry with the given system
                    // name exists.
                    var messageToInsert = new MessageInbox()
                    {
                        CreatedOnUtc = DateTime.UtcNow,
                        ReadByReceiver = false,
                        Notification = true,
                        DeletedBySender = false,
                        DeletedByReceiver = false,
                        ToUserId = customer.Id,
                        MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.ViewAndRespond.ToString())?.Id,
                        Subject = _localizationService.GetResource("Recurrence.Notification.Title", languageId),
                        Body = string.Format(_localizationService.GetResource("Recurrence.Notification.Body", languageId),
                            doctor.FullName,
                            newRecurrence.Questionnaire.GetLocalized(q => q.QuestionnaireName, languageId, true), //questionnaire name
                            recurrenceDayName, //type
                            newRecurrence.FromDate.ToShortDateString().Replace(".", "/"), //date from
                            newRecurrence.ToDate.ToShortDateString().Replace(".", "/")//date to
                            ),
                        MessageInboxCategoryTypeId = _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.Nutritionist.ToString())?.Id,
                        PreviousMessageId = 0
                    };

                    // The message must be inserted before the hub update so the patient's
                    // notification count can include it.
                    _messageInboxService.InsertMessage(messageToInsert);

                    // Pushes a notification refresh to the patient, keyed by customer GUID and id,
                    // for the message's category type.
                    _notificationsHubService.UpdateCustomerNotificationsByType(customer.CustomerGuid.ToString(), customer.Id, messageToInsert.MessageInboxCategoryTypeId);

                    // Sends the recurrence change to the patient through the workflow message
                    // service, using the same day text and language as the inbox message.
                    _workflowMessageService.SendRecurrentQuestionnaireChanges(customer, newRecurrence, recurrenceDayName, languageId);

                    // The response carries both lists re-rendered, so the page can replace them
                    // without another request.
                    return Json(new { success = true, message = _localizationService.GetResource("Assign.Recurrence.Success"), unassignedRecurrent = GetUnassignedRecurrentQuestionnairesForCustomer(model.CustomerId, model.DoctorId), assignedRecurrent = GetAssignedRecurrentQuestionnairesForCustomer(model.CustomerId, model.DoctorId) });
                }
                catch (Exception ex)
                {
                    // Any exception, including one thrown after the association or message was
                    // inserted, is reported as a failure using the exception's own message.
                    return Json(new { success = false, message = ex.Message });
                }
            }

            return Json(new { success = false, message = _localizationService.GetResource("common.error") });
        }

        #endregion
    }
}
