/*
 * Builds the view models for a practitioner's patient list and consultation history, checks
 * whether the signed-in customer may see a patient, and serves stored downloads to active
 * practitioners. The model helpers are marked NonAction so MVC does not route them as actions.
 * Each helper fills a model the caller passes in and leaves it untouched when the source entity is
 * null. All helpers read through the injected services kept in readonly fields, which the
 * constructor sets once per controller instance. DownloadCustomerFile is the only routable action
 * here and it returns a file result or an HTTP error.
 */
using Doctor.Models;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Domain.Questionnaire;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Doctors;
using Nop.Services.Localization;
using Nop.Services.MedicalAssistants;
using Nop.Services.Messages;
using Nop.Services.OnlineNutritionists;
using Nop.Services.Questionnaire;
using Nop.Services.VitalParameters;
using Nop.Services.Helpers;
using Nop.Web.Controllers;
using Nop.Web.Framework.Themes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Nop.Core.Domain;
using Nop.Services.Media;
using System.Globalization;
using System.Data.OleDb;
using Nop.Core.Domain.VitalParameters;
using Nop.Services.Configuration;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity;
using System.Net.Http.Headers;
using Nop.Services.GDPR;

namespace Doctor.Controllers
{
    public partial class PatientsController : BasePublicController
    {
        #region Fields

        private readonly ICustomerService _customerService;
        private readonly IWorkContext _workContext;
        private readonly IDoctorService _doctorService;
        private readonly IOnlineNutritionistService _onlineNutritionistService;
        private readonly IQuestionnaireService _questionnaireService;
        private readonly ILocalizationService _localizationService;
        private readonly CustomerSettings _customerSettings;
        private readonly IChatService _chatService;
        private readonly IPictureService _pictureService;
        private readonly IMessageInboxService _messageInboxService;
        private readonly IStoreContext _storeContext;
        private readonly IWebHelper _webHelper;
        private readonly ICacheManager _cacheManager;
        private readonly IWorkflowMessageService _workflowMessageService;
        private readonly ISmsService _smsService;
        private readonly IDownloadService _downloadService;
        private readonly IDocumentsGeneratorHelper _docGenerateHelper;
        private readonly IVitalParametersCustomCustomerMapService _customVitalParameterService;
        private readonly IVitalParametersService _standardVitalParametersService;
        private readonly ICustomerVitalParameterEntryService _vitalParameterEntryService;
        private readonly ISettingService _settingService;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IMedicalAssistantService _medicalAssistantService;
        private readonly StoreInformationSettings _storeInformationSettings;
        private readonly IThemeContext _themeContext;
        private readonly OnlinePractitionerSettings _onlinePractitionerSettings;
        private readonly LocalizationSettings _localizationSettings;
        private readonly IVitalParametersService _vitalParametersService;
        private readonly IGdprService _gdprService;
        private readonly INotificationsHubService _notificationsHubService;

        #endregion

        #region Ctor

