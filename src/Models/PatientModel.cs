/*
 * Gathers what the patient detail view needs for one customer: identity and contact text, previous
 * and next consultations with this practitioner, height and weight, recommendations, several
 * questionnaire groupings, vital parameters with today's readings, files and medical documents,
 * sharing targets, and display flags. Most values arrive as preformatted strings, so nothing here
 * computes or parses them. The constructor creates every collection and nested model except
 * LegalSupervisor, which stays null until it is set. A view can therefore enumerate any list or
 * read any nested model without a null check, but must test LegalSupervisor.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Nop.Core.Domain.Questionnaire;
using Nop.Services.Questionnaire;
using Nop.Web.Framework.Mvc;
using Nop.Web.Models.Questionnaire;
using Questionnaire = Nop.Services.Questionnaire.Questionnaire;

namespace Doctor.Models
{
    public partial class PatientModel : BaseNopEntityModel
    {
        public PatientModel()
        {
            PatientRecommendations = new List<PatientConsultatationRecommendationModel>();
            AssignedRecurrentQuestionnairesList = new List<QuestionnaireRecurrenceItemModel>();
            UnassignedRecurrentQuestionnairesList = new List<QuestionnaireHeader>();
            AnsweredRecurrentQuestionnaires = new List<SimpleQuestionnaireModel>();
            QuestionnaireRecurrenceModel = new QuestionnaireRecurrenceModel();
            GeneralPatientQuestionnairesList = new List<Questionnaire>();
            NextAppointmentPatientQuestionnairesList = new List<Questionnaire>();
            NextAppointmentUnassignedPatientQuestionnairesList = new List<Questionnaire>();
            LastConsultationPatientQuestionnairesList = new List<Questionnaire>();
            SpecialisationQuestionnaireList = new List<SpecialisationQuestionnaireModel>();
            PatientFiles = new PatientFilesModel();
            OnlineNutritionists = new List<SelectListItem>();
            LastConsultations = new List<SelectListItem>();
            PatientCustomVitalParameters = new List<VitalParametersCustomCustomerMapModel>();
            PatientStandardVitalParameters = new List<VitalParametersStandardCustomerMapModel>();
            TodaysValues = new List<CustomerVitalParameterEntryModel>();
            // Built through its one-argument constructor with false, while the other nested models
            // use parameterless constructors.
            DropDownConsultations = new MedicalDocumentConsultationsDropDownModel(false);
            UnfinishedMedicalReports = new List<UnfinishedQuestionnaireResponseHeader>();
            PatientHistory = new PatientHistoryModel();
            MedicalDocumentsQuestionnaires = new List<QuestionnaireHeaderModel>();
            ForSharingDoctors = new ForSharingDoctorsModel();
        }

        public string CustomerFName { get; set; }
        public string CustomerLName { get; set; }
        public string CustomerMiddleName { get; set; }
        /// <summary>
        /// CustomerName is set independently of the first, middle and last name parts; nothing here
        /// keeps it in step with them.
        /// </summary>
        public string CustomerName { get; set; }
        public string CustomerDOB { get; set; }
        public string CustomerAge { get; set; }
        public string CustomerGender { get; set; }
        public LegalSupervisorModel LegalSupervisor { get; set; }
        public string PreviousConsultationWithOtherPractitioner { get; set; }

        /// <summary>
        /// Each Has flag comes with a reason string and a date string for the same consultation.
        /// The strings are plain text and are not checked against the flag.
        /// </summary>
        public bool HasPreviousConsultationWithThisPractitioner { get; set; }
        public string PreviousConsultationWithThisPractitionerReason { get; set; }
        public string PreviousConsultationWithThisPractitionerDate { get; set; }

        public bool HasNextConsultationWithThisPractitioner { get; set; }
        public string NextConsultationWithThisPractitionerReason { get; set; }
        public string NextConsultationWithThisPractitionerDate { get; set; }

        public string CustomerEmail { get; set; }
        public string CustomerPhone { get; set; }

        public bool IsRepresentedPatient { get; set; }

        /// <summary>
        /// Height and weight each have a metric string and a second string. Both are text, and
        /// nothing here converts between them.
        /// </summary>
        public string CustomerMetricHeight { get; set; }

        public string CustomerHeight { get; set; }

        public string CustomerMetricWeight { get; set; }

        public string CustomerWeight { get; set; }
        /// <summary>
        /// A nullable date with a preformatted companion string; either one can be set without the
        /// other.
        /// </summary>
        public DateTime? QuestionnaireLastUpdatedOn { get; set; }
        public string QuestionnaireLastUpdatedOnStr { get; set; }
        /// <summary>
        /// The selected nutritionist id, kept next to the OnlineNutritionists select items that a
        /// dropdown can bind to.
        /// </summary>
        public int OnlineNutritionistId { get; set; }
        public IList<SelectListItem> OnlineNutritionists { get; set; }
        public IList<SelectListItem> LastConsultations { get; set; }
        public IList<PatientConsultatationRecommendationModel> PatientRecommendations { get; set; }
        public string CalendarLink { get; set; }
        public IList<QuestionnaireRecurrenceItemModel> AssignedRecurrentQuestionnairesList { get; set; }
        public IList<QuestionnaireHeader> UnassignedRecurrentQuestionnairesList { get; set; }
        public IList<SimpleQuestionnaireModel> AnsweredRecurrentQuestionnaires { get; set; }
        public QuestionnaireRecurrenceModel QuestionnaireRecurrenceModel { get; set; }
        public IList<Questionnaire> GeneralPatientQuestionnairesList { get; set; }
        public IList<Questionnaire> NextAppointmentPatientQuestionnairesList { get; set; }
        public IList<Questionnaire> NextAppointmentUnassignedPatientQuestionnairesList { get; set; }
        public IList<Questionnaire> LastConsultationPatientQuestionnairesList { get; set; }
        /// <summary>
        /// Typed as List rather than IList here and on MedicalDocumentsQuestionnaires; both still
        /// start empty.
        /// </summary>
        public List<SpecialisationQuestionnaireModel> SpecialisationQuestionnaireList { get; set; }
        public PatientFilesModel PatientFiles { get; set; }
        public IList<VitalParametersCustomCustomerMapModel> PatientCustomVitalParameters { get; set; }
        public IList<VitalParametersStandardCustomerMapModel> PatientStandardVitalParameters { get; set; }
        public IList<CustomerVitalParameterEntryModel> TodaysValues { get; set; }
        public MedicalDocumentConsultationsDropDownModel DropDownConsultations { get; set; }
        public ForSharingDoctorsModel ForSharingDoctors { get; set; }
        public bool CanSendMedicalDocuments { get; set; }
        public bool ShowMedicalReportStatus { get; set; }
        public bool ShowPatientQuestionnaires { get; set; }
        public bool ShowPatientGeneralQuestionnaires { get; set; }
        public bool ShowPatientRecurrentQuestionnaires { get; set; }
        /// <summary>
        /// These flags are set separately from UnfinishedMedicalReports and are not computed from
        /// its contents.
        /// </summary>
        public bool HasUnfinishedMedicalReports { get; set; }
        public bool HasUnfinishedMedicalDocuments { get; set; }
        public IList<UnfinishedQuestionnaireResponseHeader> UnfinishedMedicalReports { get; set; }
        public bool DisplaySharePatientButton { get; set; }
        public bool DisplaySendFileButton { get; set; }
        public bool SendFileButtonEnabled { get; set; }
        public bool AllowAddingNewVitalParameter { get; set; }
        public PatientHistoryModel PatientHistory { get; set; }
        public List<QuestionnaireHeaderModel> MedicalDocumentsQuestionnaires { get; set; }
    }
}
