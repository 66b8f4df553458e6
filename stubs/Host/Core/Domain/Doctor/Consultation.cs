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
        public ICollection<DoctorScheduledAppointmentInterval> AppointmentIntervals =>
            HostData.Table<DoctorScheduledAppointmentInterval>().Where(i => i.DoctorAppointmentId == Id).ToList();
    }

    public class DoctorScheduledAppointmentInterval : BaseEntity
    {
        public int DoctorAppointmentId { get; set; }
        public DateTime StartTime { get; set; }
        public TimeSpan StartHour => StartTime.TimeOfDay;
        public int? LocationId { get; set; }
        public Location Location { get; set; }
    }

    public enum ConsultationStatus
    {
        Draft = 1,
        InProgress = 2,
        Confirmed = 3,
        Done = 4,
        Closed = 5,
        Finished = 6,
        NoShow = 7,
        Pending = 8,
        Booked = 9,
        Payed = 10,
        Paid = 12,
        Scheduled = 13,
        QuestionnaireToComplete = 14,
        Completed = 15,
        Cancelled = 16
    }

    public enum ConsultationStatusEnum
    {
        Canceled = 10,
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
        OnSite = 5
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
