/*
 * Defines the view models behind the doctor's consultation chat screen. DoctorChatModel is the
 * aggregate, holding chat, notes, questionnaires, patient and participant data for one view. Its
 * constructor creates most lists and nested models up front. WaitingCustomers and the
 * single-object references, such as the opened connection, nutritionist, legal supervisor and
 * medical report, stay null until assigned. The smaller classes are plain property bags, several
 * of them held in DoctorChatModel's lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using Doctor.Models;
using Nop.Web.Framework.Mvc;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Customers;
using Nop.Services.Questionnaire;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Questionnaire;
using Nop.Web.Models.Questionnaire;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.OnlineNutritionists;

namespace CalteVel.Doctor.Model
{
    public partial class DoctorChatModel
    {
        /// <summary>
        /// Creating the lists here keeps a new model ready to render or bind. A view looping over
        /// Notes or Recommendations sees an empty list, not null.
        /// </summary>
        public DoctorChatModel()
        {
            AvailabilityStatuses = new List<SelectListItem>();
            Recommendations = new List<ConsultationRecommendationModel>();
            Notes = new List<ConsultationNoteModel>();
            OtherSpecialistsNotes = new List<ConsultationNoteModel>();
            PatientFiles = new PatientFilesModel();
            PatientQuestionnaireList = new List<Questionnaire>();
            GeneralQuestionnaireList = new List<Questionnaire>();
            SpecialisationQuestionnaireList = new List<SpecialisationQuestionnaireModel>();
            AssignedRecurrentQuestionnairesList = new List<QuestionnaireRecurrenceItemModel>();
            UnassignedRecurrentQuestionnairesList = new List<QuestionnaireHeader>();
            AnsweredRecurrentQuestionnaires = new List<SimpleQuestionnaireModel>();
            QuestionnaireRecurrenceModel = new QuestionnaireRecurrenceModel();
            ParticipantsIds = new List<string>();
            ConsultationParticipants = new List<ConsultationParticipants>();

            //file manager
            DropDownConsultations = new MedicalDocumentConsultationsDropDownModel(true);

            PatientHistory = new PatientHistoryModel();

            //medical documents questionnaires
            MedicalDocumentsQuestionnaires = new List<QuestionnaireHeaderModel>();

            OpenedConnectionMessages = new List<ChatMessageModel>();

            VitalParamsListing = new VitalParamsListingModel();
        }
                
        public MedicalDocumentConsultationsDropDownModel DropDownConsultations { get; set; }

        public List<string> ParticipantsIds { get; set; }
        /// <summary>
        /// The constructor does not create this list, unlike the others, so it is null until
        /// assigned.
        /// </summary>
        public List<ChatConnection> WaitingCustomers { get; set; }
        /// <summary>
        /// Null until a connection is set. OpenedConnectionMessages is created separately and stays
        /// empty if none is.
        /// </summary>
        public ChatConnection OpenedConnection { get; set; }
        public List<ConsultationParticipants> ConsultationParticipants { get; set; }
        public string CustomerId { get; set; }
        /// <summary>
        /// The customer is carried both as the string CustomerId above and as this int.
        /// </summary>
        public int CustomerIntId { get; set; }
        public string SupervisorCustomerGuid { get; set; }
        public OnlineNutritionist OnlineNutritionist { get; set; }
        public List<ChatMessageModel> OpenedConnectionMessages { get; set; }
        public List<ConsultationRecommendationModel> Recommendations { get; set; }
        public List<ConsultationNoteModel> Notes { get; set; }
        public List<ConsultationNoteModel> OtherSpecialistsNotes { get; set; }
        public bool CanEditNotes { get; set; }
        public PatientFilesModel PatientFiles { get; set; }        
        public VitalParamsListingModel VitalParamsListing { get; set; }
        /// <summary>
        /// Nullable, so "no operator" (null) is distinct from an id of 0.
        /// </summary>
        public int? OperatorId { get; set; }
        public int MinutesToAdd { get; set; }
        public int NormalConsultationDuration { get; set; }
        /// <summary>
        /// A plain int, not an enum type, so any number binds without validation.
        /// </summary>
        public int AvailableStatus { get; set; }
        public IList<SelectListItem> AvailabilityStatuses { get; set; } 

        //Legal Supervisor
        public string CustomerFullName { get; set; }
        /// <summary>
        /// Age is held as text, not as a number.
        /// </summary>
        public string CustomerAge { get; set; }
        public string CustomerGender { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerPhone { get; set; }
        public LegalSupervisorModel LegalSupervisor { get; set; }
        /// <summary>
        /// LegalSupervisor is never created by the constructor, so it may be null whatever this
        /// flag holds.
        /// </summary>
        public bool IsRepresentedCustomer { get; set; }
       
        //questionnaire(s)
        public string TodayConsultationReason { get; set; }
        public string PreviousConsultationReason { get; set; }
        public string PreviousConsultationWithThisPractitioner { get; set; }
        public string PreviousConsultationWithOtherPractitioner { get; set; }
        /// <summary>
        /// Each follow-up date has a matching Str property below for its text form. These DateTime
        /// values are not nullable, so unset ones read as DateTime.MinValue.
        /// </summary>
        public DateTime FirstFollowUpDate { get; set; }
        public DateTime SecondFollowUpDate { get; set; }
        public DateTime ThirdFollowUpDate { get; set; }
        public DateTime ForthFollowUpdate { get; set; }
        public string FirstFollowUpDateStr { get; set; }
        public string SecondFollowUpDateStr { get; set; }
        public string ThirdFollowUpDateStr { get; set; }
        public string ForthFollowUpdateStr { get; set; }
        public int MinDaysUntilNewAppointment { get; set; }
        public IList<Questionnaire> PatientQuestionnaireList { get; set; }
        public IList<Questionnaire> GeneralQuestionnaireList { get; set; }
        public IList<SpecialisationQuestionnaireModel> SpecialisationQuestionnaireList { get; set; }
        public IList<QuestionnaireRecurrenceItemModel> AssignedRecurrentQuestionnairesList { get; set; }
        public IList<QuestionnaireHeader> UnassignedRecurrentQuestionnairesList { get; set; }
        public IList<SimpleQuestionnaireModel> AnsweredRecurrentQuestionnaires { get; set; }
        public QuestionnaireRecurrenceModel QuestionnaireRecurrenceModel { get; set; }

        /// <summary>
        /// UIHint makes MVC templated helpers use the "Download" template for this id.
        /// </summary>
        [UIHint("Download")]
        public int DownloadId { get; set; }

        /// <summary>
        /// Nullable, so "not decided" (null) is distinct from an explicit false.
        /// </summary>
        public bool? RequireClinicVisit { get; set; }
        /// <summary>
        /// Null unless assigned. ShowMedicalReportStatus is a separate flag and does not imply that
        /// this is set.
        /// </summary>
        public Questionnaire MedicalReport { get; set; }
        public bool ShowMedicalReportStatus { get; set; }
        public bool ShowPatientQuestionnaires { get; set; }
        public bool ShowPatientGeneralQuestionnaires { get; set; }
        public bool ShowPatientRecurrentQuestionnaires { get; set; }
        
        public bool IsGroupConsultation { get; set; }
        public int DoctorChatUserId { get; set; }
        public bool IsSpecialistsBoard { get; set; }
        public bool IsMainDoctor { get; set; }
        public string MainDoctorFullName { get; set; }
        public string AllSpecialistsNames { get; set; }
        public string TurnedOffCameraPlaceholder { get; set; }

        //patient history
        public PatientHistoryModel PatientHistory { get; set; }

        //medical documents questionnaires
        public List<QuestionnaireHeaderModel> MedicalDocumentsQuestionnaires { get; set; }

        public bool IsFaceToFaceConsultation { get; set; }
    }

    public partial class ChatMessageModel : BaseNopEntityModel
    {
        /// <summary>
        /// Nullable: a message may carry no sending chat user id.
        /// </summary>
        public int? FromChatUserId { get; set; }
        public string FromChatUserName { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// The date is kept as a string, so it must be formatted before the model is filled.
        /// </summary>
        public string DateMessage { get; set; }
    }    

    public partial class ConsultationRecommendationModel
    {
        public int Id { get; set; }
        public int ConsultationId { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime UpdateOnUtc { get; set; }
    }

    public partial class ConsultationNoteModel
    {
        public int Id { get; set; }
        public int ConsultationId { get; set; }
        public string Body { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime UpdatedOn { get; set; }
    }

    public partial class ConsultationUploadedFileModel : BaseNopEntityModel
    {
        /// <summary>
        /// Carries both the foreign-key ids and the related entities. The entity properties may be
        /// null when only the ids are filled.
        /// </summary>
        public int ConsultationId { get; set; }
        public Consultation Consultation { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public int DownloadId { get; set; }
        public Download Download { get; set; }
        public string DownloadUrl { get; set; }
        public DateTime UploadedOn { get; set; }
        public string DownloadTitle { get; set; }
        public string UploadedBy { get; set; }
    }

    /// <summary>
    /// Unlike ConsultationUploadedFileModel, it holds only ids and a UTC creation time, with no
    /// entity references.
    /// </summary>
    public class CustomerUploadedFileModelInRoom
    {
        public string Title { get; set; }
        public int DownloadId { get; set; }
        public int CustomerId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public partial class ConsultationParticipants
    {
        /// <summary>
        /// Age, gender, email and phone are all strings, matching the text customer fields on
        /// DoctorChatModel.
        /// </summary>
        public int CustomerId { get; set; }
        public string ParticipantName { get; set; }
        public string ParticipantAge { get; set; }
        public string ParticipantGender { get; set; }
        public string ParticipantEmail { get; set; }
        public string ParticipantPhone { get; set; }
    }
}
