// Stand-in for the host platform's workflow messages: each e-mail is queued (recorded in the store) from the
// default e-mail account, with a subject and body from the resource strings; nothing is sent.
using System;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.MedicalAssistants;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Domain.Questionnaire;
using Nop.Services.Localization;

namespace Nop.Services.Messages
{
    public interface IWorkflowMessageService
    {
        int SendMedicalDocumentEmittedFromPatientFileForConsultationEmail(Consultation consultation, string documentName, int languageId, Customer customer);
        int SendMedicalDocumentsAfterConsultationEmail(Consultation consultation, int languageId, Customer customer);
        int SendNewConsultationRequiredNotification(Consultation consultation, int languageId);
        int SendClinicVisitNotification(Customer customer, OnlineNutritionist onlineNutritionist, Consultation consultation, int languageId);
        int SendCustomerQuestionnaireRequestToUpdate(Customer customer, OnlineNutritionist practitioner, int messageInboxId, string subject, string body, int languageId);
        int SendSharePatientToDoctor(OnlineNutritionist sharingPractitioner, Customer patient, OnlineNutritionist sharedToPractitioner, string message, int languageId);
        int SendInternalMedicalLetterDoctorEmail(Customer patient, OnlineNutritionist fromPractitioner, OnlineNutritionist toPractitioner, MedicalAssistant medicalAssistant, int languageId);
        int SendRecurrentQuestionnaireChanges(Customer customer, QuestionnaireRecurrenceDoctorAssociation recurrence, string recurrenceText, int languageId);
        int SendCustomerNewSpecialtyDoctorQuestionnaireAssignedEmail(Consultation consultation, int languageId, Customer customer);
        int SendSharingPractitionerNotification(OnlineNutritionist sharingPractitioner, OnlineNutritionist sharedToPractitioner, Customer sharedCustomer, int languageId);
        int SendCustomerNewFileEmail(Consultation consultation, Customer customer, string fileMessage, int languageId);
        int SendCustomerMessageFromDoctor(Consultation consultation, Customer customer, string title, string body, int languageId);
        int SendCustomerCancelledConsultationByDoctorNotification(Customer customer, OnlineNutritionist doctor, Consultation consultation, int languageId, ConsultationCancelReason cancelReason, bool enqueue);
        int SendDoctorCancelledConsultationByDoctorNotification(Customer customer, OnlineNutritionist doctor, Consultation consultation, int languageId, ConsultationCancelReason cancelReason, MedicalAssistant medicalAssistant);
        int SendStoreOwnerConsultationCancelledByDoctorNotification(Customer customer, OnlineNutritionist doctor, Consultation consultation, int languageId, ConsultationCancelReason cancelReason);
    }

    public class WorkflowMessageService : IWorkflowMessageService
    {
        private readonly IQueuedEmailService queuedEmailService;
        private readonly IEmailAccountService emailAccountService;
        private readonly ILocalizationService localizationService;
        private readonly EmailAccountSettings emailAccountSettings;

        public WorkflowMessageService(IQueuedEmailService queuedEmailService, IEmailAccountService emailAccountService,
            ILocalizationService localizationService, EmailAccountSettings emailAccountSettings)
        {
            this.queuedEmailService = queuedEmailService;
            this.emailAccountService = emailAccountService;
            this.localizationService = localizationService;
            this.emailAccountSettings = emailAccountSettings;
        }

        public int SendMedicalDocumentEmittedFromPatientFileForConsultationEmail(Consultation consultation, string documentName, int languageId, Customer customer) =>
            Queue("MedicalDocumentEmitted", customer, languageId, consultation.Id, documentName);

        /// <summary>To the given customer, else to the consultation's patient.</summary>
        public int SendMedicalDocumentsAfterConsultationEmail(Consultation consultation, int languageId, Customer customer) =>
            Queue("MedicalDocumentsAfterConsultation", customer ?? consultation.Customer, languageId, consultation.Id, "");

        public int SendNewConsultationRequiredNotification(Consultation consultation, int languageId) =>
            Queue("NewConsultationRequired", consultation.Customer, languageId, consultation.Id, "");

        public int SendClinicVisitNotification(Customer customer, OnlineNutritionist onlineNutritionist, Consultation consultation, int languageId) =>
            Queue("ClinicVisit", customer, languageId, consultation.Id, onlineNutritionist?.FullName);

        /// <summary>Tells the sharing practitioner that the sharing of the patient ended (no consultation: id 0).</summary>
        public int SendSharingPractitionerNotification(OnlineNutritionist sharingPractitioner, OnlineNutritionist sharedToPractitioner, Customer sharedCustomer, int languageId) =>
            Queue("SharingPractitioner", sharingPractitioner.Customer, languageId, 0, sharedCustomer?.FullName);

        public int SendCustomerNewFileEmail(Consultation consultation, Customer customer, string fileMessage, int languageId) =>
            Queue("CustomerNewFile", customer, languageId, consultation.Id, fileMessage);

