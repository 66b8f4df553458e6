// Stand-in for the host platform's doctor service, over the in-memory store. A practitioner takes part in a
// consultation as its main practitioner or as a specialist participant; a patient as its customer or as a
// patient participant. Consultation times are local.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.OnlineNutritionists;

namespace Nop.Services.Doctors
{
    public interface IDoctorService
    {
        bool VerifiedPacient(int customerId, int onlineNutritionistId);
        IList<CustomerReview> GetReviewsForDoctor(int onlineNutritionistId, int flag);
        Consultation GetConsultationById(int consultationId);
        Consultation GetLastConsultationForCustomerByOnlineNutritionistId(int customerId, int onlineNutritionistId, int maxIntervalDays = 0);
        Consultation GetLastConsultationForCustomer(int customerId, int maxIntervalDays, int onlineNutritionistId);
        Consultation GetNextPendingConsultation(int customerId, int onlineNutritionistId, bool includeParticipations = false);
        FollowUpReminder GetLastFollowUpReminderForCustomerAndNutritionist(int customerId, int onlineNutritionistId);
        List<int> GetFinishedConsultationsIdsForCustomer(int customerId, int? days, int onlineNutritionistId, bool includeParticipations = true);
        string GetConsultationPatientsNames(Consultation consultation, bool includeMainPatient, string separator);
        string GetConsultationOtherSpecialistsNames(Consultation consultation, bool includeMainPractitioner, string separator);
        List<int> GetAllConsultationsSpecialtiesByDoctorIdAndCustomerId(int customerId, int onlineNutritionistId);
        List<ConsultationUploadedFile> GetConsultationFilesByConsultationId(int consultationId, int? exceptUploaderCustomerId = null);
        IList<Consultation> GetAllConsultationsByDoctorIdAndCustomerId(int customerId, int onlineNutritionistId, List<ConsultationStatus> statuses, int days, List<int?> specialtyIds);
        IEnumerable<Consultation> GetFuturePendingConsultationsByCustomerId(int customerId, int onlineNutritionistId, int maxDays = 0);
        IList<Consultation> GetConsultationsByCustomerId(int customerId, List<ConsultationStatus> statuses);
        IList<ConsultationRecommendation> GetConsultationRecommendationsByIds(int[] consultationIds);
        IEnumerable<int> GetCustomerIdsWithConsultationsForOnlineNutritionist(int onlineNutritionistId);
        IList<FollowUpReminder> GetFollowUpRemindersForOnlineNutritionistToday(int onlineNutritionistId);
        bool CustomerHasConsultationsHistoryWithDoctor(int onlineNutritionistId, int customerId);
        bool DoctorHasSharedAccessToPatient(int onlineNutritionistId, int customerId);
    }

    public class DoctorService : IDoctorService
    {
        private static readonly int[] Finished = { (int)ConsultationStatus.Completed, (int)ConsultationStatus.Done };
        private static readonly int[] Closed = { (int)ConsultationStatus.Completed, (int)ConsultationStatus.Done, (int)ConsultationStatus.Cancelled, (int)ConsultationStatusEnum.Deleted };

        private static IEnumerable<Consultation> Live => HostData.Table<Consultation>().Where(c => c.ConsultationStatus != (int)ConsultationStatusEnum.Deleted);

        private static bool HasPatient(Consultation c, int customerId) =>
            c.CustomerId == customerId || c.ConsultationParticipants.Any(p => p.OnlineNutritionistId == null && p.CustomerId == customerId);

        private static bool HasPractitioner(Consultation c, int onlineNutritionistId, bool includeParticipations = true) =>
            c.OnlineNutritionistId == onlineNutritionistId || includeParticipations && c.ConsultationParticipants.Any(p => p.OnlineNutritionistId == onlineNutritionistId);

        private static IEnumerable<Consultation> Between(int customerId, int onlineNutritionistId, bool includeParticipations = true) =>
            Live.Where(c => HasPatient(c, customerId) && HasPractitioner(c, onlineNutritionistId, includeParticipations));

