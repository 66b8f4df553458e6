// Stand-in for the host platform's consultation between a practitioner and a customer, with its participants.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.OnlineNutritionists;

namespace Nop.Core.Domain.Doctor
{
    public class Consultation : BaseEntity
    {
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public int OnlineNutritionistId { get; set; }
        public OnlineNutritionist OnlineNutritionist { get; set; }
        public int? DoctorAppointmentId { get; set; }
        public DoctorAppointment DoctorAppointment { get; set; }
        public int? ChosenDoctorConsultationTypeId { get; set; }
        public ChosenDoctorConsultationType ChosenDoctorConsultationType { get; set; }
        /// <summary>Id of an OnlineNutritionistSessionType.</summary>
        public int ConsultationType { get; set; }
        /// <summary>A ConsultationStatus value.</summary>
        public int ConsultationStatus { get; set; }
        public string ConsultationReason { get; set; }
        public bool IsGroupConsultation { get; set; }
        public bool IsSpecialistsBoard { get; set; }
        public bool IsPaidByCustomer { get; set; }
        public decimal FinalCost { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime? UpdatedOnUtc { get; set; }
        public DateTime? CancelledOnUtc { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndTime { get; set; }

        /// <summary>The other attendees: patients (no OnlineNutritionistId) and extra specialists; not the booking customer.</summary>
        public ICollection<ConsultationParticipant> ConsultationParticipants =>
            HostData.Table<ConsultationParticipant>().Where(p => p.ConsultationId == Id).ToList();

        /// <summary>The appointment's date at the earliest start hour of its intervals.</summary>
        public DateTime? GetAppointmentDateAndHour() =>
            DoctorAppointment?.AppointmentDate.Date + DoctorAppointment?.AppointmentIntervals.OrderBy(i => i.StartHour).FirstOrDefault()?.StartHour;
    }

    public class ConsultationParticipant : BaseEntity
    {
        public int ConsultationId { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        /// <summary>Set for an extra specialist, null for a patient.</summary>
        public int? OnlineNutritionistId { get; set; }
        public OnlineNutritionist OnlineNutritionist { get; set; }
    }

    /// <summary>The service the customer chose from the practitioner's offer.</summary>
    public class ChosenDoctorConsultationType : BaseEntity
    {
        public string Title { get; set; }
        /// <summary>Minutes.</summary>
        public int Duration { get; set; }
        public int? OnlineNutritionistTopicMappingId { get; set; }
        public OnlineNutritionistTopicMapping OnlineNutritionistTopicMapping { get; set; }
    }

    public class ConsultationUploadedFile : BaseEntity
    {
        public int ConsultationId { get; set; }
        public int DownloadId { get; set; }
        public string Title { get; set; }
        public int CustomerId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class ConsultationUploadedFileXMessageInbox : BaseEntity
    {
        public int ConsultationUploadedFileId { get; set; }
        public int MessageInboxId { get; set; }
    }

    public class ConsultationCancelReason : BaseEntity
    {
        public int ConsultationId { get; set; }
        public int OnlineNutritionistId { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}
