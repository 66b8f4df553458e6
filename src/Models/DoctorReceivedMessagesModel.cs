/*
 * Describes one message a doctor received, with the sender's id and name and its date kept as a
 * string.
 */
using Nop.Web.Framework.Mvc;

namespace Doctor.Models
{
    public class DoctorReceivedMessagesModel : BaseNopEntityModel
    {
        public int CustomerId { get; set; }
        public int NutritionistId { get; set; }
        public string CustomerName { get; set; }
        public string MessageDate { get; set; }
        public string Body { get; set; }
    }
}