        /// <summary>A customer is verified once he has had a consultation with the practitioner.</summary>
        public bool VerifiedPacient(int customerId, int onlineNutritionistId) =>
            HostData.Table<Consultation>().Any(c => c.CustomerId == customerId && c.OnlineNutritionistId == onlineNutritionistId);

        public IList<CustomerReview> GetReviewsForDoctor(int onlineNutritionistId, int flag) =>
            HostData.Table<CustomerReview>().Where(r => r.OnlineNutritionistId == onlineNutritionistId).OrderByDescending(r => r.DateCreated).ToList();

        public Consultation GetConsultationById(int consultationId) => HostData.Table<Consultation>().FirstOrDefault(c => c.Id == consultationId);

        /// <summary>The latest consultation already started (within maxIntervalDays when above 0).</summary>
        public Consultation GetLastConsultationForCustomerByOnlineNutritionistId(int customerId, int onlineNutritionistId, int maxIntervalDays = 0) =>
            Between(customerId, onlineNutritionistId)
                .Where(c => c.StartDate <= DateTime.Now && (maxIntervalDays <= 0 || c.StartDate >= DateTime.Now.AddDays(-maxIntervalDays)))
                .OrderByDescending(c => c.StartDate).FirstOrDefault();

        public Consultation GetLastConsultationForCustomer(int customerId, int maxIntervalDays, int onlineNutritionistId) =>
            GetLastConsultationForCustomerByOnlineNutritionistId(customerId, onlineNutritionistId, maxIntervalDays);

        /// <summary>The earliest consultation still to come that isn't closed.</summary>
        public Consultation GetNextPendingConsultation(int customerId, int onlineNutritionistId, bool includeParticipations = false) =>
            Between(customerId, onlineNutritionistId, includeParticipations)
                .Where(c => c.StartDate > DateTime.Now && !Closed.Contains(c.ConsultationStatus))
                .OrderBy(c => c.StartDate).FirstOrDefault();

        public FollowUpReminder GetLastFollowUpReminderForCustomerAndNutritionist(int customerId, int onlineNutritionistId) =>
            HostData.Table<FollowUpReminder>()
                .Where(r => r.Consultation != null && r.Consultation.CustomerId == customerId && r.Consultation.OnlineNutritionistId == onlineNutritionistId)
                .OrderByDescending(r => r.ReminderDateUtc).FirstOrDefault();

        public List<int> GetFinishedConsultationsIdsForCustomer(int customerId, int? days, int onlineNutritionistId, bool includeParticipations = true) =>
            Between(customerId, onlineNutritionistId, includeParticipations)
                .Where(c => Finished.Contains(c.ConsultationStatus) && (days == null || c.StartDate >= DateTime.Now.AddDays(-days.Value)))
                .Select(c => c.Id).ToList();

        public string GetConsultationPatientsNames(Consultation consultation, bool includeMainPatient, string separator)
        {
            var names = consultation.ConsultationParticipants.Where(p => p.OnlineNutritionistId == null).Select(p => p.Customer?.FullName).ToList();
            if (includeMainPatient) names.Insert(0, consultation.Customer?.FullName);
            return string.Join(separator, names);
        }

        public string GetConsultationOtherSpecialistsNames(Consultation consultation, bool includeMainPractitioner, string separator)
        {
            var names = consultation.ConsultationParticipants.Where(p => p.OnlineNutritionistId != null)
                .Select(p => HostData.Table<OnlineNutritionist>().FirstOrDefault(n => n.Id == p.OnlineNutritionistId)?.FullName).ToList();
            if (includeMainPractitioner) names.Insert(0, consultation.OnlineNutritionist?.FullName);
            return string.Join(separator, names);
        }

        /// <summary>The specialties (topic ids) of the customer's consultations with the practitioner.</summary>
        public List<int> GetAllConsultationsSpecialtiesByDoctorIdAndCustomerId(int customerId, int onlineNutritionistId) =>
            Between(customerId, onlineNutritionistId)
                .Where(c => c.ChosenDoctorConsultationType?.OnlineNutritionistTopicMapping != null)
                .Select(c => c.ChosenDoctorConsultationType.OnlineNutritionistTopicMapping.OnlineNutritionistTopicId).Distinct().ToList();

