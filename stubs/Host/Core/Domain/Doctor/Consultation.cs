// Stand-in for the host platform's consultation between a practitioner and a customer, with its participants,
// recommendations, notes, files, follow-up reminders and appointment.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Host;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.OnlineNutritionists;

namespace Nop.Core.Domain.Doctor
{
    public class Consultation : BaseEntity
    {
        private List<ConsultationParticipant> participants;

        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public int OnlineNutritionistId { get; set; }
        public OnlineNutritionist OnlineNutritionist { get; set; }
        public bool IsGroupConsultation { get; set; }
        public bool IsSpecialistsBoard { get; set; }
        public bool? RequireClinicVisit { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndTime { get; set; }
        public string ConsultationReason { get; set; }
        /// <summary>Id of an OnlineNutritionistSessionType.</summary>
        public int ConsultationType { get; set; }
        public int ConsultationStatus { get; set; }
        public int? ChosenDoctorConsultationTypeId { get; set; }
        public DoctorConsultationType ChosenDoctorConsultationType { get; set; }
        public int? DoctorAppointmentId { get; set; }
        public DoctorAppointment DoctorAppointment { get; set; }
        public bool IsPaidByCustomer { get; set; }
        public decimal FinalCost { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime? UpdatedOnUtc { get; set; }
        public DateTime? CancelledOnUtc { get; set; }

        /// <summary>Read from the store on first use; participants added to it are stored by UpdateConsultation.</summary>
        public ICollection<ConsultationParticipant> ConsultationParticipants =>
            participants ?? (participants = HostData.Table<ConsultationParticipant>().Where(p => p.ConsultationId == Id).ToList());
        public ICollection<ConsultationRecommendation> Recommendations =>
            HostData.Table<ConsultationRecommendation>().Where(r => r.ConsultationId == Id).ToList();
        public ICollection<ConsultationUploadedFile> ConsultationFiles =>
            HostData.Table<ConsultationUploadedFile>().Where(f => f.ConsultationId == Id).ToList();
    }

    public class ConsultationParticipant : BaseEntity
    {
        public int ConsultationId { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        /// <summary>Set when the participant is a specialist of the board.</summary>
        public int? OnlineNutritionistId { get; set; }
        public OnlineNutritionist OnlineNutritionist { get; set; }
    }

    public class ConsultationRecommendation : BaseEntity
    {
        public int ConsultationId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime UpdatedOnUtc { get; set; }
        public string Body { get; set; }
    }

    public class ConsultationNote : BaseEntity
    {
        public int ConsultationId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime UpdatedOnUtc { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public int? OnlineNutritionistId { get; set; }
        public OnlineNutritionist OnlineNutritionist { get; set; }
        public DateTime? DeletedOnUtc { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class ConsultationUploadedFile : BaseEntity
    {
        public int ConsultationId { get; set; }
        public Consultation Consultation { get; set; }
        public int DownloadId { get; set; }
        public Download Download { get; set; }
        public string Title { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public int? DeletedBy { get; set; }
        public DateTime? DeletedOnUTC { get; set; }
    }

    public class ConsultationCancelReason : BaseEntity
    {
        public int ConsultationId { get; set; }
        public int OnlineNutritionistId { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class FollowUpReminder : BaseEntity
    {
        public int ConsultationId { get; set; }
        public Consultation Consultation { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime ReminderDateUtc { get; set; }
        public bool ReminderSent { get; set; }
        public int OnlineNutritionistId { get; set; }
    }

    /// <summary>The consultation type a doctor offers: its title, length in minutes and topic.</summary>
    public class DoctorConsultationType : BaseEntity
    {
        public string Title { get; set; }
        public int Duration { get; set; }
        public int? OnlineNutritionistTopicMappingId { get; set; }
        public OnlineNutritionistTopicMapping OnlineNutritionistTopicMapping { get; set; }
    }

    public class DoctorAppointment : BaseEntity
    {
        public DateTime AppointmentDate { get; set; }
        public bool Active { get; set; }
        public bool Confirmed { get; set; }
        public ICollection<DoctorScheduledAppointmentInterval> AppointmentIntervals =>
            HostData.Table<DoctorScheduledAppointmentInterval>().Where(i => i.DoctorAppointmentId == Id).ToList();
    }

    /// <summary>A slot of the practitioner's calendar; DoctorAppointmentId is 0 while no appointment takes it.</summary>
    public class DoctorScheduledAppointmentInterval : BaseEntity
    {
        public int DoctorAppointmentId { get; set; }
        public int NutritionistId { get; set; }
        /// <summary>The day of the interval; null for a default one.</summary>
        public DateTime? ForDate { get; set; }
        public TimeSpan StartHour { get; set; }
        public TimeSpan EndHour { get; set; }
        /// <summary>The day and start hour together.</summary>
        public DateTime StartTime
        {
            get => (ForDate ?? DateTime.MinValue).Date + StartHour;
            set { ForDate = value.Date; StartHour = value.TimeOfDay; }
        }
        public int SlotDuration { get; set; }
        public int DisplayOrder { get; set; }
        public bool Busy { get; set; }
        public bool Enabled { get; set; }
        public bool DefaultGenerated { get; set; }
        public int? LocationId { get; set; }
        public Location Location { get; set; }
        public ICollection<DoctorAppointment> DoctorAppointments =>
            HostData.Table<DoctorAppointment>().Where(a => a.Id == DoctorAppointmentId).ToList();
    }

    /// <summary>Consultation statuses; the descriptions are resource keys.</summary>
    public enum ConsultationStatus
    {
        [Description("Enums.ConsultationStatus.Draft")] Draft = 1,
        [Description("Enums.ConsultationStatus.InProgress")] InProgress = 2,
        [Description("Enums.ConsultationStatus.Confirmed")] Confirmed = 3,
        [Description("Enums.ConsultationStatus.Done")] Done = 4,
        [Description("Enums.ConsultationStatus.Closed")] Closed = 5,
        [Description("Enums.ConsultationStatus.Finished")] Finished = 6,
        [Description("Enums.ConsultationStatus.NoShow")] NoShow = 7,
        [Description("Enums.ConsultationStatus.Pending")] Pending = 8,
        [Description("Enums.ConsultationStatus.Booked")] Booked = 9,
        [Description("Enums.ConsultationStatus.Payed")] Payed = 10,
        [Description("Enums.ConsultationStatus.Paid")] Paid = 12,
        [Description("Enums.ConsultationStatus.Scheduled")] Scheduled = 13,
        [Description("Enums.ConsultationStatus.QuestionnaireToComplete")] QuestionnaireToComplete = 14,
        [Description("Enums.ConsultationStatus.Completed")] Completed = 15,
        [Description("Enums.ConsultationStatus.Cancelled")] Cancelled = 16,
        [Description("Enums.ConsultationStatus.PaymentConfirmed")] PaymentConfirmed = 30,
        [Description("Enums.ConsultationStatus.ToBeConfirmed")] ToBeConfirmed = 31,
        [Description("Enums.ConsultationStatus.Complete")] Complete = 32,
        [Description("Enums.ConsultationStatus.RejectedByDoctor")] RejectedByDoctor = 33,
        [Description("Enums.ConsultationStatus.PatientMissedAppointment")] PatientMissedAppointment = 34,
        [Description("Enums.ConsultationStatus.Refund")] Refund = 35,
        [Description("Enums.ConsultationStatus.PartiallyRefunded")] PartiallyRefunded = 36,
        [Description("Enums.ConsultationStatus.Voided")] Voided = 37,
        [Description("Enums.ConsultationStatus.Failed")] Failed = 38
    }

    /// <summary>The status texts of the appointments list, by the same values as ConsultationStatus.</summary>
    public enum ConsultationStatusForListing
    {
        [Description("Enums.ConsultationStatusForListing.Draft")] Draft = 1,
        [Description("Enums.ConsultationStatusForListing.InProgress")] InProgress = 2,
        [Description("Enums.ConsultationStatusForListing.Confirmed")] Confirmed = 3,
        [Description("Enums.ConsultationStatusForListing.Done")] Done = 4,
        [Description("Enums.ConsultationStatusForListing.Closed")] Closed = 5,
        [Description("Enums.ConsultationStatusForListing.Finished")] Finished = 6,
        [Description("Enums.ConsultationStatusForListing.NoShow")] NoShow = 7,
        [Description("Enums.ConsultationStatusForListing.Pending")] Pending = 8,
        [Description("Enums.ConsultationStatusForListing.Booked")] Booked = 9,
        [Description("Enums.ConsultationStatusForListing.Payed")] Payed = 10,
        [Description("Enums.ConsultationStatusForListing.Paid")] Paid = 12,
        [Description("Enums.ConsultationStatusForListing.Scheduled")] Scheduled = 13,
        [Description("Enums.ConsultationStatusForListing.QuestionnaireToComplete")] QuestionnaireToComplete = 14,
        [Description("Enums.ConsultationStatusForListing.Completed")] Completed = 15,
        [Description("Enums.ConsultationStatusForListing.Cancelled")] Cancelled = 16,
        [Description("Enums.ConsultationStatusForListing.PaymentConfirmed")] PaymentConfirmed = 30,
        [Description("Enums.ConsultationStatusForListing.ToBeConfirmed")] ToBeConfirmed = 31,
        [Description("Enums.ConsultationStatusForListing.Complete")] Complete = 32,
        [Description("Enums.ConsultationStatusForListing.RejectedByDoctor")] RejectedByDoctor = 33,
        [Description("Enums.ConsultationStatusForListing.PatientMissedAppointment")] PatientMissedAppointment = 34,
        [Description("Enums.ConsultationStatusForListing.Refund")] Refund = 35,
        [Description("Enums.ConsultationStatusForListing.PartiallyRefunded")] PartiallyRefunded = 36,
        [Description("Enums.ConsultationStatusForListing.Voided")] Voided = 37,
        [Description("Enums.ConsultationStatusForListing.Failed")] Failed = 38
    }

    public enum ConsultationStatusEnum
    {
        Canceled = (int)ConsultationStatus.Cancelled,
        Deleted = 100
    }

    /// <summary>Kinds of consultation; the names equal the session types' names, the descriptions are resource keys.</summary>
    public enum ConsultationType
    {
        [Description("Enums.ConsultationType.Online")]
        Online = 1,
        [Description("Enums.ConsultationType.FaceToFace")]
        FaceToFace = 2,
        [Description("Enums.ConsultationType.OnlineInPerson")]
        OnlineInPerson = 3,
        [Description("Enums.ConsultationType.FHA")]
        FHA = 4,
        [Description("Enums.ConsultationType.OnSite")]
        OnSite = 5,
        [Description("Enums.ConsultationType.Physical")]
        Physical = 6
    }

    public enum MedicalDocumentTypeName
    {
        [Description("MedicalDocument.Type.MedicalReport")]
        MedicalReport = 1,
        [Description("MedicalDocument.Type.PQ")]
        PQ = 2,
        [Description("MedicalDocument.Type.MombershipMedicalDocument")]
        MombershipMedicalDocument = 3,
        [Description("MedicalDocument.Type.Text")]
        Text = 4,
        [Description("MedicalDocument.Type.ToSpecialist")]
        ToSpecialist = 5,
        [Description("MedicalDocument.Type.SendInternalMedicalLetter")]
        SendInternalMedicalLetter = 6,
        [Description("MedicalDocument.Type.SendMedicalRecipeToPatient")]
        SendMedicalRecipeToPatient = 7,
        [Description("MedicalDocument.Type.SendMedicalConclusions")]
        SendMedicalConclusions = 8,
        [Description("MedicalDocument.Type.SendInvestigationsForPatient")]
        SendInvestigationsForPatient = 9,
        [Description("MedicalDocument.Type.ExternalLetter")]
        ExternalLetter = 10,
        [Description("MedicalDocument.Type.ConclusionsLetter")]
        ConclusionsLetter = 11
    }

    public enum ConsultationFilesUploadedBy
    {
        Doctor = 1,
        Customer = 2
    }
}
