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
        void UpdateConsultation(Consultation consultation);
        void UpdateDoctorAppointment(DoctorAppointment appointment);
        void InsertConsultationCancelReason(ConsultationCancelReason reason);
        void InsertConsultationFile(ConsultationUploadedFile file);
        IEnumerable<ConsultationUploadedFile> GetConsultationFilesByConsultationId(int consultationId);
        IEnumerable<Customer> GetConsultationPatients(int consultationId);
        string GetConsultationPatientsNames(Consultation consultation, bool includeCustomer, string separator);
        string GetConsultationOtherSpecialistsNames(Consultation consultation, bool includeMainSpecialist, string separator);
        IEnumerable<Consultation> GetWaitingPatientsByOnlineNutritionistID(int onlineNutritionistId);
        IEnumerable<Consultation> GetFutureAppointmentsByOnlineNutritionistId(int onlineNutritionistId, int? days, bool includeAsParticipant, bool onlyActive);
        IList<int> GetFinishedConsultationsIds(int onlineNutritionistId);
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
        private static readonly int[] Closed = new[] { ConsultationStatus.Complete, ConsultationStatus.Finished, ConsultationStatus.Cancelled,
            ConsultationStatus.RejectedByDoctor, ConsultationStatus.PatientMissedAppointment, ConsultationStatus.Refund, ConsultationStatus.Voided,
            ConsultationStatus.Failed }.Select(s => (int)s).ToArray();

        /// <summary>A customer is verified once he has had a consultation with the practitioner.</summary>
        public bool VerifiedPacient(int customerId, int onlineNutritionistId) =>
            HostData.Table<Consultation>().Any(c => c.CustomerId == customerId && c.OnlineNutritionistId == onlineNutritionistId);

        public IList<CustomerReview> GetReviewsForDoctor(int onlineNutritionistId, int flag) =>
            HostData.Table<CustomerReview>().Where(r => r.OnlineNutritionistId == onlineNutritionistId).OrderByDescending(r => r.DateCreated).ToList();

        public Consultation GetConsultationById(int consultationId) => HostData.Table<Consultation>().FirstOrDefault(c => c.Id == consultationId);

        public void UpdateConsultation(Consultation consultation) => HostData.Link(consultation);

        public void UpdateDoctorAppointment(DoctorAppointment appointment) => HostData.Link(appointment);

        public void InsertConsultationCancelReason(ConsultationCancelReason reason) => HostData.Insert(reason);

        public void InsertConsultationFile(ConsultationUploadedFile file) => HostData.Insert(file);

        public IEnumerable<ConsultationUploadedFile> GetConsultationFilesByConsultationId(int consultationId) =>
            HostData.Table<ConsultationUploadedFile>().Where(f => f.ConsultationId == consultationId).ToList();

        /// <summary>The patients who join a group consultation, besides the customer who booked it.</summary>
        public IEnumerable<Customer> GetConsultationPatients(int consultationId) =>
            GetConsultationById(consultationId)?.ConsultationParticipants.Where(p => p.OnlineNutritionistId == null).Select(p => p.Customer).ToList() ?? new List<Customer>();

        public string GetConsultationPatientsNames(Consultation consultation, bool includeCustomer, string separator) =>
            string.Join(separator, (includeCustomer ? new[] { consultation.Customer } : new Customer[0])
                .Concat(GetConsultationPatients(consultation.Id)).Where(c => c != null).Select(c => c.FullName));

        public string GetConsultationOtherSpecialistsNames(Consultation consultation, bool includeMainSpecialist, string separator) =>
            string.Join(separator, (includeMainSpecialist ? new[] { consultation.OnlineNutritionist?.FullName } : new string[0])
                .Concat(consultation.ConsultationParticipants.Where(p => p.OnlineNutritionistId != null).Select(p => p.Customer?.FullName)).Where(n => n != null));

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

        public IList<int> GetFinishedConsultationsIds(int onlineNutritionistId) =>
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