        public int SendCustomerMessageFromDoctor(Consultation consultation, Customer customer, string title, string body, int languageId) =>
            Queue("CustomerMessageFromDoctor", customer, languageId, consultation.Id, title + ": " + body);

        public int SendCustomerCancelledConsultationByDoctorNotification(Customer customer, OnlineNutritionist doctor, Consultation consultation, int languageId, ConsultationCancelReason cancelReason, bool enqueue) =>
            Queue("CustomerCancelledConsultationByDoctor", customer, languageId, consultation.Id, cancelReason.Body);

        /// <summary>To the doctor, and to his medical assistant when he has one.</summary>
        public int SendDoctorCancelledConsultationByDoctorNotification(Customer customer, OnlineNutritionist doctor, Consultation consultation, int languageId, ConsultationCancelReason cancelReason, MedicalAssistant medicalAssistant)
        {
            if (medicalAssistant?.Customer != null)
                Queue("DoctorCancelledConsultationByDoctor", medicalAssistant.Customer, languageId, consultation.Id, cancelReason.Body);
            return Queue("DoctorCancelledConsultationByDoctor", doctor.Customer ?? customer, languageId, consultation.Id, cancelReason.Body);
        }

        /// <summary>To the default e-mail account (the store owner).</summary>
        public int SendStoreOwnerConsultationCancelledByDoctorNotification(Customer customer, OnlineNutritionist doctor, Consultation consultation, int languageId, ConsultationCancelReason cancelReason) =>
            Queue("StoreOwnerConsultationCancelledByDoctor", null, languageId, consultation.Id, doctor.FullName + ": " + cancelReason.Body);

        public int SendCustomerQuestionnaireRequestToUpdate(Customer customer, OnlineNutritionist practitioner, int messageInboxId, string subject, string body, int languageId) =>
            Queue(customer, subject, practitioner.FullName + ": " + body + " (message " + messageInboxId + ")");

        public int SendSharePatientToDoctor(OnlineNutritionist sharingPractitioner, Customer patient, OnlineNutritionist sharedToPractitioner, string message, int languageId) =>
            Queue(sharedToPractitioner.Customer, sharingPractitioner.FullName + " shares " + patient.FullName, message);

        public int SendInternalMedicalLetterDoctorEmail(Customer patient, OnlineNutritionist fromPractitioner, OnlineNutritionist toPractitioner, MedicalAssistant medicalAssistant, int languageId) =>
            Queue(toPractitioner.Customer, "Internal medical letter about " + patient?.FullName, "From " + fromPractitioner.FullName, medicalAssistant?.Customer?.Email);

        public int SendRecurrentQuestionnaireChanges(Customer customer, QuestionnaireRecurrenceDoctorAssociation recurrence, string recurrenceText, int languageId) =>
            Queue(customer, recurrence.Questionnaire?.QuestionnaireName, recurrenceText + ", " + recurrence.FromDate.ToString("yyyy-MM-dd") + " - " + recurrence.ToDate.ToString("yyyy-MM-dd"));

        public int SendCustomerNewSpecialtyDoctorQuestionnaireAssignedEmail(Consultation consultation, int languageId, Customer customer) =>
            Queue(customer, "New questionnaire", "Consultation #" + consultation.Id + " with " + consultation.OnlineNutritionist?.FullName);

        /// <summary>An e-mail of the subject and body the caller gives.</summary>
        private int Queue(Customer to, string subject, string body, string cc = null)
        {
            var account = emailAccountService.GetEmailAccountById(emailAccountSettings.DefaultEmailAccountId);
            var email = new QueuedEmail
            {
                Priority = QueuedEmailPriority.High,
                From = account?.Email,
                FromName = account?.DisplayName,
                To = to?.Email,
                CC = cc,
                Subject = subject,
                Body = body,
                CreatedOnUtc = DateTime.UtcNow,
                EmailAccountId = account?.Id ?? 0
            };
            queuedEmailService.InsertQueuedEmail(email);
            return email.Id;
        }

        /// <summary>Subject and body are the resources "Messages.{template}.Subject/Body", formatted with the consultation id and the text.</summary>
        private int Queue(string template, Customer to, int languageId, int consultationId, string text)
        {
            var account = emailAccountService.GetEmailAccountById(emailAccountSettings.DefaultEmailAccountId);
            var email = new QueuedEmail
            {
                Priority = QueuedEmailPriority.High,
                From = account?.Email,
                FromName = account?.DisplayName,
                To = to?.Email ?? account?.Email,
                Subject = string.Format(localizationService.GetResource("Messages." + template + ".Subject", languageId), consultationId, text),
                Body = string.Format(localizationService.GetResource("Messages." + template + ".Body", languageId), consultationId, text),
                CreatedOnUtc = DateTime.UtcNow,
                EmailAccountId = account?.Id ?? 0
            };
            queuedEmailService.InsertQueuedEmail(email);
            return email.Id;
        }
    }
}
