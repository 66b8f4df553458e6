// Stand-in for the host platform's questionnaire service, over the in-memory store. A response header is
// unfinished while it is editable.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Questionnaire;
using Nop.Web.Models.Questionnaire;

namespace Nop.Services.Questionnaire
{
    public interface IQuestionnaireService
    {
        Questionnaire BuildQuestionnaire(QuestionnaireResponseHeader responseHeader, bool asMedicalReport = false, bool resetAnswers = false);
        Questionnaire BuildQuestionnaire(QuestionnaireHeader header);
        QuestionnaireHeader GetQuestionnaireById(int questionnaireId);
        QuestionnaireResponseHeader GetQuestionnaireResponseHeaderById(int responseHeaderId);
        List<QuestionnaireResponseHeader> GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes type, int consultationId, bool? isEditable, bool newestFirst, int? customerId = null);
        IEnumerable<QuestionnaireResponseHeader> GetQuestionnaireResponseHeadersByCustomerIdAndType(QuestionnaireTypes type, int customerId, bool isEditable);
        IEnumerable<QuestionnaireHeader> GetQuestionnairesByType(QuestionnaireTypes type, bool active, string keyword, int onlineNutritionistId, List<int> topicIds);
        IEnumerable<QuestionnaireHeader> GetUnassignedSpecialtyDoctorQuestionnaires(Consultation consultation);
        IEnumerable<QuestionnaireHeader> GetUnassignedRecurrentQuestionnaires(int customerId, int onlineNutritionistId, List<int> topicIds);
        IEnumerable<QuestionnaireRecurrenceDoctorAssociation> GetAssignedRecurrentQuestionnaires(int customerId, int onlineNutritionistId, List<int> topicIds);
        IList<SimpleQuestionnaireModel> GetAnsweredRecurrentQuestionnairesForCustomer(int customerId);
        RecurrentQuestionnaireAnswers GetRecurrentQuestionnaireAnswers(int questionnaireId, int sectionId, int questionId, int customerId);
        QuestionnaireRecurrenceDoctorAssociation GetQuestionnaireRecurrenceById(int recurrenceId);
        QuestionnaireRecurrenceDoctorAssociation GetRecurrentQuestionnaireAssigned(int customerId, int questionnaireId);
        void UpdateQuestionnaireRecurrenceDoctorAssociation(QuestionnaireRecurrenceDoctorAssociation association);
        void InsertQuestionnaireRecurrenceDoctorAssociation(QuestionnaireRecurrenceDoctorAssociation association);
        void InsertQuestionnaireResponseHeader(QuestionnaireResponseHeader responseHeader);
        IEnumerable<QuestionnaireSpecialtyDoctorAssociation> GetQuestionnaireSpecialtyDoctorAssociationsByQuestionnaireId(int questionnaireId);
        bool IsQuestionnaireCompleted(int consultationId, int questionnaireId);
        bool IsSpecialtyDoctorQuestionnaireAssignedToConsultation(int questionnaireId, int consultationId);
        bool IsSpecialtyDoctorQuestionnaireAssignedToDoctorAndSpecialty(int questionnaireId, int onlineNutritionistId, int topicId);
        bool HasUnfinishedQuestionnaire(List<int> consultationIds, QuestionnaireTypes type, bool onlyRequired, int forCustomerId, bool includeEditable);
        bool HasUnfinishedMedicalDocuments(List<int> consultationIds, bool onlyRequired);
        IList<UnfinishedQuestionnaireResponseHeader> GetUnfinishedQuestionnairesByConsultationIdsAndType(List<int> consultationIds, QuestionnaireTypes type, int topDays);
        int CompletedQuestionnairesCount(QuestionnaireTypes type, int consultationId, bool isEditable, int? customerId);
        bool MedicalReportActivated();
        bool RequiredAndUnfinishedMedicalReportsExist();
    }

    public class QuestionnaireService : IQuestionnaireService
    {
        private static bool OfType(QuestionnaireHeader header, QuestionnaireTypes type) => header?.QuestionnaireType?.SystemName == type.ToString();

        private static IEnumerable<QuestionnaireResponseHeader> Responses(QuestionnaireTypes type) =>
            HostData.Table<QuestionnaireResponseHeader>().Where(r => OfType(r.QuestionnaireHeader, type)).ToList();

        private static Questionnaire Build(QuestionnaireHeader header, QuestionnaireResponseHeader response)
        {
            var answers = response == null ? new List<QuestionnaireResponseDetail>()
                : HostData.Table<QuestionnaireResponseDetail>().Where(d => d.QuestionnaireResponseHeaderId == response.Id).ToList();
            var questionnaire = new Questionnaire
            {
                QuestionnaireId = header.Id,
                ResponseHeaderId = response?.Id ?? 0,
                QuestionnaireName = header.QuestionnaireName,
                QuestionnaireType = header.QuestionnaireType?.SystemName,
                ForCustomerId = response?.ForCustomerId,
                UpdatedOnUtc = response?.UpdatedOnUtc,
                ConsultationId = response?.ConsultationId ?? 0,
                IsEditable = response?.IsEditable ?? true,
                NotAnswered = answers.Count == 0
            };
            foreach (var section in HostData.Table<QuestionnaireSection>().Where(s => s.QuestionnaireHeaderId == header.Id).OrderBy(s => s.DisplayOrder))
            {
                var sectionModel = new QuestionnaireSectionModel { SectionId = section.Id, Name = section.Name };
                foreach (var question in HostData.Table<QuestionnaireQuestion>().Where(q => q.QuestionnaireSectionId == section.Id).OrderBy(q => q.DisplayOrder))
                    sectionModel.Questions.Add(new QuestionnaireQuestionModel { QuestionId = question.Id, Text = question.Text, Answer = answers.FirstOrDefault(a => a.QuestionnaireQuestionId == question.Id)?.Answer });
                questionnaire.Sections.Add(sectionModel);
            }
            return questionnaire;
        }

        /// <summary>The response as answered (its answers left out with resetAnswers).</summary>
        public Questionnaire BuildQuestionnaire(QuestionnaireResponseHeader responseHeader, bool asMedicalReport = false, bool resetAnswers = false)
        {
            var questionnaire = Build(responseHeader.QuestionnaireHeader, responseHeader);
            questionnaire.AsMedicalReport = asMedicalReport;
            if (resetAnswers)
                foreach (var question in questionnaire.Sections.SelectMany(s => s.Questions)) question.Answer = null;
            return questionnaire;
        }

        /// <summary>The questionnaire, blank.</summary>
        public Questionnaire BuildQuestionnaire(QuestionnaireHeader header) => Build(header, null);

        public QuestionnaireHeader GetQuestionnaireById(int questionnaireId) => HostData.Table<QuestionnaireHeader>().FirstOrDefault(q => q.Id == questionnaireId);

        public QuestionnaireResponseHeader GetQuestionnaireResponseHeaderById(int responseHeaderId) => HostData.Table<QuestionnaireResponseHeader>().FirstOrDefault(r => r.Id == responseHeaderId);

        /// <summary>The consultation's responses of that type (of the customer when given; editable or not when given).</summary>
        public List<QuestionnaireResponseHeader> GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes type, int consultationId, bool? isEditable, bool newestFirst, int? customerId = null)
        {
            var responses = Responses(type).Where(r => r.ConsultationId == consultationId && (isEditable == null || r.IsEditable == isEditable) && (customerId == null || r.ForCustomerId == customerId));
            return (newestFirst ? responses.OrderByDescending(r => r.UpdatedOnUtc) : responses.OrderBy(r => r.UpdatedOnUtc)).ToList();
        }

        public IEnumerable<QuestionnaireResponseHeader> GetQuestionnaireResponseHeadersByCustomerIdAndType(QuestionnaireTypes type, int customerId, bool isEditable) =>
            Responses(type).Where(r => r.ForCustomerId == customerId && r.IsEditable == isEditable).ToList();

        /// <summary>The questionnaires of that type the practitioner owns or that belong to one of his topics.</summary>
        public IEnumerable<QuestionnaireHeader> GetQuestionnairesByType(QuestionnaireTypes type, bool active, string keyword, int onlineNutritionistId, List<int> topicIds) =>
            HostData.Table<QuestionnaireHeader>()
                .Where(q => OfType(q, type) && q.Active == active && (keyword == null || q.QuestionnaireName.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0))
                .Where(q => q.OnlineNutritionistId == onlineNutritionistId || q.OnlineNutritionistTopicId != null && topicIds != null && topicIds.Contains(q.OnlineNutritionistTopicId.Value))
                .ToList();

        /// <summary>
        /// The specialty-doctor questionnaires associated with the consultation's practitioner and specialty that have no
        /// response for the consultation yet.
        /// </summary>
        public IEnumerable<QuestionnaireHeader> GetUnassignedSpecialtyDoctorQuestionnaires(Consultation consultation)
        {
            var topicId = consultation.ChosenDoctorConsultationType?.OnlineNutritionistTopicMapping?.OnlineNutritionistTopicId;
            var associated = HostData.Table<QuestionnaireSpecialtyDoctorAssociation>()
                .Where(a => a.DoctorID == consultation.OnlineNutritionistId && (a.SpecialtyID == null || a.SpecialtyID == topicId)).Select(a => a.QuestionnaireId).ToList();
            return HostData.Table<QuestionnaireHeader>()
                .Where(q => OfType(q, QuestionnaireTypes.SpecialtyDoctor) && q.Active && associated.Contains(q.Id) && !IsSpecialtyDoctorQuestionnaireAssignedToConsultation(q.Id, consultation.Id))
                .ToList();
        }

        private static IEnumerable<QuestionnaireRecurrenceDoctorAssociation> ActiveRecurrences(int customerId) =>
            HostData.Table<QuestionnaireRecurrenceDoctorAssociation>().Where(a => a.CustomerId == customerId && a.InvalidatedOnUtc == null);

        /// <summary>The active recurrent questionnaires of the topics that the customer has no recurrence of.</summary>
        public IEnumerable<QuestionnaireHeader> GetUnassignedRecurrentQuestionnaires(int customerId, int onlineNutritionistId, List<int> topicIds)
        {
            var assigned = ActiveRecurrences(customerId).Select(a => a.QuestionnaireId).ToList();
            return HostData.Table<QuestionnaireHeader>()
                .Where(q => q.Recurrent && q.Active && !assigned.Contains(q.Id))
                .Where(q => q.OnlineNutritionistTopicId == null || topicIds.Contains(q.OnlineNutritionistTopicId.Value))
                .ToList();
        }

        /// <summary>The customer's recurrences that the practitioner assigned, of questionnaires of the topics.</summary>
        public IEnumerable<QuestionnaireRecurrenceDoctorAssociation> GetAssignedRecurrentQuestionnaires(int customerId, int onlineNutritionistId, List<int> topicIds) =>
            ActiveRecurrences(customerId)
                .Where(a => a.DoctorId == onlineNutritionistId && a.Questionnaire != null && (a.Questionnaire.OnlineNutritionistTopicId == null || topicIds.Contains(a.Questionnaire.OnlineNutritionistTopicId.Value)))
                .OrderBy(a => a.CreatedOnUtc).ToList();

        public IList<SimpleQuestionnaireModel> GetAnsweredRecurrentQuestionnairesForCustomer(int customerId) =>
            HostData.Table<QuestionnaireResponseHeader>()
                .Where(r => r.ForCustomerId == customerId && !r.IsEditable && r.QuestionnaireHeader != null && r.QuestionnaireHeader.Recurrent)
                .GroupBy(r => r.QuestionnaireHeader)
                .Select(g => new SimpleQuestionnaireModel { QuestionnaireId = g.Key.Id, QuestionnaireName = g.Key.QuestionnaireName, AnswersCount = g.Count(), LastAnsweredOnUtc = g.Max(r => r.UpdatedOnUtc) })
                .ToList();

        public RecurrentQuestionnaireAnswers GetRecurrentQuestionnaireAnswers(int questionnaireId, int sectionId, int questionId, int customerId)
        {
            var result = new RecurrentQuestionnaireAnswers
            {
                QuestionnaireId = questionnaireId,
                CustomerId = customerId,
                QuestionnaireName = GetQuestionnaireById(questionnaireId)?.QuestionnaireName,
                SectionName = HostData.Table<QuestionnaireSection>().FirstOrDefault(s => s.Id == sectionId && s.QuestionnaireHeaderId == questionnaireId)?.Name,
                QuestionText = HostData.Table<QuestionnaireQuestion>().FirstOrDefault(q => q.Id == questionId && q.QuestionnaireSectionId == sectionId)?.Text
            };
            var responses = HostData.Table<QuestionnaireResponseHeader>().Where(r => r.QuestionnaireHeaderId == questionnaireId && r.ForCustomerId == customerId && !r.IsEditable).OrderBy(r => r.UpdatedOnUtc);
            foreach (var response in responses)
            {
                var answer = HostData.Table<QuestionnaireResponseDetail>().FirstOrDefault(d => d.QuestionnaireResponseHeaderId == response.Id && d.QuestionnaireQuestionId == questionId);
                if (answer != null) result.Answers.Add(Tuple.Create(response.UpdatedOnUtc, answer.Answer));
            }
            return result;
        }

        public QuestionnaireRecurrenceDoctorAssociation GetQuestionnaireRecurrenceById(int recurrenceId) =>
            HostData.Table<QuestionnaireRecurrenceDoctorAssociation>().FirstOrDefault(a => a.Id == recurrenceId);

        public QuestionnaireRecurrenceDoctorAssociation GetRecurrentQuestionnaireAssigned(int customerId, int questionnaireId) =>
            ActiveRecurrences(customerId).FirstOrDefault(a => a.QuestionnaireId == questionnaireId);

        /// <summary>The store holds the live object: its changes are kept; its navigation follows its keys.</summary>
        public void UpdateQuestionnaireRecurrenceDoctorAssociation(QuestionnaireRecurrenceDoctorAssociation association) => HostData.Link(association);

        public void InsertQuestionnaireRecurrenceDoctorAssociation(QuestionnaireRecurrenceDoctorAssociation association) => HostData.Insert(association);

        public void InsertQuestionnaireResponseHeader(QuestionnaireResponseHeader responseHeader) => HostData.Insert(responseHeader);

        public IEnumerable<QuestionnaireSpecialtyDoctorAssociation> GetQuestionnaireSpecialtyDoctorAssociationsByQuestionnaireId(int questionnaireId) =>
            HostData.Table<QuestionnaireSpecialtyDoctorAssociation>().Where(a => a.QuestionnaireId == questionnaireId).ToList();

        public bool IsQuestionnaireCompleted(int consultationId, int questionnaireId) =>
            HostData.Table<QuestionnaireResponseHeader>().Any(r => r.ConsultationId == consultationId && r.QuestionnaireHeaderId == questionnaireId && !r.IsEditable);

        public bool IsSpecialtyDoctorQuestionnaireAssignedToConsultation(int questionnaireId, int consultationId) =>
            HostData.Table<QuestionnaireResponseHeader>().Any(r => r.ConsultationId == consultationId && r.QuestionnaireHeaderId == questionnaireId);

        public bool IsSpecialtyDoctorQuestionnaireAssignedToDoctorAndSpecialty(int questionnaireId, int onlineNutritionistId, int topicId) =>
            HostData.Table<QuestionnaireSpecialtyDoctorAssociation>().Any(a => a.QuestionnaireId == questionnaireId && a.DoctorID == onlineNutritionistId && (a.SpecialtyID == null || a.SpecialtyID == topicId));

        /// <summary>Whether a response of that type of the consultations is unfinished (of a required questionnaire; for the customer unless 0).</summary>
        public bool HasUnfinishedQuestionnaire(List<int> consultationIds, QuestionnaireTypes type, bool onlyRequired, int forCustomerId, bool includeEditable) =>
            includeEditable && Responses(type).Any(r => r.IsEditable && r.ConsultationId != null && consultationIds.Contains(r.ConsultationId.Value)
                && (!onlyRequired || r.QuestionnaireHeader.IssueObligation == IssueObligation.Required) && (forCustomerId == 0 || r.ForCustomerId == forCustomerId));

        public bool HasUnfinishedMedicalDocuments(List<int> consultationIds, bool onlyRequired) =>
            HasUnfinishedQuestionnaire(consultationIds, QuestionnaireTypes.D, onlyRequired, 0, true);

        /// <summary>The unfinished responses of that type of the consultations, made within topDays days (any age when 0).</summary>
        public IList<UnfinishedQuestionnaireResponseHeader> GetUnfinishedQuestionnairesByConsultationIdsAndType(List<int> consultationIds, QuestionnaireTypes type, int topDays) =>
            Responses(type)
                .Where(r => r.IsEditable && r.ConsultationId != null && consultationIds.Contains(r.ConsultationId.Value) && (topDays <= 0 || r.CreatedOnUtc >= DateTime.UtcNow.AddDays(-topDays)))
                .Select(r => new UnfinishedQuestionnaireResponseHeader { ResponseHeaderId = r.Id, ConsultationId = r.ConsultationId, QuestionnaireName = r.QuestionnaireHeader.QuestionnaireName, CreatedOnUtc = r.CreatedOnUtc })
                .ToList();

        public int CompletedQuestionnairesCount(QuestionnaireTypes type, int consultationId, bool isEditable, int? customerId) =>
            Responses(type).Count(r => r.ConsultationId == consultationId && r.IsEditable == isEditable && (customerId == null || r.ForCustomerId == customerId));

        public bool MedicalReportActivated() => HostData.Settings.TryGetValue("questionnairesettings.medicalreportactivated", out var value) && (bool)value;

        /// <summary>Whether a medical report of a required questionnaire is still unfinished.</summary>
        public bool RequiredAndUnfinishedMedicalReportsExist() =>
            Responses(QuestionnaireTypes.MedicalReport).Concat(Responses(QuestionnaireTypes.MR))
                .Any(r => r.IsEditable && r.QuestionnaireHeader.IssueObligation == IssueObligation.Required);
    }
}
