// Stand-in for the host platform's doctor service, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;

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
        List<int> GetFinishedConsultationsIdsForCustomer(int customerId, int days, int onlineNutritionistId, bool flag);
        void InsertConsultationRecommendation(ConsultationRecommendation recommendation);
        ConsultationRecommendation GetConsultationRecommendationById(int recommendationId);
        void DeleteConsultationRecommendation(ConsultationRecommendation recommendation);
        void InsertFollowUpReminder(FollowUpReminder reminder);
        void InsertConsultationFile(ConsultationUploadedFile file);
        IEnumerable<Consultation> GetFuturePendingConsultationsByCustomerId(int customerId, int doctorId, int x = 0);
        IList<Consultation> GetAllConsultationsByDoctorIdAndCustomerId(int customerId, int doctorId, List<ConsultationStatus> statuses, int daysDifference, List<int?> specialtyIds = null);
        void UpdateDoctorAppointment(DoctorAppointment appointment);
        void InsertConsultationCancelReason(ConsultationCancelReason reason);
        IEnumerable<ConsultationUploadedFile> GetConsultationFilesByConsultationId(int consultationId);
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
        /// <summary>Statuses of a consultation that is over or will not take place.</summary>
        private static readonly int[] Closed = new[] { ConsultationStatus.Complete, ConsultationStatus.Finished, ConsultationStatus.Done, ConsultationStatus.Closed, ConsultationStatus.NoShow, ConsultationStatus.Cancelled,
            ConsultationStatus.RejectedByDoctor, ConsultationStatus.PatientMissedAppointment, ConsultationStatus.Refund, ConsultationStatus.Voided,
            ConsultationStatus.Failed }.Select(s => (int)s).ToArray();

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

        /// <summary>Ids of the customer's finished consultations with the practitioner within the last days.</summary>
        public List<int> GetFinishedConsultationsIdsForCustomer(int customerId, int days, int onlineNutritionistId, bool flag) =>
            HostData.Table<Consultation>().Where(c => c.CustomerId == customerId && c.OnlineNutritionistId == onlineNutritionistId
                && c.ConsultationStatus == (int)ConsultationStatus.Finished && c.EndTime >= DateTime.Now.AddDays(-days)).Select(c => c.Id).ToList();

        public void InsertConsultationRecommendation(ConsultationRecommendation recommendation) => HostData.Insert(recommendation);

        public ConsultationRecommendation GetConsultationRecommendationById(int recommendationId) =>
            HostData.Table<ConsultationRecommendation>().FirstOrDefault(r => r.Id == recommendationId);

        public void DeleteConsultationRecommendation(ConsultationRecommendation recommendation) => HostData.Delete(recommendation);

        public void InsertFollowUpReminder(FollowUpReminder reminder) => HostData.Insert(reminder);

        public void InsertConsultationFile(ConsultationUploadedFile file) => HostData.Insert(file);
    

        /// <summary>The customer's pending consultations with the practitioner that are still to come.</summary>
        public IEnumerable<Consultation> GetFuturePendingConsultationsByCustomerId(int customerId, int doctorId, int x = 0) =>
            HostData.Table<Consultation>().Where(c => c.CustomerId == customerId && c.OnlineNutritionistId == doctorId
                && c.ConsultationStatus == (int)ConsultationStatus.Pending && c.StartDate > DateTime.Now).ToList();

        /// <summary>The customer's consultations with the practitioner in one of the states, from daysDifference days ago on.</summary>
        public IList<Consultation> GetAllConsultationsByDoctorIdAndCustomerId(int customerId, int doctorId, List<ConsultationStatus> statuses, int daysDifference, List<int?> specialtyIds = null) =>
            HostData.Table<Consultation>().Where(c => c.CustomerId == customerId && c.OnlineNutritionistId == doctorId
                && statuses.Contains((ConsultationStatus)c.ConsultationStatus) && c.StartDate >= DateTime.Now.AddDays(-daysDifference)).ToList();

        public void UpdateDoctorAppointment(DoctorAppointment appointment) => HostData.Link(appointment);

        public void InsertConsultationCancelReason(ConsultationCancelReason reason) => HostData.Insert(reason);

        public IEnumerable<ConsultationUploadedFile> GetConsultationFilesByConsultationId(int consultationId) =>
            HostData.Table<ConsultationUploadedFile>().Where(f => f.ConsultationId == consultationId).ToList();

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

        public IEnumerable<Consultation> GetConsultationsByOnlineNutritionistId(int onlineNutritionistId, bool includeAsParticipant) =>
            HostData.Table<Consultation>().Where(c => Involves(c, onlineNutritionistId, includeAsParticipant))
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