        /// <summary>The consultation's files, without those the given customer uploaded.</summary>
        public List<ConsultationUploadedFile> GetConsultationFilesByConsultationId(int consultationId, int? exceptUploaderCustomerId = null) =>
            HostData.Table<ConsultationUploadedFile>()
                .Where(f => f.ConsultationId == consultationId && (exceptUploaderCustomerId == null || f.CustomerId != exceptUploaderCustomerId))
                .OrderBy(f => f.CreatedOnUtc).ToList();

        /// <summary>
        /// The customer's consultations with the practitioner of those statuses that start at most `days` days ago
        /// (or later), of those specialties (any when none given), newest first.
        /// </summary>
        public IList<Consultation> GetAllConsultationsByDoctorIdAndCustomerId(int customerId, int onlineNutritionistId, List<ConsultationStatus> statuses, int days, List<int?> specialtyIds) =>
            Between(customerId, onlineNutritionistId)
                .Where(c => statuses.Any(s => (int)s == c.ConsultationStatus) && c.StartDate >= DateTime.Today.AddDays(-days))
                .Where(c => specialtyIds == null || specialtyIds.Count == 0 || specialtyIds.Contains(c.ChosenDoctorConsultationType?.OnlineNutritionistTopicMapping?.OnlineNutritionistTopicId))
                .OrderByDescending(c => c.StartDate).ToList();

        /// <summary>The consultations still to come that aren't closed, earliest first (within maxDays when above 0).</summary>
        public IEnumerable<Consultation> GetFuturePendingConsultationsByCustomerId(int customerId, int onlineNutritionistId, int maxDays = 0) =>
            Between(customerId, onlineNutritionistId)
                .Where(c => c.StartDate > DateTime.Now && !Closed.Contains(c.ConsultationStatus) && (maxDays <= 0 || c.StartDate <= DateTime.Now.AddDays(maxDays)))
                .OrderBy(c => c.StartDate).ToList();

        /// <summary>The customer's consultations of those statuses with any practitioner, newest first.</summary>
        public IList<Consultation> GetConsultationsByCustomerId(int customerId, List<ConsultationStatus> statuses) =>
            Live.Where(c => HasPatient(c, customerId) && statuses.Any(s => (int)s == c.ConsultationStatus))
                .OrderByDescending(c => c.StartDate).ToList();

        public IList<ConsultationRecommendation> GetConsultationRecommendationsByIds(int[] consultationIds) =>
            HostData.Table<ConsultationRecommendation>().Where(r => consultationIds.Contains(r.ConsultationId)).OrderByDescending(r => r.CreatedOnUtc).ToList();

        /// <summary>The patients of the practitioner's consultations.</summary>
        public IEnumerable<int> GetCustomerIdsWithConsultationsForOnlineNutritionist(int onlineNutritionistId) =>
            Live.Where(c => HasPractitioner(c, onlineNutritionistId))
                .SelectMany(c => new[] { c.CustomerId }.Concat(c.ConsultationParticipants.Where(p => p.OnlineNutritionistId == null).Select(p => p.CustomerId)))
                .Distinct().ToList();

        public IList<FollowUpReminder> GetFollowUpRemindersForOnlineNutritionistToday(int onlineNutritionistId) =>
            HostData.Table<FollowUpReminder>()
                .Where(r => r.Consultation != null && r.Consultation.OnlineNutritionistId == onlineNutritionistId && r.ReminderDateUtc.Date == DateTime.UtcNow.Date)
                .ToList();

        public bool CustomerHasConsultationsHistoryWithDoctor(int onlineNutritionistId, int customerId) =>
            Between(customerId, onlineNutritionistId).Any();

        public bool DoctorHasSharedAccessToPatient(int onlineNutritionistId, int customerId) =>
            HostData.Table<SharedPatient>().Any(s => s.SharedToPractitionerId == onlineNutritionistId && s.SharedPatientId == customerId
                && s.ShareStartDate <= DateTime.UtcNow && s.ShareEndDate >= DateTime.UtcNow.Date);
    }
}