        /// <summary>
        /// Every dependency arrives through this constructor and is copied into a matching readonly
        /// field, so no service is swapped during a request; standardVitalParametersService and
        /// vitalParametersService are both IVitalParametersService and are stored in separate
        /// fields.
        /// </summary>
        public PatientsController(
            ICustomerService customerService,
            IWorkContext workContext,
            IDoctorService doctorService,
            IOnlineNutritionistService onlineNutritionistService,
            IQuestionnaireService questionnaireService,
            CustomerSettings customerSettings,
            ILocalizationService localizationService,
            IPictureService pictureService,
            IChatService chatService,
            IMessageInboxService messageInboxService,
            IStoreContext storeContext,
            IWebHelper webhelper,
            ICacheManager cacheManager,
            IWorkflowMessageService workflowMessageService,
            ISmsService smsService,
            IDownloadService downloadService,
            IDocumentsGeneratorHelper docGenerateHelper,
            IVitalParametersCustomCustomerMapService customVitalParameterService,
            IVitalParametersService standardVitalParametersService,
            ICustomerVitalParameterEntryService vitalParameterEntryService,
            ISettingService settingService,
            IDateTimeHelper dateTimeHelper,
            IMedicalAssistantService medicalAssistantService,
            StoreInformationSettings storeInformationSettings,
            IThemeContext themeContext,
            OnlinePractitionerSettings onlinePractitionerSettings,
            LocalizationSettings localizationSettings,
            IVitalParametersService vitalParametersService,
            IGdprService gdprService,
            INotificationsHubService notificationsHubService)
        {
            this._customerService = customerService;
            this._workContext = workContext;
            this._doctorService = doctorService;
            this._onlineNutritionistService = onlineNutritionistService;
            this._customerSettings = customerSettings;
            this._questionnaireService = questionnaireService;
            this._localizationService = localizationService;
            this._pictureService = pictureService;
            this._chatService = chatService;
            this._messageInboxService = messageInboxService;
            this._storeContext = storeContext;
            this._webHelper = webhelper;
            this._cacheManager = cacheManager;
            this._workflowMessageService = workflowMessageService;
            this._smsService = smsService;
            this._downloadService = downloadService;
            this._docGenerateHelper = docGenerateHelper;
            this._customVitalParameterService = customVitalParameterService;
            this._standardVitalParametersService = standardVitalParametersService;
            this._vitalParameterEntryService = vitalParameterEntryService;
            this._settingService = settingService;
            this._medicalAssistantService = medicalAssistantService;
            this._dateTimeHelper = dateTimeHelper;
            this._storeInformationSettings = storeInformationSettings;
            this._themeContext = themeContext;
            this._onlinePractitionerSettings = onlinePractitionerSettings;
            this._localizationSettings = localizationSettings;
            this._vitalParametersService = vitalParametersService;
            this._gdprService = gdprService;
            this._notificationsHubService = notificationsHubService;
        }

        #endregion Ctor

        #region Utilities
        
