/*
 * Builds the consultation-room page for a practitioner who has an open chat connection, and turns
 * away anyone else. The action first gates on three things. The customer must be registered. There
 * must be an active practitioner record. There must be an opened connection; without one it sets a
 * cookie and redirects to HomeDoctor. The opened connection's Consultation then drives the rest.
 * Its patient, participants, questionnaires, chat messages, files, vital parameters, prior
 * consultations and dropdown lists are all read from services and copied into one DoctorChatModel.
 * That model is rendered by the default view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.Hosting;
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
using Nop.Services;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Questionnaire;
using Nop.Web.Controllers;
using ConsultationType = Nop.Core.Domain.Doctor.ConsultationType;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using System.Data.Entity;
using System.Web.Configuration;
using System.Web.UI;
using Nop.Services.OnlineNutritionists;


namespace Doctor.Controllers;

public partial class RoomController : BasePublicController
{
   
    
    /// <summary>
    /// Authorize alone only requires an authenticated user. The registration and practitioner
    /// checks below are done by the action itself.
    /// </summary>
    [Authorize]
    public ActionResult Index()
    {
        // Unregistered customers go to the site root before any service lookup runs.
        if (!_workContext.CurrentCustomer.IsRegistered())
            //if not registered, redirects to homepage
            return Redirect("/");
        // The practitioner record is found through the current customer's id. A missing or
        // inactive record also sends the user to the root. This is why every later use of
        // doctorDetails can assume an active, non-null record.
        var doctorDetails =
            _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
        if (doctorDetails == null || !doctorDetails.Active)
            return Redirect("/");

        var model = new DoctorChatModel();

        // The chat user is resolved from the customer GUID and id. Its Id is the chat-side
        // identity used to find this practitioner's currently opened connection.
        var doctorChatUserId = _chatService.GetChatUser(_workContext.CurrentCustomer.CustomerGuid,
            _workContext.CurrentCustomer.Id).Id;
        model.DoctorChatUserId = doctorChatUserId;
        // A null result means no consultation connection is currently open for this practitioner.
        model.OpenedConnection = _chatService.GetDoctorOpenedConnection(doctorChatUserId);
        model.OnlineNutritionist = doctorDetails;
        // The duration chain assumes the connection's Consultation and
        // ChosenDoctorConsultationType are loaded whenever a connection exists.
        if (model.OpenedConnection != null)
            model.NormalConsultationDuration = model.OpenedConnection.Consultation.ChosenDoctorConsultationType.Duration;
            
            
        // With no open connection, a ConsultationMissed cookie is set and the user is redirected.
        // Past this block, OpenedConnection is never null.
        if (model.OpenedConnection == null)
        {
            var consultationMissedCookie = new HttpCookie("ConsultationMissed", "True")
            {
                Secure = true, // Se true, invia il cookie solo su connessioni HTTPS
                HttpOnly =
                    true // Se true, impedisce l'accesso al cookie tramite JavaScript (protezione contro attacchi XSS)
            };
            // The cookie is added to the response before the redirect, so it is sent with the
            // redirect itself.
            HttpContext.Response.Cookies.Add(consultationMissedCookie);

            return RedirectToAction("Index", "HomeDoctor");
        }

        // The status dropdown has exactly two entries. Only the one whose int value equals the
        // stored AvailableStatus is marked selected. If the stored value matches neither, no entry
        // is preselected.
        model.AvailableStatus = doctorDetails.AvailableStatus;
        model.AvailabilityStatuses.Add(new SelectListItem
            { Value = ((int)OnlineNutritionistStatus.Available).ToString(), Text = "Available", Selected = doctorDetails.AvailableStatus == (int)OnlineNutritionistStatus.Available});
        model.AvailabilityStatuses.Add(new SelectListItem
            { Value = ((int)OnlineNutritionistStatus.Busy).ToString(), Text = "Busy", Selected = doctorDetails.AvailableStatus == (int)OnlineNutritionistStatus.Busy});


        //Follow-up dates
        var currentDate = DateTime.Now.Date;
        // Follow-up offsets are counted from the server's local date at midnight. For a 10th of
        // the month the offsets give the 13th, the 17th and the 24th, plus the same day next
        // month. AddMonths clamps to the month's end, so the 31st followed by a 30-day month gives
        // the 30th.
        model.FirstFollowUpDate = currentDate.AddDays(3);
        model.SecondFollowUpDate = currentDate.AddDays(7);
        model.ThirdFollowUpDate = currentDate.AddDays(14);
        model.ForthFollowUpdate = currentDate.AddMonths(1);
        // Each follow-up date also gets a display string with the full month name, produced by the
        // date-time helper.
        model.FirstFollowUpDateStr = _dateTimeHelper.ConvertToDateFullMonthName(model.FirstFollowUpDate);
        model.SecondFollowUpDateStr = _dateTimeHelper.ConvertToDateFullMonthName(model.SecondFollowUpDate);
        model.ThirdFollowUpDateStr = _dateTimeHelper.ConvertToDateFullMonthName(model.ThirdFollowUpDate);
        model.ForthFollowUpdateStr = _dateTimeHelper.ConvertToDateFullMonthName(model.ForthFollowUpdate);

        // If the minimum-days reminder setting is missing, the value falls back to 0.
        model.MinDaysUntilNewAppointment =
            _settingService.GetSettingByKey("Doctor.Reminder.NextAppoinment.MinDaysAfterToday", 0);

        // Most of the consultation-specific data below is filled only when the open connection has
        // a Consultation.
        var consultation = model.OpenedConnection.Consultation;
        if (consultation != null)
        {
            model.IsSpecialistsBoard = consultation.IsSpecialistsBoard;
            // IsMainDoctor is true only when the consultation's own practitioner is the current
            // one. On a specialists board, the other practitioners are co-specialists.
            model.IsMainDoctor = consultation.OnlineNutritionistId == doctorDetails.Id;

            if (model.IsSpecialistsBoard)
            {
                model.MainDoctorFullName = consultation.OnlineNutritionist.FullName;
                model.AllSpecialistsNames = _doctorService.GetConsultationOtherSpecialistsNames(consultation, true);
                // The first name is concatenated directly with the localized webcam-off text. No
                // separator is added here, so any spacing must come from the resource.
                model.TurnedOffCameraPlaceholder = _workContext.CurrentCustomer.FirstName + _localizationService.GetResource("consultationroom.webcam.off.message");
                
            }
            // Recommendations are listed with the most recently updated first.
            foreach (var recommendation in consultation.Recommendations.OrderByDescending(c => c.UpdatedOnUtc))
            {
                model.Recommendations.Add(new ConsultationRecommendationModel
                {
                    Id = recommendation.Id,
                    ConsultationId = recommendation.ConsultationId,
                    CreatedOnUtc = recommendation.CreatedOnUtc,
                    UpdateOnUtc = recommendation.UpdatedOnUtc,
                    Body = recommendation.Body
                });
            }
            // Only notes written by the current practitioner for this consultation are fetched.
            // Times are converted from UTC to the user's time. Author stays null when a note has
            // no linked practitioner.
            var consultationNotes = _doctorService.GetConsultationNotesByConsultationIdAndOnlineNutritionistId(consultation.Id, doctorDetails.Id);
            foreach (var note in consultationNotes.OrderByDescending(c => c.UpdatedOnUtc))
            {
                model.Notes.Add(new ConsultationNoteModel
                {
                    Id = note.Id,
                    ConsultationId = note.ConsultationId,
                    CreatedOn = _dateTimeHelper.ConvertToUserTime(note.CreatedOnUtc, DateTimeKind.Utc),
                    UpdatedOn = _dateTimeHelper.ConvertToUserTime(note.UpdatedOnUtc, DateTimeKind.Utc),
                    Body = note.Body,
                    Title = note.Title,
                    Author = note.OnlineNutritionist?.FullName,
                });
            }

            // OtherSpecialistsNotes is filled only for specialists-board consultations. For any
            // other consultation the model keeps its default value.
            if (consultation.IsSpecialistsBoard)
                model.OtherSpecialistsNotes = GetOtherSpecialistsNotes(consultation, doctorDetails.Id);
            
            model.RequireClinicVisit = consultation.RequireClinicVisit;
            // Only the first medical-report header returned for this consultation is used. When
            // there is none, MedicalReport is left unset.
            var questionnaire = _questionnaireService.GetQuestionnaireResponseHeadersByConsultationIdAndType(
                QuestionnaireTypes.MedicalReport, consultation.Id, null, true).FirstOrDefault();

            if (questionnaire is not null)
            {
                // The reference time is in UTC. It is the consultation start date converted from
                // local time, or the current UTC time when no start date exists. It is then
                // compared with a UTC deadline.
                var userConsultationTime = consultation.StartDate is null ? DateTime.UtcNow : _dateTimeHelper.ConvertToUtcTime(consultation.StartDate.Value, DateTimeKind.Local);
                // The report model is built from the header. The two flags passed here are the
                // same ones used for the other questionnaire lists on this page.
                model.MedicalReport =
                    _questionnaireService.BuildQuestionnaire(questionnaire, true, false);

                // CanEditNotes copies IsEditable before it is narrowed. After that, only the main
                // practitioner's customer keeps IsEditable. For example, a co-specialist with
                // customer id 42 on a report owned by customer 17 sees IsEditable false, while
                // CanEditNotes keeps the value BuildQuestionnaire returned.
                model.MedicalReport.AllowedDoctorCustomerId = consultation.OnlineNutritionist.CustomerId;
                model.MedicalReport.MainSpecialistName = consultation.OnlineNutritionist.FullName;
                model.CanEditNotes = model.MedicalReport.IsEditable;
                if (model.MedicalReport.AllowedDoctorCustomerId != _workContext.CurrentCustomer.Id)
                {
                    model.MedicalReport.IsEditable = false;
                }
                // A null IssueObligation on the header falls back to the fixed default in the
                // code.
                model.MedicalReport.IssueObligationTypeId = questionnaire.QuestionnaireHeader.IssueObligation ?? 0x3;
                // Obligation warnings show only when the reference time is strictly later than the
                // header's finish-during-consultation deadline.
                model.MedicalReport.ShowObligationWarnings = userConsultationTime > questionnaire.QuestionnaireHeader.FinishDuringConsultationDateUTC;
            }

            // A null or empty consultation reason is replaced by a localized placeholder.
            model.TodayConsultationReason = string.IsNullOrEmpty(consultation.ConsultationReason) ? _localizationService.GetResource("doctor.consultationroom.consultation.reason.previous.noreason") : consultation.ConsultationReason;
            
        }

        //Participants info section
        var customer = consultation.Customer;

        // Participant data below comes from consultation.Customer, the patient who owns the
        // consultation.
        model.CustomerFullName = customer.FullName;
        model.IsGroupConsultation = consultation.IsGroupConsultation;
        model.IsSpecialistsBoard = consultation.IsSpecialistsBoard;
        // Face-to-face is detected with an exact, case-sensitive string comparison. The stored
        // session-type name must equal the enum member's name.
        model.IsFaceToFaceConsultation = _onlineNutritionistService.GetOnlineNutritionistSessionTypeById(consultation.ConsultationType).Name == ConsultationType.FaceToFace.ToString();

        // DateTime.MinValue stands for a missing date of birth. In that case CustomerAge is left
        // unset instead of showing a computed age.
        var dob = customer.GetAttribute<DateTime>(SystemCustomerAttributeNames.DateOfBirth);
        if (dob != DateTime.MinValue)
            model.CustomerAge =
                CommonHelper.GetAgeFromBirthDay(customer.GetAttribute<DateTime>(SystemCustomerAttributeNames
                    .DateOfBirth)) + " " + _localizationService.GetResource("common.years");

        // Gender and phone are read as generic customer attributes. Email comes straight from the
        // customer record.
        model.CustomerGender = customer.GetAttribute<string>(SystemCustomerAttributeNames.Gender);
        model.CustomerEmail = customer.Email;
        model.CustomerPhone = customer.GetAttribute<string>(SystemCustomerAttributeNames.Phone);

        // A legal supervisor record means the patient is represented by someone else. The
        // supervisor's name and contact details are copied into their own sub-model.
        var legalSupervisor = _customerService.GetLegalSupervisorByRepresentedCustomerId(customer.Id);
        if (legalSupervisor != null)
        {
            model.LegalSupervisor = new LegalSupervisorModel();
            model.LegalSupervisor.FirstName = legalSupervisor.FirstName;
            model.LegalSupervisor.LastName = legalSupervisor.LastName;
            model.LegalSupervisor.Email = legalSupervisor.Email;
            model.LegalSupervisor.PhoneNumber = legalSupervisor.PhoneNumber;
            // The supervisor GUID is an empty string while the patient account is active.
            // Otherwise it is the supervisor's customer GUID, or null when the supervisor has no
            // linked customer.
            model.SupervisorCustomerGuid = customer.Active ? "" : legalSupervisor.Customer?.CustomerGuid.ToString();
            // IsRepresentedCustomer becomes true only when a supervisor exists and the patient has
            // no email.
            model.IsRepresentedCustomer = model.CustomerEmail == null;
        }

        //Questionnaries tabs
        model.ShowPatientQuestionnaires = _customerSettings.ShowPatientQuestionnaires;
        // These customer settings gate the questionnaire sections built further down.
        model.ShowPatientGeneralQuestionnaires = _customerSettings.ShowPatientGeneralQuestionnaires;
        model.ShowPatientRecurrentQuestionnaires = _customerSettings.ShowPatientRecurrentQuestionnaires;

        //Patient history table
        model.PatientHistory.DisplayLocationColumn =
            doctorDetails.OnlineNutritionistSessionMappings.Any(x =>
                x.OnlineNutritionistSessionType.Name == ConsultationType.FaceToFace.ToString()) &&
            doctorDetails.OnlineNutritionistLocationMapping.Any();


        //Other patients info section
        var participantsIds = consultation.ConsultationParticipants.Select(x => x.CustomerId).ToList();
        // The id list is not de-duplicated. It holds every participant row, including rows that
        // carry an OnlineNutritionistId (see the filter further down), plus the patient.
        participantsIds.Add(customer.Id);

        // The recurrent section fills the customer and practitioner ids, the assigned list and the
        // answered list. PrepareCustomerUnassignedQuestionnaires writes its results straight into
        // the model.
        if (model.ShowPatientRecurrentQuestionnaires is true)
        {
            model.QuestionnaireRecurrenceModel.CustomerId = customer.Id;
            model.QuestionnaireRecurrenceModel.DoctorId = doctorDetails.Id;
            model.AssignedRecurrentQuestionnairesList =
                PrepareAssignedRecurrentQuestionnaires(customer.Id, doctorDetails.Id, consultation.OnlineNutritionist);
            PrepareCustomerUnassignedQuestionnaires(customer.Id, model, doctorDetails.Id);
            model.AnsweredRecurrentQuestionnaires = _questionnaireService.GetAnsweredRecurrentQuestionnairesForCustomer(customer.Id);
        }
        if (model.ShowPatientGeneralQuestionnaires is true)
        {
            // General questionnaires are collected separately for each id in participantsIds.
            List<QuestionnaireResponseHeader> questionnaires = new List<QuestionnaireResponseHeader>();
            foreach (var participantsId in participantsIds)
            {
                var questionnairesResponse = _questionnaireService.GetQuestionnaireResponseHeadersByCustomerIdAndType(
                    QuestionnaireTypes.General, participantsId);
                questionnaires.AddRange(questionnairesResponse);
            }
            
            // The combined general list is sorted by questionnaire name, then by the recipient's
            // first name.
            questionnaires = questionnaires
                .OrderBy(x => x.QuestionnaireHeader.QuestionnaireName)
                .ThenBy(y => y.ForCustomer.FirstName)
                .ToList();
            
            foreach (var questionnaire in questionnaires)
            {
                var questionnaireModel = _questionnaireService.BuildQuestionnaire(questionnaire, true, false);
                model.GeneralQuestionnaireList.Add(questionnaireModel);
            }
        }
        if (model.ShowPatientQuestionnaires is true)
        {
            //Uncompiled questionnaires first
            var questionnaires = _questionnaireService.GetQuestionnaireResponseHeadersByConsultationIdAndType(
                    QuestionnaireTypes.AssignedQuestionnaire,
                    consultation.Id, false)
                .OrderBy(x => x.QuestionnaireHeader.QuestionnaireName).ThenBy(y => y.ForCustomer.FirstName).ToList();

            // Completed answers are kept only for headers that have no pending response, and only
            // the first answer per header is taken. For example, header A pending plus completed
            // and header B completed twice yields A (pending) and then B once.
            var questionnairesResponseCompiled = _questionnaireService
                .GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes.AssignedQuestionnaire,
                    consultation.Id, true)
                .Where(x =>
                    !questionnaires.Select(y => y.QuestionnaireHeaderId).Contains(x.QuestionnaireHeaderId))
                .GroupBy(x => x.QuestionnaireHeaderId)
                .Select(y => y.First())
                .ToList();

            // Completed entries are appended after the pending ones, so pending questionnaires
            // stay at the top.
            questionnaires.AddRange(questionnairesResponseCompiled);

            foreach (var questionnaire in questionnaires)
            {
                var questionnaireModel = _questionnaireService.BuildQuestionnaire(questionnaire, true, false);
                model.PatientQuestionnaireList.Add(questionnaireModel);
            }
        }

        // The single topic of the chosen consultation type limits which medical-document
        // questionnaires are offered. The list is passed along with the practitioner's id.
        List<int> doctorTopicMappingList = new List<int>
            { consultation.ChosenDoctorConsultationType.OnlineNutritionistTopicMapping.OnlineNutritionistTopicId };
        var medicalDocumentsQuestionnaires =  _questionnaireService.GetQuestionnairesByType(QuestionnaireTypes.MedicalDocument, true,null, doctorDetails.Id, doctorTopicMappingList); 
        foreach (var questionnaire in medicalDocumentsQuestionnaires)
        {
            // Only the id and the localized name of each medical-document questionnaire are kept
            // for the view.
            model.MedicalDocumentsQuestionnaires.Add(new QuestionnaireHeaderModel()
            {
                QuestionnaireId = questionnaire.Id,
                QuestionnaireName =  questionnaire.GetLocalized(x => x.QuestionnaireName)
            });
        }
        
        
        var userGuid = _workContext.CurrentCustomer.CustomerGuid.ToString();
        var currentUserId = _chatService.GetChatUserByGuid(userGuid).Id;

        // CustomerId of the open connection is required here. The chat user it points to supplies
        // the customer GUID used by the view and by the CustomerIntId lookup below.
        var customerChatUser = _chatService.GetChatUserById(model.OpenedConnection.CustomerId.Value);
        model.CustomerId = customerChatUser.CustomerGuid.ToString();

        // The final OrderBy decides the order, so messages are listed oldest first.
        var openedConnMessages =
            _chatService.GetChatMessageByConnId(model.OpenedConnection.Id).OrderByDescending(x => x.DateMessage)
                .OrderBy(x => x.DateMessage);
        foreach (var message in openedConnMessages)
        {
            var chatMessage = new ChatMessageModel();

            chatMessage.FromChatUserId = message.FromChatUserId;
            // Sender names are lowercased for display.
            chatMessage.FromChatUserName = message.FromChatUser.Customer.FullName.ToLower();
            chatMessage.Message = message.Message;

            // Message dates are converted as local time, whereas notes and files are converted
            // from UTC.
            var localMessageDate = _dateTimeHelper.ConvertToUserTime(message.DateMessage, DateTimeKind.Local);

            // Messages from today show only hours and minutes, such as "14:05". Older ones add the
            // day, month and year in day/month/year order.
            chatMessage.DateMessage = localMessageDate.Date == _dateTimeHelper.ConvertToUserTime(DateTime.Now, DateTimeKind.Local).Date
                ? localMessageDate.ToString("HH:mm", CultureInfo.InvariantCulture)
                : localMessageDate.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);

            model.OpenedConnectionMessages.Add(chatMessage);
        }
        
        var consultationParticipants = consultation.ConsultationParticipants.ToList();

        // Each participant with a chat user adds that user's GUID to ParticipantsIds. Participants
        // without a chat user are skipped without an error.
        foreach (var participant in consultationParticipants)
        {
            var participantChatUser = _chatService.GetChatUserByCustomerId(participant.CustomerId);
            
            if (participantChatUser != null)
            {
                model.ParticipantsIds.Add(participantChatUser.CustomerGuid.ToString());
            }

        }
        
        
        // Patient Files
        if (consultation.ConsultationFiles.Count > 0)
        {
            // Consultation files are listed in ascending id order. DownloadGuid is null when a
            // file has no download. ConsultationDate comes from the file's consultation
            // appointment.
            foreach (var consultationFile in consultation.ConsultationFiles.OrderBy(f => f.Id))
            {
                UploadedFileModel fileModel = new UploadedFileModel
                {
                    CustomerId = consultationFile.CustomerId,
                    DownloadGuid = consultationFile.Download?.DownloadGuid,
                    Title = consultationFile.Title,
                    UploadedOn = _dateTimeHelper.ConvertToUserTime(consultationFile.CreatedOnUtc, DateTimeKind.Utc)
                        .ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture),
                    UploadedBy = consultationFile.Customer.FullName,
                    ConsultationId = consultationFile.Consultation.Id,
                    ConsultationDate = consultationFile.Consultation.DoctorAppointment.AppointmentDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)
                };

                model.PatientFiles.NextConsultationUploadedFilesList.Add(fileModel);
            }

            model.PatientFiles.NextConsultationUploadedFilesList =
                model.PatientFiles.NextConsultationUploadedFilesList.ToList();
        }
        
        // The patient's own uploaded documents are filtered to the same single topic as the
        // medical documents. Each one's Shared flag is carried into the model.
        List<int> customerTopicMappingList = new List<int>()
            { consultation.ChosenDoctorConsultationType.OnlineNutritionistTopicMapping.OnlineNutritionistTopicId };

        var customerUploadedFilesList =
            _customerService.GetDocumentByCustomer(model.OpenedConnection.Consultation.CustomerId, null, true,
                customerTopicMappingList);
        
        foreach (var customerUploadedFile in customerUploadedFilesList.OrderBy(f => f.Id))
        {
            model.PatientFiles.CustomerUploadedFilesList.Add(new UploadedFileModel
            {
                CustomerId = customerUploadedFile.CustomerId,
                DownloadGuid = customerUploadedFile.Download?.DownloadGuid,
                Title =  customerUploadedFile.Title,
                UploadedBy = customerUploadedFile.Customer.FullName,
                UploadedOn = _dateTimeHelper.ConvertToUserTime(customerUploadedFile.CreatedOnUtc, DateTimeKind.Utc).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture),
                Shared = customerUploadedFile.Shared
            });
        }
        // Vital parameters are prepared only for patients who are not represented by a legal
        // supervisor.
        var customerId = model.OpenedConnection.Consultation.CustomerId;
        if (!model.IsRepresentedCustomer)
        {
            PrepareCustomerVitalParamsListing(customerId, model.VitalParamsListing, model.OpenedConnection.ConsultationId, doctorDetails.Id);
        }

        // Consultation History (patient history tab)
        var patientConsultations = _doctorService.GetConsultationsByCustomerId(
            model.OpenedConnection.Consultation.CustomerId,
            new List<ConsultationStatus>
            {
                ConsultationStatus.Closed,
                ConsultationStatus.Draft
            });
        // History rows are built only for non-group consultations with at least one closed or
        // draft consultation. Otherwise DisplayConsHistoryTable keeps its default.
        if (consultation.IsGroupConsultation == false && patientConsultations.Count >0)
        {
            foreach (var patientConsultation in patientConsultations)
            {
                PatientConsultationModel patientConsultationModel = new PatientConsultationModel();
                
               
                PreparePatientConsultationModel(patientConsultation, patientConsultationModel, doctorDetails, customerId);

                model.PatientHistory.Consultations.Add(patientConsultationModel);
            }
            // A consultation counts as own if this practitioner is the main practitioner or a
            // participant. Every other consultation counts as other, so the two counts add up to
            // the total. For example, 5 consultations with 2 led and 1 joined give own 3 and other
            // 2.
            model.PatientHistory.OwnConsultationsCount =
                patientConsultations.Count(x => x.OnlineNutritionistId == doctorDetails.Id ||
                                                x.ConsultationParticipants.Any(cp =>
                                                    cp.OnlineNutritionistId == doctorDetails.Id));
            model.PatientHistory.OtherConsultationsCount = patientConsultations.Count(x =>
                x.OnlineNutritionistId != doctorDetails.Id &&
                !x.ConsultationParticipants.Any(cp => cp.OnlineNutritionistId == doctorDetails.Id));
            model.PatientHistory.DisplayConsHistoryTable = true;
        }

        // The patient id is set for the history section whether or not the table is shown.
        model.PatientHistory.CustomerId = customer.Id;

        // For group consultations, the history filter lists the patient plus participants without
        // a practitioner id.
        if (consultation.IsGroupConsultation)
        {
            model.PatientHistory.ConsHistoryParticipants.Add(new SelectListItem
            {
                Value = customer.Id.ToString(),
                Text = customer.FullName,
                Selected = false
            });

            foreach (var participant in model.OpenedConnection.Consultation.ConsultationParticipants.Where(x =>
                         x.OnlineNutritionistId == null))
            {
                model.PatientHistory.ConsHistoryParticipants.Add(new SelectListItem
                {
                    Text = participant.Customer.FullName,
                    Value = participant.Customer.Id.ToString(),
                    Selected = false
                });
            }

            // The list is sorted by name before the default entry is inserted. This keeps the "0"
            // option first and preselected.
            model.PatientHistory.ConsHistoryParticipants = model.PatientHistory.ConsHistoryParticipants
                .OrderBy(x => x.Text).ToList();
            model.PatientHistory.ConsHistoryParticipants.Insert(0, new SelectListItem
            {
                Value = "0",
                Text = _localizationService.GetResource("Common.SelectList.Options.Default"),
                Selected = true
            });
        }
        //medical report widget status
        model.ShowMedicalReportStatus = _questionnaireService.MedicalReportActivated();
        
        //last consultation with other Practitioner
        var lastConsultationOtherPractitioner = patientConsultations.Count > 0
            ? patientConsultations.FirstOrDefault(x => x.OnlineNutritionistId != model.OnlineNutritionist.Id)
            : null;
        // This takes the first consultation led by a different practitioner, in the order the
        // service returned them. It is formatted as appointment date, lowercased topic name and
        // practitioner name, or a localized "none" text when there is no such consultation.
        model.PreviousConsultationWithOtherPractitioner = lastConsultationOtherPractitioner is not null
            ? lastConsultationOtherPractitioner.DoctorAppointment.AppointmentDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + ", " +
              lastConsultationOtherPractitioner.ChosenDoctorConsultationType
                  .OnlineNutritionistTopicMapping.OnlineNutritionistTopic.Name.ToLower() + ", " +
              lastConsultationOtherPractitioner.OnlineNutritionist.FullName
            : _localizationService.GetResource("doctor.consultationroom.consultation.last.consultation.other.practitioner.none");

        //last consultation with this doctor Practitioner

        var lastConsultationThisPractitioner = patientConsultations.Count > 0
            ? patientConsultations.FirstOrDefault(x => x.OnlineNutritionistId == model.OnlineNutritionist.Id)
            : null;

        // Unlike OwnConsultationsCount, only consultations where this practitioner is the main
        // practitioner count here. Participation is ignored.
        model.PreviousConsultationWithThisPractitioner =
            lastConsultationThisPractitioner is not null
                ? lastConsultationThisPractitioner.DoctorAppointment.AppointmentDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)
                : _localizationService.GetResource("doctor.consultationroom.consultation.last.consultation.this.practitioner.none");
        
        //DROPDOWN CONSULTATIONS
        //others Practitioner
        var customerGuid = customerChatUser.CustomerGuid;

        // CustomerIntId is resolved from the GUID of the connection's chat user, not from
        // consultation.Customer.
        model.CustomerIntId = _customerService.GetCustomerByGuid(customerGuid).Id;
        // Every practitioner except the current customer is offered, after a preselected
        // placeholder whose value is "0".
        var otherDoctors = _onlineNutritionistService.GetAllOnlineNutritionists().Where(x => x.CustomerId != _workContext.CurrentCustomer.Id);

        model.DropDownConsultations.OnlineNutritionists.Add(new SelectListItem
        {
            Text = _localizationService.GetResource("Doctor.InternalLetter.SelectDoctor"),
            Value = "0",
            Selected = true
        });

        foreach (var doctor in otherDoctors)
        {
            model.DropDownConsultations.OnlineNutritionists.Add(new SelectListItem
            {
                Text = doctor.FullName,
                Value = doctor.Id.ToString()
            });
        }

        //DropDownGroupConsultation
        if (model.OpenedConnection.Consultation.IsGroupConsultation)
        {
            // The patients come from the service, with the owning patient appended last. Age is an
            // empty string when the date of birth is missing.
            model.IsGroupConsultation = true;
            var participants = _doctorService.GetConsultationPatients(model.OpenedConnection.ConsultationId);
            participants.Add(customer);
            foreach (var participant in participants)
            {
               var participantDob = participant.GetAttribute<DateTime>(SystemCustomerAttributeNames.DateOfBirth);
                
                model.ConsultationParticipants.Add(new ConsultationParticipants()
                {
                    CustomerId = participant.Id,
                    ParticipantName = participant.FullName,
                    ParticipantAge = participantDob != DateTime.MinValue ? CommonHelper.GetAgeFromBirthDay(participant.GetAttribute<DateTime>(SystemCustomerAttributeNames.DateOfBirth)) + " " + _localizationService.GetResource("common.years") : "",
                    ParticipantEmail = participant.Email,
                    ParticipantGender = participant.GetAttribute<string>(SystemCustomerAttributeNames.Gender),
                    ParticipantPhone = participant.GetAttribute<string>(SystemCustomerAttributeNames.Phone)
                });
            }

            // The participant dropdown starts with an "all patients" entry of value "0", which is
            // also the selected id. Participants follow in list order without sorting.
            model.DropDownConsultations.SelectedParticipantId = 0;
            model.DropDownConsultations.ConsultationParticipants.Add(new SelectListItem
            {
                Text = _localizationService.GetResource("DoctorArea.Consultation.Medical.Document.ForAllPatients"),
                Value = "0"
            });
            
            model.DropDownConsultations.ConsultationParticipants.AddRange(model.ConsultationParticipants.Select(x =>
                new SelectListItem { Text = x.ParticipantName, Value = x.CustomerId.ToString() }).ToList());
        }

        // The same questionnaire flag is also exposed through ViewBag.
        ViewBag.ShowPatientQuestionnaires = _customerSettings.ShowPatientQuestionnaires;

        // The default view for this action renders the filled model.
        return View(model);
    }
}
