// Stand-in for the host platform's public-site models: layout parts and the practitioners' top menu.
using System.Collections.Generic;

namespace Nop.Web.Models.Common
{
    public class AdminHeaderLinksModel
    {
        public string ImpersonatedCustomerEmailUsername { get; set; }
        public bool IsCustomerImpersonated { get; set; }
        public bool DisplayAdminLink { get; set; }
        public string EditPageUrl { get; set; }
    }

    public class HeaderLinksModel
    {
        public bool IsAuthenticated { get; set; }
        public string CustomerEmailUsername { get; set; }
        public string UnreadPrivateMessages { get; set; }
        public string AlertMessage { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class LogoModel
    {
        public string StoreName { get; set; }
        public string LogoPath { get; set; }
    }

    public class LanguageModel
    {
        public int Id { get; set; }
        public string SystemName { get; set; }
        public string Name { get; set; }
        public string FlagImageFileName { get; set; }
    }

    public class LanguageSelectorModel
    {
        public int CurrentLanguageId { get; set; }
        public IList<LanguageModel> AvailableLanguages { get; set; } = new List<LanguageModel>();
        public bool UseImages { get; set; }
    }

    public class TopMenuModel
    {
        public bool IsAuthenticated { get; set; }
        public string CustomerEmailUsername { get; set; }
        public string CustomerFullname { get; set; }
        public bool IsDoctor { get; set; }
        public IList<Nop.Web.Models.OnlineNutritionist.OnlineNutritionistProfileTopMenuModel> OnlineNutritionists { get; set; } = new List<Nop.Web.Models.OnlineNutritionist.OnlineNutritionistProfileTopMenuModel>();
        public int OnlineNutritionistNumber { get; set; }
    }

    public class FooterModel
    {
        public string StoreName { get; set; }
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
        public string FooterFirstImgLink { get; set; }
        public string FooterSecondImgLink { get; set; }
        public string FooterThirdImgLink { get; set; }
        public string PhoneNumber { get; set; }
        public int WorkingLanguageId { get; set; }
        public bool HidePoweredByNopCommerce { get; set; }
        public bool DisplayFooterBanner { get; set; }
        public IList<FooterTopicModel> Topics { get; set; } = new List<FooterTopicModel>();

        public class FooterTopicModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public bool IncludeInFooterColumn1 { get; set; }
            public bool IncludeInFooterColumn2 { get; set; }
            public bool IncludeInFooterColumn3 { get; set; }
        }
    }
}

namespace Nop.Web.Models.OnlineNutritionist
{
    public class OnlineNutritionistProfileTopMenuModel
    {
        public int OnlineNutritionistId { get; set; }
        public string FullName { get; set; }
        public string ProfilePicture { get; set; }
        public StatusAvailability StatusAvailability { get; set; }
    }

    public enum StatusAvailability
    {
        Online,
        Busy,
        Offline
    }
}
