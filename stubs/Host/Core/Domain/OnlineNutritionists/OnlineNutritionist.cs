// Stand-in for the host platform's practitioner record of a customer, with its offer (session types, topics, locations,
// treatment courses).
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;

namespace Nop.Core.Domain.OnlineNutritionists
{
    public class OnlineNutritionist : BaseEntity
    {
        public bool Active { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public string FullName => Customer?.FullName;
        public int AvailableStatus { get; set; }
        /// <summary>Minutes of one slot of the practitioner's calendar.</summary>
        public int OneOffConsultationDuration { get; set; }
        public int? ProfessionalTitleId { get; set; }
        public ProfessionalTitle ProfessionalTitle { get; set; }
        public int? SignaturePictureId { get; set; }
        public int? PictureId { get; set; }
        public Picture Picture { get; set; }
        /// <summary>
        /// Each read builds a new list from HostData's table, so an item added to it is not stored.
        /// An Entity Framework navigation collection on the host's entities would persist it on
        /// save. OnlineNutritionistLocationMapping and TreatmentCourseSessionTypes below behave the
        /// same way.
        /// </summary>
        public ICollection<OnlineNutritionistSessionMapping> OnlineNutritionistSessionMappings =>
            HostData.Table<OnlineNutritionistSessionMapping>().Where(m => m.OnlineNutritionistId == Id).ToList();
        public ICollection<OnlineNutritionistLocationMapping> OnlineNutritionistLocationMapping =>
            HostData.Table<OnlineNutritionistLocationMapping>().Where(m => m.OnlineNutritionistId == Id).ToList();
    }

    public enum OnlineNutritionistStatus
    {
        Available = 10,
        Busy = 20
    }

    public enum OnlinePractitionerAvailableStatus
    {
        Available = 10,
        Busy = 20
    }

    public class ProfessionalTitle : BaseEntity
    {
        public string Title { get; set; }
    }

    /// <summary>A kind of session; its Name is a ConsultationType member name.</summary>
    public class OnlineNutritionistSessionType : BaseEntity
    {
        public string Name { get; set; }
    }

    public class OnlineNutritionistSessionMapping : BaseEntity
    {
        public int OnlineNutritionistId { get; set; }
        public int OnlineNutritionistSessionTypeId { get; set; }
        public OnlineNutritionistSessionType OnlineNutritionistSessionType { get; set; }
    }

    public class OnlineNutritionistTopic : BaseEntity
    {
        public string Name { get; set; }
    }

    public class OnlineNutritionistTopicMapping : BaseEntity
    {
        public int OnlineNutritionistId { get; set; }
        public int OnlineNutritionistTopicId { get; set; }
        public OnlineNutritionistTopic OnlineNutritionistTopic { get; set; }
    }

    public class Location : BaseEntity
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
    }

    public class OnlineNutritionistLocationMapping : BaseEntity
    {
        public int OnlineNutritionistId { get; set; }
        public int OnlineNutritionistLocationId { get; set; }
        public Location OnlineNutritionistLocation { get; set; }
    }

    public class OnlineNutritionistTreatmentCourse : BaseEntity
    {
        public int OnlineNutritionistId { get; set; }
        public string Name { get; set; }
        /// <summary>Minutes.</summary>
        public int Duration { get; set; }
        public bool Active { get; set; }

        public ICollection<TreatmentCourseSessionType> TreatmentCourseSessionTypes =>
            HostData.Table<TreatmentCourseSessionType>().Where(t => t.TreatmentCourseId == Id).ToList();
    }

    public class TreatmentCourseSessionType : BaseEntity
    {
        public int TreatmentCourseId { get; set; }
        public int SessionTypeId { get; set; }
    }

    /// <summary>A slot length in force from a date on (the practitioner's one-off consultation duration history).</summary>
    public class OneOffConsultationDurationHistory : BaseEntity
    {
        public int OnlineNutritionistId { get; set; }
        public int Duration { get; set; }
        public DateTime ValidFrom { get; set; }
    }

    public class OnlinePractitionerSettings
    {
        public int? WaitingroomFutureAppointmentsDaysInterval { get; set; }
        public bool DisplaySendFileButton { get; set; }
        public bool AllowPractitionerToCreateAvailabilities { get; set; }
        public int DoctorAppointmentsDaysDifference { get; set; }
        public int DoctorConsultationsDaysDifference { get; set; }
        public int ConsultationsDaysDifferenceMedicalDocuments { get; set; }
        public int MaxIntervalForDisplayingPatient { get; set; }
        public int MedicalDocumentInputCharacterLimit { get; set; }
    }
}
