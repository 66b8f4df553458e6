/*
 * Describes one review of a doctor, tied to a customer and a consultation, with an overall rating,
 * optional per-aspect ratings and the review text.
 */
using Nop.Core.Domain.Doctor;
using Nop.Web.Framework.Mvc;

namespace Doctor.Models
{
    public class DoctorReviewModel : BaseNopEntityModel
    {
        public int CustomerId { get; set; }
        public int NutritionistId { get; set; }
        public int ConsultationId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerFullName { get; set; }
        public bool IsVerifiedCustomer { get; set; }
        public string ReviewDate { get; set; }

        public int OverallRating { get; set; }
        /// <summary>
        /// Each Has flag says whether the matching int rating was given, since an unset int still
        /// reads as zero.
        /// </summary>
        public bool HasConsultationRating { get; set; }
        public int ConsultationRating { get; set; }
        public bool HasWaitTimeRating { get; set; }
        public int WaitTimeRating { get; set; }
        public string ReviewContent { get; set; }
    }
}
