// Stand-in for the host platform's e-mail account service, over the in-memory store.
using System.Linq;
using Host;
using Nop.Core.Domain.Messages;

namespace Nop.Services.Messages
{
    public interface IEmailAccountService
    {
        EmailAccount GetEmailAccountById(int emailAccountId);
    }

    public class EmailAccountService : IEmailAccountService
    {
        public EmailAccount GetEmailAccountById(int emailAccountId) => HostData.Table<EmailAccount>().FirstOrDefault(a => a.Id == emailAccountId);
    }
}
