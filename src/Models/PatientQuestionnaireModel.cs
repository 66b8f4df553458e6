/*
 * One questionnaire response row: its header id, the questionnaire name, an editability flag and
 * an optional completion date.
 */
using System;

namespace Doctor.Models
{
    public partial class PatientQuestionnaireModel
    {
        public int QuestionnaireResponseHeaderId { get; set; }
        public string QuestionnaireName { get; set; }
        public bool IsEditable { get; set; }
        public DateTime? DateOfCompletion { get; set; }
    }
}
