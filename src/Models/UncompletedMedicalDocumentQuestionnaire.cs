/*
 * Names a questionnaire together with its issue obligation type id.
 */
namespace Doctor.Models
{
    public class UncompletedMedicalDocumentQuestionnaire
    {
        public string QuestionnaireName { get; set; }
        public int IssueObligationTypeId { get; set; }
    }
}