        /// <summary>
        /// Fills one patient row as the given nutritionist sees it; nutritionist must not be null
        /// because its Id and FullName are read as soon as customer is non-null.
        /// </summary>
        [NonAction]
        public virtual void PreparePacientSmallModel(Customer customer, PatientSmallModel patientSmallModel, Nop.Core.Domain.OnlineNutritionists.OnlineNutritionist nutritionist)
        {
            // A null customer leaves the row as the caller built it, with no service calls made.
            if (customer != null)
            {                
                // This consultation feeds two fields: its StartDate becomes the last visit, and
                // its reason becomes the row's consultation reason.
                Consultation lastCustomerConsultationWithCurrentNutritionist = _doctorService.GetLastConsultationForCustomerByOnlineNutritionistId(customer.Id, nutritionist.Id);

                // PatientLastVisit is set only when a start date exists, so a consultation with no
                // StartDate leaves whatever value the model already had.
                if (lastCustomerConsultationWithCurrentNutritionist != null && lastCustomerConsultationWithCurrentNutritionist.StartDate.HasValue)
                    patientSmallModel.PatientLastVisit = lastCustomerConsultationWithCurrentNutritionist.StartDate;
                
                patientSmallModel.PatientCustomerId = customer.Id;
                patientSmallModel.PatientFirstName = customer.FirstName;
                patientSmallModel.PatientLastName = customer.LastName;

                // The date of birth is a generic customer attribute, read as a nullable DateTime
                // so that a missing attribute falls through to "-".
                DateTime? dateOfBirth = customer.GetAttribute<DateTime?>(SystemCustomerAttributeNames.DateOfBirth);
                if (dateOfBirth.HasValue)
                {
                    // The helper's age number gets a space and the localized "years" word, so an
                    // age of 34 shows as "34 " followed by that resource text.
                    patientSmallModel.PatientAge = CommonHelper.GetAgeFromBirthDay(dateOfBirth.Value) + " " + _localizationService.GetResource("common.years");
                }
                else
                {
                    patientSmallModel.PatientAge = "-";
                }

                patientSmallModel.PatientSex = customer.GetAttribute<string>(SystemCustomerAttributeNames.Gender);
                patientSmallModel.PatientPrimaryDoctor = nutritionist.FullName;
                // The follow-up flags and date are reset to "none" here so that the reminder
                // checks below only have to raise them.
                patientSmallModel.PatientHasFollowUp = false;
                patientSmallModel.PatientHasFollowUpToday = false;
                patientSmallModel.PatientFollowUpDate = "";
                if (lastCustomerConsultationWithCurrentNutritionist != null)                
                {
                    // A consultation with an empty reason shows the localized "no reason provided"
                    // text, while a missing consultation shows "-", which keeps the two cases
                    // apart.
                    patientSmallModel.ConsultationReason = !string.IsNullOrEmpty(lastCustomerConsultationWithCurrentNutritionist.ConsultationReason) ? lastCustomerConsultationWithCurrentNutritionist.ConsultationReason : _localizationService.GetResource("DoctorArea.ConsultationReason.NoReasonProvided");
                }
                else
                {
                    patientSmallModel.ConsultationReason = "-";
                }
                
                // Only the latest reminder for this patient and nutritionist pair counts; older
                // reminders never affect the row.
                FollowUpReminder followUpReminder = _doctorService.GetLastFollowUpReminderForCustomerAndNutritionist(customer.Id, nutritionist.Id);
                if(followUpReminder != null)
                {                   
                    // Dates are compared in UTC by calendar day only, so a reminder dated
                    // yesterday leaves both flags false and the date empty.
                    if (followUpReminder.ReminderDateUtc.Date.CompareTo(DateTime.UtcNow.Date) < 0)
                    {
                        patientSmallModel.PatientHasFollowUp = false;
                    }
                    else
                    {
                        // A reminder for today sets both flags and leaves PatientFollowUpDate
                        // empty, since the "today" flag already conveys the date.
                        if (followUpReminder.ReminderDateUtc.Date == DateTime.UtcNow.Date)
                        {
                            patientSmallModel.PatientHasFollowUp = true;
                            patientSmallModel.PatientHasFollowUpToday = true;
                        }
                        else
                        {                            
                            // A reminder after today sets only PatientHasFollowUp and shows its
                            // UTC day as yyyy-MM-dd, with no time part.
                            patientSmallModel.PatientHasFollowUp = true;
                            patientSmallModel.PatientFollowUpDate = followUpReminder.ReminderDateUtc.ToString("yyyy-MM-dd");
                        }
                    }
                }

                // CALENDAR, incoming session
                Consultation nextPendingConsultation = _doctorService.GetNextPendingConsultation(customer.Id, nutritionist.Id, true);
                // With no upcoming pending session, PendingConsultationDate keeps the model's
                // existing value.
                if (nextPendingConsultation != null)
                {
                    patientSmallModel.PendingConsultationDate = CommonHelper.GetAppointmentDateAndHour(nextPendingConsultation);
                }

                // Finished consultation ids are limited to this nutritionist and passed as a set,
                // so the check below covers all of this pair's finished sessions in one call.
                List<int> consultationsIds = _doctorService.GetFinishedConsultationsIdsForCustomer(customer.Id, null, nutritionist.Id);
                patientSmallModel.HasUnfinishedMedicalReport = _questionnaireService.HasUnfinishedQuestionnaire(consultationsIds, QuestionnaireTypes.MedicalReport, true, 0, true);
            }
        }
        
