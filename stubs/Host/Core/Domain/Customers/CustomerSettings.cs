// Stand-in for the host platform's customer settings (values from stubs/data.json).
namespace Nop.Core.Domain.Customers
{
    public class CustomerSettings
    {
        public bool ShowReviews { get; set; }
        public bool ShowPatientQuestionnaires { get; set; }
        public bool ShowPatientGeneralQuestionnaires { get; set; }
        public bool ShowPatientRecurrentQuestionnaires { get; set; }
    }
}
