/*
 * Registers an MVC area named "Medical" whose URLs under Medical/ resolve to controllers,
 * defaulting to HomeDoctor's Index action with an optional id.
 */
using System.Web.Mvc;

namespace CalteVel.Doctor
{
    public class DoctorAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Medical";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "Medical_default",
                "Medical/{controller}/{action}/{id}",
                new { controller = "HomeDoctor", action = "Index", area = "Medical", id = UrlParameter.Optional },
                new[] { "Doctor.Controllers" }
            );
        }
    }
}
