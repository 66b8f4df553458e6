// Stand-in for the host platform's e-mail workflow: each e-mail is recorded in the store (QueuedEmail), nothing is sent.
using System;
using Host;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.OnlineNutritionists;

namespace Nop.Services.Messages
{
    public interface IWorkflowMessageService
    {
        int SendCustomerNewFileEmail(Consultation consultation, Customer customer, string fileMessage, int languageId);
        int SendCustomerMessageFromDoctor(Consultation consultation, Customer customer, string title, string body, int languageId);
        int SendCustomerCancelledConsultationByDoctorNotification(Customer customer, OnlineNutritionist doctor, Consultation consultation, int languageId, ConsultationCancelReason cancelReason, bool enqueue);
        int SendDoctorCancelledConsultationByDoctorNotification(Customer customer, OnlineNutritionist doctor, Consultation consultation, int languageId, ConsultationCancelReason cancelReason, MedicalAssistant medicalAssistant);
        int SendStoreOwnerConsultationCancelledByDoctorNotification(Customer customer, OnlineNutritionist doctor, Consultation consultation, int languageId, ConsultationCancelReason cancelReason);
    }

    public class WorkflowMessageService : IWorkflowMessageService
    {
        private static int Queue(string template, string to, int? customerId, Consultation consultation, int languageId, string subject, string body) =>
            HostData.Insert(new QueuedEmail { Template = template, To = to, CustomerId = customerId, ConsultationId = consultation?.Id, LanguageId = languageId, Subject = subject, Body = body, CreatedOnUtc = DateTime.UtcNow }).Id;

        public int SendCustomerNewFileEmail(Consultation consultation, Customer customer, string fileMessage, int languageId) =>
            Queue("Customer.NewFile", customer.Email, customer.Id, consultation, languageId, "Consultation " + consultation.Id, fileMessage);

        public int SendCustomerMessageFromDoctor(Consultation consultation, Customer customer, string title, string body, int languageId) =>
            Queue("Customer.MessageFromDoctor", customer.Email, customer.Id, consultation, languageId, title, body);

        public int SendCustomerCancelledConsultationByDoctorNotification(Customer customer, OnlineNutritionist doctor, Consultation consultation, int languageId, ConsultationCancelReason cancelReason, bool enqueue) =>
            Queue("Customer.ConsultationCancelledByDoctor", customer.Email, customer.Id, consultation, languageId, doctor.FullName, cancelReason.Body);

        public int SendDoctorCancelledConsultationByDoctorNotification(Customer customer, OnlineNutritionist doctor, Consultation consultation, int languageId, ConsultationCancelReason cancelReason, MedicalAssistant medicalAssistant)
        {
            if (medicalAssistant?.Customer != null)
                Queue("MedicalAssistant.ConsultationCancelledByDoctor", medicalAssistant.Customer.Email, medicalAssistant.CustomerId, consultation, languageId, doctor.FullName, cancelReason.Body);
            return Queue("Doctor.ConsultationCancelledByDoctor", doctor.Customer?.Email ?? customer.Email, doctor.CustomerId, consultation, languageId, doctor.FullName, cancelReason.Body);
        }

        public int SendStoreOwnerConsultationCancelledByDoctorNotification(Customer customer, OnlineNutritionist doctor, Consultation consultation, int languageId, ConsultationCancelReason cancelReason) =>
            Queue("StoreOwner.ConsultationCancelledByDoctor", "store.owner", null, consultation, languageId, doctor.FullName, cancelReason.Body);
    }
}
