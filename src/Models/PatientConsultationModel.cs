/*
 * Carries one consultation as shown to a patient: ids and reference, an optional date, specialist
 * and service details, reason and recommendations text, follow-up and reminder data, counts, and
 * Can/Show flags for which related items are available. Group consultations and specialist boards
 * add strings for participants and other specialists' names. The constructor creates an empty
 * notes list, so a view can enumerate it without a null check.
 */
using System;
using System.Collections.Generic;
using Nop.Web.Framework.Mvc;

namespace Doctor.Models
{
    public partial class PatientConsultationModel : BaseNopEntityModel
    {
        public PatientConsultationModel()
        {
            ConsultationNotes = new List<PatientConsultationNoteModel>();
        }

        /// <summary>
        /// A property of its own, separate from the Id that BaseNopEntityModel carries.
        /// </summary>
        public int ConsulationId { get; set; }
        public string Reference { get; set; }
        public DateTime? Date { get; set; }
        public string SpecialistName { get; set; }
        public int SpecialistId { get; set; }
        public string SpecialistRank { get; set; }
        public string Specialty { get; set; }
        public string MedicalService { get; set; }
        public string MedicalServiceTooltip { get; set; }
        public string Location { get; set; }
        public string ConsultationReason { get; set; }
        public string Recommendations { get; set; }
        public string NextSession { get; set; }
        public string FollowUpDate { get; set; }
        public bool HasFollowUp { get; set; }
        public bool ShowFollowUpImage { get; set; }
        public bool HasFollowUpReminder { get; set; }
        public string FollowUpReminderDate { get; set; }
        public bool HasQuestionnaireHistory { get; set; }
        public int CompletedQuestionnairesCount { get; set; }
        public bool CanReplayConsultation { get; set; }
        public bool CanViewChatHistory { get; set; }
        public bool CanViewConsultationRecommendations { get; set; }
        public bool CanViewMedicalDocuments { get; set; }
        public bool CanViewConsultationFiles { get; set; }
        /// <summary>
        /// These counts are plain integers, not derived from ConsultationNotes, so they keep
        /// whatever value was set even if the list is empty.
        /// </summary>
        public int ConsultationNotesCount { get; set; }
        public int ConsultationFollowUpsCount { get; set; }
        public bool SpecialistCanViewNotes { get; set; }
        public IList<PatientConsultationNoteModel> ConsultationNotes { get; set; }
        public int ConsultationStatus { get; set; }
        /// <summary>
        /// Null when there is no report GUID; ShowMedicalReport is set separately.
        /// </summary>
        public Guid? MedicalReportDownloadGuid { get; set; }

        public bool ShowMedicalReport { get; set; }
        public bool IsGroupConsultation { get; set; }

        public bool IsSpecialistsBoard { get; set; }
        public string ConsultationParticipants { get; set; }
        public string OtherSpecialistsNames { get; set; }
    }
}
