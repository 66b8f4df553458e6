// Stand-in for the host platform's questionnaires: headers (templates) with sections, questions and answers,
// the responses of customers, and recurring assignments.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Host;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;

namespace Nop.Core.Domain.Questionnaire
{
    public enum QuestionnaireTypes
    {
        General = 1,
        MedicalReport = 2,
        AssignedQuestionnaire = 3,
        MedicalDocument = 4,
        ConfirmationQA = 5,
        NonVisibleToClient = 6,
        VisibleToClient = 7,
        MedicalHistory = 8,
        HealthSheet = 9,
        CustomerManager = 10,
        MedicalQuestionnaire = 11,
        MR = 12,
        NutritionStatus = 13,
        G = 14,
        CUST = 15,
        D = 16,
        SpecialtyDoctor = 17,
        Consultation = 18
    }

    /// <summary>A questionnaire's type as the pages name it: SystemName is a QuestionnaireTypes member's name.</summary>
    public class QuestionnaireType
    {
        public string SystemName { get; set; }
    }

    /// <summary>How binding a questionnaire is (QuestionnaireHeader.IssueObligation).</summary>
    public static class IssueObligation
    {
        public const int Required = 1;
    }

    public enum QuestionTypes
    {
        TextControl = 1,
        TextboxMultiline = 2,
        Radio = 3,
        Checkboxes = 4
    }

    public enum RecurrenceTypes
    {
        [Description("Enums.RecurrenceTypes.Single")]
        Single = 0,
        [Description("Enums.RecurrenceTypes.Weekly")]
        Weekly = 1,
        [Description("Enums.RecurrenceTypes.Monthly")]
        Monthly = 2
    }

    public class QuestionnaireHeader : BaseEntity
    {
        public string QuestionnaireName { get; set; }
        /// <summary>A QuestionnaireTypes value.</summary>
        public int QuestionnaireTypeId { get; set; }
        public QuestionnaireType QuestionnaireType => new QuestionnaireType { SystemName = ((QuestionnaireTypes)QuestionnaireTypeId).ToString() };
        public bool Active { get; set; }
        /// <summary>Set when the questionnaire belongs to one practitioner.</summary>
        public int? OnlineNutritionistId { get; set; }
        public int? OnlineNutritionistTopicId { get; set; }
        public int? IssueObligation { get; set; }
        public DateTime? FinishDuringConsultationDateUTC { get; set; }
    }

    public class QuestionnaireSectionHeader : BaseEntity
    {
        public int QuestionnaireHeaderId { get; set; }
        public string Title { get; set; }
    }

    public class QuestionType : BaseEntity
    {
        public string SystemName { get; set; }
    }

    public class Question : BaseEntity
    {
        public string Text { get; set; }
        public int QuestionTypeId { get; set; }
        public QuestionType QuestionType { get; set; }
        public int? FieldsMaxLength { get; set; }
        /// <summary>
        /// Each read builds a new list from HostData's table, so an association added to it is
        /// lost. An Entity Framework navigation collection would persist it on save.
        /// </summary>
        public ICollection<QuestionSectionAssociation> QuestionSectionAssociations =>
            HostData.Table<QuestionSectionAssociation>().Where(a => a.QuestionId == Id).ToList();
    }

    public class QuestionSectionAssociation : BaseEntity
    {
        public int QuestionId { get; set; }
        public int SectionID { get; set; }
        public bool Required { get; set; }
    }

    public class QuestionAnswer : BaseEntity
    {
        public int QuestionId { get; set; }
        public string Text { get; set; }
        public bool HasUserInput { get; set; }
    }

    public class QuestionnaireResponseHeader : BaseEntity
    {
        public int? ConsultationId { get; set; }
        public Consultation Consultation { get; set; }
        public int QuestionnaireHeaderId { get; set; }
        public QuestionnaireHeader QuestionnaireHeader { get; set; }
        public int ForCustomerId { get; set; }
        public Customer ForCustomer { get; set; }
        public int AssignedToId { get; set; }
        public bool IsEditable { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime UpdatedOnUtc { get; set; }
        public bool? PatientConsentResponse { get; set; }
    }

    public class QuestionnaireResponseDetail : BaseEntity
    {
        public int QuestionnaireResponseHeaderId { get; set; }
        public int QuestionId { get; set; }
        public Question Question { get; set; }
        public int SectionId { get; set; }
        public QuestionnaireSectionHeader QuestionnaireSectionHeader => HostData.Table<QuestionnaireSectionHeader>().FirstOrDefault(s => s.Id == SectionId);
        public int? AnswerId { get; set; }
        public QuestionAnswer QuestionAnswer => HostData.Table<QuestionAnswer>().FirstOrDefault(a => a.Id == AnswerId);
        public string UserInput { get; set; }
    }

    /// <summary>A questionnaire assigned to a customer again and again (weekly or monthly) by a practitioner.</summary>
    public class QuestionnaireRecurrenceDoctorAssociation : BaseEntity
    {
        public int CustomerId { get; set; }
        public int DoctorId { get; set; }
        public int QuestionnaireId { get; set; }
        public QuestionnaireHeader Questionnaire { get; set; }
        /// <summary>A RecurrenceTypes value.</summary>
        public int RecurrenceType { get; set; }
        /// <summary>1-based week day or month day.</summary>
        public int? RecurrenceDay { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime? InvalidatedOnUtc { get; set; }
    }

    /// <summary>A specialty-doctor questionnaire offered by a practitioner for a specialty.</summary>
    public class QuestionnaireSpecialtyDoctorAssociation : BaseEntity
    {
        public int QuestionnaireId { get; set; }
        public int? SpecialtyID { get; set; }
        public int? DoctorID { get; set; }
    }

    /// <summary>One answer as a questionnaire form posts it.</summary>
    public class QuestionnaireResponseDetailModel
    {
        public int QuestionnaireResponseHeaderId { get; set; }
        public int QuestionId { get; set; }
        public int SectionId { get; set; }
        public int? AnswerId { get; set; }
        public bool IsRequired { get; set; }
        public bool HasUserInput { get; set; }
        public string UserInput { get; set; }
        public bool IsText { get; set; }
        public bool IsChecked { get; set; }
        public int? FieldsMaxLength { get; set; }
    }
}
