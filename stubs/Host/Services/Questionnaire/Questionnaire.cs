// Stand-in for the host platform's built questionnaire (what the questionnaire pages show): a questionnaire or a
// customer's response with its sections, questions and answers, and the consultation context a page sets on it.
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace Nop.Services.Questionnaire
{
    public class Questionnaire
    {
        public Questionnaire()
        {
            Sections = new List<QuestionnaireSectionModel>();
            DropDownConsultations = new QuestionnaireDropDownConsultations();
            ConsultationParticipants = new List<SelectListItem>();
        }

        public int QuestionnaireId { get; set; }
        /// <summary>The response shown, 0 for a blank questionnaire.</summary>
        public int ResponseHeaderId { get; set; }
        public string QuestionnaireName { get; set; }
        public string QuestionnaireType { get; set; }
        public int? ForCustomerId { get; set; }
        public DateTime? UpdatedOnUtc { get; set; }
        public bool AsMedicalReport { get; set; }
        public IList<QuestionnaireSectionModel> Sections { get; set; }

        public int ConsultationId { get; set; }
        public DateTime? ConsultationDate { get; set; }
        public bool IsCurrentDoctorMainDoctor { get; set; }
        public string MainSpecialistName { get; set; }
        public bool ForGroupConsultation { get; set; }
        public bool NotAnswered { get; set; }
        public bool IsEditable { get; set; }
        public QuestionnaireDropDownConsultations DropDownConsultations { get; }
        public int SelectedParticipantId { get; set; }
        public IList<SelectListItem> ConsultationParticipants { get; set; }
    }

    public class QuestionnaireSectionModel
    {
        public QuestionnaireSectionModel()
        {
            Questions = new List<QuestionnaireQuestionModel>();
        }

        public int SectionId { get; set; }
        public string Name { get; set; }
        public IList<QuestionnaireQuestionModel> Questions { get; set; }
    }

    public class QuestionnaireQuestionModel
    {
        public int QuestionId { get; set; }
        public string Text { get; set; }
        public string Answer { get; set; }
    }

    public class QuestionnaireDropDownConsultations
    {
        public QuestionnaireDropDownConsultations()
        {
            LastConsultations = new List<SelectListItem>();
        }

        public List<SelectListItem> LastConsultations { get; set; }
        public int SelectedConsultationId { get; set; }
    }

    /// <summary>An editable (unfinished) response of a consultation.</summary>
    public class UnfinishedQuestionnaireResponseHeader
    {
        public int ResponseHeaderId { get; set; }
        public int? ConsultationId { get; set; }
        public string QuestionnaireName { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    /// <summary>A customer's answers to one question of a recurrent questionnaire, oldest first.</summary>
    public class RecurrentQuestionnaireAnswers
    {
        public RecurrentQuestionnaireAnswers()
        {
            Answers = new List<Tuple<DateTime, string>>();
        }

        public int QuestionnaireId { get; set; }
        public string QuestionnaireName { get; set; }
        public string SectionName { get; set; }
        public string QuestionText { get; set; }
        public int CustomerId { get; set; }
        /// <summary>Item1: when the response was last updated (UTC); Item2: the answer.</summary>
        public IList<Tuple<DateTime, string>> Answers { get; set; }
    }
}
