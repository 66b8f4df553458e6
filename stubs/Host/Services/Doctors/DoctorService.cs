// Stand-in for the host platform's doctor service, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.OnlineNutritionists;

namespace Nop.Services.Doctors
{
    public interface IDoctorService
    {
        bool VerifiedPacient(int customerId, int onlineNutritionistId);
        IList<CustomerReview> GetReviewsForDoctor(int onlineNutritionistId, int flag);
        Consultation GetConsultationById(int consultationId);
        IList<Consultation> GetConsultationsByCustomerId(int customerId, List<ConsultationStatus> statuses);
        string GetConsultationOtherSpecialistsNames(Consultation consultation, bool withMainSpecialist, string separator = ", ");
        string GetConsultationPatientsNames(Consultation consultation, bool withMainPatient = true, string separator = ", ");
        IEnumerable<ConsultationNote> GetConsultationNotesByConsultationIdAndOnlineNutritionistId(int consultationId, int onlineNutritionistId);
        IEnumerable<ConsultationNote> GetConsultationNotesByConsultationIdAndOnlineNutritionistsIds(int consultationId, List<int> onlineNutritionistIds);
        IEnumerable<ConsultationNote> FilterConsultationNotes(int consultationId, string keyWord);
        ConsultationNote GetConsultationNoteById(int noteId);
        void InsertConsultationNote(ConsultationNote note);
        void UpdateConsultationNote(ConsultationNote note);
        List<Customer> GetConsultationPatients(int consultationId);
        void UpdateConsultation(Consultation consultation);
        void DeleteConsultationParticipant(ConsultationParticipant participant);
        List<int> GetFinishedConsultationsIdsForCustomer(int customerId, int? days, int onlineNutritionistId, bool flag = false);
        void InsertConsultationRecommendation(ConsultationRecommendation recommendation);
        ConsultationRecommendation GetConsultationRecommendationById(int recommendationId);
        void DeleteConsultationRecommendation(ConsultationRecommendation recommendation);
        void InsertFollowUpReminder(FollowUpReminder reminder);
        void InsertConsultationFile(ConsultationUploadedFile file);
        Consultation GetLastConsultationForCustomerByOnlineNutritionistId(int customerId, int onlineNutritionistId, int maxIntervalDays = 0);
        Consultation GetLastConsultationForCustomer(int customerId, int maxIntervalDays, int onlineNutritionistId);
        Consultation GetNextPendingConsultation(int customerId, int onlineNutritionistId, bool includeParticipations = false);
        FollowUpReminder GetLastFollowUpReminderForCustomerAndNutritionist(int customerId, int onlineNutritionistId);
        List<int> GetAllConsultationsSpecialtiesByDoctorIdAndCustomerId(int customerId, int onlineNutritionistId);
        List<ConsultationUploadedFile> GetConsultationFilesByConsultationId(int consultationId, int? exceptUploaderCustomerId = null);
        IList<Consultation> GetAllConsultationsByDoctorIdAndCustomerId(int customerId, int onlineNutritionistId, List<ConsultationStatus> statuses, int days, List<int?> specialtyIds = null);
        IEnumerable<Consultation> GetFuturePendingConsultationsByCustomerId(int customerId, int onlineNutritionistId, int maxDays = 0);
        IList<ConsultationRecommendation> GetConsultationRecommendationsByIds(int[] consultationIds);
        IEnumerable<int> GetCustomerIdsWithConsultationsForOnlineNutritionist(int onlineNutritionistId);
        IList<FollowUpReminder> GetFollowUpRemindersForOnlineNutritionistToday(int onlineNutritionistId);
        bool CustomerHasConsultationsHistoryWithDoctor(int onlineNutritionistId, int customerId);
        bool DoctorHasSharedAccessToPatient(int onlineNutritionistId, int customerId);
        void UpdateDoctorAppointment(DoctorAppointment appointment);
        void InsertConsultationCancelReason(ConsultationCancelReason reason);
        IEnumerable<Consultation> GetWaitingPatientsByOnlineNutritionistID(int onlineNutritionistId);
        IEnumerable<Consultation> GetFutureAppointmentsByOnlineNutritionistId(int onlineNutritionistId, int? days, bool includeAsParticipant, bool onlyActive);
        List<int> GetFinishedConsultationsIds(int onlineNutritionistId);
        IEnumerable<Consultation> GetPastOpenedConsultations(int onlineNutritionistId);
        IEnumerable<Consultation> GetConsultationsByOnlineNutritionistId(int onlineNutritionistId, bool includeAsParticipant);
        IList<Consultation> GetConsultationsByOnlineNutritionistIdAndDays(int onlineNutritionistId, List<ConsultationStatus> statuses, int days);
        IEnumerable<Consultation> GetDoctorConsultationForDate(DateTime date, int nutritionistId, bool includeAsParticipant = false, List<ConsultationStatus> statusesToIgnore = null);
        IList<DoctorScheduledAppointmentInterval> GetDoctorScheduledAppointmentIntervalsForDate(DateTime date, int nutritionistId);
        IList<DoctorScheduledAppointmentInterval> GetDoctorScheduledAppointmentIntervalsForDateInterval(DateTime from, DateTime to, int nutritionistId);
        void InsertDoctorScheduledAppointmentInterval(DoctorScheduledAppointmentInterval interval);
        void UpdateDoctorScheduledAppointmentInterval(DoctorScheduledAppointmentInterval interval);
    }

