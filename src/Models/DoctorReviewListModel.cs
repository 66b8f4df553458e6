/*
 * Groups doctor reviews for display with an overall rating and the total review count.
 */
using System.Collections.Generic;

namespace Doctor.Models
{
    public class DoctorReviewListModel
    {
        public IList<DoctorReviewModel> DoctorReviews { get; set; }

        public int OverallRating { get; set; }
        public int TotalNumberOfReviews { get; set; }
    }
}
