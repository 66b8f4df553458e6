// Stand-in for the host platform's languages and localization settings.
namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public string Name { get; set; }
        public string LanguageCulture { get; set; }
        public string FlagImageFileName { get; set; }
        public bool Published { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class LocalizationSettings
    {
        public int DefaultAdminLanguageId { get; set; }
        public bool UseImagesForLanguageSelection { get; set; }
    }
}
