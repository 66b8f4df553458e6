// Stand-in for the host platform's public controller base and entity model base.
using System.IO;
using System.Web.Mvc;

namespace Nop.Web.Controllers
{
    public abstract class BasePublicController : Controller
    {
        /// <summary>Renders a partial view through the view engines and returns its HTML.</summary>
        protected string RenderPartialViewToString(string viewName, object model)
        {
            ViewData.Model = model;
            using (var writer = new StringWriter())
            {
                var result = ViewEngines.Engines.FindPartialView(ControllerContext, viewName);
                var viewContext = new ViewContext(ControllerContext, result.View, ViewData, TempData, writer);
                result.View.Render(viewContext, writer);
                result.ViewEngine.ReleaseView(ControllerContext, result.View);
                return writer.ToString();
            }
        }
    }
}

namespace Nop.Web.Framework.Mvc
{
    public class BaseNopEntityModel
    {
        public int Id { get; set; }
    }
}
