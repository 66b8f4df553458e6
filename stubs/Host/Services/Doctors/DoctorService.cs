// Stand-in for the host platform's doctor service, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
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
    }

    public class DoctorService : IDoctorService
    {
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
    }
}
