// Stand-in for the host platform's AJAX validation filter: an AJAX request with an invalid model gets its errors as JSON (400).
using System.Linq;
using System.Web.Mvc;

namespace Nop.Web.Framework.Validators
{
    public class ValidateAjaxAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (!filterContext.HttpContext.Request.IsAjaxRequest() || filterContext.Controller.ViewData.ModelState.IsValid)
                return;
            filterContext.HttpContext.Response.StatusCode = 400;
            filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;
            filterContext.Result = new JsonResult
            {
                Data = filterContext.Controller.ViewData.ModelState.Where(s => s.Value.Errors.Any())
                    .Select(s => new { key = s.Key, errors = s.Value.Errors.Select(e => e.ErrorMessage).ToArray() }).ToList()
            };
        }
    }
}
