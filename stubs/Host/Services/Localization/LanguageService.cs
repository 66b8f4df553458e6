// Stand-in for the host platform's language service, over the in-memory store.
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Localization;

namespace Nop.Services.Localization
{
    public interface ILanguageService
    {
        IList<Language> GetAllLanguages(bool showHidden = false, int storeId = 0);
    }

    public class LanguageService : ILanguageService
    {
        /// <summary>
        /// storeId is ignored; the host's service filters by store.
        /// </summary>
        public IList<Language> GetAllLanguages(bool showHidden = false, int storeId = 0) =>
            HostData.Table<Language>().Where(l => showHidden || l.Published).OrderBy(l => l.DisplayOrder).ToList();
    }
}