        /// <summary>
        /// Fills one consultation-history row for the viewing practitioner.
        /// consultation.OnlineNutritionist, ChosenDoctorConsultationType with its topic mapping,
        /// and DoctorAppointment are dereferenced without checks, so they must be loaded.
        /// customerId, when given, narrows the medical report, documents and questionnaire counts
        /// to that patient.
        /// </summary>
        [NonAction]
        protected virtual void PreparePatientConsultationModel(Consultation consultation, PatientConsultationModel consultationModel, Nop.Core.Domain.OnlineNutritionists.OnlineNutritionist onlineNutritionist, int? customerId = null)
        {
            if (consultation != null)
            {               
                consultationModel.ConsulationId = consultation.Id;
                // Reference
                consultationModel.Reference = "#" + consultation.Id.ToString();
                // Date
                consultationModel.Date = CommonHelper.GetAppointmentDateAndHour(consultation);
                // Specialist
                consultationModel.SpecialistName = consultation.OnlineNutritionist.FullName;
                consultationModel.SpecialistId = consultation.OnlineNutritionistId;
                // The rank is looked up only when a title id is set; otherwise it is an empty
                // string rather than a null.
                consultationModel.SpecialistRank = consultation.OnlineNutritionist.ProfessionalTitleId != null ? consultation.OnlineNutritionist.ProfessionalTitle.GetLocalized(x => x.Title) : "";
                // medical service - consultation type 
                consultationModel.MedicalService = consultation.ChosenDoctorConsultationType.GetLocalized(x => x.Title);
                // medical service tool tip
                string consultationTypeName = _onlineNutritionistService.GetOnlineNutritionistSessionTypeById(consultation.ConsultationType).Name;
                // The session type's stored Name must match a ConsultationType member exactly,
                // because Enum.Parse throws ArgumentException for any other text.
                ConsultationType consultationType = (ConsultationType)System.Enum.Parse(typeof(ConsultationType), consultationTypeName);
                consultationModel.MedicalServiceTooltip = consultationModel.MedicalService;
                // location
                Location consultationLocation = consultation.DoctorAppointment.AppointmentIntervals.FirstOrDefault()?.Location;
                // The location defaults to the localized description of the consultation type,
                // which covers every type without a physical place.
                consultationModel.Location = _localizationService.GetResource(EnumHelper.GetDescription(consultationType));
                // Only on-site consultations whose first appointment interval has a Location swap
                // in the place's localized name; an on-site one with no location keeps the type
                // description.
                if (consultationTypeName == ConsultationType.OnSite.ToString() && consultationLocation != null)
                {
                    consultationModel.Location = consultationLocation.GetLocalized(x => x.Name);
                }
                // specialty
                consultationModel.Specialty = consultation.ChosenDoctorConsultationType.OnlineNutritionistTopicMapping.OnlineNutritionistTopic.GetLocalized(x => x.Name);
                // group consultation
                consultationModel.IsGroupConsultation = consultation.IsGroupConsultation;
                // specialists board
                consultationModel.IsSpecialistsBoard = consultation.IsSpecialistsBoard;
                // consultation participants
                string consultationParticipants = _doctorService.GetConsultationPatientsNames(consultation, true, "<br />");
                // Names come back already joined with "<br />", and the localized heading is added
                // with another break, so the model field holds HTML markup.
                consultationModel.ConsultationParticipants = _localizationService.GetResource("doctorarea.areas.patients") + ":<br />" + consultationParticipants;
                // specialists participants
                string otherConsultationSpecialists = _doctorService.GetConsultationOtherSpecialistsNames(consultation, false, "<br />");
                consultationModel.OtherSpecialistsNames = _localizationService.GetResource("DoctorArea.TreatmentCourse.SpecialistsBoard") + ":<br />" + otherConsultationSpecialists;
                // reason
                consultationModel.ConsultationReason = consultation.ConsultationReason;
                //status
                consultationModel.ConsultationStatus = consultation.ConsultationStatus;

                //medical report
                QuestionnaireResponseHeader medicalReportResponse = _questionnaireService.GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes.MedicalReport, consultation.Id, null, true).FirstOrDefault(x=> !x.IsEditable);
                // The download guid is fetched for every consultation but stored only after
                // confirming that a finalized report exists below.
                Guid? medicalReportDownloadGuid = _customerService.GetMedicalReportDownloadGuidByConsultationId(consultation.Id, customerId);
                // medicalReportResponse is the first header that is no longer editable, so a
                // report still being written gives no download link.
                if (medicalReportResponse != null)
                {
                    consultationModel.MedicalReportDownloadGuid = medicalReportDownloadGuid;
                }

                // last recommendation
                ConsultationRecommendation lastConsultationRecommendation = consultation.Recommendations.FirstOrDefault();
                // The first item of Recommendations is the one shown; a body longer than 20
                // characters is cut, so 25 characters become the first 20 plus "..." (23 in all),
                // while exactly 20 are kept whole.
                consultationModel.Recommendations = lastConsultationRecommendation != null ? (lastConsultationRecommendation.Body.Length > 20 ? lastConsultationRecommendation.Body.Substring(0, 20) + "..." : lastConsultationRecommendation.Body) : "Not available";

                consultationModel.NextSession = "Neprogramat";
                consultationModel.FollowUpReminderDate = "Unavailable";

                consultationModel.ConsultationFollowUpsCount = 0;
                consultationModel.ShowFollowUpImage = false;

                // Every view permission starts false and is raised only by the evidence checks
                // that follow, so a consultation without recommendations, files or chat messages
                // exposes none of them.
                consultationModel.CanReplayConsultation = false;
                consultationModel.CanViewChatHistory = false;
                consultationModel.CanViewConsultationFiles = false;
                consultationModel.CanViewConsultationRecommendations = false;

                // Medical documents are allowed if the query returns at least one row for this
                // consultation, scoped by customerId when given.
                consultationModel.CanViewMedicalDocuments = _customerService.GetMedicalDocumentsByConsultationId(consultation.Id, false, false, customerId).Any();

                // if the customer has recommendations and consultation files then we allow him to view it
                if (lastConsultationRecommendation != null)
                    consultationModel.CanViewConsultationRecommendations = true;

                // Files are allowed as soon as the consultation has one or more attached files.
                if (consultation.ConsultationFiles.Count > 0)
                    consultationModel.CanViewConsultationFiles = true;

                // A consultation without a chat connection keeps chat history hidden, and the
                // message count is queried only when a connection exists.
                ChatConnection chatConnection = _chatService.GetChatConnectionByConsultationId(consultation.Id);
                if (chatConnection != null)
                {
                    // Chat history needs at least one message; a connection with zero messages
                    // still hides it.
                    int chatMessagesCount = _chatService.GetChatMessageByConnId(chatConnection.Id, false).Count;
                    if (chatMessagesCount > 0)
                        consultationModel.CanViewChatHistory = true;
                }

                consultationModel.ConsultationNotes = new List<PatientConsultationNoteModel>();
                consultationModel.ConsultationNotesCount = 0;
                // Notes are visible to the consultation's own specialist or to any specialist
                // listed among its participants, compared by nutritionist id; onlineNutritionist
                // must not be null.
                consultationModel.SpecialistCanViewNotes = onlineNutritionist.Id == consultation.OnlineNutritionistId || consultation.ConsultationParticipants.Any(cp => cp.OnlineNutritionistId == onlineNutritionist.Id);
                // Only NutritionStatus questionnaires are counted for this consultation, filtered
                // to customerId when supplied.
                consultationModel.CompletedQuestionnairesCount = _questionnaireService.CompletedQuestionnairesCount(QuestionnaireTypes.NutritionStatus, consultation.Id, false, customerId);
            }
        }
        
