// Stand-in for the host platform's doctor service, over the in-memory store.
using System;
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
        IEnumerable<Consultation> GetFuturePendingConsultationsByCustomerId(int customerId, int doctorId, int x = 0);
        IList<Consultation> GetAllConsultationsByDoctorIdAndCustomerId(int customerId, int doctorId, List<ConsultationStatus> statuses, int daysDifference, List<int?> specialtyIds = null);
    }

    public class DoctorService : IDoctorService
    {
        /// <summary>A customer is verified once he has had a consultation with the practitioner.</summary>
        public bool VerifiedPacient(int customerId, int onlineNutritionistId) =>
            HostData.Table<Consultation>().Any(c => c.CustomerId == customerId && c.OnlineNutritionistId == onlineNutritionistId);

        public IList<CustomerReview> GetReviewsForDoctor(int onlineNutritionistId, int flag) =>
            HostData.Table<CustomerReview>().Where(r => r.OnlineNutritionistId == onlineNutritionistId).OrderByDescending(r => r.DateCreated).ToList();

        /// <summary>The customer's pending consultations with the practitioner that are still to come.</summary>
        public IEnumerable<Consultation> GetFuturePendingConsultationsByCustomerId(int customerId, int doctorId, int x = 0) =>
            HostData.Table<Consultation>().Where(c => c.CustomerId == customerId && c.OnlineNutritionistId == doctorId
                && c.ConsultationStatus == (int)ConsultationStatus.Pending && c.StartDate > DateTime.Now).ToList();

        /// <summary>The customer's consultations with the practitioner in one of the states, from daysDifference days ago on.</summary>
        public IList<Consultation> GetAllConsultationsByDoctorIdAndCustomerId(int customerId, int doctorId, List<ConsultationStatus> statuses, int daysDifference, List<int?> specialtyIds = null) =>
            HostData.Table<Consultation>().Where(c => c.CustomerId == customerId && c.OnlineNutritionistId == doctorId
                && statuses.Contains((ConsultationStatus)c.ConsultationStatus) && c.StartDate >= DateTime.Now.AddDays(-daysDifference)).ToList();
    }
}
