/*
 * Lists online nutritionists for internal messaging, with a flag for showing a status box; the
 * list starts empty rather than null.
 */
using System.Collections.Generic;

namespace Doctor.Models
{
    public class InternalMessagingModel
    {
        public InternalMessagingModel()
        {
            OnlineNutritionistListModel = new List<OnlineNutritionistListModel>();
        }

        public List<OnlineNutritionistListModel> OnlineNutritionistListModel { get; set; }
        public bool DisplayStatusBox { get; set; }
    }
}
