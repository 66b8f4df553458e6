/*
 * Serves the signed-in specialist's page that lists reviews left about them. Index checks access
 * in three steps and redirects to the site root if the customer is not registered, has no active
 * online nutritionist record, or reviews are turned off in customer settings. It then fetches that
 * nutritionist's reviews and maps each one through PrepareDoctorReviews into
 * PrepareDoctorReviewModel. Finally it totals the overall ratings of the rated reviews into the
 * list model passed to the view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using Doctor.Models;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Services.Doctors;
using Nop.Services.Helpers;
using Nop.Services.OnlineNutritionists;
using Nop.Web.Controllers;

namespace Doctor.Controllers
{
    public partial class DoctorReviewsController : BasePublicController
    {
        private readonly IWorkContext _workContext;
        private readonly IDoctorService _doctorService;
        private readonly IOnlineNutritionistService _onlineNutritionistService;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly CustomerSettings _customerSettings;

        public DoctorReviewsController(IWorkContext workContext,
            IDoctorService doctorService,
            IOnlineNutritionistService onlineNutritionistService,
            IDateTimeHelper dateTimeHelper,
            CustomerSettings customerSettings)
        {
            _workContext = workContext;
            _doctorService = doctorService;
            _onlineNutritionistService = onlineNutritionistService;
            _dateTimeHelper = dateTimeHelper;
            _customerSettings = customerSettings;
        }

        /// <summary>
        /// Copies one review into the view model; a null review leaves the model unchanged. A
        /// missing consultation id or rating becomes 0, and HasConsultationRating and
        /// HasWaitTimeRating tell "not rated" apart from that 0. review.Customer is dereferenced,
        /// so every review must arrive with its customer set.
        /// </summary>
        [NonAction]
        protected void PrepareDoctorReviewModel(DoctorReviewModel model, CustomerReview review)
        {
            if (review == null)
                return;

            model.ConsultationId = review.ConsultationId != null ? review.ConsultationId.Value : 0;
            model.ConsultationRating = review.ConsQuality != null ? review.ConsQuality.Value : 0;
            model.HasConsultationRating = review.ConsQuality != null;
            model.HasWaitTimeRating = review.WaitTimeRating != null;
            model.WaitTimeRating = review.WaitTimeRating != null ? review.WaitTimeRating.Value : 0;
            model.NutritionistId = review.OnlineNutritionistId;
            model.CustomerId = review.CustomerId;
            // The stored creation time is treated as UTC and shifted to the current user's time
            // zone. It is then written as two-digit day/month/year, and the invariant culture
            // keeps the slashes whatever the user's language.
            model.ReviewDate = _dateTimeHelper.ConvertToUserTime(review.DateCreated, DateTimeKind.Utc).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            model.CustomerFullName = review.Customer.FullName;
            model.CustomerName = review.Customer.FullName;
            model.IsVerifiedCustomer = _doctorService.VerifiedPacient(review.CustomerId, review.OnlineNutritionistId);
            model.ReviewContent = review.Content;
            model.OverallRating = review.OverAllRating != null ? review.OverAllRating.Value : 0;
        }

        /// <summary>
        /// Maps reviews one to one in input order. An empty list gives an empty list, and a null
        /// list throws in the foreach.
        /// </summary>
        [NonAction]
        protected IList<DoctorReviewModel> PrepareDoctorReviews(IList<CustomerReview> reviews)
        {
            var result = new List<DoctorReviewModel>();

            foreach (var review in reviews)
            {
                var reviewModel = new DoctorReviewModel();
                PrepareDoctorReviewModel(reviewModel, review);

                result.Add(reviewModel);
            }

            return result;
        }

        [Authorize]
        public ActionResult Index()
        {
            if (!_workContext.CurrentCustomer.IsRegistered(true))
            {
                return Redirect("/");
            }
            var nutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (nutritionist == null || !nutritionist.Active)
            {
                return Redirect("/");
            }

            if (!_customerSettings.ShowReviews)
            {
                return Redirect("/");
            }

            var model = new DoctorReviewListModel();

            var reviews = _doctorService.GetReviewsForDoctor(nutritionist.Id, 1);

            model.DoctorReviews = PrepareDoctorReviews(reviews);
            var sum = 0;
            var ratedReviewsCount = 0;
            // Only reviews with a positive overall rating are counted, and a missing rating was
            // mapped to 0, so it is skipped too. Example: ratings 5, 0 and 3 give a sum of 8 and a
            // count of 2.
            foreach (var review in model.DoctorReviews.Where(item => item.OverallRating > 0))
            {
                sum += review.OverallRating;
                ratedReviewsCount++;
            }
            // OverallRating receives the total, not an average. TotalNumberOfReviews counts only
            // the rated reviews, so it can be smaller than DoctorReviews.Count.
            model.OverallRating = sum;
            model.TotalNumberOfReviews = ratedReviewsCount;
            return View(model);
        }
    }
}
