// Stand-in for the host platform's web-layer helpers: the theme context, the site's logo, and the questionnaire
// recurrence models of the public site.
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Nop.Core;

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

        /// <summary>URL of the site's logo: site-relative, or with the store's URL when absolute.</summary>
        public string Logo(bool absolute) => (absolute ? webHelper.GetStoreLocation() : VirtualPathUtility.ToAbsolute("~/")) + "Content/logo.png";
    }
}

namespace Nop.Web.Models.Questionnaire
{
    public class QuestionnaireRecurrenceModel
    {
        public int CustomerId { get; set; }
        public int DoctorId { get; set; }
        public int QuestionnaireId { get; set; }
        /// <summary>A RecurrenceTypes value.</summary>
        public int RecurrenceType { get; set; }
        public int? RecurrenceDay { get; set; }
        public System.DateTime FromDate { get; set; }
        public System.DateTime ToDate { get; set; }
        public bool EditRecurrence { get; set; }
        public IList<SelectListItem> UnassignedRecurrentQuestionnaires { get; set; } = new List<SelectListItem>();
        public IList<SelectListItem> AvailableRecurrenceTypes { get; set; } = new List<SelectListItem>();
        public IList<SelectListItem> RecurrentWeekDays { get; set; } = new List<SelectListItem>();
        public IList<SelectListItem> RecurrentMonthDays { get; set; } = new List<SelectListItem>();
    }

    public class QuestionnaireRecurrenceItemModel
    {
        public int RecurrenceAssociationId { get; set; }
        public string QuestionnaireName { get; set; }
        public string RecurrenceTypeName { get; set; }
        public string RecurrenceDayName { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public string CanBeEdittedBy { get; set; }
        public bool Active { get; set; }
        public bool CanBeEditted { get; set; }
    }
}