        /// <summary>
        /// Copies a recommendation into its model; a null recommendation leaves the model as the
        /// caller built it.
        /// </summary>
        [NonAction]
        public virtual void PreparePacientRecommendationModel(PatientConsultatationRecommendationModel model, ConsultationRecommendation recommendation)
        {
            if (recommendation != null)
            {
                model.ConsultationId = recommendation.ConsultationId;	
                // Stored UTC times are converted to the user's time zone and formatted with the
                // invariant culture, so the day/month order is fixed, for example "05/03/2021
                // 14:30" style text.
                model.CreatedOn = _dateTimeHelper.ConvertToUserTime(recommendation.CreatedOnUtc, DateTimeKind.Utc).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
                model.UpdatedOn = _dateTimeHelper.ConvertToUserTime(recommendation.UpdatedOnUtc, DateTimeKind.Utc).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
                model.Body = recommendation.Body;
                // SmallBody uses the same 20-character cut as the history row, adding "..." only
                // when the body is longer than 20 characters.
                model.SmallBody = recommendation.Body.Length > 20 ? recommendation.Body.Substring(0, 20) + "..." : recommendation.Body;
                model.ConsultationStr = "#" + recommendation.ConsultationId.ToString();
            }
        }

        /// <summary>
        /// Copies a medical document into its model; medicalDocument.Download must be loaded,
        /// because the guid is read from it without a check.
        /// </summary>
        [NonAction]
        public virtual void PreparePatientMedicalDocumentsModel(PatientConsultationMedicalDocumentsModel model, Nop.Core.Domain.Customers.MedicalDocuments medicalDocument)
        {
            if (medicalDocument != null)
            {               
                model.DocumentTitle = medicalDocument.DocumentTitle;
                model.DownloadGuid = medicalDocument.Download.DownloadGuid;
                // CreatedOn stays a DateTime in the user's time zone, leaving the formatting to
                // the view.
                model.CreatedOn = _dateTimeHelper.ConvertToUserTime(medicalDocument.CreatedOnUtc, DateTimeKind.Utc);
            }
        }
             
