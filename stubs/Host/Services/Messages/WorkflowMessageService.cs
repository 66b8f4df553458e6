// Stand-in for the host platform's workflow e-mails: each is recorded in the store as a QueuedEmail (nothing
// leaves the machine). Each returns the recorded e-mail's id.
using System;
using Host;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.MedicalAssistants;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Domain.Questionnaire;

namespace Nop.Services.Messages
{
    public interface IWorkflowMessageService
    {
        int SendCustomerQuestionnaireRequestToUpdate(Customer customer, OnlineNutritionist practitioner, int messageInboxId, string subject, string body, int languageId);
        int SendSharePatientToDoctor(OnlineNutritionist sharingPractitioner, Customer patient, OnlineNutritionist sharedToPractitioner, string message, int languageId);
        int SendMedicalDocumentEmittedFromPatientFileForConsultationEmail(Consultation consultation, string documentName, int languageId, Customer patient);
        int SendInternalMedicalLetterDoctorEmail(Customer patient, OnlineNutritionist fromPractitioner, OnlineNutritionist toPractitioner, MedicalAssistant medicalAssistant, int languageId);
        int SendRecurrentQuestionnaireChanges(Customer customer, QuestionnaireRecurrenceDoctorAssociation recurrence, string recurrenceText, int languageId);
        int SendCustomerNewSpecialtyDoctorQuestionnaireAssignedEmail(Consultation consultation, int languageId, Customer customer);
    }

    public class WorkflowMessageService : IWorkflowMessageService
    {
        private static int Queue(string template, Customer to, string subject, string body, int languageId, string cc = null) =>
            HostData.Insert(new QueuedEmail
            {
                Template = template,
                ToCustomerId = to?.Id,
                To = to?.Email + (string.IsNullOrEmpty(cc) ? "" : "," + cc),
                Subject = subject,
                Body = body,
                LanguageId = languageId,
                CreatedOnUtc = DateTime.UtcNow
            }).Id;

        public int SendCustomerQuestionnaireRequestToUpdate(Customer customer, OnlineNutritionist practitioner, int messageInboxId, string subject, string body, int languageId) =>
            Queue(nameof(SendCustomerQuestionnaireRequestToUpdate), customer, subject, practitioner.FullName + ": " + body + " (message " + messageInboxId + ")", languageId);

        public int SendSharePatientToDoctor(OnlineNutritionist sharingPractitioner, Customer patient, OnlineNutritionist sharedToPractitioner, string message, int languageId) =>
            Queue(nameof(SendSharePatientToDoctor), sharedToPractitioner.Customer, sharingPractitioner.FullName + " shares " + patient.FullName, message, languageId);

        public int SendMedicalDocumentEmittedFromPatientFileForConsultationEmail(Consultation consultation, string documentName, int languageId, Customer patient) =>
            Queue(nameof(SendMedicalDocumentEmittedFromPatientFileForConsultationEmail), patient, documentName, documentName + " for consultation #" + consultation.Id + " from " + consultation.OnlineNutritionist?.FullName, languageId);

        public int SendInternalMedicalLetterDoctorEmail(Customer patient, OnlineNutritionist fromPractitioner, OnlineNutritionist toPractitioner, MedicalAssistant medicalAssistant, int languageId) =>
            Queue(nameof(SendInternalMedicalLetterDoctorEmail), toPractitioner.Customer, "Internal medical letter about " + patient?.FullName, "From " + fromPractitioner.FullName, languageId, medicalAssistant?.Customer?.Email);

        public int SendRecurrentQuestionnaireChanges(Customer customer, QuestionnaireRecurrenceDoctorAssociation recurrence, string recurrenceText, int languageId) =>
            Queue(nameof(SendRecurrentQuestionnaireChanges), customer, recurrence.Questionnaire?.QuestionnaireName, recurrenceText + ", " + recurrence.FromDate.ToString("yyyy-MM-dd") + " - " + recurrence.ToDate.ToString("yyyy-MM-dd"), languageId);

        public int SendCustomerNewSpecialtyDoctorQuestionnaireAssignedEmail(Consultation consultation, int languageId, Customer customer) =>
            Queue(nameof(SendCustomerNewSpecialtyDoctorQuestionnaireAssignedEmail), customer, "New questionnaire", "Consultation #" + consultation.Id + " with " + consultation.OnlineNutritionist?.FullName, languageId);
    }
}
