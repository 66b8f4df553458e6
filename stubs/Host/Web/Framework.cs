// Stand-in for the host platform's page head builder, theme context and logo helper.
using Nop.Core;

namespace Nop.Web.Framework.UI
{
    public interface IPageHeadBuilder
    {
        string GetEditPageUrl();
    }

    public class PageHeadBuilder : IPageHeadBuilder
    {
        /// <summary>The admin URL that edits the current page; none in the stand-in's pages.</summary>
        public string GetEditPageUrl() => "";
    }
}

namespace Nop.Web.Framework.Themes
{
    public interface IThemeContext
    {
    }

    public class ThemeContext : IThemeContext
    {
    }
}

namespace Nop.Web.Helpers
{
    public class CommonHelper
    {
        private readonly IWebHelper webHelper;

        public CommonHelper(IWebHelper webHelper) => this.webHelper = webHelper;

        /// <summary>The URL of the store's logo (its transparent form on request).</summary>
        public string Logo(bool transparentLogo) => webHelper.GetStoreLocation() + (transparentLogo ? "images/logo-transparent.png" : "images/logo.png");
    }
}
