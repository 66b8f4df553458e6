// Stand-in for the host platform's questionnaire service, over the in-memory store.
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Questionnaire;

namespace Nop.Services.Questionnaire
{
    public interface IQuestionnaireService
    {
        List<QuestionnaireResponseHeader> GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes type, int consultationId, bool? isCompleted = null);
        IEnumerable<QuestionnaireHeader> GetUnassignedSpecialtyDoctorQuestionnaires(Consultation consultation);
        bool HasUnfinishedQuestionnaire(IList<int> consultationIds, QuestionnaireTypes type, bool isMandatoryToChoose);
        bool HasUnfinishedMedicalDocuments(IList<int> consultationIds, bool onlyMandatory);
    }

    public class QuestionnaireService : IQuestionnaireService
    {
        public List<QuestionnaireResponseHeader> GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes type, int consultationId, bool? isCompleted = null) =>
            HostData.Table<QuestionnaireResponseHeader>().Where(r => r.ConsultationId == consultationId && r.QuestionnaireType == (int)type
                && (isCompleted == null || r.IsCompleted == isCompleted)).ToList();

        /// <summary>The specialty questionnaires of the consultation's practitioner (or of all) not yet given to the consultation.</summary>
        public IEnumerable<QuestionnaireHeader> GetUnassignedSpecialtyDoctorQuestionnaires(Consultation consultation)
        {
            var assigned = HostData.Table<QuestionnaireResponseHeader>().Where(r => r.ConsultationId == consultation.Id).Select(r => r.QuestionnaireHeaderId).ToList();
            return HostData.Table<QuestionnaireHeader>().Where(h => h.IsSpecialtyDoctorQuestionnaire && !assigned.Contains(h.Id)
                && (h.OnlineNutritionistId == null || h.OnlineNutritionistId == consultation.OnlineNutritionistId)).ToList();
        }

        public bool HasUnfinishedQuestionnaire(IList<int> consultationIds, QuestionnaireTypes type, bool isMandatoryToChoose) =>
            HostData.Table<QuestionnaireResponseHeader>().Any(r => r.ConsultationId.HasValue && consultationIds.Contains(r.ConsultationId.Value)
                && r.QuestionnaireType == (int)type && !r.IsCompleted && (!isMandatoryToChoose || r.IsMandatoryToChoose));

        public bool HasUnfinishedMedicalDocuments(IList<int> consultationIds, bool onlyMandatory) =>
            HostData.Table<MedicalDocument>().Any(d => consultationIds.Contains(d.ConsultationId) && !d.IsCompleted && (!onlyMandatory || d.IsMandatory));
    }
}
