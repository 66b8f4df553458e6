// Stand-in for the host platform's consultation enumerations; a [Description] is a resource key.
using System.ComponentModel;

namespace Nop.Core.Domain.Doctor
{
    public enum ConsultationStatus
    {
        Pending = 1,
        Paid = 2,
        Scheduled = 3,
        QuestionnaireToComplete = 4,
        Completed = 5,
        Done = 6,
        Cancelled = 7
    }

    public enum ConsultationStatusEnum
    {
        Deleted = 100
    }

    /// <summary>Named like the session types (OnlineNutritionistSessionType.Name).</summary>
    public enum ConsultationType
    {
        [Description("ConsultationType.FaceToFace")]
        FaceToFace = 1,
        [Description("ConsultationType.OnSite")]
        OnSite = 2
    }

    public enum ConsultationFilesUploadedBy
    {
        Doctor = 1,
        Customer = 2
    }

    public enum MedicalDocumentTypeName
    {
        [Description("MedicalDocumentType.Text")]
        Text,
        [Description("MedicalDocumentType.ToSpecialist")]
        ToSpecialist,
        [Description("MedicalDocumentType.SendInternalMedicalLetter")]
        SendInternalMedicalLetter,
        [Description("MedicalDocumentType.SendMedicalRecipeToPatient")]
        SendMedicalRecipeToPatient,
        [Description("MedicalDocumentType.SendMedicalConclusions")]
        SendMedicalConclusions,
        [Description("MedicalDocumentType.SendInvestigationsForPatient")]
        SendInvestigationsForPatient,
        [Description("MedicalDocumentType.ExternalLetter")]
        ExternalLetter,
        [Description("MedicalDocumentType.ConclusionsLetter")]
        ConclusionsLetter
    }
}
