// Stand-in for the host platform's consultation between a practitioner and a customer, with its participants,
// appointment, recommendations, uploaded files and follow-up reminders.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.OnlineNutritionists;

namespace Nop.Core.Domain.Doctor
{
    public class Consultation : BaseEntity
    {
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public int OnlineNutritionistId { get; set; }
        public OnlineNutritionist OnlineNutritionist { get; set; }
        /// <summary>Local time.</summary>
        public DateTime? StartDate { get; set; }
        /// <summary>Local time.</summary>
        public DateTime? EndTime { get; set; }
        /// <summary>Id of the OnlineNutritionistSessionType.</summary>
        public int ConsultationType { get; set; }
        /// <summary>A ConsultationStatus (or ConsultationStatusEnum) value.</summary>
        public int ConsultationStatus { get; set; }
        public string ConsultationReason { get; set; }
        public bool IsGroupConsultation { get; set; }
        public bool IsSpecialistsBoard { get; set; }
        public int? ChosenDoctorConsultationTypeId { get; set; }
        public ChosenDoctorConsultationType ChosenDoctorConsultationType { get; set; }
        public int? DoctorAppointmentId { get; set; }
        public DoctorAppointment DoctorAppointment { get; set; }

        public ICollection<ConsultationRecommendation> Recommendations =>
            HostData.Table<ConsultationRecommendation>().Where(r => r.ConsultationId == Id).OrderByDescending(r => r.CreatedOnUtc).ToList();
        public ICollection<ConsultationUploadedFile> ConsultationFiles =>
            HostData.Table<ConsultationUploadedFile>().Where(f => f.ConsultationId == Id).ToList();
        public ICollection<ConsultationParticipant> ConsultationParticipants =>
            HostData.Table<ConsultationParticipant>().Where(p => p.ConsultationId == Id).ToList();
    }

    /// <summary>A further patient (OnlineNutritionistId null) or specialist of a consultation.</summary>
    public class ConsultationParticipant : BaseEntity
    {
        public int ConsultationId { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public int? OnlineNutritionistId { get; set; }
    }

    public class ConsultationRecommendation : BaseEntity
    {
        public int ConsultationId { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime UpdatedOnUtc { get; set; }
    }

    public class ConsultationUploadedFile : BaseEntity
    {
        /// <summary>The customer who uploaded it.</summary>
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public int ConsultationId { get; set; }
        public Consultation Consultation { get; set; }
        public int? DownloadId { get; set; }
        public Download Download { get; set; }
        public string Title { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public int? DeletedBy { get; set; }
        public DateTime? DeletedOnUTC { get; set; }
    }

    public class FollowUpReminder : BaseEntity
    {
        public int ConsultationId { get; set; }
        public Consultation Consultation { get; set; }
        public DateTime ReminderDateUtc { get; set; }
    }

    /// <summary>The service the customer chose: a practitioner's topic.</summary>
    public class ChosenDoctorConsultationType : BaseEntity
    {
        public string Title { get; set; }
        public int OnlineNutritionistTopicMappingId { get; set; }
        public OnlineNutritionistTopicMapping OnlineNutritionistTopicMapping { get; set; }
    }

    public class DoctorAppointment : BaseEntity
    {
        public DateTime AppointmentDate { get; set; }
        public IEnumerable<AppointmentInterval> AppointmentIntervals =>
            HostData.Table<AppointmentInterval>().Where(i => i.DoctorAppointmentId == Id).OrderBy(i => i.StartHour).ToList();
    }

    public class AppointmentInterval : BaseEntity
    {
        public int DoctorAppointmentId { get; set; }
        public TimeSpan StartHour { get; set; }
        public int? LocationId { get; set; }
        public Location Location { get; set; }
    }
}
