// Stand-in for the host platform's medical document form (what a practitioner fills in for a document).
namespace Nop.Core.Domain.Doctor
{
    public class MedicalDocumentModel
    {
        public int? ConsultationId { get; set; }
        public int PatientId { get; set; }
        /// <summary>0: every patient of a group consultation.</summary>
        public int SelectedPatientId { get; set; }
        public int? ToDoctorId { get; set; }
        public string Diagnosis { get; set; }
        public string LetterContent { get; set; }
        public string ReasonMedicalHistory { get; set; }
        public string PersonalPathologicalHistory { get; set; }
        public string MedicalTreatment { get; set; }
        public string KnownAlergies { get; set; }
        public string ClinicalExam { get; set; }
        public string ParaclinicalInvestigations { get; set; }
    }
}
