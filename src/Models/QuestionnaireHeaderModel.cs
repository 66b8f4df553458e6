/*
 * Pairs a questionnaire id with its display name.
 */
namespace Doctor.Models
{
    public class QuestionnaireHeaderModel
    {
        public int QuestionnaireId { get; set; }
        public string QuestionnaireName { get; set; }
    }
}
