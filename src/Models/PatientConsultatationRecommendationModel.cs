/*
 * One consultation recommendation: consultation id, full and shortened body text, creation and
 * update times as preformatted strings, and a consultation label.
 */
using Nop.Web.Framework.Mvc;

namespace Doctor.Models
{
    public partial class PatientConsultatationRecommendationModel : BaseNopEntityModel
    {
        public int ConsultationId { get; set; }
        public string Body { get; set; }
        public string SmallBody { get; set; }
        public string CreatedOn { get; set; }
        public string UpdatedOn { get; set; }
        public string ConsultationStr { get; set; }
    }
}
