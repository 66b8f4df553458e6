// Stand-in for the host platform's questionnaires: headers with sections and questions, a customer's responses
// (response headers with their answers), specialty-doctor associations and recurrence assignments.
using System;
using System.ComponentModel;

namespace Nop.Core.Domain.Questionnaire
{
    public class QuestionnaireHeader : BaseEntity
    {
        public string QuestionnaireName { get; set; }
        public int QuestionnaireTypeId { get; set; }
        public QuestionnaireType QuestionnaireType { get; set; }
        public bool Active { get; set; }
        /// <summary>Answered again and again on a schedule the practitioner assigns.</summary>
        public bool Recurrent { get; set; }
        /// <summary>The practitioner who owns it (doctor questionnaires), if any.</summary>
        public int? OnlineNutritionistId { get; set; }
        /// <summary>The specialty it belongs to, if any.</summary>
        public int? OnlineNutritionistTopicId { get; set; }
        public DateTime? FinishDuringConsultationDateUTC { get; set; }
        public IssueObligation? IssueObligation { get; set; }
    }

    public class QuestionnaireType : BaseEntity
    {
        /// <summary>A QuestionnaireTypes member's name.</summary>
        public string SystemName { get; set; }
    }

    public class QuestionnaireSection : BaseEntity
    {
        public int QuestionnaireHeaderId { get; set; }
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class QuestionnaireQuestion : BaseEntity
    {
        public int QuestionnaireSectionId { get; set; }
        public string Text { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class QuestionnaireResponseHeader : BaseEntity
    {
        public int QuestionnaireHeaderId { get; set; }
        public QuestionnaireHeader QuestionnaireHeader { get; set; }
        public int? ConsultationId { get; set; }
        public int AssignedToId { get; set; }
        public int ForCustomerId { get; set; }
        /// <summary>Still open for answers (false once submitted).</summary>
        public bool IsEditable { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime UpdatedOnUtc { get; set; }
    }

    public class QuestionnaireResponseDetail : BaseEntity
    {
        public int QuestionnaireResponseHeaderId { get; set; }
        public int QuestionnaireQuestionId { get; set; }
        public string Answer { get; set; }
    }

    /// <summary>A specialty-doctor questionnaire offered by a practitioner for a specialty.</summary>
    public class QuestionnaireSpecialtyDoctorAssociation : BaseEntity
    {
        public int QuestionnaireId { get; set; }
        public int? SpecialtyID { get; set; }
        public int? DoctorID { get; set; }
    }

    public class QuestionnaireRecurrenceDoctorAssociation : BaseEntity
    {
        public int QuestionnaireId { get; set; }
        public QuestionnaireHeader Questionnaire { get; set; }
        public int CustomerId { get; set; }
        public int DoctorId { get; set; }
        /// <summary>A RecurrenceTypes value.</summary>
        public int RecurrenceType { get; set; }
        /// <summary>Week day 1-7 (Monday first) or month day 1-31.</summary>
        public int? RecurrenceDay { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime? InvalidatedOnUtc { get; set; }
    }

    public enum QuestionnaireTypes
    {
        MedicalReport = 1,
        MR = 2,
        NutritionStatus = 3,
        G = 4,
        CUST = 5,
        D = 6,
        SpecialtyDoctor = 7
    }

    public enum IssueObligation
    {
        Required = 1
    }

    public enum RecurrenceTypes
    {
        [Description("RecurrenceTypes.Single")]
        Single = 0,
        [Description("RecurrenceTypes.Weekly")]
        Weekly = 1,
        [Description("RecurrenceTypes.Monthly")]
        Monthly = 2
    }
}
