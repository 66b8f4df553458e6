// Stand-in for the host platform's consultation enums; [Description] holds the resource key of the member's text.
using System.ComponentModel;

namespace Nop.Core.Domain.Doctor
{
    public enum ConsultationStatus
    {
        [Description("Enums.ConsultationStatus.Pending")] Pending = 10,
        [Description("Enums.ConsultationStatus.Booked")] Booked = 20,
        [Description("Enums.ConsultationStatus.PaymentConfirmed")] PaymentConfirmed = 30,
        [Description("Enums.ConsultationStatus.ToBeConfirmed")] ToBeConfirmed = 40,
        [Description("Enums.ConsultationStatus.InProgress")] InProgress = 50,
        [Description("Enums.ConsultationStatus.Complete")] Complete = 60,
        [Description("Enums.ConsultationStatus.Finished")] Finished = 70,
        [Description("Enums.ConsultationStatus.Cancelled")] Cancelled = 80,
        [Description("Enums.ConsultationStatus.RejectedByDoctor")] RejectedByDoctor = 90,
        [Description("Enums.ConsultationStatus.PatientMissedAppointment")] PatientMissedAppointment = 100,
        [Description("Enums.ConsultationStatus.Refund")] Refund = 110,
        [Description("Enums.ConsultationStatus.PartiallyRefunded")] PartiallyRefunded = 120,
        [Description("Enums.ConsultationStatus.Voided")] Voided = 130,
        [Description("Enums.ConsultationStatus.Failed")] Failed = 140
    }

    /// <summary>The status texts of the appointments list, by the same values as ConsultationStatus.</summary>
    public enum ConsultationStatusForListing
    {
        [Description("Enums.ConsultationStatusForListing.Pending")] Pending = 10,
        [Description("Enums.ConsultationStatusForListing.Booked")] Booked = 20,
        [Description("Enums.ConsultationStatusForListing.PaymentConfirmed")] PaymentConfirmed = 30,
        [Description("Enums.ConsultationStatusForListing.ToBeConfirmed")] ToBeConfirmed = 40,
        [Description("Enums.ConsultationStatusForListing.InProgress")] InProgress = 50,
        [Description("Enums.ConsultationStatusForListing.Complete")] Complete = 60,
        [Description("Enums.ConsultationStatusForListing.Finished")] Finished = 70,
        [Description("Enums.ConsultationStatusForListing.Cancelled")] Cancelled = 80,
        [Description("Enums.ConsultationStatusForListing.RejectedByDoctor")] RejectedByDoctor = 90,
        [Description("Enums.ConsultationStatusForListing.PatientMissedAppointment")] PatientMissedAppointment = 100,
        [Description("Enums.ConsultationStatusForListing.Refund")] Refund = 110,
        [Description("Enums.ConsultationStatusForListing.PartiallyRefunded")] PartiallyRefunded = 120,
        [Description("Enums.ConsultationStatusForListing.Voided")] Voided = 130,
        [Description("Enums.ConsultationStatusForListing.Failed")] Failed = 140
    }

    /// <summary>Kinds of consultation; the session types are named after the members.</summary>
    public enum ConsultationType
    {
        [Description("Enums.ConsultationType.Online")] Online = 1,
        [Description("Enums.ConsultationType.FaceToFace")] FaceToFace = 2,
        [Description("Enums.ConsultationType.Physical")] Physical = 3
    }
}
