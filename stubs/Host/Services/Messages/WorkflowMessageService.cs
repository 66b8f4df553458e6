// Stand-in for the host platform's e-mail workflow: each e-mail is queued in the store (QueuedEmail), nothing is sent.
using System;
using Host;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Services.Localization;

namespace Nop.Services.Messages
{
    public interface IWorkflowMessageService
    {
        int SendSharingPractitionerNotification(OnlineNutritionist sharingPractitioner, OnlineNutritionist sharedToPractitioner, Customer sharedCustomer, int languageId);
    }

    public class WorkflowMessageService : IWorkflowMessageService
    {
        private readonly ILocalizationService localizationService;

        public WorkflowMessageService(ILocalizationService localizationService) => this.localizationService = localizationService;

        /// <summary>Tells the sharing practitioner that the sharing of the patient ended; returns the queued e-mail's id.</summary>
        public int SendSharingPractitionerNotification(OnlineNutritionist sharingPractitioner, OnlineNutritionist sharedToPractitioner, Customer sharedCustomer, int languageId) =>
            HostData.Insert(new QueuedEmail
            {
                To = sharingPractitioner.Customer?.Email,
                Subject = localizationService.GetResource("SharingPractitioner.Notification.Subject", languageId),
                Body = string.Format(localizationService.GetResource("SharingPractitioner.Notification.Body", languageId), sharedToPractitioner?.Customer?.FullName, sharedCustomer?.FullName),
                CreatedOnUtc = DateTime.UtcNow
            }).Id;
    }
}
