/*
 * Describes one upcoming consultation for display: patient, main doctor, specialists and
 * participants, timing, type, status, location, and the questionnaires tied to it.
 */
using Doctor.Models;
using Nop.Core.Domain.Doctor;
using System.Collections.Generic;
using System.Web;

namespace Nop.Web.Areas.Medical.Models
{
    public class UpcomingAppointment
    {
        public int ConsultationId { get; set; }
        public string PatientName { get; set; }
        public string MainSpecialistName { get; set; }
        public string ParticipantsNames { get; set; }
        public string SpecialistsNames { get; set; }
        public string ReasonOfConsultation { get; set; }
        /// <summary>
        /// Duration, start time, day and date are kept as strings, so they cannot be compared or
        /// sorted as times.
        /// </summary>
        public string Duration { get; set; }
        public string TimeOfStart { get; set; }
        public string TypeOfConsultation { get; set; }
        public string ConsultationStatus { get; set; }
        /// <summary>
        /// Text form of the time left; MinutesLeftInt holds the number, and the two are set
        /// independently, so any code that compares or sorts should read the int.
        /// </summary>
        public string MinutesLeft { get; set; }
        public bool IsGroupConsultation { get; set; }
        public bool IsSpecialistsBoard { get; set; }
        public bool IsCurrentDoctorMainDoctor { get; set; }
        public int MinutesLeftInt { get; set; }
        public string CustomerGuid { get; set; }
        public string DayOfConsultation { get; set; }
        public string AppointmentDate { get; set; }
        public int CustomerId { get; set; }
        public string ServiceType { get; set; }
        public bool HasFilesUploaded { get; set; }
        public string ConsultationType { get; set; }
        public string Location { get; set; }
        public string LegalSupervisor { get; set; }
        /// <summary>
        /// Holds participant entities rather than names and stays null unless assigned, since the
        /// constructor does not create it.
        /// </summary>
        public ICollection<ConsultationParticipant> AllConsultationParticipants { get; set; }
        public List<PatientQuestionnaireModel> SpecialtyDoctorQuestionnaires { get; set; }
        public List<UnassignedSpecialtyDoctorQuestionnaireModel> UnassignedSpecialtyDoctorQuestionnaires { get; set; }

        /// <summary>
        /// Only the two questionnaire lists are created here; AllConsultationParticipants and all
        /// strings stay null until set.
        /// </summary>
        public UpcomingAppointment()
        {
            SpecialtyDoctorQuestionnaires = new List<PatientQuestionnaireModel>();
            UnassignedSpecialtyDoctorQuestionnaires = new List<UnassignedSpecialtyDoctorQuestionnaireModel>();
        }
    }
}
