// Stand-in for the host platform's practitioner settings (values from stubs/data.json).
namespace Nop.Core.Domain.OnlineNutritionists
{
    public class OnlinePractitionerSettings
    {
        /// <summary>How many days back a past consultation still counts for the patient's documents.</summary>
        public int ConsultationsDaysDifferenceMedicalDocuments { get; set; }
    }
}
