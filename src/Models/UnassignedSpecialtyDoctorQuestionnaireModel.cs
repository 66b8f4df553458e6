/*
 * Pairs a questionnaire header id with the questionnaire's name.
 */
namespace Doctor.Models
{
    public class UnassignedSpecialtyDoctorQuestionnaireModel
    {
        public int QuestionnaireHeaderId { get; set; }
        public string QuestionnaireName { get; set; }
    }
}
