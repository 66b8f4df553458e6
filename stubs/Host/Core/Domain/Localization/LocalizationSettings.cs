// Stand-in for the host platform's localization settings (values from stubs/data.json).
namespace Nop.Core.Domain.Localization
{
    public class LocalizationSettings
    {
        public int DefaultAdminLanguageId { get; set; }
    }
}
