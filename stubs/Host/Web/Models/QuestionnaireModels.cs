// Stand-in for the host platform's questionnaire web models: a recurrence to assign, an assigned recurrence as
// listed, and an answered questionnaire as listed.
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace Nop.Web.Models.Questionnaire
{
    public class QuestionnaireRecurrenceModel
    {
        public QuestionnaireRecurrenceModel()
        {
            UnassignedRecurrentQuestionnaires = new List<SelectListItem>();
            AvailableRecurrenceTypes = new List<SelectListItem>();
            RecurrentWeekDays = new List<SelectListItem>();
            RecurrentMonthDays = new List<SelectListItem>();
        }

        public int CustomerId { get; set; }
        public int DoctorId { get; set; }
        public int QuestionnaireId { get; set; }
        /// <summary>A RecurrenceTypes value.</summary>
        public int RecurrenceType { get; set; }
        public int? RecurrenceDay { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public bool EditRecurrence { get; set; }
        public IList<SelectListItem> UnassignedRecurrentQuestionnaires { get; set; }
        public IList<SelectListItem> AvailableRecurrenceTypes { get; set; }
        public IList<SelectListItem> RecurrentWeekDays { get; set; }
        public IList<SelectListItem> RecurrentMonthDays { get; set; }
    }

    public class QuestionnaireRecurrenceItemModel
    {
        public int RecurrenceAssociationId { get; set; }
        public string QuestionnaireName { get; set; }
        public string RecurrenceTypeName { get; set; }
        public string RecurrenceDayName { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public bool Active { get; set; }
    }

    public class SimpleQuestionnaireModel
    {
        public int QuestionnaireId { get; set; }
        public string QuestionnaireName { get; set; }
        public int AnswersCount { get; set; }
        public DateTime? LastAnsweredOnUtc { get; set; }
    }
}
