/*
 * Ends a doctor's live consultation and handles the follow-up work that comes after it.
 * CloseConnection starts from the caller's first opened chat connection and closes every opened
 * connection of the consultation's participants and of the caller. It then emails medical
 * documents, saves the final status, sends clinic-visit notices, locks manager questionnaires,
 * builds PDFs and detaches the patient's legal supervisor. The other actions first check that the
 * calling nutritionist owns the consultation, then change it. They add or delete recommendations,
 * toggle the clinic-visit flag that CloseConnection later reads, check calendar dates, schedule a
 * follow-up reminder with an inbox message, or attach an uploaded file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Doctor.Models;
using CalteVel.Doctor.Model;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Domain.Questionnaire;
using Nop.Services.Common;
using Nop.Services.Localization;
using Nop.Web.Controllers;

namespace Doctor.Controllers
{
    public partial class RoomController : BasePublicController
    {
        /// <summary>
        /// Triggered by a Doctor having a consultation with a Patient - which is the Doctor's current Consultation / should be as the connection of the Conversation being closed has an id greater than 0 and is the connection of the chat user conducting this HTTP POST request that is also the conversations starter's id
        /// </summary>
        [HttpPost]
        public ActionResult CloseConnection(bool patientArrived)
        {
            var customer = _workContext.CurrentCustomer;
            var currentChatUser = _chatService.GetChatUserByGuid(customer.CustomerGuid.ToString());
            // Only the first connection in the OPENED state is used, and the consultation being
            // closed is whichever one that connection belongs to.
            var currentChatConnection =
                _chatService.GetConnections(currentChatUser.Id, true).FirstOrDefault(x => x.ConnectionState == ConnectionState.OPENED);
            // When the caller has no opened connection, nothing is changed and the client receives
            // an empty chatGuid.
            if (currentChatConnection == null)
                return Json(new { chatGuid = "" });
            var consultation = currentChatConnection.Consultation;
            // A snapshot of the participants taken before any changes; the PDF loop below reuses
            // it, while the legal supervisor removal reads the live collection instead.
            var consultationParticipants = consultation.ConsultationParticipants.ToList();

            #region == Close other consultation's participants connections (if any) ==
            
            // Participants without a chat user are skipped; for the others, every opened
            // connection scoped to this consultation's id is passed by guid to CloseConversation.
            foreach (var participant in consultationParticipants)
            {
                var chatUser = _chatService.GetChatUserByCustomerId(participant.CustomerId);
                if (chatUser != null)
                {
                    var chatConnections = _chatService.GetConnections(chatUser.Id, false, consultation.Id).Where(x=>x.ConnectionState == ConnectionState.OPENED);
                    if (chatConnections != null && chatConnections.Any())
                    {
                        foreach (var chatConnection in chatConnections)
                        {
                            var currentConnectionGuid = chatConnection.ConnectionGuid.ToString();
                            _chatService.CloseConversation(currentConnectionGuid);
                        }
                    }
                }
            }

            #endregion
            
            //Send medical documents and questionnaires to patients...
            var medicalDocumentsList = _customerService.GetMedicalDocumentsByConsultationId(consultation.Id, true, true);
            // Medical history and health sheet responses are fetched by type for this consultation
            // with the same flags, so that they can be checked together with the documents below.
            var medicalHistoryQuestionnaires = _questionnaireService.GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes.MedicalHistory, consultation.Id, false, true);
            var healthSheetQuestionnaires = _questionnaireService.GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes.HealthSheet, consultation.Id, false, true);
            // An email goes out if any one of the three lists has items, for example a single
            // health sheet with no documents is enough.
            if (medicalDocumentsList.Any() || medicalHistoryQuestionnaires.Any() || healthSheetQuestionnaires.Any())
            {
                // In a group consultation, each distinct non-null customer who owns a document or
                // is the subject of a questionnaire gets a separate email in that customer's own
                // language.
                if (consultation.IsGroupConsultation)
                {
                    var customers = medicalDocumentsList.Select(x => x.Customer)
                        .Union(medicalHistoryQuestionnaires.Select(x => x.ForCustomer))
                        .Union(healthSheetQuestionnaires.Select(x => x.ForCustomer));
                    customers = customers.Where(x => x != null).Distinct();
                    foreach (var patient in customers)
                    {
                        // The customer's LanguageId attribute for the current store is used,
                        // falling back to DefaultAdminLanguageId when the attribute has no value.
                        var customerLanguageId = patient.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id);
                        var languageId = customerLanguageId ?? _localizationSettings.DefaultAdminLanguageId;
                        _workflowMessageService.SendMedicalDocumentsAfterConsultationEmail(consultation, languageId, patient);
                    }
                }
                else
                {
                    // Outside a group, the language comes from the consultation's own customer and
                    // no specific recipient customer is passed.
                    var customerLanguageId = consultation.Customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id);
                    var languageId = customerLanguageId ?? _localizationSettings.DefaultAdminLanguageId;
                    _workflowMessageService.SendMedicalDocumentsAfterConsultationEmail(consultation, languageId, null);
                }
            }
            
            //Update consultation end as now...
            consultation.ConsultationStatus = (int)(patientArrived ? ConsultationStatus.Finished : ConsultationStatus.NoShow);
            // Local server time is used here, while the other timestamps in this class use UtcNow.
            consultation.EndTime = DateTime.Now;
            // A null flag is saved as false so the stored value is defined; the clinic-visit check
            // below then reads false.
            consultation.RequireClinicVisit = consultation.RequireClinicVisit ?? false;
            _doctorService.UpdateConsultation(consultation);

            // The guid is captured here and returned to the client at the end, so the client
            // learns which conversation was closed.
            var currentChatConnectionGuid = currentChatConnection.ConnectionGuid.ToString();
            _chatService.CloseConversation(currentChatConnectionGuid);
            // The caller's opened connections are queried again after the main one is closed, and
            // any still open, such as those of other consultations, are closed as well.
            var conns = _chatService.GetConnections(currentChatUser.Id, true).Where(x=>x.ConnectionState == ConnectionState.OPENED);

            if (conns != null && conns.Any())
            {
                foreach (var chatConnection in conns)
                {
                    var currentConnectionGuid = chatConnection.ConnectionGuid.ToString();
                    _chatService.CloseConversation(currentConnectionGuid);
                }
            }


            // The flag is set by UpdateConsultationVisitRequirement. When it is true, two messages
            // go out: one in the patient's language, and one in the default admin language that
            // carries the customer, the nutritionist and the consultation.
            if (Convert.ToBoolean(consultation.RequireClinicVisit))
            {
                var customerLanguageId = consultation.Customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id);
                var languageId = customerLanguageId ?? _localizationSettings.DefaultAdminLanguageId;
                _workflowMessageService.SendNewConsultationRequiredNotification(consultation, languageId);
                _workflowMessageService.SendClinicVisitNotification(consultation.Customer, consultation.OnlineNutritionist, consultation, _localizationSettings.DefaultAdminLanguageId);
            }

            //Close outstanding Manager Questionnaires
            var customerManagerQuestionnaires = _questionnaireService
                .GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes.CustomerManager,
                    consultation.Id, true, true);
            // Every outstanding customer manager questionnaire of the consultation is made
            // non-editable, then all of them are saved in one batch call.
            foreach (var customerManagerQuestionnaire in customerManagerQuestionnaires)
            {
                customerManagerQuestionnaire.IsEditable = false;
            }
            _questionnaireService.UpdateQuestionnaireResponseHeaders(customerManagerQuestionnaires);

            //Generate and save medical documents PDFs for online users
            var participantsIds = consultationParticipants.Select(x => x.CustomerId).ToList();
            // The consultation's own customer is added to the participant ids, so that customer
            // also gets PDFs even when not listed as a participant.
            participantsIds.Add(consultation.CustomerId);
            foreach (var participantId in participantsIds)
            {
                GenerateMedicalDocumentsQuestionnairesPDFs(consultation.Id, participantId);
            }
            
            //Show 'There's another consultation going on' alert on the Doctor's side if other connections of the Conversation's Starter ChatUser are still opened
            var otherConnectionsOpened = _chatService.CheckIfOpenedConnections(currentChatUser.Id);
            if (otherConnectionsOpened)
            {
                // Secure and HttpOnly mean the browser sends this cookie only over HTTPS and page
                // scripts cannot read it.
                var cookie = new HttpCookie("OtherConsOpen", "True")
                {
                    Secure = true, 
                    HttpOnly = true
                };
                HttpContext.Response.Cookies.Add(cookie);
            }

            #region == Delete Legal Supervisor from consultation participants if consultation is done ==

            // The supervisor is looked up through the consultation's customer, who is the
            // represented person.
            var legalSupervisor = _customerService.GetLegalSupervisorByRepresentedCustomerId(consultation.CustomerId);

            //check if this patient has a legal supervisor
            if (legalSupervisor != null && legalSupervisor.Customer != null)
            {
                //mark that this supervisor doesn't impersonate on anyone
                _genericAttributeService.SaveAttribute(legalSupervisor.Customer, SystemCustomerAttributeNames.SupervisedImpersonatedCustomerId, "");
                
                //if this customer is still active, then the legal supervisor needs to be removed from the consultation participants list
                if (consultation.Customer.Active)
                {
                    // The live participant collection is searched for the supervisor's customer
                    // id; nothing is deleted if the supervisor was never a participant.
                    var participant = consultation.ConsultationParticipants.FirstOrDefault(x => x.CustomerId == legalSupervisor.CustomerId);
                    if (participant != null)
                        _doctorService.DeleteConsultationParticipant(participant);
                }
            }

            #endregion

            return Json(new { chatGuid = currentChatConnectionGuid });
        }

        [HttpPost]
        [Authorize]
        public ActionResult AddNewRecommendation(string body, int consultationId)
        {
            // The caller must map to an active online nutritionist, and the consultation must
            // belong to that nutritionist. Both guard failures return an empty innerHTML, while
            // input errors below return a localized errorMessage.
            var currentOnlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (currentOnlineNutritionist == null || !currentOnlineNutritionist.Active)
                return Json(new { isSuccess = false, innerHTML = "" });

            var consultation = _doctorService.GetConsultationById(consultationId);
            if (consultation == null
                || consultation.OnlineNutritionistId != currentOnlineNutritionist.Id)
            {
                return Json(new { isSuccess = false, innerHTML = "" });
            }

            if (string.IsNullOrEmpty(body))
            {
                return Json(new { isSuccess = false, errorMessage = _localizationService.GetResource("Recommendation.Required") });
            }

            // The limit is counted in characters: a body of exactly 1000 is accepted, and one of
            // 1001 is rejected.
            if (body.Length > 1000)
            {
                return Json(new { isSuccess = false, errorMessage = _localizationService.GetResource("common.text.maxlength.exceeded") });
            }

            // Both timestamps are taken from UtcNow at creation time, so a new recommendation
            // sorts by its creation moment.
            var recommendation = new ConsultationRecommendation
            {
                ConsultationId = consultationId,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow,
                Body = body
            };

            _doctorService.InsertConsultationRecommendation(recommendation);

            var consultationRecommendationList = new List<ConsultationRecommendationModel>();

            // The list is rebuilt from the consultation's Recommendations, most recently updated
            // first, and returned as rendered _DoctorRecommendations HTML so the client can
            // replace the whole block.
            foreach (var item in consultation.Recommendations.OrderByDescending(c => c.UpdatedOnUtc))
            {
                consultationRecommendationList.Add(new ConsultationRecommendationModel()
                {
                    Id = item.Id,
                    ConsultationId = item.ConsultationId,
                    CreatedOnUtc = item.CreatedOnUtc,
                    UpdateOnUtc = item.UpdatedOnUtc,
                    Body = item.Body
                });
            }
            return Json(new { isSuccess = true, innerHTML = RenderPartialViewToString("_DoctorRecommendations", consultationRecommendationList) });
        }

        [HttpPost]
        [Authorize]

        public ActionResult UpdateConsultationVisitRequirement(int consultationId, bool requireVisit)
        {
            var consultation = _doctorService.GetConsultationById(consultationId);
            // Only the customer behind the consultation's nutritionist may change the flag; any
            // other caller gets isSuccess false and nothing is saved.
            if (consultation.OnlineNutritionist.CustomerId == _workContext.CurrentCustomer.Id)
            {
                consultation.RequireClinicVisit = requireVisit;
                _doctorService.UpdateConsultation(consultation);
                return Json(new { isSuccess = true });
            }

            return Json(new { isSuccess = false});
        }

        [HttpPost]
        [Authorize]
        public ActionResult DeleteRecommendation(int recomid, int consultationId)
        {
            // Uses the same ownership guards as AddNewRecommendation, but every failure here
            // returns only an empty innerHTML, with no success flag.
            var currentOnlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (currentOnlineNutritionist == null || !currentOnlineNutritionist.Active)
                return Json(new { innerHTML = "" });

            var consultation = _doctorService.GetConsultationById(consultationId);
            if (consultation == null
                || consultation.OnlineNutritionistId != currentOnlineNutritionist.Id)
            {
                return Json(new { innerHTML = "" });
            }

            var recommendation = _doctorService.GetConsultationRecommendationById(recomid);
            // The recommendation must belong to the given consultation, so an id taken from
            // another consultation is refused even if the caller owns this one.
            if (recommendation == null || recommendation.ConsultationId != consultationId)
                return Json(new { innerHTML = "" });

            _doctorService.DeleteConsultationRecommendation(recommendation);
          
            var consultationRecommendationList = new List<ConsultationRecommendationModel>();

            // After the deletion, the remaining recommendations are re-rendered newest first into
            // the same partial.
            foreach (var item in consultation.Recommendations.OrderByDescending(c => c.UpdatedOnUtc))
            {
                consultationRecommendationList.Add(new ConsultationRecommendationModel()
                {
                    Id = item.Id,
                    ConsultationId = item.ConsultationId,
                    CreatedOnUtc = item.CreatedOnUtc,
                    UpdateOnUtc = item.UpdatedOnUtc,
                    Body = item.Body
                });
            }
            return Json(new { innerHTML = RenderPartialViewToString("_DoctorRecommendations", consultationRecommendationList) });
        }

        [HttpPost]
        [Authorize]
        public ActionResult GetCalendarCorrectDateForDate(string selectedDate)
        {
            DateTime selectedDateParsed;
            // The input must be exactly eight digits in year, month, day order; any other shape,
            // including separators, fails with the invalid-format message.
            if (!DateTime.TryParseExact(selectedDate, "yyyyMMdd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out selectedDateParsed))
            {
                return Json(new { isSuccess = false, errorMessage = _localizationService.GetResource("doctorarea.newappointment.invalidformatdate") });
            }

            //Always at 00:00
            selectedDateParsed = selectedDateParsed.Date;

            // The minimum offset comes from settings and defaults to 0. With a value of 2, today
            // and tomorrow are rejected and the day after is accepted; with 0, only past days
            // fail.
            var minDays = _settingService.GetSettingByKey<int>("Doctor.Reminder.NextAppoinment.MinDaysAfterToday", 0);
            if (selectedDateParsed < DateTime.Today.AddDays(minDays))
            {
                return Json(new { isSuccess = false, errorMessage = _localizationService.GetResource("doctorarea.newappointment.invaliddate") });
            }

            // The date goes back in two forms: dd/MM/yyyy for the input field, and the helper's
            // full-month-name text for display.
            var timestampFormattedDate = _dateTimeHelper.ConvertToDateFullMonthName(selectedDateParsed);
            return Json(new { isSuccess = true,
                fullDate = selectedDateParsed.ToString("dd/MM/yyyy"),
                timestampFormatted = timestampFormattedDate });
        }

        [HttpPost]
        [Authorize]
        public ActionResult ScheduleFollowUpReminder(int consultationId, string selectedDate)
        {
            // These guard messages are plain literals, unlike the localized validation message
            // further down.
            var currentOnlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (currentOnlineNutritionist == null || !currentOnlineNutritionist.Active)
                return Json(new { isSuccess = false, errorMessage = "Invalid doctor details" });

            var consultation = _doctorService.GetConsultationById(consultationId);
            if (consultation == null
                || consultation.OnlineNutritionistId != currentOnlineNutritionist.Id)
            {
                return Json(new { isSuccess = false, errorMessage = "Invalid consultation details" });
            }

            DateTime selectedDateParsed;
            // Dots are turned into slashes first, so dd.MM.yyyy input also parses. The three
            // formats are tried in order: date only, then date with a two-digit hour, then with a
            // one-digit hour.
            var success = DateTime.TryParseExact(selectedDate.Replace(".", "/"), "dd/MM/yyyy", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out selectedDateParsed);

            if (!success)
                success = DateTime.TryParseExact(selectedDate.Replace(".", "/"), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                                DateTimeStyles.None, out selectedDateParsed);

            if (!success)
                success = DateTime.TryParseExact(selectedDate.Replace(".", "/"), "dd/MM/yyyy H:mm:ss", CultureInfo.InvariantCulture,
                                DateTimeStyles.None, out selectedDateParsed);


            if (!success)
            {
                return Json(new { isSuccess = false, errorMessage = _localizationService.GetResource("doctorarea.newappointment.invaliddate") });
            }

            // Only the date part of the parsed value is kept. ReminderSent starts false, so the
            // reminder stays pending.
            var reminder = new FollowUpReminder
            {
                ConsultationId = consultation.Id,
                CreatedOnUtc = DateTime.UtcNow,
                ReminderDateUtc = selectedDateParsed.Date,
                ReminderSent = false,
                OnlineNutritionistId = currentOnlineNutritionist.Id
            };

            _doctorService.InsertFollowUpReminder(reminder);


            // The message language follows the patient's LanguageId attribute, falling back to the
            // default admin language.
            var customerLanguageId = consultation.Customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id);

            var languageId = customerLanguageId ?? _localizationSettings.DefaultAdminLanguageId;

            // The appointment moment is formatted as dd/MM/yyyy HH:mm, or passed as null when the
            // consultation has none.
            var consultationDateString = consultation.GetAppointmentDateAndHour().HasValue ? consultation.GetAppointmentDateAndHour().Value.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture) : null;

            // The patients' names are used only by the group body format below.
            var patientsNames = _doctorService.GetConsultationPatientsNames(consultation);

            // The inbox message goes to the consultation's customer. The group body takes an extra
            // patients-names argument between the type title and the nutritionist's name, so its
            // placeholder positions differ from the single-patient body. The category ids are null
            // when no match is found by system name.
            var message = new MessageInbox
            {
                ToUserId = consultation.Customer.Id,
                Subject = consultation.IsGroupConsultation ?
                string.Format(_localizationService.GetResource("recommendation.followup.subject.groupConsultation", languageId, true, "", false),
                    consultation.Id) :
                        string.Format(_localizationService.GetResource("recommendation.followup.subject", languageId, true, "", false),
                consultation.Id),
                ReadByReceiver = false,
                MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.GeneralMessages.ToString())?.Id,
                MessageInboxCategoryTypeId =
                    _messageInboxService
                        .GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.SystemGenericMessages
                            .ToString())?.Id,
                Notification = true,
                CreatedOnUtc = DateTime.UtcNow,
                Body = consultation.IsGroupConsultation ? 
                    string.Format(_localizationService.GetResource("recommendation.followup.body.groupConsultation", languageId, true, "", false),
                consultation.Customer.FirstName,
                consultation.Id,
                consultationDateString,
                consultation.ChosenDoctorConsultationType.GetLocalized(x => x.Title),
                patientsNames,
                currentOnlineNutritionist.FullName,
                reminder.ReminderDateUtc.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                _storeContext.CurrentStore.Url) :
                string.Format(_localizationService.GetResource("recommendation.followup.body", languageId, true, "", false),
                    consultation.Customer.FirstName,
                    consultation.Id,
                    consultationDateString,
                    consultation.ChosenDoctorConsultationType.GetLocalized(x => x.Title),
                    currentOnlineNutritionist.FullName,
                    reminder.ReminderDateUtc.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                _storeContext.CurrentStore.Url),
            };
            _messageInboxService.InsertMessage(message);

            //send events and notification
            _notificationsHubService.UpdateCustomerNotificationsByType(consultation.Customer.CustomerGuid.ToString(), consultation.Customer.Id, message.MessageInboxCategoryTypeId);

            return Json(new { isSuccess = true });
        }

        [HttpPost]
        public ActionResult UploadConsultationFile(int consultationId, Guid downloadGuid)
        {
            var consultation = _doctorService.GetConsultationById(consultationId);
            // The doctor id is null when the caller is not an online nutritionist. Access is
            // decided by DoctorIsPartOfTheConsultation, because this action has no Authorize
            // attribute.
            var currentDoctorId = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id)?.Id;
            if (consultation == null || !DoctorIsPartOfTheConsultation(consultation, currentDoctorId))
            {
                return Json(new { isSuccess = false });
            }

            var download = _downloadService.GetDownloadByGuid(downloadGuid);
            if (download == null)
            {
                return Json(new { isSuccess = false});
            }

            // The title is the filename and extension joined as stored, and the uploader is
            // recorded as the current customer.
            var file = new ConsultationUploadedFile
            {
                ConsultationId = consultation.Id,
                DownloadId = download.Id,
                Title = download.Filename + download.Extension,
                CustomerId = _workContext.CurrentCustomer.Id,
                CreatedOnUtc = DateTime.UtcNow
            };

            _doctorService.InsertConsultationFile(file);


            var customerUploadedModels = new List<UploadedFileModel>();

            if (consultation.ConsultationFiles.Count >
                0)
            {
                // Files are listed in id order. Upload times are converted from UTC to the user's
                // time zone, and DownloadGuid is null when a file has no download.
                foreach (var item in consultation.ConsultationFiles.OrderBy(f => f.Id))
                {
                    customerUploadedModels.Add(new UploadedFileModel()
                    {
                        CustomerId = item.CustomerId,
                        DownloadGuid = item.Download?.DownloadGuid,
                        Title = item.Title,
                        UploadedOn = _dateTimeHelper.ConvertToUserTime(item.CreatedOnUtc, DateTimeKind.Utc).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture),
                        UploadedBy = item.Customer.FullName
                    });
                }
            }
            // The response carries the new file's title and guid along with the re-rendered
            // Patients uploaded-files partial.
            return Json(new { isSuccess = true, title = file.Title, downloadGuid = download.DownloadGuid, innerHTML = RenderPartialViewToString("../Patients/_UploadedCustomerFiles", customerUploadedModels) });
        }
    }
}