    public class DoctorService : IDoctorService
    {
        private static readonly int[] Finished = { (int)ConsultationStatus.Finished, (int)ConsultationStatus.Completed, (int)ConsultationStatus.Done };
        /// <summary>Statuses of a consultation that is over or will not take place.</summary>
        private static readonly int[] Closed = { (int)ConsultationStatus.Finished, (int)ConsultationStatus.Closed, (int)ConsultationStatus.NoShow, (int)ConsultationStatus.Completed,
            (int)ConsultationStatus.Done, (int)ConsultationStatus.Cancelled, (int)ConsultationStatusEnum.Canceled, (int)ConsultationStatusEnum.Deleted,
            (int)ConsultationStatus.Complete, (int)ConsultationStatus.RejectedByDoctor, (int)ConsultationStatus.PatientMissedAppointment, (int)ConsultationStatus.Refund,
            (int)ConsultationStatus.Voided, (int)ConsultationStatus.Failed };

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

        /// <summary>The customer's consultations in those statuses, newest appointment first.</summary>
        public IList<Consultation> GetConsultationsByCustomerId(int customerId, List<ConsultationStatus> statuses) =>
            HostData.Table<Consultation>().Where(c => c.CustomerId == customerId && statuses.Any(s => (int)s == c.ConsultationStatus))
                .OrderByDescending(c => c.DoctorAppointment?.AppointmentDate).ThenByDescending(c => c.Id).ToList();

        /// <summary>The board specialists' names (with the main specialist's first when asked).</summary>
        public string GetConsultationOtherSpecialistsNames(Consultation consultation, bool withMainSpecialist, string separator = ", ")
        {
            var names = consultation.ConsultationParticipants.Where(p => p.OnlineNutritionistId.HasValue).Select(p => p.Customer?.FullName).ToList();
            if (withMainSpecialist) names.Insert(0, consultation.OnlineNutritionist?.FullName);
            return string.Join(separator, names);
        }

        /// <summary>The patients' names (the main patient first when asked).</summary>
        public string GetConsultationPatientsNames(Consultation consultation, bool withMainPatient = true, string separator = ", ")
        {
            var names = GetConsultationPatients(consultation.Id).Select(c => c.FullName).ToList();
            if (withMainPatient) names.Insert(0, consultation.Customer?.FullName);
            return string.Join(separator, names);
        }

        /// <summary>The consultation's notes that are not deleted, of that practitioner (0: of all).</summary>
        public IEnumerable<ConsultationNote> GetConsultationNotesByConsultationIdAndOnlineNutritionistId(int consultationId, int onlineNutritionistId) =>
            HostData.Table<ConsultationNote>().Where(n => n.ConsultationId == consultationId && !n.IsDeleted
                && (onlineNutritionistId == 0 || n.OnlineNutritionistId == onlineNutritionistId)).ToList();

        public IEnumerable<ConsultationNote> GetConsultationNotesByConsultationIdAndOnlineNutritionistsIds(int consultationId, List<int> onlineNutritionistIds) =>
            HostData.Table<ConsultationNote>().Where(n => n.ConsultationId == consultationId && !n.IsDeleted
                && n.OnlineNutritionistId.HasValue && onlineNutritionistIds.Contains(n.OnlineNutritionistId.Value)).ToList();

