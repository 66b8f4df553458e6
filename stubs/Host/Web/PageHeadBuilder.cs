// Stand-in for the host platform's page head builder.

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
