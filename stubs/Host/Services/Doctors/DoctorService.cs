// Stand-in for the host platform's doctor service, over the in-memory store.
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Doctor;

namespace Nop.Services.Doctors
{
    public interface IDoctorService
    {
        bool VerifiedPacient(int customerId, int onlineNutritionistId);
        IList<CustomerReview> GetReviewsForDoctor(int onlineNutritionistId, int flag);
    }

    public class DoctorService : IDoctorService
    {
        /// <summary>A customer is verified once he has had a consultation with the practitioner.</summary>
        public bool VerifiedPacient(int customerId, int onlineNutritionistId) =>
            HostData.Table<Consultation>().Any(c => c.CustomerId == customerId && c.OnlineNutritionistId == onlineNutritionistId);

        public IList<CustomerReview> GetReviewsForDoctor(int onlineNutritionistId, int flag) =>
            HostData.Table<CustomerReview>().Where(r => r.OnlineNutritionistId == onlineNutritionistId).OrderByDescending(r => r.DateCreated).ToList();
    }
}
