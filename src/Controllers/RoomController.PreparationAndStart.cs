/*
 * Builds the display data for a doctor's consultation room, creates confirmation questionnaire
 * PDFs, and controls how a live consultation session starts and ends.
 * PreparePatientConsultationModel fills a PatientConsultationModel from the consultation, its chat
 * history, notes and questionnaires. The two recurrence helpers fill dropdown lists and summary
 * rows for recurrent questionnaires. CheckForOpenedConnections and InitRoom share the same gate:
 * the caller must be registered and linked to an active specialist. InitRoom then opens chat
 * connections and an editable NonVisibleToClient response header, and LeaveRoom later closes the
 * caller's opened connection for that consultation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Domain.Questionnaire;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Web.Controllers;
using Nop.Web.Models.Questionnaire;
using CalteVel.Doctor.Model;
using Doctor.Models;

namespace Doctor.Controllers
{
    public partial class RoomController : BasePublicController
    {
        #region Methods

        /// <summary>
        /// Makes one PDF for each ConfirmationQA response header of the consultation that belongs
        /// to the given customer. For each header it turns every stored response into a
        /// QuestionnaireResponseDetailModel and passes the list to GeneratePDFDocument as a
        /// MombershipMedicalDocument. IsRequired comes from the question's association with the
        /// section that the response was saved under. IsText marks free-text answers (single or
        /// multi-line controls), and IsChecked marks choice answers (radio or checkboxes). A
        /// response of any other question type leaves both flags false.
        /// </summary>
        private void GenerateMedicalDocumentsQuestionnairesPDFs(int consultationId, int customerId)
        {
            // The false and true arguments and customerId are passed as given. They narrow the
            // lookup to headers of this consultation for this customer.
            var confirmationResponseHeaders = _questionnaireService.GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes.ConfirmationQA, consultationId, false, true, customerId);
            foreach (var header in confirmationResponseHeaders)
            {
                var responses = _questionnaireService.GetQuestionnaireResponseDetailsForQuestionnaire(header.Id);
                var detailModels = new List<QuestionnaireResponseDetailModel>();
                foreach (var response in responses)
                {
                    var questionTypeName = response.Question.QuestionType.SystemName;
                    detailModels.Add(new QuestionnaireResponseDetailModel
                    {
                        QuestionnaireResponseHeaderId = response.QuestionnaireResponseHeaderId,
                        QuestionId = response.QuestionId,
                        IsRequired = response.Question.QuestionSectionAssociations.FirstOrDefault(x => x.SectionID == response.QuestionnaireSectionHeader.Id).Required,
                        AnswerId = response.AnswerId,
                        HasUserInput = response.QuestionAnswer.HasUserInput,
                        UserInput = response.UserInput,
                        SectionId = response.SectionId,
                        IsText = questionTypeName == QuestionTypes.TextControl.ToString() || questionTypeName == QuestionTypes.TextboxMultiline.ToString(),
                        IsChecked = questionTypeName == QuestionTypes.Radio.ToString() || questionTypeName == QuestionTypes.Checkboxes.ToString()
                    });
                }
                GeneratePDFDocument(detailModels, header, MedicalDocumentTypeName.MombershipMedicalDocument, customerId);
            }
        }

        /// <summary>
        /// Fills consultationModel for one consultation shown to the specialist onlineNutritionist.
        /// When consultation is null it does nothing and leaves the model untouched. Text fields
        /// are localized resources or localized entity names. Participant and specialist name lists
        /// are joined with "&lt;br /&gt;" for direct HTML display.
        /// </summary>
        [NonAction]
        protected virtual void PreparePatientConsultationModel(Consultation consultation, PatientConsultationModel consultationModel, OnlineNutritionist onlineNutritionist, int customerId)
        {
            if (consultation != null)
            {
                consultationModel.ConsulationId = consultation.Id;
                consultationModel.Reference = "#" + consultation.Id.ToString();
                consultationModel.Date = CommonHelper.GetAppointmentDateAndHour(consultation);
                consultationModel.SpecialistName = consultation.OnlineNutritionist.FullName;
                consultationModel.SpecialistId = consultation.OnlineNutritionistId;
                // An empty rank is used when the specialist has no professional title, so the view
                // never reads a null title.
                consultationModel.SpecialistRank =
                consultation.OnlineNutritionist.ProfessionalTitleId != null ?
                consultation.OnlineNutritionist.ProfessionalTitle.GetLocalized(x => x.Title) :
                "";
                consultationModel.MedicalService = consultation.ChosenDoctorConsultationType.GetLocalized(x => x.Title);
                var consultationTypeName = _onlineNutritionistService.GetOnlineNutritionistSessionTypeById(consultation.ConsultationType).Name;
                // Enum.Parse throws when the session type's Name is not a ConsultationType member,
                // so session type names must match the enum names exactly.
                var consultationType = (ConsultationType)Enum.Parse(typeof(ConsultationType), consultationTypeName);
                consultationModel.MedicalServiceTooltip = consultationModel.MedicalService;
                consultationModel.Specialty = consultation.ChosenDoctorConsultationType.OnlineNutritionistTopicMapping.OnlineNutritionistTopic.GetLocalized(x => x.Name);

                // Uses the location of the first appointment interval only. The null-conditional
                // yields null when there are no intervals.
                var location = consultation.DoctorAppointment.AppointmentIntervals.FirstOrDefault()?.Location;
                // By default the location label is the localized description of the consultation
                // type. Only FHA consultations that have an interval location show the place name
                // instead.
                consultationModel.Location = _localizationService.GetResource(EnumHelper.GetDescription(consultationType));
                if (consultationTypeName == ConsultationType.FHA.ToString() && location != null)
                {
                    consultationModel.Location = location.GetLocalized(x => x.Name);
                }

                consultationModel.ConsultationReason = consultation.ConsultationReason;
                consultationModel.ConsultationStatus = consultation.ConsultationStatus;
                consultationModel.IsGroupConsultation = consultation.IsGroupConsultation;
                consultationModel.IsSpecialistsBoard = consultation.IsSpecialistsBoard;
                var customersNames = _doctorService.GetConsultationPatientsNames(consultation, true, "<br />");
                consultationModel.ConsultationParticipants = _localizationService.GetResource("doctorarea.areas.patients") + ":<br />" + customersNames;
                var customersOtherSpecialistNames = _doctorService.GetConsultationOtherSpecialistsNames(consultation, false, "<br />");
                consultationModel.OtherSpecialistsNames = _localizationService.GetResource("DoctorArea.TreatmentCourse.SpecialistsBoard") + ":<br />" + customersOtherSpecialistNames;

                // Looks for a NonVisibleToClient response header that is no longer editable.
                // InitRoom creates this header with IsEditable = true, so the report download link
                // is exposed only once that header has been locked.
                var questionnaireResponseHeaderConfirm = _questionnaireService.GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes.NonVisibleToClient, consultation.Id, null, true, null).FirstOrDefault(x => x.IsEditable == false);

                // The guid is always fetched, but it is copied to the model only when the locked
                // header exists. Otherwise MedicalReportDownloadGuid keeps its default.
                var medicalReportDownloadGuid = _customerService.GetMedicalReportDownloadGuidByConsultationId(consultation.Id, customerId);
                if (questionnaireResponseHeaderConfirm != null)
                {
                    consultationModel.MedicalReportDownloadGuid = medicalReportDownloadGuid;
                }

                var recomm = consultation.Recommendations.FirstOrDefault();
                // Shows a preview of the first recommendation only. A 25-character body becomes
                // its first 20 characters plus "...", while a 15-character body is shown whole.
                // Without any recommendation the text is "Not available".
                consultationModel.Recommendations = recomm != null ? recomm.Body.Length > 20 ? recomm.Body.Substring(0, 20) + "..." : recomm.Body : "Not available";
                // Fixed default values. Nothing in this method schedules sessions, follow-ups or
                // replays.
                consultationModel.NextSession = "Neprogramat";
                consultationModel.FollowUpReminderDate = "Unavailable";
                consultationModel.ConsultationFollowUpsCount = 0;
                consultationModel.ShowFollowUpImage = false;
                // Every Can* flag starts false and is switched on only below, when the matching
                // data exists.
                consultationModel.CanReplayConsultation = false;
                consultationModel.CanViewChatHistory = false;
                consultationModel.CanViewConsultationFiles = false;
                consultationModel.CanViewConsultationRecommendations = false;
                // Medical documents are visible as soon as at least one document exists for the
                // consultation under the given false, false, null filter.
                consultationModel.CanViewMedicalDocuments = _customerService.GetMedicalDocumentsByConsultationId(consultation.Id, false, false, null).Any();
                if (recomm != null) consultationModel.CanViewConsultationRecommendations = true;
                if (consultation.ConsultationFiles.Count > 0) consultationModel.CanViewConsultationFiles = true;
                var chatConn = _chatService.GetChatConnectionByConsultationId(consultation.Id);
                // Chat history is offered only when a chat connection exists for the consultation
                // and it has at least one message.
                if (chatConn != null)
                {
                    var messages = _chatService.GetChatMessageByConnId(chatConn.Id, false);
                    if (messages.Count > 0) consultationModel.CanViewChatHistory = true;
                }
                consultationModel.ConsultationNotes = new List<PatientConsultationNoteModel>();
                consultationModel.ConsultationNotesCount = 0;
                // A specialist may view notes if they lead the consultation or appear among its
                // participants.
                consultationModel.SpecialistCanViewNotes = onlineNutritionist.Id == consultation.OnlineNutritionistId || consultation.ConsultationParticipants.Any(cp => cp.OnlineNutritionistId == onlineNutritionist.Id);
                // Notes are loaded for the specialist linked to the logged-in customer, not for
                // the onlineNutritionist argument. currentNut must therefore exist for the current
                // user.
                var currentNut = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
                var consultationNotes = _doctorService.GetConsultationNotesByConsultationIdAndOnlineNutritionistId(consultation.Id, currentNut.Id);
                foreach (var item in consultationNotes)
                {
                    var consultationNote = new PatientConsultationNoteModel();
                    consultationNote.Id = item.Id;
                    consultationNote.ConsultationId = item.ConsultationId;
                    // Both timestamps are shown as day-month-year text, without time of day.
                    consultationNote.CreatedOnUtc = item.CreatedOnUtc.ToString("dd-MM-yyyy");
                    consultationNote.UpdatedOnUtc = item.UpdatedOnUtc.ToString("dd-MM-yyyy");
                    consultationNote.Title = item.Title;
                    consultationNote.Body = item.Body;

                    // Notes without a specialist keep the model's default NutritionistId and
                    // NutritionistName.
                    if (item.OnlineNutritionistId != null)
                    {
                        consultationNote.NutritionistId = item.OnlineNutritionistId.Value;
                        consultationNote.NutritionistName = item.OnlineNutritionist.FullName;
                    }

                    consultationModel.ConsultationNotes.Add(consultationNote);

                }
                // Equals the number of notes mapped above, and stays 0 when there are none.
                if (consultationModel.ConsultationNotes.Count > 0) consultationModel.ConsultationNotesCount = consultationModel.ConsultationNotes.Count;
                consultationModel.CompletedQuestionnairesCount = _questionnaireService.CompletedQuestionnairesCount(QuestionnaireTypes.VisibleToClient, consultation.Id, false, customerId);
            }

        }

        /// <summary>
        /// Fills the recurrence form in doctorChatModel for one customer and one doctor. Candidate
        /// questionnaires are limited to the doctor's topics. The method only appends to existing
        /// lists, so calling it twice on the same model duplicates every entry.
        /// </summary>
        public void PrepareCustomerUnassignedQuestionnaires(int customerId, DoctorChatModel doctorChatModel, int doctorId)
        {
            var nutritionistTopics = _onlineNutritionistService.GetOnlineNutritionistTopicIdsByNutritionistId(doctorId);
            var model = _questionnaireService.GetUnassignedRecurrentQuestionnaires(customerId, doctorId, nutritionistTopics);
            // A placeholder entry with Value "0" is always first, so the dropdown has a "nothing
            // selected" option even when no questionnaires are returned.
            doctorChatModel.QuestionnaireRecurrenceModel.UnassignedRecurrentQuestionnaires.Add(new SelectListItem()
            {
                Text = _localizationService.GetResource("Recurrent.Questionnaires.Select.Title"),
                Value = "0"
            });

            foreach (var questionnaire in model)
            {
                // Each questionnaire goes both into the raw list and into the dropdown, where its
                // Id is the value.
                doctorChatModel.UnassignedRecurrentQuestionnairesList.Add(questionnaire);
                doctorChatModel.QuestionnaireRecurrenceModel.UnassignedRecurrentQuestionnaires.Add(new SelectListItem
                {
                    Text = questionnaire.QuestionnaireName,
                    Value = questionnaire.Id.ToString()
                });
            }

            // One option per RecurrenceTypes value, using the numeric enum value as the option
            // value and its localized description as the text.
            foreach (int recurrence in Enum.GetValues(typeof(RecurrenceTypes)))
            {
                doctorChatModel.QuestionnaireRecurrenceModel.AvailableRecurrenceTypes.Add(new SelectListItem
                {
                    Value = recurrence.ToString(),
                    Text = _localizationService.GetResource(EnumHelper.GetDescription((RecurrenceTypes)recurrence))
                });

            }

            var allDays = CommonHelper.GetAllWeekDays();
            // Weekday option values are 1-based. The first entry of GetAllWeekDays gets "1", and
            // PrepareAssignedRecurrentQuestionnaires reverses this with RecurrenceDay - 1.
            for (int i = 0; i < allDays.Count; i++)
            {
                doctorChatModel.QuestionnaireRecurrenceModel.RecurrentWeekDays.Add(new SelectListItem
                {
                    Text = allDays[i].Item2,
                    Value = (i + 1).ToString()
                });
            }
            // Month-day options run from 1 to 31 regardless of month length.
            for (int i = 1; i <= 31; i++)
            {
                doctorChatModel.QuestionnaireRecurrenceModel.RecurrentMonthDays.Add(new SelectListItem
                {
                    Text = i.ToString(),
                    Value = i.ToString()
                });
            }
        }

        /// <summary>
        /// Returns one display row per recurrent questionnaire assigned to the customer within the
        /// doctor's topics. Editing is allowed only when mainDoctor is the doctor being queried,
        /// and every row names mainDoctor as the editor.
        /// </summary>
        public List<QuestionnaireRecurrenceItemModel> PrepareAssignedRecurrentQuestionnaires(int customerId, int doctorId, OnlineNutritionist mainDoctor)
        {
            var model = new List<QuestionnaireRecurrenceItemModel>();
            var nutritionistTopics = _onlineNutritionistService.GetOnlineNutritionistTopicIdsByNutritionistId(doctorId);
            var assignedQuestionnaires = _questionnaireService.GetAssignedRecurrentQuestionnaires(customerId, doctorId, nutritionistTopics);
            var allDays = CommonHelper.GetAllWeekDays();
            foreach (var recurrence in assignedQuestionnaires)
            {
                // Any recurrence type other than Weekly or Monthly shows "-" as its day.
                string dayName = "-";
                switch (recurrence.RecurrenceType)
                {
                    case (int)RecurrenceTypes.Weekly:
                        // A weekly RecurrenceDay is a 1-based weekday, so a stored 1 reads
                        // allDays[0]. A weekly row without a RecurrenceDay throws on .Value.
                        dayName = allDays[recurrence.RecurrenceDay.Value - 1].Item2;
                        break;
                    case (int)RecurrenceTypes.Monthly:
                        // A monthly RecurrenceDay is shown as the plain day number, for example
                        // "15".
                        dayName = recurrence.RecurrenceDay.ToString();
                        break;
                }

                // Dates use the culture's short date with dots turned into slashes, so a
                // dd.MM.yyyy culture shows dd/MM/yyyy. Active is true when today's UTC date falls
                // within FromDate..ToDate, both ends included.
                model.Add(new QuestionnaireRecurrenceItemModel
                {
                    RecurrenceAssociationId = recurrence.Id,
                    QuestionnaireName = recurrence.Questionnaire.QuestionnaireName,
                    RecurrenceTypeName = _localizationService.GetResource(EnumHelper.GetDescription((RecurrenceTypes)recurrence.RecurrenceType)),
                    RecurrenceDayName = dayName,
                    FromDate = recurrence.FromDate.ToShortDateString().Replace('.', '/'),
                    ToDate = recurrence.ToDate.ToShortDateString().Replace('.', '/'),
                    Active = recurrence.FromDate <= DateTime.UtcNow.Date && recurrence.ToDate >= DateTime.UtcNow.Date,
                    CanBeEditted = mainDoctor.Id == doctorId,
                    CanBeEdittedBy = mainDoctor.FullName
                });
            }

            return model;
        }

        #endregion

        /// <summary>
        /// Check to see if there is an opened connection for this consultation
        /// </summary>
        [Authorize]
        [HttpPost]
        public ActionResult CheckForOpenedConnections(string customerGuid, int consultationId)
        {
            // Anonymous or guest customers are sent to the site root instead of getting a JSON
            // answer.
            if (_workContext.CurrentCustomer.IsRegistered() == false)
            {
                return Redirect("/");
            }
            var onlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            // Only customers linked to an active specialist may check connections.
            if (onlineNutritionist == null || !onlineNutritionist.Active)
            {
                return Redirect("/");
            }

            // A guid with no chat user yet has no opened connections.
            var customerChatUser = _chatService.GetChatUserByGuid(customerGuid);
            // The caller's own chat user is looked up by the current customer's guid in string
            // form.
            var onlineNutritionistChatUser = _chatService.GetChatUserByGuid(_workContext.CurrentCustomer.CustomerGuid.ToString());

            // The false flag checks the customer's own opened connections. The customer check runs
            // first, so when both sides are busy the customer message is returned.
            if (customerChatUser != null && _chatService.CheckIfOpenedConnections(customerChatUser.Id, false))
            {
                return Json(new
                {
                    anyOpenedConnections = true,
                    message = _localizationService.GetResource("doctorarea.waiting.room.customer.already.has.cosultation.active")
                });
            }
            // The specialist is checked with the true flag. InitRoom applies both flags to the
            // specialist.
            if (onlineNutritionistChatUser != null && _chatService.CheckIfOpenedConnections(onlineNutritionistChatUser.Id, true))
            {
                return Json(new
                {
                    anyOpenedConnections = true,
                    message = _localizationService.GetResource("doctorarea.waiting.room.specialist.already.has.cosultation.active")
                });
            }

            return Json(new
            {
                anyOpenedConnections = false
            });
        }

        [Authorize]
        [HttpPost]
        public ActionResult InitRoom(string customerGuid, int consultationId)
        {
            // InitRoom repeats the same registration and active-specialist gate as
            // CheckForOpenedConnections.
            if (_workContext.CurrentCustomer.IsRegistered() == false)
            {
                return Redirect("/");
            }
            var onlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (onlineNutritionist == null || !onlineNutritionist.Active)
            {
                return Redirect("/");
            }

            // An unknown consultation id returns an error JSON before any chat users are touched.
            var consultation = _doctorService.GetConsultationById(consultationId);
            if (consultation == null)
            {
                return Json(new
                {
                    result = "error"
                    ,
                    message = "No consultation !"
                });
            }
            // Chat users are resolved from guid and customer id for both the caller and the
            // consultation's customer. Only the Id of each is kept for the comparison below.
            var onlineNutritionistChatUserId = _chatService.GetChatUser(_workContext.CurrentCustomer.CustomerGuid, _workContext.CurrentCustomer.Id).Id;
            var customerChatUserId = _chatService.GetChatUser(consultation.Customer.CustomerGuid, consultation.Customer.Id).Id;

            var customerChatUser = _chatService.GetChatUserByGuid(customerGuid);
            var onlineNutritionistChatUser = _chatService.GetChatUserByGuid(_workContext.CurrentCustomer.CustomerGuid.ToString());

            // The posted customerGuid must resolve to the same chat user as the consultation's own
            // customer. Otherwise the request gets the same "No consultation" error as a missing
            // consultation.
            if (customerChatUser == null || customerChatUser.Id != customerChatUserId)
            {
                return Json(new
                {
                    result = "error"
                    ,
                    message = "No consultation !"
                });
            }

            // A customer already in an opened connection cannot be put into a second room.
            if (_chatService.CheckIfOpenedConnections(customerChatUser.Id, false))
            {
                return Json(new
                {
                    result = "error"
                    ,
                    message = _localizationService.GetResource("doctorarea.waiting.room.customer.already.has.cosultation.active")

                });
            }
            // The specialist is blocked if they hold an opened connection under either flag.
            if (_chatService.CheckIfOpenedConnections(onlineNutritionistChatUser.Id, true) || _chatService.CheckIfOpenedConnections(onlineNutritionistChatUser.Id, false))
            {
                return Json(new
                {
                    result = "error"
                    ,
                    message = _localizationService.GetResource("doctorarea.waiting.room.specialist.already.has.cosultation.active")

                });
            }
            // Only the consultation's main specialist may start it. Secondary specialists get a
            // message naming the main specialist through placeholder {0} of the resource.
            if (consultation.OnlineNutritionistId != onlineNutritionist.Id)
            {
                var mainSpecialistName = consultation.OnlineNutritionist.FullName;
                var message = _localizationService.GetResource("WaitingRoom.SecondarySpecialist.StartConsultation.PermissionError");
                return Json(new
                {
                    result = "error",
                    message = string.Format(message, mainSpecialistName)
                });
            }

            var legalSupervisor = _customerService.GetLegalSupervisorByRepresentedCustomerId(consultation.CustomerId);
            // When the patient is represented by a legal supervisor, an active patient gets the
            // supervisor added as a participant and saved at once. This happens before the
            // participant connections are created below, so the supervisor also gets one.
            if (legalSupervisor != null && legalSupervisor.Customer != null)
            {
                if (consultation.Customer.Active)
                {
                    consultation.ConsultationParticipants.Add(new ConsultationParticipant() { ConsultationId = consultation.Id, CustomerId = legalSupervisor.Customer.Id });
                    this._doctorService.UpdateConsultation(consultation);
                }
                else
                {
                    // For an inactive patient, the supervisor instead gets an attribute holding
                    // the patient's customer id.
                    _genericAttributeService.SaveAttribute(legalSupervisor.Customer, SystemCustomerAttributeNames.SupervisedImpersonatedCustomerId, consultation.CustomerId);
                }
            }

            // The InProgress status and start time set here are saved only by the
            // UpdateConsultation call after the connection check.
            consultation.ConsultationStatus = (int)ConsultationStatus.InProgress;
            consultation.StartDate = DateTime.Now;
            // The main connection ties the customer's chat user to the specialist as operator. Its
            // paid time is the duration of the chosen consultation type.
            var conn = new ChatConnection();
            conn.CustomerId = customerChatUser.Id;
            conn.ConnectionState = ConnectionState.OPENED;
            conn.ConnectionType = "medical";
            conn.StartDateTime = DateTime.Now;
            conn.ConnectionGuid = Guid.NewGuid();
            conn.OperatorId = onlineNutritionistChatUser.Id;
            conn.ConsultationId = consultationId;
            conn.TimePayed = consultation.ChosenDoctorConsultationType.Duration;
            _chatService.InsertConnection(conn);
            if (consultation.ConsultationParticipants != null && consultation.ConsultationParticipants.Any())
            {
                // Every participant, including a supervisor added above, gets its own opened
                // connection with the same operator, consultation and paid time.
                var participantsChatUsers = _chatService.GetChatUsersIdsByParticipants(consultation.ConsultationParticipants.ToList());
                foreach (var participantChatUser in participantsChatUsers)
                {
                    var participantConn = new ChatConnection();
                    participantConn.CustomerId = participantChatUser.Id;
                    participantConn.ConnectionState = ConnectionState.OPENED;
                    participantConn.ConnectionType = "medical";
                    participantConn.StartDateTime = DateTime.Now;
                    participantConn.ConnectionGuid = Guid.NewGuid();
                    participantConn.OperatorId = onlineNutritionistChatUser.Id;
                    participantConn.ConsultationId = consultationId;
                    participantConn.TimePayed = consultation.ChosenDoctorConsultationType.Duration;
                    _chatService.InsertConnection(participantConn);
                }
            }

            // Follow-up work runs only when the main connection has a positive Id after insertion.
            // Otherwise the method answers "Server error" and this method does not save the
            // consultation status change.
            if (conn.Id > 0)
            {


                // Uses the first NonVisibleToClient questionnaire returned for the true flag. If
                // there is none, the room still opens without a medical questionnaire.
                var medicalQuestionnaireHeader = _questionnaireService.GetQuestionnairesByType(QuestionnaireTypes.NonVisibleToClient, true).FirstOrDefault();
                if (medicalQuestionnaireHeader != null)
                {
                    // The header is created editable and without patient consent.
                    // PreparePatientConsultationModel offers the medical report only after this
                    // header becomes non-editable.
                    var questionnaireResponseHeader = new QuestionnaireResponseHeader
                    {
                        ConsultationId = consultationId,
                        QuestionnaireHeaderId = medicalQuestionnaireHeader.Id,
                        ForCustomerId = customerChatUser.CustomerId.Value,
                        AssignedToId = onlineNutritionist.CustomerId,
                        IsEditable = true,
                        CreatedOnUtc = DateTime.UtcNow,
                        UpdatedOnUtc = DateTime.UtcNow,
                        PatientConsentResponse = false
                    };
                    _questionnaireService.InsertQuestionnaireResponseHeader(questionnaireResponseHeader);
                }
                // This save persists the InProgress status and StartDate.
                _doctorService.UpdateConsultation(consultation);



                return Json(new
                {
                    result = "true"
                });
            }
            return Json(new
            {
                result = "error"
                ,
                message = "Server error !"
            });
        }

        [HttpPost]
        [Authorize]
        public ActionResult LeaveRoom(int consultationId)
        {
            // LeaveRoom has no specialist check of its own. It works for whichever customer is
            // logged in and has a chat user.
            var customer = this._workContext.CurrentCustomer;
            var nutritionistChatUser = this._chatService.GetChatUserByGuid(customer.CustomerGuid.ToString());
            // Only the first opened connection found for this consultation under the false flag is
            // closed, through its guid.
            var conn = this._chatService.GetConnections(nutritionistChatUser.Id, false, consultationId)
                .Where(x => x.ConnectionState == ConnectionState.OPENED).FirstOrDefault();
            if (conn != null)
            {
                _chatService.CloseConversation(conn.ConnectionGuid.ToString());
            }
            // The name is null when the caller is not a specialist. string.Format then inserts an
            // empty string into the leave message.
            var onlineNutritionistName = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(customer.Id)?.FullName;
            var message = string.Format(_localizationService.GetResource("consultationRoom.SecondaryDoctor.LeaveConsultation"), onlineNutritionistName);
            // The result is always "true", whether or not a connection was closed.
            return Json(new
            {
                result = "true",
                message = message
            });
        }
    }
}