        /// <summary>
        /// Whether the signed-in customer may see that patient's data: the patient himself, or an active practitioner
        /// who may open the patient's file (a consultation with him, or a share).
        /// </summary>
        [NonAction]
        protected virtual bool CanViewPatient(int customerId)
        {
            // The patient viewing their own data is allowed at once, before any practitioner
            // lookup.
            if (customerId == _workContext.CurrentCustomer.Id)
                return true;

            // The signed-in customer is matched to a practitioner record; customers without one,
            // or with an inactive one, are refused.
            var doctor = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            // The || short-circuits, so the shared-access query runs only when there is no
            // consultation history with the patient.
            return doctor != null && doctor.Active &&
                (_doctorService.CustomerHasConsultationsHistoryWithDoctor(doctor.Id, customerId) || _doctorService.DoctorHasSharedAccessToPatient(doctor.Id, customerId));
        }

        /// <summary>
        /// Streams a stored download to any active practitioner, identified by the download id in
        /// the route.
        /// </summary>
        public ActionResult DownloadCustomerFile(int id)
        {
            // A customer who is not a practitioner, or whose practitioner record is inactive, gets
            // 401 before the download is even looked up.
            var doctor = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (doctor == null || !doctor.Active)
                return new HttpUnauthorizedResult();

            // An unknown id returns 404 instead of an empty file.
            Download download = _downloadService.GetDownloadById(id);
            if (download == null)
                return HttpNotFound();

            // A blank stored name falls back to the download id, so with Id 42 and Extension
            // ".pdf" the file is sent as "42.pdf".
            string fileName = !String.IsNullOrWhiteSpace(download.Filename) ? download.Filename : download.Id.ToString();
            // A blank content type becomes application/octet-stream, which makes the browser treat
            // the file as generic binary data.
            string contentType = !String.IsNullOrWhiteSpace(download.ContentType) ? download.ContentType : "application/octet-stream";
            // The extension is always appended to the name; a null Extension adds nothing, because
            // C# string concatenation treats null as empty.
            return File(download.DownloadBinary, contentType, fileName + download.Extension);
        }        
       
        #endregion Utilities
    }
}
