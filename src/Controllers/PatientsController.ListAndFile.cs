/*
 * Serves the practitioner's patient area: the patient list and search, a single patient's file,
 * per-consultation chat, recommendation and file histories, medical document questionnaires and
 * reports, "ask to update" messages, and sharing a patient with another practitioner. Most actions
 * first map the current customer to an active online nutritionist and, for patient data, pass the
 * CanViewPatient check or a consultation-history or shared-access check. Page actions redirect
 * when a check fails; AJAX actions return JSON with a Success or NotAccessed flag and HTML
 * rendered from partial views. SendMedicalDocumentsForConsultation sends one medical document per
 * patient and returns an empty string on success or the first error message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Doctor.Models;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Gdpr;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Domain.Questionnaire;
using Nop.Services.Customers;
using Nop.Services.Doctors;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.OnlineNutritionists;
using Nop.Services.Questionnaire;
using Nop.Web.Controllers;
using Nop.Web.Models.Questionnaire;
using Nop.Core.Domain.Common;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.GDPR;
using Nop.Services.Messages;

namespace Doctor.Controllers
{
    public partial class PatientsController : BasePublicController
    {
        /// <summary>
        /// Builds the medical document questionnaire with two dropdowns, one of the patient's
        /// consultations and one of target participants, and returns it rendered as HTML in JSON.
        /// </summary>
        [HttpPost]
        public ActionResult GetMedicalDocQuestionnaireForCustomer(int questionnaireId, int customerId, int onlineNutritionistId)
        {
            var questionnaire = _questionnaireService.GetQuestionnaireById(questionnaireId);

            // A missing questionnaire and a patient that fails CanViewPatient get the same reply:
            // Success false with an empty Result.
            if (questionnaire == null || !CanViewPatient(customerId))
                return Json(new
                {
                    Result = "",
                    Success = false
                });

            var questionnaireModel = _questionnaireService.BuildQuestionnaire(questionnaire);

            // Consultations in any other status are not offered in the dropdown.
            var consultationStatusesToList = new List<ConsultationStatus>
            {
                ConsultationStatus.Done, ConsultationStatus.Scheduled, ConsultationStatus.QuestionnaireToComplete
            };

            var nrOfDaysForWhichConsultationsListShouldBeDisplayed =
                _onlinePractitionerSettings.ConsultationsDaysDifferenceMedicalDocuments;
            
            var questionnaireAssociations =
                _questionnaireService.GetQuestionnaireSpecialtyDoctorAssociationsByQuestionnaireId(questionnaireId);

            // Keeps specialties from associations that have a specialty and whose doctor is not
            // the given online nutritionist; these ids are passed to the consultation query.
            var questionnaireSpecialtyIds = questionnaireAssociations
                .Where(x => x.SpecialtyID != null && x.DoctorID != onlineNutritionistId)
                .Select(x => x.SpecialtyID).ToList();

            var consultations =
                _doctorService.GetAllConsultationsByDoctorIdAndCustomerId(customerId, onlineNutritionistId,
                    consultationStatusesToList, nrOfDaysForWhichConsultationsListShouldBeDisplayed, questionnaireSpecialtyIds);
            
            // Consultations without a DoctorAppointment are left out of the dropdown, because its
            // text is built from the appointment date and first interval.
            foreach (var consultation in consultations)
            {
                if (consultation.DoctorAppointment != null)
                {
                    // StartDate is treated as local time and converted to UTC so it can be
                    // compared with the UTC finish date; a missing StartDate counts as now.
                    var startDateInTheCorrectTimeZone = consultation.StartDate != null
                        ? _dateTimeHelper.ConvertToUtcTime((DateTime)consultation.StartDate,
                            DateTimeKind.Local)
                        : DateTime.UtcNow;

                    // Expired means: no completed answers for this consultation and questionnaire,
                    // a finish date is set, and the consultation starts after it. For example, a
                    // consultation starting two days after the finish date with no completed
                    // questionnaire is expired, while one with the questionnaire completed is not.
                    var isConsultationExpired = !_questionnaireService.IsQuestionnaireCompleted(consultation.Id,
                                                    questionnaireId) &&
                                                questionnaire.FinishDuringConsultationDateUTC != null &&
                                                startDateInTheCorrectTimeZone >
                                                questionnaire.FinishDuringConsultationDateUTC;

                    // The warning suffix is added only for questionnaires marked Required; for
                    // other obligations an expired consultation is listed without it.
                    var shouldWarn = questionnaire.IssueObligation != null &&
                                     questionnaire.IssueObligation == IssueObligation.Required && isConsultationExpired;

                    // Text reads "#<id> <OnDate text> <dd/MM/yyyy> <hh:mm>", followed by a
                    // group-consultation suffix and the required warning when they apply; the
                    // colon in "hh\\:mm" is escaped so it prints literally.
                    questionnaireModel.DropDownConsultations.LastConsultations.Add(new SelectListItem
                    {
                        Text = "#" + consultation.Id + " " +
                               _localizationService.GetResource("MedicalDocuments.Consultation.OnDate") + " " +
                               consultation.DoctorAppointment.AppointmentDate.ToString("dd/MM/yyyy",
                                   CultureInfo.InvariantCulture) + " " +
                               consultation.DoctorAppointment.AppointmentIntervals.FirstOrDefault().StartHour
                                   .ToString("hh\\:mm") +
                               (consultation.IsGroupConsultation
                                   ? " - " + _localizationService.GetResource("customer.consultation.groupconsultation")
                                   : "") +
                               (shouldWarn
                                   ? " - " + _localizationService.GetResource(
                                       "ViewCustomerFile.MedicalDocuments.Required.ConsultationsList.Warning")
                                   : ""),
                        Value = consultation.Id.ToString()
                    });
                }
            }

            // Preselects the first consultation returned by the query, or 0 when there is none.
            questionnaireModel.DropDownConsultations.SelectedConsultationId = consultations.Any()
                ? consultations.FirstOrDefault().Id
                : 0;

            // Participant value "0" means all patients; SendMedicalDocumentsForConsultation reads
            // a SelectedPatientId of 0 on a group consultation as "send to every participant".
            questionnaireModel.SelectedParticipantId = 0;
            questionnaireModel.ConsultationParticipants.Add(new SelectListItem
            {
                Text = _localizationService.GetResource("DoctorArea.Consultation.Medical.Document.ForAllPatients"),
                Value = "0"
            });
            // Only the main customer is listed after the "all patients" entry.
            var mainCustomer = _customerService.GetCustomerById(customerId);
            questionnaireModel.ConsultationParticipants.Add(new SelectListItem
            {
                Text = mainCustomer.FullName,
                Value = mainCustomer.Id.ToString()
            });

            // The partial lives in the Customer views folder, hence the relative path.
            return Json(new
            {
                Result = RenderPartialViewToString("../Customer/_CompleteMedicalDocumentsQuestionnaire", questionnaireModel),
                Success = true
            });
        }

        /// <summary>
        /// Returns a consultation's chat history as rendered HTML. NotAccessed is true when the
        /// caller is not an active practitioner or the consultation is missing or fails
        /// CanViewPatient.
        /// </summary>
        [HttpPost]
        public ActionResult GetConsultationChatHistory(int consultationId)
        {
            var doctor =
                _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (doctor == null || !doctor.Active)
                return Json(new
                {
                    NotAccessed = true
                });

            var consultation = _doctorService.GetConsultationById(consultationId);
            if (consultation == null || !CanViewPatient(consultation.CustomerId))
                return Json(new
                {
                    NotAccessed = true
                });

            var model = new PatientConsultationChatHistoryModel();
            PreparePacientConsultationChatHistoryModel(model, consultation);

            return Json(new
            {
                Result = RenderPartialViewToString("_ConsultationChatHistory", model),
                NotAccessed = false
            });
        }



        /// <summary>
        /// Same access rules as the chat history; renders the consultation's recommendation
        /// history.
        /// </summary>
        [HttpPost]
        public ActionResult GetConsultationRecommendationHistory(int consultationId)
        {
            var doctor =
                _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (doctor == null || !doctor.Active)
                return Json(new
                {
                    NotAccessed = true
                });

            var consultation = _doctorService.GetConsultationById(consultationId);
            if (consultation == null || !CanViewPatient(consultation.CustomerId))
                return Json(new
                {
                    NotAccessed = true
                });

            var model = new PatientConsultationRecommendationHistoryModel();

            PreparePacientConsultationRecommendationsHistoryModel(model, consultation);

            return Json(new
            {
                Result = RenderPartialViewToString("_ConsultationRecommendations", model),
                NotAccessed = false
            });
        }

        /// <summary>
        /// Returns both the uploaded files and the recommendations of one consultation, each
        /// rendered by its own partial, after the same practitioner and patient checks as the other
        /// history actions.
        /// </summary>
        [HttpPost]
        public ActionResult GetConsultationUploadedFilesHistory(int consultationId,
            ConsultationFilesUploadedBy? uploadedBy = null, int? customerId = null)
        {
            var doctor =
                _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (doctor == null || !doctor.Active)
                return Json(new
                {
                    NotAccessed = true
                });

            var consultation = _doctorService.GetConsultationById(consultationId);
            if (consultation == null || !CanViewPatient(consultation.CustomerId))
                return Json(new
                {
                    NotAccessed = true
                });

            var fileModel = new PatientConsultationUploadedFilesHistoryModel();
            // UploadedBy is set before preparation so the prepare method sees the optional filter
            // value; null leaves it unset.
            fileModel.UploadedBy = uploadedBy;
            PreparePacientConsultationUploadedFilesHistoryModel(fileModel, consultation);

            var recommendationModel = new PatientConsultationRecommendationHistoryModel();
            // The optional customerId is passed only to the recommendations model, not to the
            // files model.
            PreparePacientConsultationRecommendationsHistoryModel(recommendationModel, consultation, customerId);

            return Json(new
            {
                FilesResult = RenderPartialViewToString("_ConsultationUploadedFiles", fileModel),
                RecommendationsResult = RenderPartialViewToString("_ConsultationRecommendations", recommendationModel),
                NotAccessed = false
            });
        }

        /// <summary>
        /// Patient list page: the practitioner's own patients (those with consultations), patients
        /// shared with them when sharing is enabled, and today's follow-up reminders.
        /// </summary>
        [Authorize]
        public ActionResult Index()
        {
            // Unregistered customers and customers who are not active practitioners are sent to
            // the site root.
            if (!_workContext.CurrentCustomer.IsRegistered())
                return Redirect("/");

            var doctor = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);

            if (doctor == null || !doctor.Active)
                return Redirect("/");
            
            var sharedPatients = _onlineNutritionistService.GetSharedPatientsByOnlineNutritionistId(doctor.Id);

            var model = new PatientListModel();
            var customerIds = _doctorService.GetCustomerIdsWithConsultationsForOnlineNutritionist(doctor.Id);
            var customers = _customerService.GetCustomersByIds(customerIds.ToArray()).ToList();

            model.Patients = PreparePatientsSmallModelList(customers, doctor);

            // Read by raw setting key, so the key string must match the stored setting name
            // exactly.
            model.AllowSharePatient = _settingService.GetSettingByKey<bool>("onlinepractitionersettings.AllowSharePatient");

            if (model.AllowSharePatient)
            {
                foreach (var sp in sharedPatients)
                {
                    // Age is shown as "<years> <localized years word>", or "-" when no date of
                    // birth is stored.
                    var spCustomerDateOfBirth = sp.SharedCustomer.GetAttribute<DateTime?>(SystemCustomerAttributeNames.DateOfBirth);
                    var spCustomerAge = string.Empty;
                    if (spCustomerDateOfBirth.HasValue)
                    {
                        spCustomerAge = CommonHelper.GetAgeFromBirthDay(spCustomerDateOfBirth.Value) + " " + _localizationService.GetResource("common.years");
                    }
                    else
                    {
                        spCustomerAge = "-";
                    }

                    // The share start date is stored in UTC and shown in the user's time zone as
                    // dd/MM/yyyy, with the invariant culture so the format does not depend on the
                    // server locale.
                    var sharedPatientModel = new SharedPatientInfoModel
                    {
                        SharedPatientId = sp.SharedPatientId,
                        SharedPatientFirstName = sp.SharedCustomer.FirstName,
                        SharedPatientLastName = sp.SharedCustomer.LastName,
                        SharedPatientAge = spCustomerAge,
                        ShareStartDate = _dateTimeHelper.ConvertToUserTime(sp.ShareStartDate, DateTimeKind.Utc).ToString("dd/MM/yyyy",
                            CultureInfo.InvariantCulture),
                        SharingPractitioner = sp.SharingPractitioner,
                        SharedMessage = sp.SharedMessage,
                        SharedMessageInboxId = sp.SharedMessageInboxId.Value
                    };

                    model.SharedPatientsInfo.Add(sharedPatientModel);

                }
            }

            // The patient count covers only patients with consultations; shared patients are not
            // counted.
            model.HasPatients = customers.Count > 0;
            model.NrOfPatients = customers.Count;

            var followUpReminders = _doctorService.GetFollowUpRemindersForOnlineNutritionistToday(doctor.Id);

            model.TodaysFollowUps = PrepareTodaysFollowUpsModelList(followUpReminders, doctor);

            model.HasFollowUps = followUpReminders.Count > 0;
            model.NrOfFollowUps = followUpReminders.Count;

            // The report status column shows only when medical reports are activated and at least
            // one required report is still unfinished.
            model.ShowMedicalReportStatus = _questionnaireService.MedicalReportActivated() &&
                                            _questionnaireService.RequiredAndUnfinishedMedicalReportsExist();
            return View(model);
        }

        /// <summary>
        /// Opens one patient's file for the current practitioner; unknown patients and patients the
        /// practitioner has no link to send the user back to Index.
        /// </summary>
        [Authorize]
        public ActionResult ViewCustomerFile(int customerid)
        {
            if (!_workContext.CurrentCustomer.IsRegistered())
                return Redirect("/");

            var doctor = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(
                _workContext.CurrentCustomer.Id);

            if (doctor == null || !doctor.Active)
                return Redirect("/");

            var customer = _customerService.GetCustomerById(customerid);

            if (customer == null)
                return RedirectToAction("Index");

            // Access needs either a consultation history with this practitioner or an active share
            // of the patient to them.
            var customerHasConsultations =
                (_doctorService.CustomerHasConsultationsHistoryWithDoctor(doctor.Id, customerid) || _doctorService.DoctorHasSharedAccessToPatient(doctor.Id, customerid));

            if (!customerHasConsultations)
            {
                return RedirectToAction("Index");
            }

            var model = new PatientModel();

            PreparePacientModel(customer, model, doctor);

            // Passed through ViewBag because PatientModel has no field for this setting.
            ViewBag.ShowPatientQuestionnaires = _customerSettings.ShowPatientQuestionnaires;

            return View(model);
        }
        
        /// <summary>
        /// AJAX search over the patient list and today's follow-ups by full name; returns both
        /// lists rendered as HTML, plus their counts.
        /// </summary>
        public ActionResult FilterCustomers(string keyword = null)
        {
            // A null keyword becomes empty, and every name contains the empty string, so no
            // keyword returns the full lists.
            keyword = keyword ?? string.Empty;

            var doctor = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);

            if (doctor == null || !doctor.Active)
                return Json(new
                {
                    Result = "",
                    NotAccessed = true
                });

            var customerIds = _doctorService.GetCustomerIdsWithConsultationsForOnlineNutritionist(doctor.Id);

            var customers = _customerService.GetCustomersByIds(customerIds.ToArray()).ToList();
            
            // Case-insensitive substring match done in memory after all the practitioner's
            // patients are loaded; for example "ann" matches "Joanne Smith".
            customers = customers.Where(x => x.FullName.ToLower().Contains(keyword.ToLower())).ToList();
            
            var model = new PatientListModel();

            model.Patients = PreparePatientsSmallModelList(customers, doctor);
            model.HasPatients = customers.Count > 0;
            model.NrOfPatients = customers.Count;

            var followUpReminders = _doctorService.GetFollowUpRemindersForOnlineNutritionistToday(doctor.Id);

            // Follow-ups are matched on the name of their consultation's customer, with the same
            // keyword rule.
            followUpReminders = followUpReminders.Where(x => x.Consultation.Customer.FullName.ToLower().Contains(keyword.ToLower())).ToList();

            model.TodaysFollowUps = PrepareTodaysFollowUpsModelList(followUpReminders, doctor);
            
            model.HasFollowUps = followUpReminders.Count > 0;
            model.NrOfFollowUps = followUpReminders.Count;

            model.ShowMedicalReportStatus = _questionnaireService.MedicalReportActivated() && _questionnaireService.RequiredAndUnfinishedMedicalReportsExist();

            return Json(new
            {
                Result = RenderPartialViewToString("_PatientsList", model),
                Follow = RenderPartialViewToString("_FollowsUpList", model),
                NrOfPatients = model.NrOfPatients,
                NrOfFollowsUp = model.NrOfFollowUps,
                NotAccessed = false
            });
        }

        /// <summary>
        /// Loads the editable medical report form; the id is looked up as a questionnaire response
        /// header.
        /// </summary>
        [HttpPost]
        public ActionResult GetMedicalReportByQuestionnaireId(int questionnaireId)
        {
            var quesHeader = _questionnaireService.GetQuestionnaireResponseHeaderById(questionnaireId);

            // The header's consultation must belong to the current customer's practitioner record;
            // when Consultation is null the comparison is null against an int, which is unequal,
            // so the request is rejected.
            if (quesHeader == null || quesHeader.Consultation?.OnlineNutritionist.CustomerId != _workContext.CurrentCustomer.Id)
                return Json(new
                {
                    Result = "",
                    Success = false
                });
            else if (quesHeader.IsEditable == false)
                return Json(new
                {
                    Result = "",
                    Success = false,
                    IsEditable = false
                });


            // resetAnswers false keeps the answers already saved in the header so the form opens
            // filled in.
            var questionnaire =
                _questionnaireService.BuildQuestionnaire(quesHeader, asMedicalReport: false,
                    resetAnswers: false);
            
            return Json(new
            {
                Result = RenderPartialViewToString("_MedicalReportForm", questionnaire),
                Success = true,
            });
        }

        /// <summary>
        /// Stores an inbox message from the practitioner asking a patient to update a report, then
        /// emails the patient and refreshes their notifications.
        /// </summary>
        public ActionResult SendMessageAskCustomerToUpdate(int toCustomerId, string title, string body)
        {
            if (!_workContext.CurrentCustomer.IsRegistered())
                return Json(new
                {
                    Success = false,
                    Result = "Error"
                });

            var practitioner = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);

            if (practitioner == null || !practitioner.Active)
                return Json(new
                {
                    Success = false,
                    Result = "Error"
                });

            // Category and category type are looked up by system name; when either lookup finds
            // nothing its id is left null rather than failing.
            var inbox = new MessageInbox
            {
                FromUserId = _workContext.CurrentCustomer.Id,
                ToUserId = toCustomerId,
                Subject = title,
                Body = body,
                CreatedOnUtc = DateTime.UtcNow,
                ReadByReceiver = false,
                DeletedBySender = false,
                DeletedByReceiver = false,
                MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.ReportsAskForUpdate.ToString())?.Id,
                MessageInboxCategoryTypeId = _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.PatientConversation.ToString())?.Id
            };

            // The message is stored before the recipient is looked up, so it is saved even when no
            // customer has toCustomerId; the email and notification are sent only when the
            // customer exists.
            _messageInboxService.InsertMessage(inbox);

            var toCustomer = _customerService.GetCustomerById(toCustomerId);

            if (toCustomer != null)
            {
                _workflowMessageService.SendCustomerQuestionnaireRequestToUpdate(inbox.ToUser, practitioner,
                    inbox.Id, inbox.Subject, inbox.Body, _storeContext.CurrentStore.DefaultLanguageId);

                // Notifications are refreshed for the message's category type, so the patient's
                // counter for that type updates.
                _notificationsHubService.UpdateCustomerNotificationsByType(toCustomer.CustomerGuid.ToString(), toCustomer.Id, inbox.MessageInboxCategoryTypeId);
            }


            return Json(new
            {
                Success = true,
                Result = "Succes"
            });
        }

        /// <summary>
        /// Shares a patient with another practitioner: stores a notification message to the
        /// recipient, a 31-day share record, an email and an audit log entry.
        /// </summary>
        [HttpPost]
        public ActionResult SharePatientToDoctor(int sharingDoctorId, int patientId, int shareToDoctorId, string shareMsg)
        {
            // Checks run in order, and each returns a localized error on failure: message present,
            // at most 2000 characters, non-zero ids, then the entity and ownership checks.
            if (string.IsNullOrWhiteSpace(shareMsg))
            {
                return Json(new
                {
                    Success = false,
                    Result = _localizationService.GetResource("RequiredFields.Error")
                });
            }

            if (shareMsg.Length > 2000)
            {
                return Json(new
                {
                    Success = false,
                    Result = _localizationService.GetResource("SharePatient.Modal.Doctor.Select.Message.Error")
                });
            }

            if (shareToDoctorId == 0 || patientId == 0)
            {
                return Json(new
                {
                    Success = false,
                    Result = _localizationService.GetResource("Common.ErrorOccurred.TryAgain")
                });
            }

            var sharingOnlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistById(sharingDoctorId);
            var patient = _customerService.GetCustomerById(patientId);
            var shareToOnlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistById(shareToDoctorId);

            // The sharing practitioner must be the current customer and must have consultation
            // history with the patient; the recipient only has to exist.
            if (sharingOnlineNutritionist == null || sharingOnlineNutritionist.CustomerId != _workContext.CurrentCustomer.Id || patient == null || shareToOnlineNutritionist == null
                || !_doctorService.CustomerHasConsultationsHistoryWithDoctor(sharingDoctorId, patientId))
            {
                return Json(new
                {
                    Success = false,
                    Result = _localizationService.GetResource("Common.ErrorOccurred.TryAgain")
                });
            }

            // Texts use the recipient's language for the current store, or the default admin
            // language when they have none set.
            var languageId = shareToOnlineNutritionist.Customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id) ??
                             _localizationSettings.DefaultAdminLanguageId;

            var subject = _localizationService.GetResource("Doctor.SharePatient.Notification.Subject", languageId, true, "", false);
            // Format arguments in order: sharing practitioner, recipient, patient name, share
            // message, store URL, patient id; the resource text must use placeholders 0 to 5 to
            // match.
            var body = string.Format(_localizationService.GetResource(
                    "Doctor.SharePatient.Notification.Body", languageId, true, "", false),
                sharingOnlineNutritionist.FullName, shareToOnlineNutritionist.FullName, patient.FullName, shareMsg, _storeContext.CurrentStore.Url, patient.Id);

            var inbox = new MessageInbox
            {
                FromUserId = sharingOnlineNutritionist.CustomerId,
                ToUserId = shareToOnlineNutritionist.CustomerId,
                Subject = subject,
                Body = body,
                CreatedOnUtc = DateTime.UtcNow,
                DeletedBySender = false,
                DeletedByReceiver = false,
                ReadByReceiver = false,
                PreviousMessageId = 0,
                MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.Message.ToString())?.Id,
                MessageInboxCategoryTypeId = _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.PractitionerConversation.ToString())?.Id
            };

            // The message is inserted first because the share record keeps its id in
            // SharedMessageInboxId, which Index later reads.
            _messageInboxService.InsertMessage(inbox);

            _notificationsHubService.UpdateSpecialistMessagesCounter(shareToOnlineNutritionist.Customer.CustomerGuid.ToString(), shareToOnlineNutritionist.CustomerId);

            // The share window runs from today's UTC date at midnight to 31 days later; a share
            // made at any hour of a day ends at midnight 31 days after that day.
            var sharedPatient = new SharedPatient
            {
                SharingPractitionerId = sharingDoctorId,
                SharedPatientId = patientId,
                SharedToPractitionerId = shareToDoctorId,
                ShareStartDate = DateTime.UtcNow.Date,
                ShareEndDate = DateTime.UtcNow.Date.AddDays(31),
                SharedMessageInboxId = inbox.Id,
                SharedMessage = shareMsg
            };

            _onlineNutritionistService.InsertSharedPatient(sharedPatient);

            _workflowMessageService.SendSharePatientToDoctor(sharingOnlineNutritionist, patient, shareToOnlineNutritionist, shareMsg, languageId);

            // The log records both practitioners' emails, joined by a comma.
            _gdprService.InsertLog(patient, 0, GdprRequestType.ShareAccessGranted, sharingOnlineNutritionist.Customer.Email + "," + shareToOnlineNutritionist.Customer.Email);

            return Json(new
            {
                Success = true
            });
        }
        
        /// <summary>
        /// Returns an empty string when every send succeeds, otherwise the first error message.
        /// medicalDocumentModel.PatientId is overwritten on each send, so the caller sees the last
        /// patient tried.
        /// </summary>
        string SendMedicalDocumentsForConsultation(MedicalDocumentModel medicalDocumentModel, MedicalDocumentTypeName medicalDocumentTypeName)
        {
            //check if consultation is from the doctor
            var consultation = _doctorService.GetConsultationById(medicalDocumentModel.ConsultationId.GetValueOrDefault());
            // A consultation owned by another practitioner is refused with a message naming its
            // owner; a missing consultation is not refused here and is treated as not a group.
            if (consultation != null && consultation.OnlineNutritionist.CustomerId != _workContext.CurrentCustomer.Id)
                return string.Format(_localizationService.GetResource("DoctorArea.ConsultationRoom.SecondaryDoctor.UnavailableAction"), consultation.OnlineNutritionist.FullName);

            var isGroupConsultation = consultation != null && consultation.IsGroupConsultation;

            // A chosen participant, or any non-group consultation, gets a single send;
            // SelectedPatientId takes priority over PatientId when non-zero.
            if (medicalDocumentModel.SelectedPatientId != 0 || !isGroupConsultation)
            {
                var patientId = medicalDocumentModel.SelectedPatientId != 0 ? medicalDocumentModel.SelectedPatientId : medicalDocumentModel.PatientId;
                medicalDocumentModel.PatientId = patientId;
                // SendMedicalDocument's JSON data is read dynamically, so it must carry the
                // members success and message.
                dynamic response = SendMedicalDocument(medicalDocumentTypeName, medicalDocumentModel).Data;
                if (!response.success)
                    return response.message;
            }
            else // selectedPatientId == 0 --> for all patients
            {
                // This branch runs only for a group consultation, so consultation is not null
                // here. The main customer is added after the participants, and a failure stops the
                // loop, so patients already sent to keep their documents.
                var patientIdsList = consultation.ConsultationParticipants.Select(x => x.CustomerId).ToList();
                patientIdsList.Add(consultation.CustomerId);

                // send a file to each individual patient for the selected consutation
                foreach (var patientIdFromList in patientIdsList)
                {
                    medicalDocumentModel.PatientId = patientIdFromList;
                    dynamic response = SendMedicalDocument(medicalDocumentTypeName, medicalDocumentModel).Data;
                    if (!response.success)
                        return response.message;
                }
            }

            return "";
        }
    }
}
