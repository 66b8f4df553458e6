// Stand-in for the host platform's questionnaire service, over the in-memory store, and the questionnaire form
// it builds from a template (with a response's answers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Host;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Questionnaire;

namespace Nop.Services.Questionnaire
{
    public interface IQuestionnaireService
    {
        List<QuestionnaireResponseHeader> GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes type, int consultationId,
            bool? isEditable = null, bool flag = false, int? forCustomerId = null, bool? isCompleted = null);
        IEnumerable<QuestionnaireResponseHeader> GetQuestionnaireResponseHeadersByCustomerIdAndType(QuestionnaireTypes type, int customerId, bool? isEditable = null);
        Questionnaire BuildQuestionnaire(QuestionnaireResponseHeader responseHeader, bool asMedicalReport = false, bool resetAnswers = false);
        Questionnaire BuildQuestionnaire(QuestionnaireHeader header);
        IList<SimpleQuestionnaireModel> GetAnsweredRecurrentQuestionnairesForCustomer(int customerId);
        IEnumerable<QuestionnaireHeader> GetQuestionnairesByType(QuestionnaireTypes type, bool active, int? customerId = null,
            int? onlineNutritionistId = null, List<int> topicIds = null);
        bool MedicalReportActivated();
        IEnumerable<QuestionnaireHeader> GetUnassignedRecurrentQuestionnaires(int customerId, int doctorId, List<int> topicIds);
        IEnumerable<QuestionnaireRecurrenceDoctorAssociation> GetAssignedRecurrentQuestionnaires(int customerId, int doctorId, List<int> topicIds);
        int CompletedQuestionnairesCount(QuestionnaireTypes type, int consultationId, bool flag, int? customerId);
        QuestionnaireHeader GetQuestionnaireById(int questionnaireId);
        QuestionnaireResponseHeader GetQuestionnaireResponseHeaderById(int responseHeaderId);
        void DeleteQuestionnaireResponseDetailsByQuestionnaireResponseHeaderId(int responseHeaderId);
        List<QuestionnaireResponseDetail> BuildQuestionnaireAnswers(List<QuestionnaireResponseDetailModel> answers, int responseHeaderId);
        void InsertQuestionnaireResponseDetails(List<QuestionnaireResponseDetail> details);
        void InsertQuestionnaireResponseHeader(QuestionnaireResponseHeader responseHeader);
        void UpdateQuestionnaireResponseHeader(QuestionnaireResponseHeader responseHeader);
        void UpdateQuestionnaireResponseHeaders(IList<QuestionnaireResponseHeader> responseHeaders);
        bool HasUnfinishedMedicalDocuments(List<int> consultationIds, bool flag);
        bool HasUnfinishedQuestionnaire(List<int> consultationIds, QuestionnaireTypes type, bool isMandatoryToChoose = false, int forCustomerId = 0, bool includeEditable = true);
        bool IsQuestionnaireCompleted(int consultationId, int questionnaireHeaderId);
        IEnumerable<QuestionnaireResponseDetail> GetQuestionnaireResponseDetailsForQuestionnaire(int responseHeaderId);
        IEnumerable<QuestionnaireHeader> GetUnassignedSpecialtyDoctorQuestionnaires(Consultation consultation);
        RecurrentQuestionnaireAnswers GetRecurrentQuestionnaireAnswers(int questionnaireId, int sectionId, int questionId, int customerId);
        QuestionnaireRecurrenceDoctorAssociation GetQuestionnaireRecurrenceById(int recurrenceId);
        QuestionnaireRecurrenceDoctorAssociation GetRecurrentQuestionnaireAssigned(int customerId, int questionnaireId);
        void UpdateQuestionnaireRecurrenceDoctorAssociation(QuestionnaireRecurrenceDoctorAssociation association);
        void InsertQuestionnaireRecurrenceDoctorAssociation(QuestionnaireRecurrenceDoctorAssociation association);
        IEnumerable<QuestionnaireSpecialtyDoctorAssociation> GetQuestionnaireSpecialtyDoctorAssociationsByQuestionnaireId(int questionnaireId);
        bool IsSpecialtyDoctorQuestionnaireAssignedToConsultation(int questionnaireId, int consultationId);
        bool IsSpecialtyDoctorQuestionnaireAssignedToDoctorAndSpecialty(int questionnaireId, int onlineNutritionistId, int topicId);
        IList<UnfinishedQuestionnaireResponseHeader> GetUnfinishedQuestionnairesByConsultationIdsAndType(List<int> consultationIds, QuestionnaireTypes type, int topDays);
        bool RequiredAndUnfinishedMedicalReportsExist();
    }

    public class QuestionnaireService : IQuestionnaireService
    {
        private static IEnumerable<QuestionnaireResponseHeader> Responses(QuestionnaireTypes type) =>
            HostData.Table<QuestionnaireResponseHeader>().Where(r => r.QuestionnaireHeader?.QuestionnaireTypeId == (int)type);

        /// <summary>The consultation's responses of that type; a completed one is no longer editable.</summary>
        public List<QuestionnaireResponseHeader> GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes type, int consultationId,
            bool? isEditable = null, bool flag = false, int? forCustomerId = null, bool? isCompleted = null) =>
            Responses(type).Where(r => r.ConsultationId == consultationId && (isEditable == null || r.IsEditable == isEditable)
                && (isCompleted == null || r.IsEditable != isCompleted) && (forCustomerId == null || r.ForCustomerId == forCustomerId)).ToList();

        public IEnumerable<QuestionnaireResponseHeader> GetQuestionnaireResponseHeadersByCustomerIdAndType(QuestionnaireTypes type, int customerId, bool? isEditable = null) =>
            Responses(type).Where(r => r.ForCustomerId == customerId && (isEditable == null || r.IsEditable == isEditable)).ToList();

        /// <summary>The response's form with its stored answers.</summary>
        public Questionnaire BuildQuestionnaire(QuestionnaireResponseHeader responseHeader, bool asMedicalReport = false, bool resetAnswers = false)
        {
            var questionnaire = BuildQuestionnaire(responseHeader.QuestionnaireHeader);
            questionnaire.QuestionnaireResponseHeaderId = responseHeader.Id;
            questionnaire.ForCustomerName = responseHeader.ForCustomer?.FullName;
            questionnaire.IsEditable = responseHeader.IsEditable;
            questionnaire.ConsultationId = responseHeader.ConsultationId ?? 0;
            questionnaire.UpdatedOnUtc = responseHeader.UpdatedOnUtc;
            questionnaire.NotAnswered = !GetQuestionnaireResponseDetailsForQuestionnaire(responseHeader.Id).Any();
            if (!resetAnswers)
                foreach (var detail in GetQuestionnaireResponseDetailsForQuestionnaire(responseHeader.Id))
                    foreach (var question in questionnaire.Sections.Where(s => s.Id == detail.SectionId).SelectMany(s => s.Questions).Where(q => q.Id == detail.QuestionId))
                    {
                        question.UserInput = detail.AnswerId == null ? detail.UserInput : question.UserInput;
                        foreach (var answer in question.Answers.Where(a => a.Id == detail.AnswerId))
                        {
                            answer.Selected = true;
                            answer.UserInput = detail.UserInput;
                        }
                    }
            return questionnaire;
        }

        /// <summary>The template's empty form: its sections, their questions and the answers to choose from.</summary>
        public Questionnaire BuildQuestionnaire(QuestionnaireHeader header) => new Questionnaire
        {
            Id = header.Id,
            QuestionnaireName = header.QuestionnaireName,
            IsEditable = true,
            Sections = HostData.Table<QuestionnaireSectionHeader>().Where(s => s.QuestionnaireHeaderId == header.Id).Select(s => new QuestionnaireSection
            {
                Id = s.Id,
                Title = s.Title,
                Questions = HostData.Table<QuestionSectionAssociation>().Where(a => a.SectionID == s.Id)
                    .Select(a => new { a.Required, Question = HostData.Table<Question>().First(q => q.Id == a.QuestionId) })
                    .Select(q => new QuestionnaireQuestion
                    {
                        Id = q.Question.Id,
                        Text = q.Question.Text,
                        Required = q.Required,
                        QuestionType = q.Question.QuestionType?.SystemName,
                        FieldsMaxLength = q.Question.FieldsMaxLength,
                        Answers = HostData.Table<QuestionAnswer>().Where(a => a.QuestionId == q.Question.Id)
                            .Select(a => new QuestionnaireAnswer { Id = a.Id, Text = a.Text, HasUserInput = a.HasUserInput }).ToList()
                    }).ToList()
            }).ToList()
        };

        /// <summary>The customer's non-editable responses to questionnaires assigned to him as recurring.</summary>
        public IList<SimpleQuestionnaireModel> GetAnsweredRecurrentQuestionnairesForCustomer(int customerId)
        {
            var recurring = HostData.Table<QuestionnaireRecurrenceDoctorAssociation>().Where(a => a.CustomerId == customerId).Select(a => a.QuestionnaireId).ToList();
            return HostData.Table<QuestionnaireResponseHeader>().Where(r => r.ForCustomerId == customerId && !r.IsEditable && recurring.Contains(r.QuestionnaireHeaderId))
                .Select(r => new SimpleQuestionnaireModel { Id = r.Id, QuestionnaireName = r.QuestionnaireHeader?.QuestionnaireName }).ToList();
        }

        /// <summary>The templates of that type (active or not), of everyone or of that practitioner, of any or of those topics.</summary>
        public IEnumerable<QuestionnaireHeader> GetQuestionnairesByType(QuestionnaireTypes type, bool active, int? customerId = null,
            int? onlineNutritionistId = null, List<int> topicIds = null) =>
            HostData.Table<QuestionnaireHeader>().Where(h => h.QuestionnaireTypeId == (int)type && h.Active == active
                && (onlineNutritionistId == null || h.OnlineNutritionistId == null || h.OnlineNutritionistId == onlineNutritionistId)
                && (topicIds == null || h.OnlineNutritionistTopicId == null || topicIds.Contains(h.OnlineNutritionistTopicId.Value))).ToList();

        public bool MedicalReportActivated() => HostData.Settings.TryGetValue("Questionnaire.MedicalReportActivated", out var value) && (bool)value;

        /// <summary>The practitioner's client questionnaires of his topics not yet assigned to the customer as recurring.</summary>
        public IEnumerable<QuestionnaireHeader> GetUnassignedRecurrentQuestionnaires(int customerId, int doctorId, List<int> topicIds)
        {
            var assigned = GetAssignedRecurrentQuestionnaires(customerId, doctorId, topicIds).Select(a => a.QuestionnaireId).ToList();
            return GetQuestionnairesByType(QuestionnaireTypes.VisibleToClient, true, null, doctorId, topicIds).Where(h => !assigned.Contains(h.Id)).ToList();
        }

        /// <summary>The practitioner's recurrences of the customer still in force (not invalidated).</summary>
        public IEnumerable<QuestionnaireRecurrenceDoctorAssociation> GetAssignedRecurrentQuestionnaires(int customerId, int doctorId, List<int> topicIds) =>
            HostData.Table<QuestionnaireRecurrenceDoctorAssociation>().Where(a => a.CustomerId == customerId && a.DoctorId == doctorId && a.InvalidatedOnUtc == null).ToList();

        /// <summary>The consultation's completed responses of that type (of the customer when given).</summary>
        public int CompletedQuestionnairesCount(QuestionnaireTypes type, int consultationId, bool flag, int? customerId) =>
            Responses(type).Count(r => r.ConsultationId == consultationId && (customerId == null || r.ForCustomerId == customerId) && !r.IsEditable);

        public QuestionnaireHeader GetQuestionnaireById(int questionnaireId) => HostData.Table<QuestionnaireHeader>().FirstOrDefault(h => h.Id == questionnaireId);

        public QuestionnaireResponseHeader GetQuestionnaireResponseHeaderById(int responseHeaderId) =>
            HostData.Table<QuestionnaireResponseHeader>().FirstOrDefault(r => r.Id == responseHeaderId);

        public void DeleteQuestionnaireResponseDetailsByQuestionnaireResponseHeaderId(int responseHeaderId)
        {
            foreach (var detail in GetQuestionnaireResponseDetailsForQuestionnaire(responseHeaderId).ToList())
                HostData.Delete(detail);
        }

        /// <summary>One response detail per posted answer (text input or chosen answer).</summary>
        public List<QuestionnaireResponseDetail> BuildQuestionnaireAnswers(List<QuestionnaireResponseDetailModel> answers, int responseHeaderId) =>
            (answers ?? new List<QuestionnaireResponseDetailModel>()).Select(a => HostData.Link(new QuestionnaireResponseDetail
            {
                QuestionnaireResponseHeaderId = responseHeaderId,
                QuestionId = a.QuestionId,
                SectionId = a.SectionId,
                AnswerId = a.AnswerId,
                UserInput = a.UserInput
            })).ToList();

        public void InsertQuestionnaireResponseDetails(List<QuestionnaireResponseDetail> details) => details.ForEach(d => HostData.Insert(d));

        public void InsertQuestionnaireResponseHeader(QuestionnaireResponseHeader responseHeader) => HostData.Insert(responseHeader);

        public void UpdateQuestionnaireResponseHeader(QuestionnaireResponseHeader responseHeader)
        {
            responseHeader.UpdatedOnUtc = DateTime.UtcNow;
            HostData.Link(responseHeader);
        }

        public void UpdateQuestionnaireResponseHeaders(IList<QuestionnaireResponseHeader> responseHeaders)
        {
            foreach (var responseHeader in responseHeaders) UpdateQuestionnaireResponseHeader(responseHeader);
        }

        /// <summary>Whether a consultation lacks a completed medical document its practitioner's topic asks for.</summary>
        public bool HasUnfinishedMedicalDocuments(List<int> consultationIds, bool flag) =>
            consultationIds.Select(id => HostData.Table<Consultation>().FirstOrDefault(c => c.Id == id)).Where(c => c != null).Any(c =>
                GetQuestionnairesByType(QuestionnaireTypes.MedicalDocument, true, null, c.OnlineNutritionistId,
                    c.ChosenDoctorConsultationType?.OnlineNutritionistTopicMapping == null ? null : new List<int> { c.ChosenDoctorConsultationType.OnlineNutritionistTopicMapping.OnlineNutritionistTopicId })
                .Any(h => !IsQuestionnaireCompleted(c.Id, h.Id)));

        /// <summary>
        /// Whether a response of that type of the consultations is unfinished (of a required questionnaire with
        /// isMandatoryToChoose; for the customer unless 0).
        /// </summary>
        public bool HasUnfinishedQuestionnaire(List<int> consultationIds, QuestionnaireTypes type, bool isMandatoryToChoose = false, int forCustomerId = 0, bool includeEditable = true) =>
            includeEditable && Responses(type).Any(r => r.ConsultationId.HasValue && consultationIds.Contains(r.ConsultationId.Value) && r.IsEditable
                && (!isMandatoryToChoose || r.QuestionnaireHeader.IssueObligation == IssueObligation.Required) && (forCustomerId == 0 || r.ForCustomerId == forCustomerId));

        public bool IsQuestionnaireCompleted(int consultationId, int questionnaireHeaderId) =>
            HostData.Table<QuestionnaireResponseHeader>().Any(r => r.ConsultationId == consultationId && r.QuestionnaireHeaderId == questionnaireHeaderId && !r.IsEditable);

        public IEnumerable<QuestionnaireResponseDetail> GetQuestionnaireResponseDetailsForQuestionnaire(int responseHeaderId) =>
            HostData.Table<QuestionnaireResponseDetail>().Where(d => d.QuestionnaireResponseHeaderId == responseHeaderId).ToList();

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
                .Where(q => q.QuestionnaireTypeId == (int)QuestionnaireTypes.SpecialtyDoctor && q.Active && associated.Contains(q.Id) && !IsSpecialtyDoctorQuestionnaireAssignedToConsultation(q.Id, consultation.Id))
                .ToList();
        }

        /// <summary>The customer's answers to the question in his completed responses, oldest first.</summary>
        public RecurrentQuestionnaireAnswers GetRecurrentQuestionnaireAnswers(int questionnaireId, int sectionId, int questionId, int customerId)
        {
            var result = new RecurrentQuestionnaireAnswers
            {
                QuestionnaireId = questionnaireId,
                CustomerId = customerId,
                QuestionnaireName = GetQuestionnaireById(questionnaireId)?.QuestionnaireName,
                SectionName = HostData.Table<QuestionnaireSectionHeader>().FirstOrDefault(s => s.Id == sectionId && s.QuestionnaireHeaderId == questionnaireId)?.Title,
                QuestionText = HostData.Table<Question>().FirstOrDefault(q => q.Id == questionId)?.Text
            };
            var responses = HostData.Table<QuestionnaireResponseHeader>().Where(r => r.QuestionnaireHeaderId == questionnaireId && r.ForCustomerId == customerId && !r.IsEditable).OrderBy(r => r.UpdatedOnUtc);
            foreach (var response in responses)
                foreach (var detail in GetQuestionnaireResponseDetailsForQuestionnaire(response.Id).Where(d => d.SectionId == sectionId && d.QuestionId == questionId))
                    result.Answers.Add(Tuple.Create(response.UpdatedOnUtc, detail.UserInput ?? detail.QuestionAnswer?.Text));
            return result;
        }

        public QuestionnaireRecurrenceDoctorAssociation GetQuestionnaireRecurrenceById(int recurrenceId) =>
            HostData.Table<QuestionnaireRecurrenceDoctorAssociation>().FirstOrDefault(a => a.Id == recurrenceId);

        /// <summary>The customer's recurrence of the questionnaire still in force.</summary>
        public QuestionnaireRecurrenceDoctorAssociation GetRecurrentQuestionnaireAssigned(int customerId, int questionnaireId) =>
            HostData.Table<QuestionnaireRecurrenceDoctorAssociation>().FirstOrDefault(a => a.CustomerId == customerId && a.QuestionnaireId == questionnaireId && a.InvalidatedOnUtc == null);

        /// <summary>The store holds the live object: its changes are kept; its navigation follows its keys.</summary>
        public void UpdateQuestionnaireRecurrenceDoctorAssociation(QuestionnaireRecurrenceDoctorAssociation association) => HostData.Link(association);

        public void InsertQuestionnaireRecurrenceDoctorAssociation(QuestionnaireRecurrenceDoctorAssociation association) => HostData.Insert(association);

        public IEnumerable<QuestionnaireSpecialtyDoctorAssociation> GetQuestionnaireSpecialtyDoctorAssociationsByQuestionnaireId(int questionnaireId) =>
            HostData.Table<QuestionnaireSpecialtyDoctorAssociation>().Where(a => a.QuestionnaireId == questionnaireId).ToList();

        public bool IsSpecialtyDoctorQuestionnaireAssignedToConsultation(int questionnaireId, int consultationId) =>
            HostData.Table<QuestionnaireResponseHeader>().Any(r => r.ConsultationId == consultationId && r.QuestionnaireHeaderId == questionnaireId);

        public bool IsSpecialtyDoctorQuestionnaireAssignedToDoctorAndSpecialty(int questionnaireId, int onlineNutritionistId, int topicId) =>
            HostData.Table<QuestionnaireSpecialtyDoctorAssociation>().Any(a => a.QuestionnaireId == questionnaireId && a.DoctorID == onlineNutritionistId && (a.SpecialtyID == null || a.SpecialtyID == topicId));

        /// <summary>The unfinished responses of that type of the consultations, made within topDays days (any age when 0).</summary>
        public IList<UnfinishedQuestionnaireResponseHeader> GetUnfinishedQuestionnairesByConsultationIdsAndType(List<int> consultationIds, QuestionnaireTypes type, int topDays) =>
            Responses(type)
                .Where(r => r.IsEditable && r.ConsultationId != null && consultationIds.Contains(r.ConsultationId.Value) && (topDays <= 0 || r.CreatedOnUtc >= DateTime.UtcNow.AddDays(-topDays)))
                .Select(r => new UnfinishedQuestionnaireResponseHeader { ResponseHeaderId = r.Id, ConsultationId = r.ConsultationId, QuestionnaireName = r.QuestionnaireHeader.QuestionnaireName, CreatedOnUtc = r.CreatedOnUtc })
                .ToList();

        /// <summary>Whether a medical report of a required questionnaire is still unfinished.</summary>
        public bool RequiredAndUnfinishedMedicalReportsExist() =>
            Responses(QuestionnaireTypes.MedicalReport).Concat(Responses(QuestionnaireTypes.MR))
                .Any(r => r.IsEditable && r.QuestionnaireHeader.IssueObligation == IssueObligation.Required);
    }

    /// <summary>A questionnaire form: the template's sections and questions, with a response's answers when built from one.</summary>
    public class Questionnaire
    {
        public int Id { get; set; }
        public int QuestionnaireResponseHeaderId { get; set; }
        public string QuestionnaireName { get; set; }
        public string ForCustomerName { get; set; }
        public bool IsEditable { get; set; }
        public int AllowedDoctorCustomerId { get; set; }
        public string MainSpecialistName { get; set; }
        public int IssueObligationTypeId { get; set; }
        public bool ShowObligationWarnings { get; set; }
        public bool ForGroupConsultation { get; set; }
        public int ConsultationId { get; set; }
        public DateTime? ConsultationDate { get; set; }
        public DateTime? UpdatedOnUtc { get; set; }
        public bool IsCurrentDoctorMainDoctor { get; set; }
        public bool NotAnswered { get; set; }
        public QuestionnaireDropDownConsultations DropDownConsultations { get; } = new QuestionnaireDropDownConsultations();
        public int SelectedParticipantId { get; set; }
        public List<SelectListItem> ConsultationParticipants { get; set; } = new List<SelectListItem>();
        public List<QuestionnaireSection> Sections { get; set; } = new List<QuestionnaireSection>();
    }

    public class QuestionnaireSection
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public List<QuestionnaireQuestion> Questions { get; set; }
    }

    public class QuestionnaireQuestion
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public string QuestionType { get; set; }
        public bool Required { get; set; }
        public int? FieldsMaxLength { get; set; }
        public string UserInput { get; set; }
        public List<QuestionnaireAnswer> Answers { get; set; }
    }

    public class QuestionnaireAnswer
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public bool HasUserInput { get; set; }
        public bool Selected { get; set; }
        public string UserInput { get; set; }
    }

    public class QuestionnaireDropDownConsultations
    {
        public List<SelectListItem> LastConsultations { get; set; } = new List<SelectListItem>();
        public int SelectedConsultationId { get; set; }
    }

    /// <summary>An editable (unfinished) response of a consultation.</summary>
    public class UnfinishedQuestionnaireResponseHeader
    {
        public int ResponseHeaderId { get; set; }
        public int? ConsultationId { get; set; }
        public string QuestionnaireName { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    /// <summary>A customer's answers to one question of a recurrent questionnaire, oldest first.</summary>
    public class RecurrentQuestionnaireAnswers
    {
        public int QuestionnaireId { get; set; }
        public string QuestionnaireName { get; set; }
        public string SectionName { get; set; }
        public string QuestionText { get; set; }
        public int CustomerId { get; set; }
        /// <summary>Item1: when the response was last updated (UTC); Item2: the answer.</summary>
        public IList<Tuple<DateTime, string>> Answers { get; set; } = new List<Tuple<DateTime, string>>();
    }

    public class SimpleQuestionnaireModel
    {
        public int Id { get; set; }
        public string QuestionnaireName { get; set; }
    }
}
