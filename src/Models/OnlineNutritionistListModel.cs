/*
 * Describes one nutritionist in an online list: name, picture id and URL, and online status as
 * text plus a class string.
 */
using Nop.Web.Framework.Mvc;

namespace Doctor.Models
{
    public class OnlineNutritionistListModel : BaseNopEntityModel
    {
        public string FullName { get; set; }

        public int PictureId { get; set; }

        public string PictureUrl { get; set; }

        public string OnlineStatus { get; set; }

        public string OnlineClass { get; set; }
    }
}