        /// <summary>The consultation's notes whose title or body holds the key word (all of them without one).</summary>
        public IEnumerable<ConsultationNote> FilterConsultationNotes(int consultationId, string keyWord) =>
            GetConsultationNotesByConsultationIdAndOnlineNutritionistId(consultationId, 0).Where(n => string.IsNullOrEmpty(keyWord)
                || (n.Title ?? "").IndexOf(keyWord, StringComparison.OrdinalIgnoreCase) >= 0
                || (n.Body ?? "").IndexOf(keyWord, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

        public ConsultationNote GetConsultationNoteById(int noteId) => HostData.Table<ConsultationNote>().FirstOrDefault(n => n.Id == noteId);

        public void InsertConsultationNote(ConsultationNote note) => HostData.Insert(note);

        public void UpdateConsultationNote(ConsultationNote note) => HostData.Link(note);

        /// <summary>The customers taking part as patients (not the main patient, not the board specialists).</summary>
        public List<Customer> GetConsultationPatients(int consultationId) =>
            GetConsultationById(consultationId)?.ConsultationParticipants.Where(p => !p.OnlineNutritionistId.HasValue)
                .Select(p => p.Customer ?? HostData.Table<Customer>().FirstOrDefault(c => c.Id == p.CustomerId)).ToList() ?? new List<Customer>();

        /// <summary>Stores the participants added to the consultation and links it again.</summary>
        public void UpdateConsultation(Consultation consultation)
        {
            foreach (var participant in consultation.ConsultationParticipants.Where(p => p.Id == 0))
                HostData.Insert(participant);
            HostData.Link(consultation);
        }

        public void DeleteConsultationParticipant(ConsultationParticipant participant)
        {
            HostData.Delete(participant);
            GetConsultationById(participant.ConsultationId)?.ConsultationParticipants.Remove(participant);
        }

        /// <summary>The customer's finished consultations with the practitioner, ended within the last `days` days when given.</summary>
        public List<int> GetFinishedConsultationsIdsForCustomer(int customerId, int? days, int onlineNutritionistId, bool flag = false) =>
            HostData.Table<Consultation>().Where(c => c.CustomerId == customerId && c.OnlineNutritionistId == onlineNutritionistId
                && Finished.Contains(c.ConsultationStatus) && (days == null || c.EndTime >= DateTime.Now.AddDays(-days.Value))).Select(c => c.Id).ToList();

        public void InsertConsultationRecommendation(ConsultationRecommendation recommendation) => HostData.Insert(recommendation);

        public ConsultationRecommendation GetConsultationRecommendationById(int recommendationId) =>
            HostData.Table<ConsultationRecommendation>().FirstOrDefault(r => r.Id == recommendationId);

        public void DeleteConsultationRecommendation(ConsultationRecommendation recommendation) => HostData.Delete(recommendation);

        public void InsertFollowUpReminder(FollowUpReminder reminder) => HostData.Insert(reminder);

        public void InsertConsultationFile(ConsultationUploadedFile file) => HostData.Insert(file);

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
        public IList<Consultation> GetAllConsultationsByDoctorIdAndCustomerId(int customerId, int onlineNutritionistId, List<ConsultationStatus> statuses, int days, List<int?> specialtyIds = null) =>
            Between(customerId, onlineNutritionistId)
                .Where(c => statuses.Any(s => (int)s == c.ConsultationStatus) && c.StartDate >= DateTime.Today.AddDays(-days))
                .Where(c => specialtyIds == null || specialtyIds.Count == 0 || specialtyIds.Contains(c.ChosenDoctorConsultationType?.OnlineNutritionistTopicMapping?.OnlineNutritionistTopicId))
                .OrderByDescending(c => c.StartDate).ToList();

        /// <summary>The consultations still to come that aren't closed, earliest first (within maxDays when above 0).</summary>
        public IEnumerable<Consultation> GetFuturePendingConsultationsByCustomerId(int customerId, int onlineNutritionistId, int maxDays = 0) =>
            Between(customerId, onlineNutritionistId)
                .Where(c => c.StartDate > DateTime.Now && !Closed.Contains(c.ConsultationStatus) && (maxDays <= 0 || c.StartDate <= DateTime.Now.AddDays(maxDays)))
                .OrderBy(c => c.StartDate).ToList();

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
                && s.ShareStartDate <= DateTime.UtcNow && (s.ShareEndDate == null || s.ShareEndDate >= DateTime.UtcNow.Date));

        public void UpdateDoctorAppointment(DoctorAppointment appointment) => HostData.Link(appointment);

        public void InsertConsultationCancelReason(ConsultationCancelReason reason) => HostData.Insert(reason);

        private static bool Involves(Consultation consultation, int onlineNutritionistId, bool includeAsParticipant) =>
            consultation.OnlineNutritionistId == onlineNutritionistId
            || includeAsParticipant && consultation.ConsultationParticipants.Any(p => p.OnlineNutritionistId == onlineNutritionistId);

        private static IEnumerable<Consultation> Open(int onlineNutritionistId, bool includeAsParticipant) =>
            HostData.Table<Consultation>().Where(c => Involves(c, onlineNutritionistId, includeAsParticipant) && !Closed.Contains(c.ConsultationStatus)
                && c.DoctorAppointment != null && c.DoctorAppointment.Active);

        /// <summary>Today's open consultations of the practitioner (main or added specialist).</summary>
        public IEnumerable<Consultation> GetWaitingPatientsByOnlineNutritionistID(int onlineNutritionistId) =>
            Open(onlineNutritionistId, true).Where(c => c.DoctorAppointment.AppointmentDate.Date == DateTime.Today).ToList();

        /// <summary>Open consultations after today, within the given number of days when one is given.</summary>
        public IEnumerable<Consultation> GetFutureAppointmentsByOnlineNutritionistId(int onlineNutritionistId, int? days, bool includeAsParticipant, bool onlyActive) =>
            Open(onlineNutritionistId, includeAsParticipant)
                .Where(c => c.DoctorAppointment.AppointmentDate.Date > DateTime.Today && (days == null || c.DoctorAppointment.AppointmentDate.Date <= DateTime.Today.AddDays(days.Value)))
                .OrderBy(c => c.GetAppointmentDateAndHour()).ToList();

        public List<int> GetFinishedConsultationsIds(int onlineNutritionistId) =>
            HostData.Table<Consultation>().Where(c => c.OnlineNutritionistId == onlineNutritionistId
                && (c.ConsultationStatus == (int)ConsultationStatus.Finished || c.ConsultationStatus == (int)ConsultationStatus.Complete)).Select(c => c.Id).ToList();

        /// <summary>Consultations still in progress whose day has passed.</summary>
        public IEnumerable<Consultation> GetPastOpenedConsultations(int onlineNutritionistId) =>
            HostData.Table<Consultation>().Where(c => c.OnlineNutritionistId == onlineNutritionistId && c.ConsultationStatus == (int)ConsultationStatus.InProgress
                && c.DoctorAppointment != null && c.DoctorAppointment.AppointmentDate.Date < DateTime.Today).ToList();

        /// <summary>The practitioner's consultations that have an appointment, latest first.</summary>
        public IEnumerable<Consultation> GetConsultationsByOnlineNutritionistId(int onlineNutritionistId, bool includeAsParticipant) =>
            HostData.Table<Consultation>().Where(c => Involves(c, onlineNutritionistId, includeAsParticipant) && c.DoctorAppointment != null)
                .OrderByDescending(c => c.DoctorAppointment?.AppointmentDate).ToList();

        /// <summary>The practitioner's consultations in those statuses whose appointment lies within the given days of today.</summary>
        public IList<Consultation> GetConsultationsByOnlineNutritionistIdAndDays(int onlineNutritionistId, List<ConsultationStatus> statuses, int days) =>
            HostData.Table<Consultation>().Where(c => c.OnlineNutritionistId == onlineNutritionistId && statuses.Contains((ConsultationStatus)c.ConsultationStatus)
                && c.DoctorAppointment != null && Math.Abs((c.DoctorAppointment.AppointmentDate.Date - DateTime.Today).TotalDays) <= days)
                .OrderBy(c => c.GetAppointmentDateAndHour()).ToList();

        /// <summary>The practitioner's consultations on that day with an active appointment, but for the statuses to ignore.</summary>
        public IEnumerable<Consultation> GetDoctorConsultationForDate(DateTime date, int nutritionistId, bool includeAsParticipant = false, List<ConsultationStatus> statusesToIgnore = null) =>
            HostData.Table<Consultation>().Where(c => Involves(c, nutritionistId, includeAsParticipant) && c.DoctorAppointment != null && c.DoctorAppointment.Active
                && c.DoctorAppointment.AppointmentDate.Date == date.Date && (statusesToIgnore == null || !statusesToIgnore.Contains((ConsultationStatus)c.ConsultationStatus))).ToList();

        public IList<DoctorScheduledAppointmentInterval> GetDoctorScheduledAppointmentIntervalsForDate(DateTime date, int nutritionistId) =>
            HostData.Table<DoctorScheduledAppointmentInterval>().Where(i => i.NutritionistId == nutritionistId && i.ForDate.HasValue && i.ForDate.Value.Date == date.Date)
                .OrderBy(i => i.DisplayOrder).ToList();

        public IList<DoctorScheduledAppointmentInterval> GetDoctorScheduledAppointmentIntervalsForDateInterval(DateTime from, DateTime to, int nutritionistId) =>
            HostData.Table<DoctorScheduledAppointmentInterval>().Where(i => i.NutritionistId == nutritionistId && i.ForDate.HasValue
                && i.ForDate.Value.Date >= from.Date && i.ForDate.Value.Date <= to.Date).OrderBy(i => i.ForDate).ThenBy(i => i.DisplayOrder).ToList();

        public void InsertDoctorScheduledAppointmentInterval(DoctorScheduledAppointmentInterval interval) => HostData.Insert(interval);

        public void UpdateDoctorScheduledAppointmentInterval(DoctorScheduledAppointmentInterval interval) => HostData.Link(interval);
    }
}
