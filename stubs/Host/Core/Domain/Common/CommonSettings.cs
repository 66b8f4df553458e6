// Stand-in for the host platform's common settings (values from stubs/data.json).
namespace Nop.Core.Domain.Common
{
    public class CommonSettings
    {
        public string PhoneNumber { get; set; }
        public bool SitemapEnabled { get; set; }
        public string FooterFirstTitle { get; set; }
        public string FooterFirstDescription { get; set; }
        public string FooterSecondTitle { get; set; }
        public string FooterSecondDescription { get; set; }
        public string FooterThirdTitle { get; set; }
        public string FooterThirdDescription { get; set; }
        public int FooterFirstImgId { get; set; }
        public int FooterSecondImgId { get; set; }
        public int FooterThirdImgId { get; set; }
    }
}

namespace Nop.Services.Medical.Localization
{
    /// <summary>The language the site's fixed texts are written in (setting "CommonSettings.Language", default EN).</summary>
    public static class CommonSettings
    {
        public static SettingsLanguage Language =>
            Host.HostData.Settings.TryGetValue("CommonSettings.Language", out var value) ? value.ToObject<SettingsLanguage>() : SettingsLanguage.EN;
    }

    public enum SettingsLanguage
    {
        EN,
        RO
    }
}
