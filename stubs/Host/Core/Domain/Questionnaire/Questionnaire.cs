// Stand-in for the host platform's questionnaires and the responses to them.
using System;

namespace Nop.Core.Domain.Questionnaire
{
    public enum QuestionnaireTypes
    {
        Consultation = 10,
        MedicalReport = 20
    }

    public class QuestionnaireHeader : BaseEntity
    {
        public string QuestionnaireName { get; set; }
        public int QuestionnaireType { get; set; }
        /// <summary>A specialty-doctor questionnaire that may be assigned to a consultation.</summary>
        public bool IsSpecialtyDoctorQuestionnaire { get; set; }
        /// <summary>The practitioner who owns it; null for every practitioner.</summary>
        public int? OnlineNutritionistId { get; set; }
    }

    public class QuestionnaireResponseHeader : BaseEntity
    {
        public int QuestionnaireHeaderId { get; set; }
        public QuestionnaireHeader QuestionnaireHeader { get; set; }
        public int? ConsultationId { get; set; }
        public int QuestionnaireType { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsEditable { get; set; }
        /// <summary>The practitioner had to choose it (mandatory).</summary>
        public bool IsMandatoryToChoose { get; set; }
        public DateTime? UpdatedOnUtc { get; set; }
    }

    /// <summary>A medical document the practitioner has to fill in for a consultation.</summary>
    public class MedicalDocument : BaseEntity
    {
        public int ConsultationId { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsMandatory { get; set; }
    }
}
