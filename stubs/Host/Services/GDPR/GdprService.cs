// Stand-in for the host platform's GDPR service: the log kept in the store.
using System;
using Host;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Gdpr;

namespace Nop.Services.GDPR
{
    public interface IGdprService
    {
        void InsertLog(Customer customer, int consentId, GdprRequestType requestType, string requestDetails);
    }

    public class GdprService : IGdprService
    {
        /// <summary>
        /// Drops consentId, which the host's service stores in the log.
        /// </summary>
        public void InsertLog(Customer customer, int consentId, GdprRequestType requestType, string requestDetails) =>
            HostData.Insert(new GdprLog { CustomerId = customer.Id, CustomerInfo = customer.Email, RequestType = requestType, RequestDetails = requestDetails, CreatedOnUtc = DateTime.UtcNow });
    }
}
